using UnityEngine;

namespace DallaVo.Catapult.Managers
{
    public class EnvironmentManager : MonoBehaviour
    {
        private void Awake()
        {
            // Multiplies the global gravity, which affects every scene loaded afterwards. Each
            // Awake multiplies it again.
            Physics.gravity *= 5f;
        }
    }
}
