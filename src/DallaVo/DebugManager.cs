using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace DallaVo
{
    /// <summary>
    /// The debug menu: members marked with an Option appear under its path and can be set on the
    /// live objects that have them.
    /// </summary>
    public static class DebugManager
    {
        #region public
        /// <summary>
        /// How the debug menu shows an option.
        /// </summary>
        public enum OptionFlag
        {
            /// <summary>The menu sets the value but does not show it.</summary>
            HideValue = 1 << 0
        }

        /// <summary>
        /// Puts a property in the debug menu under a path such as "Idle Template/Add Money".
        /// </summary>
        [AttributeUsage(AttributeTargets.Property)]
        public class OptionAttribute : Attribute
        {
            public readonly string path;

            /// <summary>
            /// The flags say how the menu shows the option; the only option hides its value.
            /// </summary>
            public OptionAttribute(string path, OptionFlag flags)
            {
                this.path = path;
            }
        }

        /// <summary>
        /// Sets the option at the path on every live behaviour that has it, as the menu does when a
        /// value is entered; returns how many were set.
        /// </summary>
        public static int SetOption(string path, string value)
        {
            var count = 0;
            foreach (var behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
            {
                foreach (var property in behaviour.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var option = property.GetCustomAttribute<OptionAttribute>();
                    if (option != null && option.path == path)
                    {
                        property.SetValue(behaviour, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
                        Debug.Log("debug: " + path);
                        count++;
                    }
                }
            }
            return count;
        }
        #endregion
    }
}
