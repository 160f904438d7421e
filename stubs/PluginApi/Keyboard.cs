// Stand-in for the Zalbevan software's plug-in API (the host): keyboard shortcuts it sends to the
// client application. Only the members the After Effects plug-in calls.
namespace Zalbevan
{
    using System;

    [Flags]
    public enum ModifierKey
    {
        None = 0,
        Control = 1,
        Alt = 2,
        Shift = 4,
    }

    public enum VirtualKeyCode
    {
        Tilde = 1, Comma, Delete, Down, End, Enter, Escape, Home, Insert, Left, Right, Up, Minus, PageDown, PageUp,
        NumLock, Pause, Period, PrintScreen, Alt, Control, Shift, Multiply, Subtract, Decimal, Add, ScrollLock,
        SemiColon, QuestionMark, Space, Tab, Quote, Apostrophe, BracketLeft, BracketRight, BackSlash, Backspace,
        NumPad0, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9, NumPadA, NumPadD,
        NumPadDivide, NumPadNumLock, NumPadSubtract, NumPadMultiply, NumPadDecimal, NumPadAdd,
    }

    /// <summary>
    /// A key the host can press; the plug-in only checks that one could be made.
    /// </summary>
    public class KeyboardKey
    {
        public KeyboardKey(VirtualKeyCode virtualKeyCode, ModifierKey modifierKey)
        {
        }
    }

    public class KeyboardShortcut
    {
        private readonly String key;

        private readonly ModifierKey modifierKey;

        public KeyboardShortcut(VirtualKeyCode virtualKeyCode, ModifierKey modifierKey)
        {
            this.key = virtualKeyCode.ToString();
            this.modifierKey = modifierKey;
        }

        public KeyboardShortcut(Char character, ModifierKey modifierKey)
        {
            this.key = character.ToString();
            this.modifierKey = modifierKey;
        }

        /// <summary>
        /// The keys as they would be pressed, modifiers first: "Control+Shift+PageUp".
        /// </summary>
        public override String ToString()
        {
            var text = "";
            foreach (var modifier in new[] { ModifierKey.Control, ModifierKey.Alt, ModifierKey.Shift })
            {
                if (this.modifierKey.HasFlag(modifier))
                {
                    text += modifier + "+";
                }
            }

            return text + this.key;
        }
    }
}
