using System;

namespace DraroNia
{
    /// <summary>
    /// The Cinema scene's dynamic gamma: on each tick the screen is shrunk into a small bitmap,
    /// its mean luma picks a target ramp, and the current ramp moves one step toward it.
    /// </summary>
    internal static class AdjustHdr
    {
        private const int StepCount = 9;
        private const int MiddleStep = StepCount / 2;
        private const int SampleWidth = 64;
        private const int SampleHeight = 36;

        private static Gdi32dll.RAMP[] rampSteps = new Gdi32dll.RAMP[StepCount];
        private static int currentStep = MiddleStep;

        private static IntPtr screenDC = IntPtr.Zero;
        private static IntPtr memoryDC = IntPtr.Zero;
        private static IntPtr sampleBitmap = IntPtr.Zero;
        private static int screenWidth, screenHeight;
        private static Gdi32dll.BITMAPINFOHEADER sampleInfo;
        private static byte[] samplePixels = new byte[SampleWidth * SampleHeight * 4];

        internal static void InitData()
        {
            screenWidth = User32dll.GetSystemMetrics(User32dll.SM_CXSCREEN);
            screenHeight = User32dll.GetSystemMetrics(User32dll.SM_CYSCREEN);
            screenDC = User32dll.GetDC(IntPtr.Zero);
            memoryDC = Gdi32dll.CreateCompatibleDC(screenDC);
            sampleBitmap = Gdi32dll.CreateCompatibleBitmap(screenDC, SampleWidth, SampleHeight);
            Gdi32dll.SetStretchBltMode(memoryDC, Gdi32dll.HALFTONE);

            sampleInfo = new Gdi32dll.BITMAPINFOHEADER();
            sampleInfo.biSize = 40;
            sampleInfo.biWidth = SampleWidth;
            sampleInfo.biHeight = SampleHeight;
            sampleInfo.biPlanes = 1;
            sampleInfo.biBitCount = 32;
        }

        internal static void InitHdr()
        {
            for (int step = 0; step < StepCount; step++)
            {
                // g runs from 1.3 at the first step through 1 at the middle one down to 0.7: the
                // first steps lift shadows for dark pictures, the last ones deepen them.
                double g = 1 + 0.3 * (MiddleStep - step) / MiddleStep;
                rampSteps[step] = new Gdi32dll.RAMP(0);
                for (int i = 0; i < 256; i++)
                {
                    double standard = (i + 1) * 256 - 1;
                    rampSteps[step].Red[i] = rampSteps[step].Green[i] = rampSteps[step].Blue[i] =
                        (UInt16)Math.Round(Math.Pow(standard / 65535, 1 / g) * 65535);
                }
            }
        }

        internal static void SetGamma()
        {
            // GetDIBits needs the bitmap out of any DC, so it is selected only for the copy.
            IntPtr oldBitmap = Gdi32dll.SelectObject(memoryDC, sampleBitmap);
            Gdi32dll.StretchBlt(memoryDC, 0, 0, SampleWidth, SampleHeight,
                screenDC, 0, 0, screenWidth, screenHeight, Gdi32dll.SRCCOPY);
            Gdi32dll.SelectObject(memoryDC, oldBitmap);
            if (Gdi32dll.GetDIBits(memoryDC, sampleBitmap, 0, SampleHeight, samplePixels, ref sampleInfo, Gdi32dll.DIB_RGB_COLORS) == 0)
            {
                return;
            }

            // Pixels are stored blue, green, red, unused.
            double luma = 0;
            for (int p = 0; p < samplePixels.Length; p += 4)
            {
                luma += 0.114 * samplePixels[p] + 0.587 * samplePixels[p + 1] + 0.299 * samplePixels[p + 2];
            }
            luma /= SampleWidth * SampleHeight;

            int targetStep = (int)Math.Round(luma / 255 * (StepCount - 1));
            if (targetStep > currentStep)
            {
                currentStep++;
            }
            else if (targetStep < currentStep)
            {
                currentStep--;
            }
            Gdi32dll.SetDeviceGammaRamp(App.DesktopDC, ref rampSteps[currentStep]);
        }

        internal static void ResetIndex()
        {
            currentStep = MiddleStep;
        }

        internal static void ClearUp()
        {
            Gdi32dll.DeleteObject(sampleBitmap);
            Gdi32dll.DeleteDC(memoryDC);
            User32dll.ReleaseDC(IntPtr.Zero, screenDC);
        }
    }
}
