// Stand-in for the Unity engine's Object (Instantiate, Destroy, Find, the null-on-destroy comparison) and ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal string objectName;
        internal bool destroyed;
        static readonly Dictionary<Type, FieldInfo[]> copied = new Dictionary<Type, FieldInfo[]>();

        public string name
        {
            get { var c = this as Component; return c != null ? c.go.name : objectName; }
            set { var c = this as Component; if (c != null) c.go.name = value; else objectName = value; }
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, Vector3.zero, Quaternion.identity);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, Vector3.zero, Quaternion.identity);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position, rotation);

        public static void Destroy(Object obj) => Engine.Destroy(obj);

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var g in Engine.objects)
            {
                foreach (var c in g.components)
                {
                    var t = c as T;
                    if ((object)t != null && !g.destroyed && g.InScene && g.activeInHierarchy)
                        found.Add(t);
                }
            }
            return found.ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            var all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => base.GetHashCode();

        static bool Alive(Object o) => (object)o != null && !o.destroyed;

        // A deep copy of the original's object tree, put in the scene; serialised references into the tree point at the copies.
        static Object Clone(Object original, Transform parent, bool place, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>();
            // Only a GameObject or a Component can be cloned here, and any other Object, such as a
            // ScriptableObject, fails this cast, while Unity's Instantiate copies those too.
            var source = original as GameObject ?? ((Component)original).go;
            var copy = Copy(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map)
            {
                var from = pair.Key as Component;
                if (from != null && !(from is Transform))
                    foreach (var f in Fields(from.GetType()))
                        f.SetValue(pair.Value, Remap(f.GetValue(from), map));
            }
            if ((object)parent != null)
                copy.transform.SetParent(parent, false);
            if (place)
            {
                copy.transform.position = position;
                copy.transform.rotation = rotation;
            }
            if (copy.InScene && copy.activeInHierarchy)
                Engine.Activate(copy);
            return map[original];
        }

        static GameObject Copy(GameObject source, Dictionary<Object, Object> map)
        {
            var g = new GameObject(source.name) { layer = source.layer, active = source.active };
            Transform from = source.transform, to = g.transform;
            map[source] = g;
            map[from] = to;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            foreach (var c in source.components)
            {
                if (c is Transform)
                    continue;
                var k = (Component)Activator.CreateInstance(c.GetType(), true);
                k.go = g;
                if (c is Behaviour)
                    ((Behaviour)k).on = ((Behaviour)c).on;
                g.components.Add(k);
                map[c] = k;
            }
            foreach (var child in from.children)
            {
                var t = Copy(child.go, map).transform;
                t.parentT = to;
                to.children.Add(t);
            }
            return g;
        }

        // Readonly and [NonSerialized] fields are not copied: the copy keeps the new value its own constructor gave it.
        // Other fields of the engine's own components are copied; of scripts, public and [SerializeField] ones.
        static FieldInfo[] Fields(Type type)
        {
            FieldInfo[] fields;
            if (copied.TryGetValue(type, out fields))
                return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                var engine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (engine || f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                        list.Add(f);
            }
            return copied[type] = list.ToArray();
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            var o = value as Object;
            Object mapped;
            if ((object)o != null)
                return map.TryGetValue(o, out mapped) ? mapped : o;
            var array = value as Array;
            if (array != null)
            {
                array = (Array)array.Clone();
                for (var i = 0; i < array.Length; i++)
                    array.SetValue(Remap(array.GetValue(i), map), i);
                return array;
            }
            var list = value as IList;
            // A value that is not an engine object, an array or a generic list, such as an
            // instance of a [Serializable] class, is shared with the original here, while Unity
            // gives the copy its own instance.
            if (list == null || !value.GetType().IsGenericType)
                return value;
            var copy = (IList)Activator.CreateInstance(value.GetType());
            foreach (var item in list)
                copy.Add(Remap(item, map));
            return copy;
        }
    }

    public class ScriptableObject : Object
    {
    }
}
