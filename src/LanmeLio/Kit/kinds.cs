/*
 * Shared vocabulary for the UI kit: enums for button and chart styles, single-character icon
 * strings for the icon font named below, a numbered set of drawn marks, and the tones a displayed
 * value can carry. The comparison table uses Tone to mark each change as an improvement or a
 * decline.
 */
namespace LanmeLio.Kit
{
    /// <summary>
    /// Three button styles, numbered 0 to 2.
    /// </summary>
    internal enum ButtonKind
    {
        Primary = 0,
        Secondary = 1,
        Link = 2
    }

    /// <summary>
    /// Two ways to draw a series: as a line or as bars.
    /// </summary>
    internal enum ChartKind
    {
        Line = 0,
        Bars = 1
    }

    // Segoe MDL2 Assets code points.
    internal static class Glyphs
    {
        /// <summary>
        /// Each constant is a one-character string from the private-use area of the icon font, so
        /// it only renders as an icon when that font is applied.
        /// </summary>
        public const string Refresh = "\uE72C";
        public const string Play = "\uE768";
        public const string Stop = "\uE71A";
        public const string Globe = "\uE774";
        public const string More = "\uE712";
        public const string Save = "\uE74E";
        public const string Share = "\uE72D";
        public const string Copy = "\uE8C8";
        public const string Open = "\uE8E5";
        public const string Computer = "\uE7F8";
        public const string Battery = "\uE850";
        public const string Keyboard = "\uE765";
        public const string Camera = "\uE714";
        public const string Microphone = "\uE720";
        public const string Speaker = "\uE767";
        public const string Display = "\uE7F4";
        public const string Wifi = "\uE701";
        public const string Bluetooth = "\uE702";
        public const string Usb = "\uE88E";
        public const string HardDrive = "\uEDA2";
        public const string Memory = "\uE964";
        public const string Processor = "\uE950";
        public const string Settings = "\uE713";
        public const string Shield = "\uEA18";
        public const string Warning = "\uE7BA";
        public const string Info = "\uE946";
        public const string CheckMark = "\uE73E";
        public const string Cancel = "\uE711";
        public const string Cart = "\uE7BF";
        public const string Link = "\uE71B";
        public const string Plug = "\uE83E";
        public const string Lightning = "\uE945";
        public const string Fan = "\uE9CA";
        public const string Temperature = "\uE9CA";
        public const string Chart = "\uE9D2";
        public const string Clock = "\uE823";
        public const string Mouse = "\uE962";
        public const string Touchpad = "\uEFA5";
        public const string Upload = "\uE898";
        public const string Download = "\uE896";
        public const string Help = "\uE897";
        public const string Star = "\uE734";
    }

    /// <summary>
    /// Values run from 0 to 29 with no gaps, so they can be used as indexes into a 30-entry table
    /// or stored as plain integers.
    /// </summary>
    internal enum MarkGlyph
    {
        Bolt = 0,
        Magnifier = 1,
        ArrowUp = 2,
        Disk = 3,
        Plug = 4,
        Thermo = 5,
        Usb = 6,
        Wifi = 7,
        Display = 8,
        Info = 9,
        Gauge = 10,
        Pie = 11,
        Chip = 12,
        Alert = 13,
        Keys = 14,
        Scan = 15,
        Bell = 16,
        Pulse = 17,
        Moon = 18,
        Calibrate = 19,
        BatteryCheck = 20,
        Fleet = 21,
        Clock = 22,
        Stopwatch = 23,
        BtBattery = 24,
        Swap = 25,
        Hourglass = 26,
        NoBattery = 27,
        Stylus = 28,
        Leaf = 29
    }

    /// <summary>
    /// Neutral is 0, the default, so a CompareRow whose tone is never set reads as neutral.
    /// Comparison.Add sets Good or Warn only when the change is at least its threshold, and the
    /// direction matches or fails to match higherIsBetter.
    /// </summary>
    internal enum Tone
    {
        Neutral = 0,
        Good = 1,
        Warn = 2,
        Bad = 3,
        Info = 4,
        Teal = 5
    }
}
