using System;

namespace BriraDor.Unity.Elements.Runtime.Heatmaps
{
    /// <summary>
    /// A heatmap scene: one course step whose geometry (an OBJ file) heatmap data is drawn on.
    /// </summary>
    [Serializable]
    public class Scene
    {
        /// <summary>
        /// Given by the server.
        /// </summary>
        public int Id;
        /// <summary>
        /// The step's id.
        /// </summary>
        public string SceneID;
        public string DisplayName;
        public string FileName;
        /// <summary>
        /// The course version the geometry belongs to.
        /// </summary>
        public string SceneVersion;
        public MetaData MetaData;
    }

    /// <summary>
    /// Links a heatmap scene to its course node and the user who published it.
    /// </summary>
    [Serializable]
    public class MetaData
    {
        public int NodeId;
        public int UserId;
    }
}
