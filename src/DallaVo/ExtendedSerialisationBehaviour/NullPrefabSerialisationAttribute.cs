using System;

namespace DallaVo.ExtendedSerialisationBehaviour
{
    /// <summary>
    /// Marks a data node field that a prefab saves as null: the node is handed over at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class NullPrefabSerialisationAttribute : Attribute
    {
    }
}
