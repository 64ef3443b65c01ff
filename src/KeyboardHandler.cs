using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework.Input;

/// <summary>
/// The keyboard: which keys are down, the modifiers, and the events of keys going down. A key
/// held down repeats, as a typed key does: OnKeyPressed comes again for it, and KeyRepeated with
/// it, every RepeatInterval after RepeatDelay.
/// </summary>
internal static class KeyboardHandler
{
    internal delegate void KeyEventHandler(object sender, Keys key);

    /// <summary>
    /// first is true when the key has just gone down, false when it repeats.
    /// </summary>
    internal delegate void KeyPressHandler(object sender, Keys key, bool first);

    /// <summary>
    /// An event that takes handlers of both shapes. A KeyEventHandler hears only first presses; a
    /// KeyPressHandler hears repeats too. Handlers run in the order they were added.
    /// </summary>
    internal sealed class KeyEvent
    {
        private readonly List<Delegate> handlers = new List<Delegate>();

        public static KeyEvent operator +(KeyEvent e, KeyEventHandler handler)
        {
            return e.Add(handler);
        }

        public static KeyEvent operator +(KeyEvent e, KeyPressHandler handler)
        {
            return e.Add(handler);
        }

        public static KeyEvent operator -(KeyEvent e, KeyEventHandler handler)
        {
            return e.Remove(handler);
        }

        public static KeyEvent operator -(KeyEvent e, KeyPressHandler handler)
        {
            return e.Remove(handler);
        }

        private KeyEvent Add(Delegate handler)
        {
            if (handler != null)
                handlers.Add(handler);
            return this;
        }

        private KeyEvent Remove(Delegate handler)
        {
            int index = handlers.LastIndexOf(handler);
            if (index >= 0)
                handlers.RemoveAt(index);
            return this;
        }

        internal void Raise(Keys key, bool first)
        {
            foreach (Delegate handler in handlers.ToArray())
            {
                KeyPressHandler press = handler as KeyPressHandler;
                if (press != null)
                    press(null, key, first);
                else if (first)
                    ((KeyEventHandler)handler)(null, key);
            }
        }
    }

    private const int RepeatDelay = 400;
    private const int RepeatInterval = 40;

    internal static KeyEvent OnKeyPressed = new KeyEvent();

    /// <summary>
    /// Raised only for the repeats of a held key.
    /// </summary>
    internal static KeyEvent KeyRepeated = new KeyEvent();

    private static KeyboardState current;
    private static KeyboardState last;
    private static Keys repeatKey;
    private static long nextRepeat;
    private static readonly Stopwatch clock = Stopwatch.StartNew();

    internal static bool ControlPressed
    {
        get { return IsKeyDown(Keys.LeftControl) || IsKeyDown(Keys.RightControl); }
    }

    internal static bool ShiftPressed
    {
        get { return IsKeyDown(Keys.LeftShift) || IsKeyDown(Keys.RightShift); }
    }

    internal static bool AltPressed
    {
        get { return IsKeyDown(Keys.LeftAlt) || IsKeyDown(Keys.RightAlt); }
    }

    internal static bool IsModifierHeld
    {
        get { return ControlPressed || ShiftPressed || AltPressed; }
    }

    internal static bool IsKeyDown(Keys key)
    {
        return current.IsKeyDown(key);
    }

    /// <summary>
    /// Whether the key was down in the frame before this one.
    /// </summary>
    internal static bool WasKeyDown(Keys key)
    {
        return last.IsKeyDown(key);
    }

    /// <summary>
    /// Reads the keyboard and raises the key events; InputManager.Update calls it every frame.
    /// </summary>
    internal static void Update()
    {
        last = current;
        current = Keyboard.GetState();
        long now = clock.ElapsedMilliseconds;

        foreach (Keys key in current.GetPressedKeys())
        {
            if (last.IsKeyDown(key))
                continue;
            if (!IsModifier(key))
            {
                repeatKey = key;
                nextRepeat = now + RepeatDelay;
            }
            // An open dialog takes a key first, then the chat and its box; a key one of them
            // handles goes no further.
            if (GameHost.ActiveDialog != null && GameHost.ActiveDialog.OnKeyDown(key))
                continue;
            if (ChatTakes(key))
                continue;
            OnKeyPressed.Raise(key, true);
        }
        foreach (Keys key in last.GetPressedKeys())
        {
            if (!current.IsKeyDown(key))
                ChatComponent.HandleKeyPress(null, key, false);
        }

        if (repeatKey == Keys.None)
            return;
        if (!current.IsKeyDown(repeatKey))
        {
            repeatKey = Keys.None;
            return;
        }
        if (now >= nextRepeat)
        {
            nextRepeat = now + RepeatInterval;
            if (ChatTakes(repeatKey))
                return;
            OnKeyPressed.Raise(repeatKey, false);
            KeyRepeated.Raise(repeatKey, false);
        }
    }

    /// <summary>
    /// The chat takes a key it handles, and while its box is open a key that types into it.
    /// </summary>
    private static bool ChatTakes(Keys key)
    {
        return ChatComponent.HandleKeyPress(null, key, true) || InputState.TypeIntoChatBox(key);
    }

    private static bool IsModifier(Keys key)
    {
        switch (key)
        {
            case Keys.LeftShift:
            case Keys.RightShift:
            case Keys.LeftControl:
            case Keys.RightControl:
            case Keys.LeftAlt:
            case Keys.RightAlt:
                return true;
            default:
                return false;
        }
    }
}
