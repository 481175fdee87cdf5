using System;
using BriraDor.Unity.Elements.Runtime.Core;
using BriraDor.Unity.Elements.Runtime.Core.Models;
using BriraDor.Unity.Elements.Runtime.Course;
using Sirenix.OdinInspector;
using Sirenix.OdinInspector.Editor;
using Sirenix.Utilities;
using Sirenix.Utilities.Editor;
using UnityEditor;

namespace BriraDor.Unity.Elements.Editor
{
	/// <summary>
	/// Class for editing course categories.
	/// </summary>
	[Serializable]
	public class CategoryTableItem
	{
		/// <summary>
		/// Category node.
		/// </summary>
		Node CategoryNode;

		/// <summary>
		/// The categories parent.
		/// </summary>
		CategoriesUI Parent;

		/// <summary>
		/// The remove action for the category.
		/// </summary>
		Action<CategoryTableItem> RemoveAction;

		/// <summary>
		/// Image path for the category image.
		/// </summary>
		[FilePath(), ShowInInspector, PropertyOrder(2)]
		public string CategoryImagePath;

		/// <summary>
		/// Constructor for the category edit class.
		/// </summary>
		public CategoryTableItem(CategoriesUI categoryEdit, Node node, Action<CategoryTableItem> removeAction)
		{

			Init(node);
			Parent = categoryEdit;
			RemoveAction = removeAction;
		}

		/// <summary>
		/// Initializes the item with a new or existing node
		/// </summary>
		void Init(Node categoryNode)
		{
			// MetaData is created here if missing because IsPublic reads and writes it directly,
			// so it must never be null after Init.
			CategoryNode = categoryNode;
			if (CategoryNode.MetaData == null)
			{
				CategoryNode.MetaData = new NodeMetaData();
			}
		}

		/// <summary>
		/// Does the category have an ID?
		/// </summary>
		bool HasID
		{
			// An Id of zero or below means the category has never been saved to the server; this
			// decides which of Create, Cancel, Update and Delete are shown.
			get { return CategoryNode.Id > 0; }
		}

		/// <summary>
		/// Does the category have a name?
		/// </summary>
		bool HasName
		{
			get
			{
				return !string.IsNullOrEmpty(Name);
			}
		}

		#region Inspector 
		[ShowInInspector, PropertyOrder(0)]
		public string Name
		{
			get
			{
				return CategoryNode.Name;
			}
			set
			{
				CategoryNode.Name = value;
			}
		}

		[ShowInInspector, PropertyOrder(1), TableColumnWidth(70,false)]
		public bool IsPublic
		{
			get
			{
				return CategoryNode.MetaData.IsPublic;
			}
			set
			{
				CategoryNode.MetaData.IsPublic = value;
			}
		}

		[TableColumnWidth(200,false), PropertyOrder(3), Button, HideIf("HasID"), EnableIf("HasName"), HorizontalGroup("Actions")]
		public async void Create()
		{
			try
			{
				// A new category is always tagged with the CATEGORY data type; only the public
				// flag is taken from the table row.
				var metaData = new NodeMetaData()
				{
					DataType = "CATEGORY",
					IsPublic = IsPublic
				};
				var categoryNode = await ElriVanNodeCreateExt.CreateAsync(new NodeCreate() { Name = Name, MetaData = metaData });
				// Re-initialising with the returned node gives the item its server Id, which hides
				// Create and Cancel and shows Update and Delete, even if the image upload below fails.
				Init(categoryNode);
				// The image is uploaded only after the node exists, because the upload needs the
				// node the server returned.
				if (!string.IsNullOrWhiteSpace(CategoryImagePath))
				{
					string uploadType = "THUMBNAIL";
					await ElriVanNodeExt.UploadAssetImage(categoryNode, uploadType, CategoryImagePath);
				}

				EditorUtility.DisplayDialog("Message", "Category Created", "Ok");
			}
			catch
			{
				EditorUtility.DisplayDialog("Error", "Error updating category", "Ok");
			}
		}
		[Button, HideIf("HasID"), HorizontalGroup("Actions"), PropertyOrder(3)]
		public void Cancel()
		{
			// Removes an unsaved row from the parent table; nothing is sent to the server.
			this.RemoveAction?.Invoke(this);
		}

		[Button, ShowIf("HasID"), EnableIf("HasName"), HorizontalGroup("Actions"), PropertyOrder(3)]
		public async void Update()
		{
			try
			{
				await ElriVanNodeExt.UpdateNodeAsync(CategoryNode);
				// An image path that is empty or only whitespace skips the upload, so an update
				// can change just the name or public flag.
				if (!string.IsNullOrWhiteSpace(CategoryImagePath))
				{
					string uploadType = "THUMBNAIL";
					await ElriVanNodeExt.UploadAssetImage(CategoryNode, uploadType, CategoryImagePath);
				}

				EditorUtility.DisplayDialog("Message", "Category Updated", "Ok");
			}
			catch
			{
				EditorUtility.DisplayDialog("Error", "Error updating category", "Ok");
			}
		}

		[Button, ShowIf("HasID"), HorizontalGroup("Actions"), PropertyOrder(3)]
		public async void Delete()
		{

			if (EditorUtility.DisplayDialog("Message", "Are you sure you want to delete category?", "Yes", "Cancel"))
			{
				try
				{
					await ElriVanNodeExt.DeleteNodeAsync(CategoryNode);
					// The row is removed from the table only after the server delete succeeds; on
					// failure it stays and an error dialog is shown.
					this.RemoveAction?.Invoke(this);
				}
				catch
				{
					EditorUtility.DisplayDialog("Error", "Error deleting category", "Ok");
				}
			}
		}
		#endregion
	}
}
