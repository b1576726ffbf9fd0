using System.Collections.Generic;
using UnityEngine;

namespace EvdeRa
{
    /// <summary>
    /// Attached to all prefabs built from the placement AssetBundle for tracking instantiated pieces.
    /// </summary>
    public class PlacementWatcher : MonoBehaviour
    {
        public static List<GameObject> RegisterList;

        /// <summary>
        /// The Contains check keeps each object listed once in the shared list.
        /// </summary>
        void Start()
        {
            if (RegisterList != null && !RegisterList.Contains(gameObject))
                RegisterList.Add(gameObject);
        }

        /// <summary>
        /// Removes the object on destroy, so the list holds only live instances.
        /// </summary>
        void OnDestroy()
        {
            if (RegisterList != null)
                RegisterList.Remove(gameObject);
        }
    }
}
