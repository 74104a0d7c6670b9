using System;
using UnityEngine;

namespace DallaVo.Data
{
    /// <summary>
    /// A value whose changes can be watched.
    /// </summary>
    public interface IObservedValue
    {
        /// <summary>Raised when the value changes.</summary>
        event Action Changed;
    }

    /// <summary>
    /// A value stored in a data node: it may be assigned or left unset, and tells its observers
    /// when it changes.
    /// </summary>
    [Serializable]
    public class DataValue<T> : IObservedValue
    {
        #region public
        public DataValue()
        {
        }

        /// <summary>
        /// A value assigned from the start.
        /// </summary>
        public DataValue(T value)
        {
            this.value = value;
            this.assigned = true;
        }

        /// <summary>Raised when the value is set or unset.</summary>
        public event Action Changed;

        /// <summary>
        /// The stored value; setting it assigns it and tells the observers.
        /// </summary>
        public T Value
        {
            get => this.value;
            set
            {
                this.value = value;
                this.assigned = true;
                this.Changed?.Invoke();
            }
        }

        /// <summary>Whether a value has been assigned.</summary>
        public bool Assigned => this.assigned;

        /// <summary>
        /// Clears the value and tells the observers.
        /// </summary>
        public void Unset()
        {
            this.value = default(T);
            this.assigned = false;
            this.Changed?.Invoke();
        }
        #endregion
        #region private
        [SerializeField]
        private T value;

        [SerializeField]
        private bool assigned;
        #endregion
    }
}
