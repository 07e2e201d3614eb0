/*
 * Lets the user tune gamma, contrast, brightness and level for all channels or for red, green or
 * blue alone, and previews each change live on the desktop. Slider moves update `_sliderValue`,
 * rebuild the affected channels of `_rampUser` in `CalculateRamp` and push it through
 * `SetDeviceGammaRamp`. Apply copies the ramp and the slider values into `MainWindow` and `App`
 * statics, which `loadUserDefine` reads back later. `isInColorChange` keeps slider events from
 * writing while a channel switch reloads the sliders.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
namespace DraroNia
{
    public partial class UserDefineControl : UserControl
    {
        /// <summary>
        /// True only inside `buttonRGB_Click` while it sets the sliders, so the `ValueChanged`
        /// events it raises are ignored.
        /// </summary>
        private bool isInColorChange = false;

        /// <summary>
        /// Static, so every instance shares the current channel choice.
        /// </summary>
        private static RGBSelection _rgbSelection = RGBSelection.NONE;

        /// <summary>
        /// Working ramp that previews change; it reaches `MainWindow.rampCustom` only on Apply.
        /// </summary>
        private Gdi32dll.RAMP _rampUser = new Gdi32dll.RAMP(0);
        /// <summary>
        /// One row per channel selection, each row holding gamma, contrast, brightness and level;
        /// rows are indexed by the int value of `RGBSelection`.
        /// </summary>
        private List<double[]> _sliderValue = new List<double[]>();

        public UserDefineControl()
        {
            // Returns before `InitializeComponent`, so no controls, handlers or ramp copy are set
            // up in that case.
            if (App.isDuplicatedShutdown)
            {
                return;
            }
            this.InitializeComponent();
            
            // Level 33..67 gives a multiplier of 0.83..1.17 in `CalculateRamp`.
            sliderLevel.Minimum = 33;
            sliderLevel.Maximum = 67;
            // Brightness 32..68 gives an offset of about -11795..+11797 out of 65535.
            sliderBrightness.Minimum = 32;
            sliderBrightness.Maximum = 68;

            loadUserDefine(false);
            // Copies the channels, so previews leave the applied ramp unchanged until Apply.
            _rampUser.Red.CopyTo(MainWindow.rampCustom.Red, 0);
            _rampUser.Green.CopyTo(MainWindow.rampCustom.Green, 0);
            _rampUser.Blue.CopyTo(MainWindow.rampCustom.Blue, 0);

            buttonRGBAll.Click += new RoutedEventHandler(buttonRGB_Click);
            buttonRGBRed.Click += new RoutedEventHandler(buttonRGB_Click);
            buttonRGBGreen.Click += new RoutedEventHandler(buttonRGB_Click);
            buttonRGBBlue.Click += new RoutedEventHandler(buttonRGB_Click);

            sliderGamma.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_ValueChanged);
            sliderContrast.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_ValueChanged);
            sliderBrightness.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_ValueChanged);
            sliderLevel.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_ValueChanged);

            buttonReset.Click += new RoutedEventHandler(buttonReset_Click);
            buttonApply.Click += new RoutedEventHandler(buttonApply_Click);
        }

        internal void loadUserDefine(bool enableFunction)
        {
            // Deep-copies each row so slider edits do not change `App.customSliderValue` before
            // Apply.
            _sliderValue = new List<double[]>();
            foreach (double[] sliderValue in App.customSliderValue)
            {
                double[] value = new double[] { sliderValue[0], sliderValue[1], sliderValue[2], sliderValue[3] };
                _sliderValue.Add(value);
            }
            _rgbSelection = App.customRGBSelection;

            // Builds the red, green and blue channels from rows 1 to 3 without previewing
            // (`isPreview` false).
            CalculateRamp(ref _rampUser,
               _sliderValue[1][0], _sliderValue[1][1], _sliderValue[1][2], _sliderValue[1][3], 1, false);
            CalculateRamp(ref _rampUser,
                _sliderValue[2][0], _sliderValue[2][1], _sliderValue[2][2], _sliderValue[2][3], 2, false);
            CalculateRamp(ref _rampUser,
               _sliderValue[3][0], _sliderValue[3][1], _sliderValue[3][2], _sliderValue[3][3], 3, false);

            // A stored NONE would leave `sliderValueChanged` doing nothing, so it falls back to
            // ALL.
            if (_rgbSelection == RGBSelection.NONE)
            {
                _rgbSelection = RGBSelection.ALL;
            }
            // Simulating the button click loads that channel's values into the sliders and
            // previews the ramp.
            if (enableFunction)
            {
                if (_rgbSelection == RGBSelection.ALL)
                {
                    buttonRGB_Click(buttonRGBAll, null);
                }
                else if (_rgbSelection == RGBSelection.RED)
                {
                    buttonRGB_Click(buttonRGBRed, null);
                }
                else if (_rgbSelection == RGBSelection.GREEN)
                {
                    buttonRGB_Click(buttonRGBGreen, null);
                }
                else if (_rgbSelection == RGBSelection.BLUE)
                {
                    buttonRGB_Click(buttonRGBBlue, null);
                }
            }
        }



        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            // Copies the channels and the arrays so later edits do not change the saved ramp and values.
            _rampUser.Red.CopyTo(MainWindow.rampCustom.Red, 0);
            _rampUser.Green.CopyTo(MainWindow.rampCustom.Green, 0);
            _rampUser.Blue.CopyTo(MainWindow.rampCustom.Blue, 0);
            App.customSliderValue = new List<double[]>();
            foreach (double[] sliderValue in _sliderValue)
            {
                double[] value = new double[] { sliderValue[0], sliderValue[1], sliderValue[2], sliderValue[3] };
                App.customSliderValue.Add(value);
            }
            // Saved so the next `loadUserDefine` reselects the same channel button.
            App.customRGBSelection = _rgbSelection;
        }

        private void buttonReset_Click(object sender, RoutedEventArgs e)
        {
            // Only resets this control's working values and preview; `App` keeps the applied
            // values until Apply.
            InitValue();
        }


        private void buttonRGB_Click(object sender, RoutedEventArgs e)
        {
            CheckedButton nextChecked = null;
            if (sender != null && sender is CheckedButton)
            {
                nextChecked = sender as CheckedButton;
            }
            if (nextChecked == null)
            {
                return;
            }

            isInColorChange = true;

            // The button's `Tag` must be an integer string matching an `RGBSelection` value, or
            // `int.Parse` throws.
            _rgbSelection = (RGBSelection)int.Parse(nextChecked.Tag.ToString());
            
            // Without the guard, each of these four assignments would store a mix of old and new
            // slider values into the new channel's row.
            sliderGamma.Value = _sliderValue[(int)_rgbSelection][0];
            sliderContrast.Value = _sliderValue[(int)_rgbSelection][1];
            sliderBrightness.Value = _sliderValue[(int)_rgbSelection][2];
            sliderLevel.Value = _sliderValue[(int)_rgbSelection][3];

            nextChecked.IsSelected = true;

            isInColorChange = false;

            // One recompute after all four sliders hold the new channel's values.
            sliderValueChanged();
        }
        
        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            sliderValueChanged();
          }

        private void sliderValueChanged()
        {
            if (isInColorChange)
            {
                return;
            }
            
            if (_rgbSelection == RGBSelection.ALL)
            {
                // With ALL, every row gets the same values, so a later switch to one channel
                // starts from these settings.
                _sliderValue[0][0] = _sliderValue[1][0] = _sliderValue[2][0] = _sliderValue[3][0] = sliderGamma.Value;
                _sliderValue[0][1] = _sliderValue[1][1] = _sliderValue[2][1] = _sliderValue[3][1] = sliderContrast.Value;
                _sliderValue[0][2] = _sliderValue[1][2] = _sliderValue[2][2] = _sliderValue[3][2] = sliderBrightness.Value;
                _sliderValue[0][3] = _sliderValue[1][3] = _sliderValue[2][3] = _sliderValue[3][3] = sliderLevel.Value;
                CalculateRamp(ref _rampUser, 
                    sliderGamma.Value, sliderContrast.Value, sliderBrightness.Value, sliderLevel.Value, (int)_rgbSelection, true);
            }
            else if (_rgbSelection != RGBSelection.NONE)
            {
                _sliderValue[(int)_rgbSelection][0] = sliderGamma.Value;
                _sliderValue[(int)_rgbSelection][1] = sliderContrast.Value;
                _sliderValue[(int)_rgbSelection][2] = sliderBrightness.Value;
                _sliderValue[(int)_rgbSelection][3] = sliderLevel.Value;
                CalculateRamp(ref _rampUser,
                    sliderGamma.Value, sliderContrast.Value, sliderBrightness.Value, sliderLevel.Value, (int)_rgbSelection, true);
            }
        }


        internal void InitValue()
        {
            // Each slider assignment raises `ValueChanged` and writes to the current row; the
            // final click to ALL then writes all four rows and recomputes.
            _sliderValue[0][0] = _sliderValue[1][0] = _sliderValue[2][0] = _sliderValue[3][0] = sliderGamma.Value = 100;
            _sliderValue[0][1] = _sliderValue[1][1] = _sliderValue[2][1] = _sliderValue[3][1] = sliderContrast.Value = 50;
            _sliderValue[0][2] = _sliderValue[1][2] = _sliderValue[2][2] = _sliderValue[3][2] = sliderBrightness.Value = 50;
            _sliderValue[0][3] = _sliderValue[1][3] = _sliderValue[2][3] = _sliderValue[3][3] = sliderLevel.Value = 50;

            buttonRGB_Click(buttonRGBAll, null);
        }

        internal void CalculateRamp(ref Gdi32dll.RAMP ramp,
            double gamma, double contrast, double brightness, double level, int rgb, bool isPreview)
        {
            // Defaults (100, 50, 50, 50) become gamma 1, brightness offset 1, contrast 1 and level
            // 1, which gives a near-identity ramp.
            gamma /= 100;
            // Brightness is an additive offset scaled to the 16-bit range, for example 60 gives 1
            // + 0.1 × 65535 ≈ 6554.5.
            brightness = 1 + ((brightness - 50) / 100) * 65535;
            // Contrast 0..100 maps to a factor of 0.5..1.5 around mid-grey.
            contrast = 1 + ((contrast - 50) / 100);
            level = 1 + ((level - 50) / 100);

            for (int i = 0; i < 256; i++)
            {
                // Spreads 8-bit index i over 0..65280.
                double result = i * 256;
                // Exponent `1/gamma`: gamma 200 gives 0.5, which lifts the darker values.
                result = Math.Pow((result / 65535), (1 / gamma)) * 65535 + 0.5;
                // Scales the distance from the middle; with contrast 1 the value is unchanged.
                result = ((((result / 65535) - 0.5) * contrast) + 0.5) * 65535;
                result = result + brightness;
                result *= level;
                // With the defaults, i = 128 gives 32768.5 + 1 = 32769.5, stored as 32769.
                switch (rgb)
                {
                    // Clamped to 0..65535 before the `ushort` cast so values out of range do not
                    // wrap.
                    case 1: ramp.Red[i] = (ushort)Math.Min(65535, Math.Max(0, result)); break;
                    case 2: ramp.Green[i] = (ushort)Math.Min(65535, Math.Max(0, result)); break;
                    case 3: ramp.Blue[i] = (ushort)Math.Min(65535, Math.Max(0, result)); break;
                    // Any other value, as passed for ALL, writes the same value to all three
                    // channels.
                    default: ramp.Red[i] = ramp.Green[i] = ramp.Blue[i] = (ushort)Math.Min(65535, Math.Max(0, result)); break;
                }
            }
            // The whole ramp is sent each time, including channels not rebuilt in this call.
            if (isPreview)
            {
                Gdi32dll.SetDeviceGammaRamp(App.DesktopDC, ref ramp);
            }
        }
    }
}
