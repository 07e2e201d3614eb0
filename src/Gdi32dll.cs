/*
 * Declares the gdi32.dll calls the program needs, along with the RAMP and BITMAPINFOHEADER structs
 * they use. In AdjustHdr, one memory DC and one 64 by 36 bitmap are created once and deleted
 * together at the end. On each tick the bitmap is selected into that DC, the screen is stretched
 * into it, it is deselected, and GetDIBits reads its pixels. Ramps from AdjustHdr and FileAccess
 * are passed to SetDeviceGammaRamp.
 */
using System;
using System.Runtime.InteropServices;

namespace DraroNia
{
    /// <summary>
    /// The gdi32.dll functions the program calls.
    /// </summary>
    internal static class Gdi32dll
    {
        /// <summary>
        /// This StretchBlt mode averages the source pixels that fall on each target pixel, so the
        /// small sample reflects the whole screen rather than single rows and columns.
        /// </summary>
        internal const int HALFTONE = 4;
        internal const int SRCCOPY = 0x00CC0020;
        internal const uint DIB_RGB_COLORS = 0;

        /// <summary>
        /// A display gamma ramp: 256 16-bit entries for each channel.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct RAMP
        {
            /// <summary>
            /// ByValArray with SizeConst 256 marshals each channel inline as 256 words, giving the
            /// three contiguous tables the gamma-ramp calls expect. A default RAMP leaves the
            /// arrays null, so ramps are built with the constructor.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public UInt16[] Red;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public UInt16[] Green;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public UInt16[] Blue;

            /// <summary>
            /// Allocates the three channels; the argument is not used.
            /// </summary>
            public RAMP(int unused)
            {
                Red = new UInt16[256];
                Green = new UInt16[256];
                Blue = new UInt16[256];
            }
        }

        /// <summary>
        /// The sequential layout makes 40 bytes, matching the biSize that AdjustHdr sets. A
        /// positive biHeight means bottom-up rows, which does not matter for a mean.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct BITMAPINFOHEADER
        {
            public uint biSize;
            public int biWidth;
            public int biHeight;
            public ushort biPlanes;
            public ushort biBitCount;
            /// <summary>
            /// Zero here is BI_RGB, uncompressed, which is what lets GetDIBits run without a colour
            /// table.
            /// </summary>
            public uint biCompression;
            public uint biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public uint biClrUsed;
            public uint biClrImportant;
        }

        [DllImport("gdi32.dll")]
        internal static extern bool GetDeviceGammaRamp(IntPtr hdc, ref RAMP lpRamp);

        /// <summary>
        /// The ramp is passed by ref, so the struct and its three inline arrays are marshalled as
        /// one block.
        /// </summary>
        [DllImport("gdi32.dll")]
        internal static extern bool SetDeviceGammaRamp(IntPtr hdc, ref RAMP lpRamp);

        [DllImport("gdi32.dll")]
        internal static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        internal static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int cx, int cy);

        [DllImport("gdi32.dll")]
        internal static extern IntPtr SelectObject(IntPtr hdc, IntPtr h);

        [DllImport("gdi32.dll")]
        internal static extern int SetStretchBltMode(IntPtr hdc, int mode);

        [DllImport("gdi32.dll")]
        internal static extern bool StretchBlt(IntPtr hdcDest, int xDest, int yDest, int wDest, int hDest,
            IntPtr hdcSrc, int xSrc, int ySrc, int wSrc, int hSrc, int rop);

        /// <summary>
        /// For 32 bits a pixel without compression there is no colour table, so the header alone
        /// stands for the BITMAPINFO.
        /// </summary>
        [DllImport("gdi32.dll")]
        internal static extern int GetDIBits(IntPtr hdc, IntPtr hbm, uint start, uint cLines,
            [Out] byte[] lpvBits, ref BITMAPINFOHEADER lpbmi, uint usage);

        [DllImport("gdi32.dll")]
        internal static extern bool DeleteObject(IntPtr ho);

        [DllImport("gdi32.dll")]
        internal static extern bool DeleteDC(IntPtr hdc);
    }
}
