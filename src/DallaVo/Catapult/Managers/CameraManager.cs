/*
 * Keeps one of two cameras enabled and reports the active one through the static OnCameraSwitch
 * event, once at Start and again on each TogglePerspectiveCamera call, which enables cameraTwo
 * when passed true and cameraOne otherwise.
 */
using UnityEngine;

namespace DallaVo.Catapult.Managers
{
    public class CameraManager : MonoBehaviour
    {
        public delegate void CameraAction(Camera camera);
        
        public static event CameraAction OnCameraSwitch;

        [SerializeField] private Camera cameraOne;
        [SerializeField] private Camera cameraTwo;

        private void Start()
        {
            GetCurrentCamera();
        }

        private void GetCurrentCamera()
        {
            if (OnCameraSwitch == null) return;
            
                // cameraTwo is reported whenever cameraOne is disabled, even if cameraTwo is
                // disabled too.
                if (cameraOne.enabled)
                    OnCameraSwitch.Invoke(cameraOne);
                else
                    OnCameraSwitch.Invoke(cameraTwo);
        }

        public void TogglePerspectiveCamera(bool on)
        {
            cameraTwo.enabled = on;
            cameraOne.enabled = !on;

            if (OnCameraSwitch == null) return;
            
            if (on)
                OnCameraSwitch.Invoke(cameraTwo);
            else
                OnCameraSwitch.Invoke(cameraOne);
        }
    }
}
