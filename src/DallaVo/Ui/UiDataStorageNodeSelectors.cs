namespace DallaVo.Ui
{
    using System;
    using DallaVo.Data;
    using DallaVo.PersistantStorage;
    using UnityEngine;

    /// <summary>
    /// Picks one of two views by a flag.
    /// </summary>
    [Serializable]
    public class UiDataStorageNodeSelectorBoolean : UiDataStorageNode
    {
        #region public
        /// <summary>The flag that picks the view.</summary>
        public bool CurrentBooleanState
        {
            get => this.state.Value;
            set => this.state.Value = value;
        }
        #endregion
        #region private
        [SerializeField]
        private DataValue<bool> state = new DataValue<bool>();
        #endregion
    }

    /// <summary>
    /// Picks one view per value of an enumeration.
    /// </summary>
    [Serializable]
    public class UiDataStorageNodeSelectorEnumeration<T> : UiDataStorageNode where T : struct, Enum
    {
        #region public
        /// <summary>Called with the state's name when a change of state completes.</summary>
        public Action<string> stateCompleteAction;

        /// <summary>
        /// The state; setting it changes the view, then calls <see cref="stateCompleteAction"/>.
        /// </summary>
        public T CurrentState
        {
            get => this.state.Value;
            set
            {
                this.state.Value = value;
                this.stateCompleteAction?.Invoke(value.ToString());
            }
        }
        #endregion
        #region private
        [SerializeField]
        private DataValue<T> state = new DataValue<T>();
        #endregion
    }

    /// <summary>
    /// Shows the views of every flag set in a flags enumeration.
    /// </summary>
    [Serializable]
    public class UiDataStorageNodeSelectorBitmaskEnumeration<T> : UiDataStorageNode where T : struct, Enum
    {
        #region public
        /// <summary>Every flag set so far.</summary>
        public T CurrentState => (T)Enum.ToObject(typeof(T), this.flags.Mask);

        /// <summary>
        /// Sets the state's flag; the flags already set stay set.
        /// </summary>
        public void SetState(T state)
        {
            this.flags.Set(Convert.ToInt64(state));
        }
        #endregion
        #region private
        [SerializeField]
        private PersistantFlags flags = new PersistantFlags();
        #endregion
    }
}
