// Stand-in for the Unity engine's GameObject, Component, Behaviour, MonoBehaviour and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, asset;
        internal string sceneName;
        /// <summary>
        /// Any int is kept here, while Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { go = this });
            sceneName = SceneManager.loading;
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];

        public bool activeSelf => active;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; (object)t != null; t = t.parentT)
                    if (!t.go.active)
                        return false;
                return true;
            }
        }

        // Prefabs (Engine.Prefab) and everything under them are assets, outside the scene.
        internal bool InScene => !transform.root.go.asset;

        public void SetActive(bool value)
        {
            if (active == value)
                return;
            var was = InScene && activeInHierarchy;
            active = value;
            Engine.Changed(this, was);
        }

        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c.go = this;
            components.Add(c);
            var b = c as MonoBehaviour;
            if (b != null && InScene && activeInHierarchy)
                Engine.Activate(new List<MonoBehaviour> { b });
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T)
                    return (T)(object)c;
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            var all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            if (activeInHierarchy)
                Gather(this, list);
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; (object)t != null; t = t.parentT)
            {
                var c = t.go.GetComponent<T>();
                if (c != null)
                    return c;
            }
            return default(T);
        }

        static void Gather<T>(GameObject g, List<T> list)
        {
            foreach (var c in g.components)
                if (c is T)
                    list.Add((T)(object)c);
            foreach (var t in g.transform.children)
                if (t.go.active)
                    Gather(t.go, list);
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool on = true;

        public bool enabled
        {
            get { return on; }
            set
            {
                if (on == value)
                    return;
                on = value;
                var b = this as MonoBehaviour;
                if (b != null && b.awoken && !destroyed && go.activeInHierarchy)
                    Engine.Call(b, value ? "OnEnable" : "OnDisable", null);
            }
        }

        public bool isActiveAndEnabled => on && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal int generation;
        internal readonly Engine.Calls calls;

        public MonoBehaviour()
        {
            calls = Engine.CallsOf(GetType());
        }

        // Runs the routine to its first yield now; the frame loop goes on with it.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { routine = routine, owner = this, generation = generation };
            Engine.Start(c);
            return c;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Engine.Stop(this, routine);
        }
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal int generation, frame;
        internal double until;
        internal bool done;

        // Deactivating or destroying the owner stops it.
        internal bool Live => !done && generation == owner.generation && !owner.destroyed;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
