/*
 * Starts the WPF application and sets up its static state. It first refuses to run a second copy,
 * bringing the running one forward instead, and then checks the computer's manufacturer. Next it
 * loads language strings and the settings saved in the user's isolated store, and reads the
 * screen's current gamma ramp into static fields. A failed step shows a message and shuts down,
 * and isDuplicatedShutdown then tells OnExit to skip writing settings, so a normal close saves
 * them through SaveUserData. CheckContentFile keeps two video files mirrored between the machine's
 * isolated store and a Resources folder beside the executable.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Globalization;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Management;
using System.Reflection;

namespace DraroNia
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Screen device context from GetDC(IntPtr.Zero). It stays zero until OnStartup sets it,
        /// and a zero result there closes the application.
        /// </summary>
        internal static IntPtr DesktopDC = IntPtr.Zero;
        /// <summary>
        /// Gamma ramp storage. OnStartup fills it first with an identity ramp, and then with the
        /// ramp the display had when the program started.
        /// </summary>
        internal static Gdi32dll.RAMP RampInit = new Gdi32dll.RAMP(0);
        public static bool isHdrEnabled = false;
        internal static SceneSelection CurrentScene = SceneSelection.STANDARD;
        internal static MainWindow _main = null;
        /// <summary>
        /// Starts empty. OnStartup adds four arrays of four values, overwrites them from the second
        /// saved line, and SaveUserData writes them back in the same order.
        /// </summary>
        internal static List<double[]> customSliderValue = new List<double[]>();
        internal static RGBSelection customRGBSelection = RGBSelection.NONE;
        /// <summary>
        /// Folder of the executing assembly, ending in a backslash so that file names can be
        /// appended directly.
        /// </summary>
        internal static String ExePath = "";
        /// <summary>
        /// Set on the shutdown paths after which OnExit must not save settings: a second instance,
        /// or a failed startup.
        /// </summary>
        internal static bool isDuplicatedShutdown = false;

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                // A non-null result is an already running copy of this executable in the same
                // session.
                Process currentInstance = GetCurrentInstance();

                if (currentInstance != null)
                {
                    // Bring App into Front
                    User32dll.ShowWindowAsync(currentInstance.MainWindowHandle, 1);
                    User32dll.SetForegroundWindow(currentInstance.MainWindowHandle);
                    // Keeps OnExit from calling SaveUserData for this copy, which has loaded no
                    // settings.
                    isDuplicatedShutdown = true;
                    this.Shutdown();
                    return;
                }

                if (!CheckPELRAVELProduct())
                {
                    MessageBox.Show("DraroNia only can be ran on PELRAVEL Products", "Application will be closed", MessageBoxButton.OK, MessageBoxImage.Hand);
                    this.Shutdown();
                }

                SetLanguageDictionary();
                ExePath = Assembly.GetExecutingAssembly().Location;
                // Cuts the assembly path after its last backslash, so folder\app.exe becomes
                // folder\. A path without a backslash gives -1 + 1 = 0 and so an empty string.
                ExePath = ExePath.Remove(ExePath.LastIndexOf('\\') + 1);
                // Identity ramp: entry i maps to (i + 1) * 256 - 1, so 0 gives 255 and 255 gives
                // 65535.
                for (int i = 0; i < 256; i++)
                {
                    RampInit.Red[i] = RampInit.Green[i] = RampInit.Blue[i] = (ushort)((i + 1) * 256 - 1);
                }
                // Defaults for the four slider sets, kept when no valid saved line exists.
                customSliderValue.Add(new double[4] { 100, 50, 50, 50 });
                customSliderValue.Add(new double[4] { 100, 50, 50, 50 });
                customSliderValue.Add(new double[4] { 100, 50, 50, 50 });
                customSliderValue.Add(new double[4] { 100, 50, 50, 50 });
                String readLines = "";
                int currentSce = 1;
                int currentRGB = 0;
                IsolatedStorageFile isolatedStorageUserFile = IsolatedStorageFile.GetUserStoreForAssembly();
                // OpenOrCreate makes an empty file on first run, so readLines stays empty and the
                // defaults above stand.
                StreamReader reader = new StreamReader(new IsolatedStorageFileStream("useriso", FileMode.OpenOrCreate, isolatedStorageUserFile));

                if (reader != null)
                {
                    readLines = reader.ReadToEnd();
                }
                reader.Close();
                if (!String.IsNullOrWhiteSpace(readLines))
                {
                    // SaveUserData ends its text with '\n' and WriteLine then adds its own
                    // newline, so a good file splits into at least three parts. The RGB line,
                    // index 2, carries no carriage return, which lets int.TryParse read it.
                    if (readLines.Split('\n').Length >= 3)
                    {
                        String[] splitedStrings = readLines.Split('\n');
                        // A non-numeric scene line leaves CurrentScene unchanged.
                        if (int.TryParse(splitedStrings[0], out currentSce))
                        {
                            CurrentScene = (SceneSelection)currentSce;
                        }
                        if (!String.IsNullOrWhiteSpace(splitedStrings[1]))
                        {
                            // SaveUserData ends every value with a comma, so a saved line splits
                            // into 17 parts with an empty last one. Only the first 16 are read.
                            // Values use the invariant culture, whose decimal point is no comma.
                            if (splitedStrings[1].Split(',').Length >= 16)
                            {
                                String[] elements = splitedStrings[1].Split(',');
                                for (int i = 0; i < 4; i++)
                                {
                                    // Element i * 4 + k is value k of set i, so the third value of
                                    // set 1 is element 6. A value that fails to parse throws and
                                    // ends startup through the catch below.
                                    customSliderValue[i][0] = double.Parse(elements[i * 4], CultureInfo.InvariantCulture);
                                    customSliderValue[i][1] = double.Parse(elements[i * 4 + 1], CultureInfo.InvariantCulture);
                                    customSliderValue[i][2] = double.Parse(elements[i * 4 + 2], CultureInfo.InvariantCulture);
                                    customSliderValue[i][3] = double.Parse(elements[i * 4 + 3], CultureInfo.InvariantCulture);
                                }
                            }
                        }
                        if (int.TryParse(splitedStrings[2], out currentRGB))
                        {
                            customRGBSelection = (RGBSelection)currentRGB;
                        }
                    }
                }

                // A failed Brightness initialisation only disables that feature, and startup
                // continues.
                if (!Brightness.InitBrightness())
                {
                    Brightness.IsEnabled = false;
                }

                bool isFail = false;
                // Passing IntPtr.Zero to GetDC asks for the device context of the whole screen.
                DesktopDC = User32dll.GetDC(IntPtr.Zero);
                if (DesktopDC == IntPtr.Zero)
                {
                    isFail = true;
                }
                else
                {
                    // On success this overwrites the identity ramp in RampInit with the display's
                    // current ramp.
                    if (!Gdi32dll.GetDeviceGammaRamp(DesktopDC, ref RampInit))
                    {
                        isFail = true;
                    }
                }

                if (isFail)
                {
                    MessageBox.Show("The DWM or Graphic Card has some issues that the application can not be ran correctly.", "Application will be closed", MessageBoxButton.OK, MessageBoxImage.Hand);
                    isDuplicatedShutdown = true;
                    this.Shutdown();
                    return;
                }

                // The return values are ignored; these calls only mirror each file between the two
                // locations.
                CheckContentFile("iq0s3cup.mp4");
                CheckContentFile("s0ulvsku.mp4");
            }
            catch (Exception ex)
            {
                // A failed step closes the application as the checks above do, keeping the saved
                // settings, rather than running it half set up.
                MessageBox.Show(ex.Message, "Application will be closed", MessageBoxButton.OK, MessageBoxImage.Hand);
                isDuplicatedShutdown = true;
                this.Shutdown();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Shutdowns flagged as duplicate or failed skip saving, so the stored settings file
            // stays as it was.
            if (isDuplicatedShutdown)
            {
                return;
            }
            SaveUserData();
        }

        /// <summary>
        /// Merges a string dictionary chosen by the thread culture. zh-CN gets its own file, and
        /// any other culture uses its first two letters, so de-DE asks for Langs\Strings.de.xaml. A
        /// failure to set the source is swallowed, and only a dictionary whose Source is set gets
        /// merged.
        /// </summary>
        private void SetLanguageDictionary()
        {
            String lang = Thread.CurrentThread.CurrentCulture.ToString();
            String twoLetterLang = lang.Substring(0, 2);
            ResourceDictionary dict = new ResourceDictionary();
            if (lang.Equals("zh-CN"))
            {
                dict.Source = new Uri("Langs\\Strings.zh-CN.xaml", UriKind.Relative);
            }
            else
            {
                try
                {
                    dict.Source = new Uri("Langs\\Strings." + twoLetterLang + ".xaml", UriKind.Relative);
                }
                catch (Exception)
                {
                }
            }
            if (dict.Source != null)
            {
                this.Resources.MergedDictionaries.Add(dict);
            }
        }

        /// <summary>
        /// Mirrors one file between the machine-scope isolated store and ExePath\Resources. Each
        /// side counts as present only if it opens and is longer than zero bytes. A present side is
        /// copied over an absent one in 4096-byte chunks; when both or neither are present, nothing
        /// is copied. Returns whether the Resources copy is present at the end, and a swallowed
        /// copy failure leaves its flag false.
        /// </summary>
        private bool CheckContentFile(string fileName)
        {
            IsolatedStorageFile isolatedStorageMachineFile = IsolatedStorageFile.GetMachineStoreForAssembly();
            bool isoFlag = false;
            bool subFlag = false;
            try
            {
                using (IsolatedStorageFileStream inputStream = new IsolatedStorageFileStream(fileName, FileMode.Open, isolatedStorageMachineFile))
                {
                    if (inputStream.Length > 0)
                    {
                        isoFlag = true;
                    }
                    else
                    {
                        isoFlag = false;
                    }
                }
            }
            catch (FileNotFoundException)
            {
                isoFlag = false;
            }
            catch (IsolatedStorageException)
            {
                // The isolated store may report a missing file this way.
                isoFlag = false;
            }

            try
            {
                // Creates the folder so that a copy from the isolated store below has somewhere to
                // go.
                if (!Directory.Exists(ExePath + @"Resources\"))
                {
                    Directory.CreateDirectory(ExePath + @"Resources\");
                }
                // Read access alone, so a write-protected program folder can still be read.
                using (FileStream fs = new FileStream(ExePath + @"Resources\" + fileName, FileMode.Open, System.IO.FileAccess.Read))
                {
                    if (fs.Length > 0)
                    {
                        subFlag = true;
                    }
                    else
                    {
                        subFlag = false;
                    }
                }
            }
            catch (FileNotFoundException)
            {
                subFlag = false;
            }
            catch (UnauthorizedAccessException)
            {
                // A write-protected program folder without Resources cannot get one.
                subFlag = false;
            }

            if (!isoFlag && subFlag)
            {
                try
                {
                    // FileMode.Create truncates any zero-length file already in the store before
                    // the copy is written.
                    using (IsolatedStorageFileStream cStream = new IsolatedStorageFileStream(fileName,
                        FileMode.Create, System.IO.FileAccess.Write, isolatedStorageMachineFile))
                    {
                        using (FileStream fs = new FileStream(ExePath + @"Resources\" + fileName, FileMode.Open,
                        System.IO.FileAccess.Read))
                        {
                            fs.Position = 0;
                            byte[] tempBytes = new byte[4096];
                            int count;
                            while ((count = fs.Read(tempBytes, 0, tempBytes.Length)) > 0)
                            {
                                cStream.Write(tempBytes, 0, count);
                            }
                        }
                    }
                    // Set only after both streams close without an exception, so a copy that fails
                    // partway leaves the flag false.
                    isoFlag = true;
                }
                catch (Exception)
                {
                }
            }

            if (isoFlag && !subFlag)
            {
                try
                {
                    // FileMode.Create replaces an existing zero-length file in Resources as well
                    // as making a missing one.
                    using (var fs = new FileStream(ExePath + @"Resources\" + fileName,
                        FileMode.Create, System.IO.FileAccess.Write))
                    {
                        using (IsolatedStorageFileStream cStream = new IsolatedStorageFileStream(fileName,
                            FileMode.Open, System.IO.FileAccess.Read, isolatedStorageMachineFile))
                        {
                            cStream.Position = 0;
                            byte[] tempBytes = new byte[4096];
                            int count;
                            while ((count = cStream.Read(tempBytes, 0, tempBytes.Length)) > 0)
                            {
                                fs.Write(tempBytes, 0, count);
                            }
                        }
                    }
                    subFlag = true;
                }
                catch (Exception)
                {
                }
            }

            return subFlag;
        }

        /// <summary>
        /// Writes three lines to useriso in the user's isolated store. They are the scene number,
        /// the sixteen slider values each followed by a comma in the invariant culture, and the RGB
        /// selection number. With the defaults, the second line is 100,50,50,50, written four
        /// times. FileMode.Create replaces the previous contents, and any exception is swallowed,
        /// so nothing is written then.
        /// </summary>
        internal static void SaveUserData()
        {
            try
            {
                String writeLines = "";
                writeLines += ((int)CurrentScene).ToString() + '\n';
                for (int i = 0; i < 4; i++)
                {
                    writeLines += customSliderValue[i][0].ToString(CultureInfo.InvariantCulture) + ',';
                    writeLines += customSliderValue[i][1].ToString(CultureInfo.InvariantCulture) + ',';
                    writeLines += customSliderValue[i][2].ToString(CultureInfo.InvariantCulture) + ',';
                    writeLines += customSliderValue[i][3].ToString(CultureInfo.InvariantCulture) + ',';
                }
                writeLines += '\n';
                writeLines += ((int)customRGBSelection).ToString() + '\n';
                IsolatedStorageFile isolatedStorageUserFile = IsolatedStorageFile.GetUserStoreForAssembly();
                StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream("useriso", FileMode.Create, isolatedStorageUserFile));
                writer.WriteLine(writeLines);
                writer.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the Manufacturer of the first CIM_ComputerSystem object through WMI. It
        /// lower-cases the value with the invariant culture before checking it for fixed name
        /// fragments, so the match ignores case. A failed query or an empty value returns false.
        /// </summary>
        private bool CheckPELRAVELProduct()
        {
            String mfcString = "";
            EnumerationOptions enumerationOptions = new EnumerationOptions();
            // A forward-only enumerator that returns at once fits the single read below, which
            // takes the first object and stops.
            enumerationOptions.ReturnImmediately = true;
            enumerationOptions.Rewindable = false;
            try
            {
                ManagementObjectSearcher mageSearch = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM CIM_ComputerSystem", enumerationOptions);
                foreach (ManagementObject mage in mageSearch.Get())
                {
                    mfcString = mage.GetPropertyValue("Manufacturer").ToString();
                    break;
                }
            }
            catch (Exception)
            {
            }

            if (String.IsNullOrEmpty(mfcString))
            {
                return false;
            }

            mfcString = mfcString.ToLower(CultureInfo.InvariantCulture);
            if (mfcString.Contains("syvano") || mfcString.Contains("syvano") || mfcString.Contains("pelravel"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Lists processes that share this process's name and returns the first one that passes the
        /// test below, or null if none does.
        /// </summary>
        private Process GetCurrentInstance()
        {
            Process currentProcess = Process.GetCurrentProcess();
            Process[] processList = Process.GetProcessesByName(currentProcess.ProcessName);
            foreach (Process p in processList)
            {
                // Only a process in this session running the same executable path, and not this
                // process itself, counts as another instance. A copy started from a different
                // folder does not, and another user's process, whose module cannot be read, is
                // skipped before it is asked.
                if (p.SessionId == currentProcess.SessionId && p.MainModule.FileName == currentProcess.MainModule.FileName && p.Id != currentProcess.Id && Assembly.GetExecutingAssembly().Location.Replace("/", "\\") == p.MainModule.FileName)
                {
                    return p;
                }
            }
            return null;
        }
    }
}
