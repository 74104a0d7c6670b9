using UnityEngine;

namespace DallaVo.Hierarchy
{
    /// <summary>
    /// Helpers for the object hierarchy.
    /// </summary>
    public static class HierarchyHelper
    {
        #region public
        /// <summary>
        /// Takes the object out of its parent at once and destroys it at the end of the frame.
        /// </summary>
        public static void Destroy(GameObject gameObject)
        {
            gameObject.transform.SetParent(null, false);
            Object.Destroy(gameObject);
        }
        #endregion
    }
}
