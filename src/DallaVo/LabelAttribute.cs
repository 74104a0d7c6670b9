using UnityEngine;

namespace DallaVo
{
    /// <summary>
    /// Gives a field the label that the inspector shows in place of its name.
    /// </summary>
    public class LabelAttribute : PropertyAttribute
    {
        #region public
        public readonly string label;

        public LabelAttribute(string label = null)
        {
            this.label = label;
        }
        #endregion
    }
}
