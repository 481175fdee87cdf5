/*
 * Provides an inspector dropdown of remote category nodes, fetched by the category metadata type.
 * It can select a category from a given node, or find the category a course belongs to. Both
 * inspector and code selections raise CategorySelected. Every list or lookup fetches the
 * categories again and blocks the calling thread until the fetch ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BriraDor.Unity.Elements.Runtime.Core.Models;
using Sirenix.OdinInspector;
using UnityEngine;


namespace BriraDor.Unity.Elements.Editor
{
    [Serializable]
    [HideReferenceObjectPicker, HideLabel]
    public class SelectRemoteCategoryList
    {
        [HideInInspector]
        public Action<Node> CategorySelected;

        [HideInInspector]
        public bool IsDisabled;
        [ShowInInspector] [LabelText("Category")] [DisableIf("IsDisabled")] [ValueDropdown("CategoryNodes")] [OnValueChanged("OnCategoryChange")]
        public Node SelectedCategoryNode;

        public void Clear()
        {
            SelectedCategoryNode = new Node();
        }

        public void SetCategory(Node node)
        {
            // Null or unnamed nodes are ignored, and no event is raised.
            if (node is null || string.IsNullOrEmpty(node.Name))
            {
                return;
            }

            var categories = GetCategories();
            // Categories are matched by Id. If none matches, SelectedCategoryNode becomes null and
            // null is passed to subscribers.
            SelectedCategoryNode = categories?.FirstOrDefault(c => c.Id == node.Id);
            CategorySelected?.Invoke(SelectedCategoryNode);
        }

        public Node GetCategory(Node courseNode)
        {
            var categories = GetCategories();

            // Returns the category whose Id equals the course's ParentId, or null if none matches.
            return categories?.FirstOrDefault(c => c.Id == courseNode.ParentId);
        }

        private List<Node> GetCategories()
        {
            var categoryList = new List<Node>();

            // The async fetch runs on the thread pool while the caller blocks on Wait, so callers
            // can stay synchronous. A failed fetch surfaces from Wait as an AggregateException. A
            // null result is returned as null, which the callers check for.
            Task.Run(async () =>
            {
                var result = await Runtime.Core.Models.Node.GetNodesByMetaDataAsync(CategoryMetaData.DataType).ConfigureAwait(true);
                categoryList = result;
            }).Wait();

            return categoryList;
        }

        private ValueDropdownList<Node> CategoryNodes()
        {
            var categories = GetCategories();
            var categoryList = new ValueDropdownList<Node>();
            if (categories == null)
            {
                return categoryList;
            }

            var categoryNames = categories.Select(i => new ValueDropdownItem<Node>(i.Name, i));
            categoryList.AddRange(categoryNames);
            return categoryList;
        }

        private void OnCategoryChange()
        {
            // Unnamed nodes, such as the empty one Clear sets, do not raise the event.
            if (SelectedCategoryNode is null || string.IsNullOrEmpty(SelectedCategoryNode.Name))
            {
                return;
            }

            CategorySelected?.Invoke(SelectedCategoryNode);
        }
    }
}
