using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace BriraDor.Unity.Elements.Editor {
    [ExecuteInEditMode]
    [SelectionBase]
    public class StepDetailsEditor : MonoBehaviour {

        public TextMeshProUGUI TitleStep;
        public TextMeshProUGUI StepText;
        public LayoutElement layout;

        [Range(200, 700)]
        public float height = 600;

        public void Start () {
            // Passing true includes inactive children; every descendant except this object is
            // hidden from the Hierarchy.
            Transform[] ts = GetComponentsInChildren<Transform> (true);
            foreach (Transform t in ts)
                if (t != transform) t.gameObject.hideFlags = HideFlags.HideInHierarchy;
        }
        
        /// <summary>
        /// Height is read back from the layout so the field tracks changes made elsewhere.
        /// </summary>
        public void UpdateHeight () {
            if (layout != null) height = layout.minHeight;
        }
        /// <summary>
        /// Inspector edits to height, limited to 200–700, are pushed into the layout's minimum
        /// height, once a layout is assigned.
        /// </summary>
        private void OnValidate () {
            if (layout != null) layout.minHeight = height;
        }

    }
}
