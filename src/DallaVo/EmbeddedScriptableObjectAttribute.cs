/*
 * Marks a field with a Unity property attribute that carries no data.
 */
using UnityEngine;

namespace DallaVo
{
    public class EmbeddedScriptableObjectAttribute : PropertyAttribute
    {
    }
}
