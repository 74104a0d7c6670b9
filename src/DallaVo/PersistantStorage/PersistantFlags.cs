using System;
using UnityEngine;

namespace DallaVo.PersistantStorage
{
    /// <summary>
    /// A set of bit flags: a flag once set stays set.
    /// </summary>
    [Serializable]
    public class PersistantFlags
    {
        #region public
        /// <summary>Every flag set so far.</summary>
        public long Mask => this.mask;

        /// <summary>
        /// Sets the flag's bits, keeping those already set.
        /// </summary>
        public void Set(long flag)
        {
            this.mask |= flag;
        }
        #endregion
        #region private
        [SerializeField]
        private long mask;
        #endregion
    }
}
