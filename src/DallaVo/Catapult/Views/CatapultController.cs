/*
 * Drives the catapult from InputManager's static events, subscribed in OnEnable and removed in
 * OnDisable. A tap down loads a new projectile under projectileTransform. The drag direction turns
 * the catapult, and the drag amount sets power, guide length and arm angle. A tap up fires the
 * projectile if the power is high enough and destroys it otherwise. CameraManager's switch event
 * supplies the camera whose rotation the aim adds.
 */
using DG.Tweening;
using DallaVo.Catapult.Managers;
using UnityEngine;

namespace DallaVo.Catapult.Views
{
    public class CatapultController : MonoBehaviour
    {
        [SerializeField] private Vector3 minimumArmExtension;
        [SerializeField] private Vector3 maximumArmExtension;
        [SerializeField] private float yawDegreeLimit;
        [SerializeField] private float guideScaleMin = 0.01f;
        [SerializeField] private float guideScaleMax = 50f;
        [SerializeField] private float minimumPower;
        [SerializeField] private float maximumPower;
        [SerializeField] private float currentPower;
        [SerializeField] private GameObject projectilePrefab;
        [SerializeField] private Transform catapultArm;
        [SerializeField] private Transform projectileTransform;
        [SerializeField] private Projectile loadedProjectile;
        [SerializeField] private Transform guide;
        private Camera currentCamera;

        private void OnEnable()
        {
              InputManager.OnTapDown += HandleTapDown;
              InputManager.OnJoystickInput += HandleJoystickInput;
              InputManager.OnDragDirection += HandleDragDirection;
              InputManager.OnJoystickDragAmount += HandleJoystickDragAmount;
              InputManager.OnTapUp += HandleTapUp;
              CameraManager.OnCameraSwitch += HandleCameraSwitch;
        }

        private void HandleCameraSwitch(Camera camera)
        {
            SetCurrentCamera(camera);
        }

        private void HandleJoystickDragAmount(float amount)
        {
            SetCatapultPower(amount);
        }

        private void HandleDragDirection(Vector2 direction)
        {
            SetCatapultDirection(direction);
        }

        private void HandleTapUp()
        {
            ReleaseCatapult();
        }

        private void HandleTapDown(Vector2 position)
        {
            LoadCatapult();
        }

        private void HandleJoystickInput(Vector2 input)
        {
        }

        private void OnDisable()
        {
              InputManager.OnTapDown -= HandleTapDown;
              InputManager.OnJoystickInput -= HandleJoystickInput;
              InputManager.OnDragDirection -= HandleDragDirection;
              InputManager.OnJoystickDragAmount -= HandleJoystickDragAmount;
              InputManager.OnTapUp -= HandleTapUp;
              CameraManager.OnCameraSwitch -= HandleCameraSwitch;
        }

        private void SetCatapultDirection(Vector2 dir)
        {
            // The direction is negated, so the catapult faces away from the drag like a
            // pulled-back sling: dragging up the screen, (0, 1), looks along -z.
            var rot = Quaternion.LookRotation(new Vector3(-dir.x, 0f, -dir.y), Vector3.up);
            // This adds the raw quaternion y component, so the aim turns with the camera. It needs
            // currentCamera set by a camera switch before the first drag, or it throws.
            rot.y += currentCamera.transform.rotation.y;
            transform.rotation = rot;
        }

        private void SetCatapultPower(float y)
        {
            // Mathf.Lerp clamps its factor to 0..1, so amounts above 1 give maximumPower; with a
            // minimum of 10000 and a maximum of 50000, an amount of 0.5 gives 30000.
            var power = Mathf.Lerp(minimumPower, maximumPower, Mathf.Abs(y));
            UpdateGuide(y);
            currentPower = power;
            SetCatapultArmRotation(y);
        }

        private void UpdateGuide(float y)
        {
            // The guide stretches along z only, from guideScaleMin with no drag to guideScaleMax
            // at a full one.
            var zScale = Mathf.Lerp(guideScaleMin, guideScaleMax, y);
            guide.localScale = new Vector3(1, 1, zScale);
        }

        private void SetCatapultArmRotation(float y)
        {
            catapultArm.localEulerAngles = Vector3.Lerp(minimumArmExtension, maximumArmExtension, Mathf.Abs(y));
        }

        private void SetCataupultRotation(float x)
        {
            // The Lerp runs from +yawDegreeLimit to -yawDegreeLimit, so a remapped 0 gives the
            // positive limit and 1 the negative one.
            var degree = MathTools.Remap(x, -1f, 1f, 0f, 1f);
            var pitch = Mathf.Lerp(yawDegreeLimit, -yawDegreeLimit, degree);
            transform.localEulerAngles = transform.up * pitch;
        }

        private void ResetCataupult()
        {
            // A power of zero puts currentPower at minimumPower, the guide at its shortest and the
            // arm at minimumArmExtension.
            SetCatapultPower(0f);
        }

        private void LoadCatapult()
        {
            var projectile = Instantiate(projectilePrefab, projectileTransform);
            loadedProjectile = projectile.GetComponent<Projectile>();
        }

        private void ReleaseCatapult()
        {
            // With the example range of 10000 to 50000, the drag amount must exceed 0.375 to fire;
            // weaker pulls discard the projectile.
            if (currentPower > 25000f)
            {
                // The arm snaps back over 0.05 seconds, and the callback reads loadedProjectile
                // and currentPower when the tween ends, not when it starts.
                catapultArm.DOLocalRotate(minimumArmExtension, 0.05f, RotateMode.Fast)
                    .SetEase(Ease.InOutSine)
                    .OnComplete(() =>
                    {
                        HapticFeedback.ImpactVibrate(HapticFeedback.ImpactStyle.Medium);
                        // Release must run before ResetCataupult, which drops currentPower to
                        // minimumPower.
                        loadedProjectile.Release(currentPower);
                        ResetCataupult();
                    });
                return;
            }
            
            ResetCataupult();
            Destroy(loadedProjectile.gameObject);
        }

        private void SetCurrentCamera(Camera camera)
        {
            this.currentCamera = camera;
        }
    }
}
