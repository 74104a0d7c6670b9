// Stand-in for TextMeshPro's UI text component: it keeps the text it is given.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text;
    }
}
