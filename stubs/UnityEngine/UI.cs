// Stand-in for Unity's UI layout element (UnityEngine.UI) and the Sprite asset.
namespace UnityEngine.UI
{
    public class LayoutElement : MonoBehaviour
    {
        public float preferredHeight { get; set; }
    }
}

namespace UnityEngine
{
    public class Sprite : Object
    {
    }
}
