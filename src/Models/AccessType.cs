/*
 * Serializable access-type record whose id, name and display order are all hidden in the
 * inspector; ToString gives the name, or an empty string when name is null.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace BriraDor.Unity.Elements.Editor.Models
{
    [Serializable]
    public class AccessType
    {
        [HideInInspector]
        public int id;
        [HideInInspector]
        public string name;
        [HideInInspector]
        public int displayOrder;

        public override string ToString()
        {
            return name ?? string.Empty;
        }
    }
}
