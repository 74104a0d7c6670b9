namespace DallaVo.Ui
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// A piece of UI data held by a <see cref="UiDataStorage"/>; populators show it.
    /// </summary>
    [Serializable]
    public abstract class UiDataStorageNode
    {
        #region public
        /// <summary>The UI manager of the storage that holds this node.</summary>
        public UiManager Manager => this.manager;
        #endregion
        #region private
        [NonSerialized]
        private UiManager manager;

        private static readonly MethodInfo memberwiseClone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Hands the manager to every node in the owner's fields, nested nodes included.
        /// </summary>
        internal static void GiveManager(object owner, UiManager manager)
        {
            foreach (var field in Fields(owner.GetType()))
            {
                var value = field.GetValue(owner);
                if (IsData(value))
                {
                    var node = value as UiDataStorageNode;
                    if (node != null)
                    {
                        if (node.manager == manager)
                        {
                            continue;
                        }
                        node.manager = manager;
                    }
                    GiveManager(value, manager);
                }
            }
        }

        /// <summary>
        /// A copy of this node with its own nested nodes and stored values, no observers and no
        /// actions, under the given manager.
        /// </summary>
        internal UiDataStorageNode Copy(UiManager manager)
        {
            var copy = (UiDataStorageNode)CopyData(this);
            copy.manager = manager;
            GiveManager(copy, manager);

            return copy;
        }

        private static object CopyData(object source)
        {
            var copy = memberwiseClone.Invoke(source, null);
            foreach (var field in Fields(source.GetType()))
            {
                var value = field.GetValue(source);
                if (field.IsDefined(typeof(NonSerializedAttribute), false) || value is Delegate)
                {
                    field.SetValue(copy, null);
                }
                else if (IsData(value))
                {
                    field.SetValue(copy, CopyData(value));
                }
            }

            return copy;
        }

        /// <summary>
        /// Nodes, and the serialisable classes of this assembly that they hold (stored values,
        /// groups of nodes).
        /// </summary>
        private static bool IsData(object value)
        {
            return value is UiDataStorageNode
                || (value != null
                    && value.GetType().Assembly == typeof(UiDataStorageNode).Assembly
                    && value.GetType().IsDefined(typeof(SerializableAttribute), false));
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (; type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    yield return field;
                }
            }
        }
        #endregion
    }
}
