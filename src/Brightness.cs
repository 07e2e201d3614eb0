using System;
using System.Management;

namespace DraroNia
{
    /// <summary>
    /// The panel's backlight, read and set through WMI (root\WMI). Desktop monitors have no
    /// instance, and then InitBrightness fails.
    /// </summary>
    internal static class Brightness
    {
        internal static bool IsEnabled { get; set; }

        /// <summary>
        /// The levels the panel supports, ascending; the last one is the maximum.
        /// </summary>
        internal static byte[] BrightnessLevel { get; private set; }

        /// <summary>
        /// The value last read by InitBrightness or GetBrightness.
        /// </summary>
        internal static int CurrentBrightness { get; private set; }

        internal static bool InitBrightness()
        {
            try
            {
                ManagementObject monitor = GetFirstInstance("SELECT * FROM WmiMonitorBrightness");
                if (monitor == null)
                {
                    return false;
                }
                BrightnessLevel = (byte[])monitor.GetPropertyValue("Level");
                CurrentBrightness = (byte)monitor.GetPropertyValue("CurrentBrightness");
                IsEnabled = true;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal static bool GetBrightness()
        {
            try
            {
                ManagementObject monitor = GetFirstInstance("SELECT * FROM WmiMonitorBrightness");
                if (monitor == null)
                {
                    return false;
                }
                CurrentBrightness = (byte)monitor.GetPropertyValue("CurrentBrightness");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal static void SetBrightness(int brightness)
        {
            try
            {
                ManagementObject methods = GetFirstInstance("SELECT * FROM WmiMonitorBrightnessMethods");
                if (methods != null)
                {
                    // Timeout in seconds, then the new level.
                    methods.InvokeMethod("WmiSetBrightness", new object[] { (uint)1, (byte)brightness });
                }
            }
            catch (Exception)
            {
            }
        }

        private static ManagementObject GetFirstInstance(string query)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\WMI", query))
            {
                foreach (ManagementObject instance in searcher.Get())
                {
                    return instance;
                }
            }
            return null;
        }
    }
}
