using UnityEngine;

namespace DallaVo.Catapult.Managers
{
    public class EnvironmentManager : MonoBehaviour
    {
        // The global gravity before any scene strengthened it.
        private static readonly Vector3 defaultGravity = Physics.gravity;

        private void Awake()
        {
            // Sets the global gravity to five times its default, which affects every scene loaded
            // afterwards. Each Awake sets the same value, so loading the scene again does not
            // strengthen it further.
            Physics.gravity = defaultGravity * 5f;
        }
    }
}
