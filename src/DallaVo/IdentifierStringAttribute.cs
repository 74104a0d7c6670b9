using System.Text.RegularExpressions;
using UnityEngine;

namespace DallaVo
{
    /// <summary>
    /// General class for describing IDs. Represents a string that will be restricted to follow the
    /// specified regular expression if regex is used.
    /// </summary>
    public sealed class IdentifierStringAttribute : LabelAttribute
    {
        #region public
        public readonly Regex Regex;

        /// <summary>
        /// Assign a custom regular expression for identifiers.
        /// </summary>
        /// <param name="regex">Regex.</param>
        public IdentifierStringAttribute(string regex, string label = null) : base(label)
        {
            // The pattern is compiled once, when the attribute is constructed.
            Regex = new Regex(regex);
        }

        /// <summary>
        /// If you would like a simple solution, you can assign one of the helper bools.
        /// </summary>
        /// <param name="allowSpace">If set to <c>true</c> allow space.</param>
        public IdentifierStringAttribute(bool allowHypen = true, bool allowUnderscore = true, bool allowSpace = false, bool allowTilde = false, string label = null)
            : this("[^a-zA-Z0-9" + (allowSpace ? " " : "") + (allowUnderscore ? "_" : "") + (allowTilde ? "~" : "") + (allowHypen ? "-" : "") + "]", label)
        {
        }
        #endregion
    }
}
