// Stand-in for the Unity engine's player loop (class Engine is the stand-in's own host API), Time and Debug.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// In this stub every frame lasts exactly frameTime, so Time.deltaTime outside the fixed
        /// step never varies, unlike Unity, which measures real frame time.
        /// </summary>
        public static float frameTime = 0.02f;
        public static readonly List<string> Log = new List<string>();
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static double now, fixedNow;
        internal static int frames;
        internal static bool inFixedStep;
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pending = new List<Object>();
        static readonly Dictionary<Type, Calls> calls = new Dictionary<Type, Calls>();
        static bool dirty;

        public static GameObject Prefab(string name)
        {
            var prefab = new GameObject(name);
            prefab.asset = true;
            return prefab;
        }

        public static void Frame()
        {
            Input.NextFrame();
            frames++;
            now += frameTime;
            var count = behaviours.Count;
            for (var i = 0; i < count; i++)
            {
                var b = behaviours[i];
                if (!b.started && !b.destroyed && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Call(b, "Start", null);
                }
            }
            // This catches up every fixed step that is due, however many there are. Unity caps the
            // steps of one frame through Time.maximumDeltaTime.
            while (fixedNow + Time.fixedDeltaTime <= now + 1e-6)
            {
                fixedNow += Time.fixedDeltaTime;
                inFixedStep = true;
                Pass(1);
                Physics.Simulate(Time.fixedDeltaTime);
                inFixedStep = false;
            }
            Pass(0);
            count = coroutines.Count;
            for (var i = 0; i < count; i++)
            {
                var c = coroutines[i];
                if (c.Live && frames > c.frame && now >= c.until - 1e-6)
                    Step(c);
            }
            DG.Tweening.DOTween.Step(Time.deltaTime);
            Pass(2);
            while (pending.Count > 0)
            {
                var o = pending[0];
                pending.RemoveAt(0);
                Kill(o);
            }
            if (dirty)
            {
                dirty = false;
                objects.RemoveAll(g => g.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
            }
            coroutines.RemoveAll(c => !c.Live);
        }

        public static void Run(float seconds)
        {
            var end = now + seconds;
            while (now < end - 1e-6)
                Frame();
        }

        public static void Pause(bool paused)
        {
            foreach (var b in behaviours.ToArray())
                if (!b.destroyed && b.isActiveAndEnabled)
                    Call(b, "OnApplicationPause", paused);
        }

        public static void Quit()
        {
            foreach (var b in behaviours.ToArray())
                if (!b.destroyed && b.gameObject.activeInHierarchy)
                    Call(b, "OnApplicationQuit", null);
        }

        public static void Reset()
        {
            foreach (var g in objects.ToArray())
                if (!g.destroyed && (object)g.transform.parent == null)
                    Kill(g);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pending.Clear();
            now = fixedNow = 0;
            frames = 0;
            frameTime = Time.fixedDeltaTime = 0.02f;
            Input.Release();
            Physics.gravity = new Vector3(0, -9.81f, 0);
            DG.Tweening.DOTween.KillAll();
            Log.Clear();
            PlayerPrefs.Reload();
        }

        // Sends a message (e.g. OnCollisionEnter) to the awoken behaviours of an object.
        internal static void Send(GameObject g, string message, object arg)
        {
            foreach (var c in g.components.ToArray())
            {
                var b = c as MonoBehaviour;
                if (b != null && b.awoken && !b.destroyed)
                    Call(b, message, arg);
            }
        }

        // Messages found by name on a type and its bases, private too; cached per type and name.
        internal sealed class Calls
        {
            readonly Type type;
            readonly Dictionary<string, MethodInfo> named = new Dictionary<string, MethodInfo>();
            internal readonly MethodInfo[] frame;

            internal Calls(Type type)
            {
                this.type = type;
                frame = new[] { Get("Update"), Get("FixedUpdate"), Get("LateUpdate") };
            }

            internal MethodInfo Get(string name)
            {
                MethodInfo found;
                if (named.TryGetValue(name, out found))
                    return found;
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (var t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    found = Array.Find(t.GetMethods(flags), m => m.Name == name && m.GetParameters().Length <= 1);
                return named[name] = found;
            }
        }

        internal static Calls CallsOf(Type type)
        {
            Calls c;
            if (!calls.TryGetValue(type, out c))
                calls[type] = c = new Calls(type);
            return c;
        }

        internal static void Call(MonoBehaviour b, string message, object arg)
        {
            var m = b.calls.Get(message);
            if (m != null)
                Invoke(b, m, arg);
        }

        // As in the engine, an exception in a message is logged and the frame goes on.
        static void Invoke(MonoBehaviour b, MethodInfo m, object arg)
        {
            try
            {
                m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, arg != null && m.GetParameters().Length == 1 ? new[] { arg } : null, null);
            }
            catch (Exception e)
            {
                Log.Add("error: " + e.GetType().Name + ": " + e.Message + " (" + b.GetType().Name + "." + m.Name + ")");
            }
        }

        static void Pass(int kind)
        {
            var count = behaviours.Count;
            for (var i = 0; i < count; i++)
            {
                var b = behaviours[i];
                var m = b.calls.frame[kind];
                if (m != null && b.started && !b.destroyed && b.isActiveAndEnabled)
                    Invoke(b, m, null);
            }
        }

        internal static void Step(Coroutine c)
        {
            var more = false;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Log.Add("error: " + e.GetType().Name + ": " + e.Message + " (coroutine of " + c.owner.GetType().Name + ")");
            }
            // Only WaitForSeconds delays a coroutine in this stub. Any other yielded value,
            // including a nested coroutine, WaitForEndOfFrame or WaitForFixedUpdate, resumes it on
            // the next frame after Update. Unity waits for the nested coroutine and times the
            // other two to the end of the frame and the fixed step.
            var wait = more ? c.routine.Current as WaitForSeconds : null;
            c.done |= !more;
            c.frame = frames;
            c.until = wait == null ? 0 : now + wait.seconds;
        }

        internal static void Start(Coroutine c)
        {
            coroutines.Add(c);
            Step(c);
        }

        internal static void Stop(MonoBehaviour owner, System.Collections.IEnumerator routine)
        {
            foreach (var c in coroutines)
                if (c.owner == owner && c.routine == routine)
                    c.done = true;
        }

        internal static void Destroy(Object o)
        {
            if ((object)o != null)
                pending.Add(o);
        }

        // The scene behaviours of the active part of a subtree (its root's own activeSelf is not looked at).
        static List<MonoBehaviour> Collect(GameObject g, List<MonoBehaviour> list)
        {
            foreach (var c in g.components)
            {
                var b = c as MonoBehaviour;
                if (b != null && !b.destroyed)
                    list.Add(b);
            }
            foreach (var child in g.transform.children)
                if (child.gameObject.active)
                    Collect(child.gameObject, list);
            return list;
        }

        // Called after an object's activeSelf or parent changed: Awake/OnEnable or OnDisable as needed.
        internal static void Changed(GameObject g, bool was)
        {
            var live = g.InScene && g.activeInHierarchy;
            if (live && !was)
                Activate(Collect(g, new List<MonoBehaviour>()));
            else if (was && !live)
                Deactivate(Collect(g, new List<MonoBehaviour>()));
        }

        // Awake on all that never woke, then OnEnable on the enabled ones.
        internal static void Activate(List<MonoBehaviour> list)
        {
            foreach (var b in list)
            {
                if (!b.awoken)
                {
                    b.awoken = true;
                    behaviours.Add(b);
                    Call(b, "Awake", null);
                }
            }
            foreach (var b in list)
                if (!b.destroyed && b.isActiveAndEnabled)
                    Call(b, "OnEnable", null);
        }

        internal static void Activate(GameObject g)
        {
            Activate(Collect(g, new List<MonoBehaviour>()));
        }

        // OnDisable, and the behaviours' coroutines stop.
        static void Deactivate(List<MonoBehaviour> list)
        {
            foreach (var b in list)
            {
                b.generation++;
                if (b.awoken && b.enabled)
                    Call(b, "OnDisable", null);
            }
        }

        static void Kill(Object o)
        {
            if (o.destroyed)
                return;
            dirty = true;
            var g = o as GameObject;
            if ((object)g == null)
            {
                // A single component: only a Rigidbody is destroyed alone, and it gets no messages.
                var c = (Component)o;
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                return;
            }
            var inScene = g.InScene;
            if (inScene && g.activeInHierarchy)
                Deactivate(Collect(g, new List<MonoBehaviour>()));
            Mark(g, inScene);
            var parent = g.transform.parent;
            if ((object)parent != null)
                parent.children.Remove(g.transform);
        }

        static void Mark(GameObject g, bool messages)
        {
            foreach (var c in g.components.ToArray())
            {
                var b = c as MonoBehaviour;
                if (messages && b != null && b.awoken)
                    Call(b, "OnDestroy", null);
                c.destroyed = true;
            }
            foreach (var child in g.transform.children.ToArray())
                Mark(child.gameObject, messages);
            g.destroyed = true;
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
        public static float deltaTime => Engine.inFixedStep ? fixedDeltaTime : Engine.frameTime;
        /// <summary>
        /// This returns the frame clock even inside FixedUpdate, whereas Unity's Time.time gives
        /// the fixed clock there.
        /// </summary>
        public static float time => (float)Engine.now;
    }

    public static class Debug
    {
        /// <summary>
        /// Messages go to Engine.Log as strings, not to a console, and only this one Debug method
        /// exists in this stub.
        /// </summary>
        public static void Log(object message) => Engine.Log.Add("" + message);
    }
}
