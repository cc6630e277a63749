// Stand-in of the Unity engine: the Input System (keyboard, mouse, state events), written from what the game's scripts call.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        OEM1, OEM2, OEM3, OEM4, OEM5, IMESelected,
        AltGr = RightAlt, LeftWindows = LeftMeta, RightWindows = RightMeta, LeftApple = LeftMeta, RightApple = RightMeta,
        LeftCommand = LeftMeta, RightCommand = RightMeta
    }

    public abstract class InputDevice
    {
        /// <summary>Start of a frame: the state seen last frame becomes the previous one.</summary>
        internal abstract void Kare();
        internal abstract void Uygula(object durum);
    }

    public class Keyboard : InputDevice
    {
        /// <summary>
        /// Always a live instance in this stub, whereas Unity's Keyboard.current is null when no
        /// keyboard device has been added.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();
        readonly KeyControl[] t = new KeyControl[(int)Key.IMESelected + 1];
        Keyboard() { for (int i = 0; i < t.Length; i++) t[i] = new KeyControl((Key)i); }

        public KeyControl this[Key k] => t[(int)k];
        public KeyControl aKey => t[(int)Key.A];
        public KeyControl dKey => t[(int)Key.D];
        public KeyControl eKey => t[(int)Key.E];
        public KeyControl fKey => t[(int)Key.F];
        public KeyControl jKey => t[(int)Key.J];
        public KeyControl qKey => t[(int)Key.Q];
        public KeyControl rKey => t[(int)Key.R];
        public KeyControl sKey => t[(int)Key.S];
        public KeyControl tKey => t[(int)Key.T];
        public KeyControl vKey => t[(int)Key.V];
        public KeyControl wKey => t[(int)Key.W];
        public KeyControl digit1Key => t[(int)Key.Digit1];
        public KeyControl digit2Key => t[(int)Key.Digit2];
        public KeyControl numpad1Key => t[(int)Key.Numpad1];
        public KeyControl numpad2Key => t[(int)Key.Numpad2];
        public KeyControl escapeKey => t[(int)Key.Escape];
        public KeyControl spaceKey => t[(int)Key.Space];
        public KeyControl leftShiftKey => t[(int)Key.LeftShift];
        public KeyControl leftCtrlKey => t[(int)Key.LeftCtrl];

        internal override void Kare() { foreach (var k in t) k.once = k.simdi; }
        internal override void Uygula(object d)
        {
            var s = (KeyboardState)d;
            for (int i = 1; i < t.Length; i++) t[i].simdi = s.Get((Key)i);
        }
    }

    public class Mouse : InputDevice
    {
        /// <summary>
        /// Always a live instance here, whereas Unity's Mouse.current is null when no mouse device
        /// exists; this stub also has no middle, forward or back button controls.
        /// </summary>
        public static Mouse current { get; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control delta { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();
        Mouse() { }

        internal override void Kare()
        {
            leftButton.once = leftButton.simdi; rightButton.once = rightButton.simdi;
            delta.d = Vector2.zero; scroll.d = Vector2.zero;
        }
        internal override void Uygula(object d)
        {
            var s = (MouseState)d;
            // Only the left and right bits are read, so other MouseButton bits set with WithButton
            // change nothing here, unlike Unity, which also updates its middle, forward and back
            // buttons.
            leftButton.simdi = (s.buttons & 1 << (int)MouseButton.Left) != 0;
            rightButton.simdi = (s.buttons & 1 << (int)MouseButton.Right) != 0;
            position.d = s.position;
            delta.d += s.delta; scroll.d += s.scroll; // several events in one frame add up, as in Unity
        }
    }

    public class InputSettings : Object
    {
        public enum BackgroundBehavior { ResetAndDisableNonBackgroundDevices, ResetAndDisableAllDevices, IgnoreFocus }
        /// <summary>
        /// Only stored: nothing in this stub reads it, while in Unity it decides what happens to
        /// devices when the application loses focus.
        /// </summary>
        public BackgroundBehavior backgroundBehavior { get; set; }
    }

    public static class InputSystem
    {
        static readonly List<(InputDevice a, object d)> kuyruk = new List<(InputDevice, object)>();
        static InputSystem() { Motor.KareBasi += Isle; }

        public static InputSettings settings { get; set; } = new InputSettings();

        /// <summary>Queues a device's whole new state; it is applied at the start of the next frame.</summary>
        public static void QueueStateEvent<TState>(InputDevice device, TState state, double time = -1) where TState : struct
        {
            // The time argument is never read here, while Unity uses it as the event's timestamp.
            if (device == null) throw new ArgumentNullException(nameof(device));
            if (!(device is Keyboard && state is KeyboardState || device is Mouse && state is MouseState))
                throw new ArgumentException(typeof(TState).Name + " is not a state of " + device.GetType().Name);
            lock (kuyruk) kuyruk.Add((device, state));
        }

        static void Isle()
        {
            (InputDevice a, object d)[] l;
            lock (kuyruk) { l = kuyruk.ToArray(); kuyruk.Clear(); }
            Keyboard.current.Kare(); Mouse.current.Kare();
            foreach (var e in l) e.a.Uygula(e.d);
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        internal bool simdi, once;
        internal ButtonControl() { }
        public bool isPressed => simdi;
        public bool wasPressedThisFrame => simdi && !once;
        public bool wasReleasedThisFrame => !simdi && once;
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(Key k) { keyCode = k; }
        public Key keyCode { get; }
    }

    public class Vector2Control
    {
        internal Vector2 d;
        internal Vector2Control() { }
        public Vector2 ReadValue() => d;
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public enum MouseButton { Left, Right, Middle, Forward, Back }

    /// <summary>The pressed keys of a keyboard; a state event replaces the keyboard's whole state.</summary>
    public struct KeyboardState
    {
        ulong b0, b1;
        public KeyboardState(params Key[] pressedKeys)
        {
            b0 = b1 = 0;
            if (pressedKeys != null) foreach (var k in pressedKeys) Set(k, true);
        }
        public void Set(Key key, bool state)
        {
            int i = (int)key;
            if (i <= 0 || i >= 128) throw new ArgumentOutOfRangeException(nameof(key));
            ulong m = 1UL << (i & 63);
            if (i < 64) b0 = state ? b0 | m : b0 & ~m; else b1 = state ? b1 | m : b1 & ~m;
        }
        public void Press(Key key) => Set(key, true);
        public void Release(Key key) => Set(key, false);
        public bool Get(Key key)
        {
            int i = (int)key;
            if (i <= 0 || i >= 128) return false;
            return ((i < 64 ? b0 : b1) >> (i & 63) & 1) != 0;
        }
    }

    /// <summary>Mouse buttons (bit per MouseButton), position, and the motion and scroll of the frame.</summary>
    public struct MouseState
    {
        public Vector2 position, delta, scroll;
        public ushort buttons;
        public MouseState WithButton(MouseButton button, bool state = true)
        {
            int m = 1 << (int)button;
            if (state) buttons |= (ushort)m; else buttons &= (ushort)~m;
            return this;
        }
    }
}
