/*
 * Turns the first touch, or the left mouse button when no touch exists, into static events for
 * other components. Each frame, Update routes the input phase to the down, moved or up handlers
 * and then works out a per-frame velocity. Moves are measured from the tap's start into a drag
 * direction and a joystick vector clamped per axis. While a tap is held, a coroutine repeats light
 * haptic pulses until release.
 */
using System.Collections;
using UnityEngine;

namespace DallaVo.Catapult.Managers
{
    public class InputManager : MonoBehaviour
    {
        public delegate void TapDownAction(Vector2 position);

        public delegate void TapUpAction();

        public delegate void TouchMovedAction(Vector2 position);

        public delegate void UpdatedTouchVelocityAction(Vector2 velocity);

        public delegate void JoystickValueAction(Vector2 input);

        public delegate void JoystickUIUpdateAction(Vector2 position);

        public delegate void DragValueAction(float amount);

        public delegate void DragDirectionAction(Vector2 direction);
        
        public enum InputState
        {
            Start,
            Game
        }

        public InputState inputState { get; private set; }

        public static event DragDirectionAction OnDragDirection;
        public static event DragValueAction OnDrag;
        public static event DragValueAction OnJoystickDragAmount;
        public static event TapDownAction OnTapDown;
        public static event JoystickValueAction OnJoystickInput;
        public static event JoystickUIUpdateAction OnJoystickUIUpdate;
        public static event TouchMovedAction OnTouchMoved;
        public static event TapUpAction OnTapUp;
        public static event UpdatedTouchVelocityAction OnTouchVelocityUpdate;

        /// <summary>
        /// Drag distance in screen pixels at which each joystick axis saturates; with the default
        /// of 1, any one-pixel move maxes out that axis.
        /// </summary>
        [SerializeField] private float joystickLength = 1f;
        [SerializeField] private float deadZone = 0.1f;
        [SerializeField] private Vector2 tapStartPosition;
        [SerializeField] public Vector2 joystickVector;
        [SerializeField] private Vector2 touchVelocity = Vector2.zero;

        private Vector2 lastTouchPosition = Vector2.zero;

        private IEnumerator hapticRoutine;
        /// <summary>
        /// Last-frame and current positions for the parameterless CalculateVelocity; tap down sets
        /// both to the tap point, so a new tap reports no jump.
        /// </summary>
        private Vector2 startVelocityPos;
        private Vector2 currentVelocityPos;

        private void Start()
        {
        }

        private void Update()
        {
            // Input handling updates currentVelocityPos before CalculateVelocity reads it, so the
            // velocity reflects this frame's move.
            DetectTouchInput();
            CalculateVelocity();
        }

        private void SwitchInputState(InputState state)
        {
            inputState = state;
            switch (inputState)
            {
                case InputState.Start:
                    break;
                case InputState.Game:
                    break;
                default:
                    break;
            }
        }

        private void DetectTouchInput()
        {
            // The first touch wins, and the mouse is ignored in any frame that has a touch.
            if (Input.touchCount > 0)
            {
                var touch = Input.GetTouch(0);
                SwitchTouchState(touch.position, touch.phase);
                return;
            }

            if (Input.touchCount != 0) return;

            // On the press frame both GetMouseButtonDown and GetMouseButton are true, so a mouse
            // tap sends Began and then Moved in one frame; on release only Ended runs.
            if (Input.GetMouseButtonDown(0)) SwitchTouchState(new Vector2(Input.mousePosition.x, Input.mousePosition.y), TouchPhase.Began);
            if (Input.GetMouseButton(0)) SwitchTouchState(new Vector2(Input.mousePosition.x, Input.mousePosition.y), TouchPhase.Moved);
            if (Input.GetMouseButtonUp(0)) SwitchTouchState(new Vector2(Input.mousePosition.x, Input.mousePosition.y), TouchPhase.Ended);
        }

        private void SwitchTouchState(Vector2 position, TouchPhase touchPhase)
        {
            switch (touchPhase)
            {
                case TouchPhase.Began:
                    TouchInputDown(position);
                    break;
                case TouchPhase.Moved:
                    TouchInputMoved(position);
                    break;
                // A finger held still is treated as moving, so drag and joystick events keep
                // firing on every frame of the hold.
                case TouchPhase.Stationary:
                    TouchInputMoved(position);
                    break;
                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    TouchInputUp();
                    break;
            }
        }

        private void TouchInputDown(Vector2 position)
        {
            OnTapDown?.Invoke(position);

            startVelocityPos = position;
            currentVelocityPos = position;
            tapStartPosition = position;
            lastTouchPosition = position;
            SetHapticRoutine();
        }


        private void TouchInputMoved(Vector2 position)
        {
          OnTouchMoved?.Invoke(position);
          
          // Measured from the tap's start, not from the previous frame; a drag back onto the start
          // point gives a zero vector, whose normalized form is zero.
          var outputVector = position - tapStartPosition;
          var direction = outputVector.normalized;
          OnDragDirection?.Invoke(direction);

          currentVelocityPos = position;

          // Example with joystickLength 1: a drag of (120, -3) pixels clamps to (1, -1) before the
          // remap to the -1..1 joystick range.
          var xMagnitude = Mathf.Clamp(outputVector.x, -joystickLength, joystickLength);
          var yMagnitude = Mathf.Clamp(outputVector.y, -joystickLength, joystickLength);

          var xValue = MathTools.Remap(xMagnitude, -joystickLength, joystickLength, -1, 1);
          var yValue = MathTools.Remap(yMagnitude, -joystickLength, joystickLength, -1, 1);

          Vector2 vec = new Vector2(xValue, yValue);
    
          TouchJoystick(vec);
        }

        private void CalculateVelocity(Vector2 currentPosition)
        {
            touchVelocity = (currentPosition - lastTouchPosition) / Time.deltaTime;
            lastTouchPosition = currentPosition;
            OnTouchVelocityUpdate?.Invoke(touchVelocity);
        }

        private void CalculateVelocity()
        {
            // Pixels moved since the last frame divided by the frame time: 10 pixels in a 0.02 s
            // frame gives 500 pixels per second, and with no move the next frame reports zero.
            touchVelocity = (currentVelocityPos - startVelocityPos) / Time.deltaTime;
            startVelocityPos = currentVelocityPos;
            OnTouchVelocityUpdate?.Invoke(touchVelocity);
        }

        private void TouchJoystick(Vector2 input)
        {
            OnJoystickInput?.Invoke(input);
            OnJoystickDragAmount?.Invoke(input.magnitude);
            joystickVector = input;
        }

        private void UpdateJoystickUI(Vector2 position)
        {
            OnJoystickUIUpdate?.Invoke(position);
        }

        private void TouchInputUp()
        {
            OnTapUp?.Invoke();
            // Clearing joystickVector means the first haptic wait of the next tap starts from a
            // zero vector.
            tapStartPosition = Vector2.zero;
            joystickVector = Vector2.zero;
            EndHapticRoutine();
        }

        private void SetHapticRoutine()
        {
            EndHapticRoutine();
            hapticRoutine = HapticRoutine();
            StartCoroutine(hapticRoutine);
        }

        private void EndHapticRoutine()
        {
            if (hapticRoutine != null)
            {
                StopCoroutine(hapticRoutine);
                hapticRoutine = null;
            }
        }

        private IEnumerator HapticRoutine()
        {
            // normalized has length 1 for any non-zero vector and 0 for zero, so the wait takes
            // only two values: the remap of 0 when the stick is centred and the remap of 1
            // otherwise.
            var time = MathTools.Remap(joystickVector.normalized.magnitude, 0f, 1f, 0.8f, 0.2f);
            yield return new WaitForSeconds(time);
            HapticFeedback.ImpactVibrate(HapticFeedback.ImpactStyle.Light);
            SetHapticRoutine();
        }
    }
}
