// Stand-in for the advert network's SDK: while Serving it has every format ready; an advert shown
// plays for one frame and then closes (a rewarded video counts as watched). A test can turn
// Serving off.
using System;
using UnityEngine;

namespace Services
{
    public static class AdvertNetwork
    {
        static bool serving = true;
        static Player player;

        public static event Action<bool> ServingChanged;

        public static bool Serving
        {
            get => serving;
            set
            {
                serving = value;
                ServingChanged?.Invoke(value);
            }
        }

        public static void Show(string format, string placement, Action watched)
        {
            Debug.Log("advert: " + format + " " + placement);
            if (player == null)
            {
                player = new GameObject("AdvertNetwork").AddComponent<Player>();
            }
            player.closed += watched;
        }

        public static void ShowConsentForm()
        {
            Debug.Log("advert: consent form");
        }

        class Player : MonoBehaviour
        {
            public Action closed;

            void Update()
            {
                var action = closed;
                closed = null;
                action?.Invoke();
            }
        }
    }
}
