// Stand-in for InControl, the game's controller input: the active device's D-pad, bumpers and
// right stick. The host presses a control for the next frame, or holds the stick.
using UnityEngine;

namespace InControl
{
    public static class InputManager
    {
        public static InputDevice ActiveDevice { get; set; } = new InputDevice();
    }

    public class InputDevice
    {
        public InputControl DPadLeft { get; } = new InputControl();
        public InputControl DPadRight { get; } = new InputControl();
        public InputControl DPadDown { get; } = new InputControl();
        public InputControl LeftBumper { get; } = new InputControl();
        public InputControl RightBumper { get; } = new InputControl();
        public TwoAxisInputControl RightStick { get; } = new TwoAxisInputControl();
    }

    public class InputControl
    {
        private int _pressedFrame = -1;

        public bool IsPressed => _pressedFrame == Time.frameCount;
        public bool WasPressed => IsPressed;

        /// <summary>The host's press: down for the whole of the next frame.</summary>
        public void Press() => _pressedFrame = Time.frameCount + 1;
    }

    public class TwoAxisInputControl
    {
        public Vector2 Vector { get; set; }
    }
}
