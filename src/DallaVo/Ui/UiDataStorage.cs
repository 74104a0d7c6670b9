namespace DallaVo.Ui
{
    using UnityEngine;

    /// <summary>
    /// Holds a UI's data nodes in its fields. When it wakes it hands every node, nested nodes
    /// included, the scene's <see cref="UiManager"/>.
    /// </summary>
    public class UiDataStorage : MonoBehaviour
    {
        #region public
        /// <summary>The UI manager that the nodes were given.</summary>
        public UiManager Manager { get; private set; }
        #endregion
        #region private
        /// <summary>
        /// A storage of its own that wakes too must call this.
        /// </summary>
        protected virtual void Awake()
        {
            this.Manager = FindObjectOfType<UiManager>();
            UiDataStorageNode.GiveManager(this, this.Manager);
        }
        #endregion
    }
}
