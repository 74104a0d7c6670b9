using System;
using UnityEngine;

namespace DallaVo
{
    /// <summary>
    /// Attribute to set the desired field for drop downs to display.
    /// </summary>
    public class SingleFieldClassAttribute : PropertyAttribute
    {
        #region public
        public readonly string fieldName;

        /// <summary>
        /// Stores the name of the field that drop-downs should display; it is not checked here.
        /// </summary>
        public SingleFieldClassAttribute(string singleFieldName)
        {
            this.fieldName = singleFieldName;
        }
        #endregion
    }
}
