using System;
using System.Runtime.InteropServices;

namespace AntiLogger.Helper
{
    /// <summary>The user32 structures that turn on the blur behind a window.</summary>
    public static class BlurSettings
    {
        internal enum AccentState
        {
            ACCENT_ENABLE_BLURBEHIND = 3
        }

        /// <summary>
        /// Sequential layout keeps the fields in the order user32 reads them. Reordering, adding or
        /// resizing a field shifts every later field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct AccentPolicy
        {
            public AccentState AccentState;
            public int AccentFlags;
            public int GradientColor;
            public int AnimationId;
        }

        internal enum WindowCompositionAttribute
        {
            WCA_ACCENT_POLICY = 19
        }

        /// <summary>
        /// Data points at an AccentPolicy and SizeOfData holds that struct's size in bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct WindowCompositionAttributeData
        {
            public WindowCompositionAttribute Attribute;
            public IntPtr Data;
            public int SizeOfData;
        }
    }
}
