// Stand-in for the device's haptic motor: each pulse asked for is written to the log, none while disabled.
using UnityEngine;

namespace DallaVo
{
    public static class HapticFeedback
    {
        public enum ImpactStyle
        {
            Light,
            Medium
        }

        public static bool enabled = true;

        public static void ImpactVibrate(ImpactStyle style)
        {
            if (enabled)
            {
                Debug.Log("haptic: impact " + style);
            }
        }

        public static void SelectionVibrate()
        {
            if (enabled)
            {
                Debug.Log("haptic: selection");
            }
        }
    }
}
