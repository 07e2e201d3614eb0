/*
 * Declares the user32.dll calls: screen size, the screen DC, and bringing a window to the front.
 */
using System;
using System.Runtime.InteropServices;

namespace DraroNia
{
    /// <summary>
    /// The user32.dll functions the program calls.
    /// </summary>
    internal static class User32dll
    {
        /// <summary>
        /// These are GetSystemMetrics indexes for the primary screen's pixel width and height.
        /// AdjustHdr uses them as the StretchBlt source size.
        /// </summary>
        internal const int SM_CXSCREEN = 0;
        internal const int SM_CYSCREEN = 1;

        /// <summary>
        /// Given IntPtr.Zero, this returns the whole screen's DC, which must be given back with
        /// ReleaseDC.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("user32.dll")]
        internal static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern int GetSystemMetrics(int nIndex);
    }
}
