// Stand-in for Unity's renderers, materials, Camera, Animator and AudioListener: state only, nothing is drawn or played.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(Material source)
        {
            if ((object)source != null)
            {
                this.colors = new Dictionary<string, Color>(source.colors);
            }
        }

        public Color color
        {
            get { return this.GetColor("_Color"); }
            set { this.SetColor("_Color", value); }
        }

        public void SetColor(string name, Color value)
        {
            this.colors[name] = value;
        }

        public Color GetColor(string name)
        {
            Color value;
            return this.colors.TryGetValue(name, out value) ? value : Color.white;
        }
    }

    public class Renderer : Component
    {
        private Material current;
        [System.NonSerialized]
        private bool own;

        // The first read gives this renderer a copy of its own (an Instantiated renderer starts on the shared one).
        public Material material
        {
            get
            {
                if (!this.own)
                {
                    this.current = new Material(this.current);
                    this.own = true;
                }
                return this.current;
            }
        }

        public Material sharedMaterial
        {
            get { return this.current; }
            set
            {
                this.current = value;
                this.own = false;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Camera : Behaviour
    {
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetFloat(string name, float value)
        {
            this.floats[name] = value;
        }

        public float GetFloat(string name)
        {
            float value;
            // An unknown parameter gives 0 silently here. Unity also returns 0 but logs a warning
            // that the parameter does not exist.
            return this.floats.TryGetValue(name, out value) ? value : 0f;
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }
}
