using System;
using System.IO;
using System.Reflection;

namespace DraroNia
{
    /// <summary>
    /// Reads the gamma ramps shipped inside the program.
    /// </summary>
    internal static class FileAccess
    {
        /// <summary>
        /// Fills the ramp from the embedded Ramps\name.txt, whose line i holds the red, green and
        /// blue values for input level i, comma-separated.
        /// </summary>
        internal static void ReadResourceRamp(ref Gdi32dll.RAMP ramp, string name)
        {
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DraroNia.Ramps." + name + ".txt");
            using (StreamReader reader = new StreamReader(stream))
            {
                for (int i = 0; i < 256; i++)
                {
                    String[] values = reader.ReadLine().Split(',');
                    ramp.Red[i] = UInt16.Parse(values[0]);
                    ramp.Green[i] = UInt16.Parse(values[1]);
                    ramp.Blue[i] = UInt16.Parse(values[2]);
                }
            }
        }
    }
}
