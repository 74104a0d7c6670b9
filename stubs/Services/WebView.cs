// Stand-in for the in-app web view plug-in: it writes what it was asked to open to the log.
using UnityEngine;

namespace DallaVo
{
    public static class WebView
    {
        public enum Orientation
        {
            Unspecified
        }

        public static void OpenWebView(string url, string title, string closeText, bool showToolbar, bool allowZoom, Orientation orientation)
        {
            Debug.Log("web view: " + title + " " + url + " [" + closeText + "]");
        }
    }
}
