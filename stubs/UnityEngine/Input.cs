// Stand-in for the Unity engine's Input (touches and the mouse), fed by the host through SetMouse and SetTouches.
namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        static Touch[] fed = new Touch[0];
        static bool fresh, held, pressed, released, down, up;
        static Vector2 mouse;

        public static int touchCount => fed.Length;
        public static Touch GetTouch(int index) => fed[index];
        public static Vector3 mousePosition => mouse;
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;

        // Stand-in only: a press or release between two frames shows as Down or Up during the next frame.
        public static void SetMouse(Vector2 position, bool held)
        {
            mouse = position;
            pressed |= held && !Input.held;
            released |= !held && Input.held;
            Input.held = held;
        }

        // Stand-in only: after the frame that sees them, Began and Moved touches turn Stationary, Ended ones go.
        public static void SetTouches(params Touch[] touches)
        {
            fed = touches;
            fresh = true;
        }

        internal static void NextFrame()
        {
            down = pressed;
            up = released;
            pressed = released = false;
            if (!fresh)
            {
                fed = System.Array.FindAll(fed, t => t.phase != TouchPhase.Ended);
                for (var i = 0; i < fed.Length; i++)
                    fed[i].phase = TouchPhase.Stationary;
            }
            fresh = false;
        }

        internal static void Release()
        {
            fed = new Touch[0];
            fresh = held = pressed = released = down = up = false;
            mouse = Vector2.zero;
        }
    }
}
