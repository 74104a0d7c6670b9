using System;
using DallaVo.Data;
using UnityEngine;

namespace DallaVo.ExtendedSerialisationBehaviour
{
    /// <summary>
    /// Reads a data node's stored value, or a default while nothing is assigned to it; its
    /// observers are told when the stored value changes.
    /// </summary>
    public class LinkedValue<T> : IObservedValue
    {
        #region public
        public LinkedValue(DataValue<T> stored, T defaultValue)
        {
            this.stored = stored;
            this.defaultValue = defaultValue;
        }

        /// <summary>The stored value when assigned, else the default.</summary>
        public T Value => this.stored.Assigned ? this.stored.Value : this.defaultValue;

        /// <summary>Raised when the stored value changes.</summary>
        public event Action Changed
        {
            add => this.stored.Changed += value;
            remove => this.stored.Changed -= value;
        }
        #endregion
        #region private
        private readonly DataValue<T> stored;

        private readonly T defaultValue;
        #endregion
    }

    /// <summary>
    /// A stored flag, with a default.
    /// </summary>
    public class BooleanValue : LinkedValue<bool>
    {
        public BooleanValue(DataValue<bool> stored, bool defaultValue) : base(stored, defaultValue)
        {
        }
    }

    /// <summary>
    /// A stored prefab reference, with a default.
    /// </summary>
    public class PrefabValue : LinkedValue<GameObject>
    {
        public PrefabValue(DataValue<GameObject> stored, GameObject defaultValue) : base(stored, defaultValue)
        {
        }
    }
}
