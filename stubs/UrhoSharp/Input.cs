// Stand-in for UrhoSharp: keyboard and mouse input. There is no device: a test or a try sets the
// state with the Set... methods, and EndFrame (called by Application.Run after each frame)
// clears what lasts one frame (presses, mouse movement, wheel).
using System.Collections.Generic;

namespace Urho
{
    /// <summary>
    /// Keyboard keys; letters, digits and the control characters carry their character code.
    /// </summary>
    public enum Key
    {
        /// <summary>Return.</summary>
        Return = 13, Esc = 27,
        /// <summary>Digit keys on the main keyboard.</summary>
        N0 = '0', N1, N2, N3, N4, N5, N6, N7, N8, N9,
        /// <summary>Letter keys.</summary>
        F = 'f', G, H, I, J, K, L, T = 't', U, Y = 'y',
        /// <summary>Function keys.</summary>
        F5 = 0x4000003E,
        /// <summary>Keypad digits.</summary>
        KP_1 = 0x40000059, KP_2, KP_3, KP_4, KP_5, KP_6, KP_7, KP_8, KP_9, KP_0,
        /// <summary>Modifier keys.</summary>
        LeftCtrl = 0x400000E0, LeftShift, LeftAlt
    }

    /// <summary>
    /// Mouse buttons.
    /// </summary>
    public enum MouseButton
    {
        /// <summary>Left button.</summary>
        Left = 1,
        /// <summary>Middle button.</summary>
        Middle = 2,
        /// <summary>Right button.</summary>
        Right = 4
    }

    /// <summary>
    /// Keyboard and mouse state, set through the Set... methods.
    /// </summary>
    public partial class Input
    {
        readonly HashSet<Key> keysDown = new HashSet<Key>();
        readonly HashSet<Key> keysPressed = new HashSet<Key>();
        readonly HashSet<MouseButton> buttonsDown = new HashSet<MouseButton>();

        /// <summary>Whether input is taken (kept, not acted on).</summary>
        public bool Enabled { get; set; }
        /// <summary>Horizontal mouse movement this frame in pixels.</summary>
        public int MouseMoveX { get; private set; }
        /// <summary>Vertical mouse movement this frame in pixels (down is positive).</summary>
        public int MouseMoveY { get; private set; }
        /// <summary>Mouse wheel movement this frame.</summary>
        public int MouseMoveWheel { get; private set; }

        /// <summary>True while the key is held down.</summary>
        public bool GetKeyDown(Key key) { return keysDown.Contains(key); }
        /// <summary>True in the frame in which the key went down.</summary>
        public bool GetKeyPress(Key key) { return keysPressed.Contains(key); }
        /// <summary>True while the mouse button is held down.</summary>
        public bool GetMouseButtonDown(MouseButton button) { return buttonsDown.Contains(button); }

        /// <summary>Holds a key down or lets it go; going down also counts as a press this frame.</summary>
        public void SetKeyDown(Key key, bool down)
        {
            if (down && keysDown.Add(key)) keysPressed.Add(key);
            if (!down) keysDown.Remove(key);
        }

        /// <summary>Holds a mouse button down or lets it go.</summary>
        public void SetMouseButtonDown(MouseButton button, bool down)
        {
            if (down) buttonsDown.Add(button);
            else buttonsDown.Remove(button);
        }

        /// <summary>Sets this frame's mouse movement in pixels.</summary>
        public void SetMouseMove(int x, int y)
        {
            MouseMoveX = x;
            MouseMoveY = y;
        }

        /// <summary>Sets this frame's mouse wheel movement.</summary>
        public void SetMouseWheel(int wheel)
        {
            MouseMoveWheel = wheel;
        }

        /// <summary>Clears what lasts one frame: presses, mouse movement and wheel.</summary>
        public void EndFrame()
        {
            keysPressed.Clear();
            MouseMoveX = 0;
            MouseMoveY = 0;
            MouseMoveWheel = 0;
        }
    }
}
