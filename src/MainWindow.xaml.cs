/*
 * Switches the display between scenes (standard, cinema, eye care, gaming, custom) by writing
 * gamma ramps to the desktop device context and setting panel brightness. Scene buttons run
 * ShowExtendCommand, which previews a scene and slides the extension panel open with cloned
 * storyboards. HideExtendCommand closes the panel and either restores the committed scene or
 * commits the selected button's scene. App.CurrentScene holds the committed scene and previewScene
 * the one shown in the panel. Two 500 ms timers run on the dispatcher: one polls gamma and
 * brightness, and the other drives AdjustHdr while the cinema scene is active.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace DraroNia {
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window {
		/// <summary>
		/// Filled in CreateDefaultRamp with an identity ramp; rampCustom starts with the same
		/// values.
		/// </summary>
		private static Gdi32dll.RAMP rampStandard = new Gdi32dll.RAMP(0);
		internal static Gdi32dll.RAMP rampCustom = new Gdi32dll.RAMP(0);
		private static Gdi32dll.RAMP rampCurrent = new Gdi32dll.RAMP(0);
		internal static Gdi32dll.RAMP rampEyeCare = new Gdi32dll.RAMP(0);
		internal static Gdi32dll.RAMP rampGaming = new Gdi32dll.RAMP(0);
		internal static Gdi32dll.RAMP rampLowLight = new Gdi32dll.RAMP(0);
		
		/// <summary>
		/// Cleared by the exit button so the hit-test hook stops reporting a caption area during
		/// shutdown.
		/// </summary>
		private static bool has_valid_wndproc = true;

		/// <summary>
		/// Brightness values cached by the detect timer; zero means no reading yet, and the scene
		/// methods then leave brightness alone.
		/// </summary>
		private int standardBrightness, customBrightness;
		private DispatcherTimer timerDetectCurrent = new DispatcherTimer();
		private DispatcherTimer timerDynamicHdr = new DispatcherTimer();
		private MediaCompareControl mediaCompare;
		private UserDefineControl userDefine;
		/// <summary>
		/// Scene shown in the extension panel, which can differ from App.CurrentScene until Apply
		/// is pressed.
		/// </summary>
		private SceneSelection previewScene = SceneSelection.STANDARD;

		/// <summary>
		/// Each get returns a new command whose parameter is compared with scene names; both panels
		/// are hidden and disabled first, so only the one chosen below ends up visible.
		/// </summary>
		public ICommand ShowExtendCommand {
			get {
				return new DelegateCommand((parameter) => {
					this.userDefine.Visibility = System.Windows.Visibility.Hidden;
					this.userDefine.IsEnabled = false;

					if (this.mediaCompare.IsEnabled) {
						this.mediaCompare.ReleasePresentContent();
					}
					this.mediaCompare.Visibility = System.Windows.Visibility.Hidden;
					this.mediaCompare.IsEnabled = false;

					if (parameter.Equals("Standard")) {
						App.CurrentScene = SceneSelection.STANDARD;
						this.previewScene = SceneSelection.STANDARD;
						this.EnableStandardScene();
						// A height above 210 is treated as the panel being open, so the hide
						// animation only plays when there is something to collapse.
						if (Height > 210) {
							Storyboard hideExtend = FindResource("hideExtend") as Storyboard;
							// Timelines are cloned from the shared resource and retargeted, so the
							// resource storyboard itself is never bound to these elements.
							Timeline thisClone = hideExtend.Children[0].Clone();
							Timeline gridMainClone = hideExtend.Children[1].Clone();
							Timeline gridExtendClone = hideExtend.Children[2].Clone();

							Storyboard.SetTarget(thisClone, this);
							Storyboard.SetTarget(gridMainClone, gridExtend);
							Storyboard.SetTarget(gridExtendClone, gridExtend);

							Storyboard storyboard = new Storyboard();
							storyboard.Children.Add(thisClone);
							storyboard.Children.Add(gridMainClone);
							storyboard.Children.Add(gridExtendClone);
							storyboard.Begin();
						}
					}else {
						// When the clicked scene is already the preview, the show animation is not
						// replayed.
						bool playShowAnimation = true;

						// Custom shows the user-define panel instead of the media compare control
						// and sets no gamma ramp here; only the cached custom brightness is
						// applied.
						if (parameter.Equals("Custom")) {
							if (this.previewScene == SceneSelection.CUSTOM) {
								playShowAnimation = false;
							}
							this.previewScene = SceneSelection.CUSTOM;

							this.DisableDynamicHdr();
							if (Brightness.IsEnabled && this.customBrightness != 0) {
								Brightness.SetBrightness(this.customBrightness);
							}

							this.userDefine.IsEnabled = true;
							this.userDefine.Visibility = Visibility.Visible;
							this.userDefine.loadUserDefine(true);
						}else {
							// Any parameter other than Custom shows the media compare control,
							// even if it matches none of the three names below.
							this.mediaCompare.IsEnabled = true;
							this.mediaCompare.Visibility = Visibility.Visible;

							if (parameter.Equals("Cinema")) {
								if (this.previewScene == SceneSelection.CINEMA) {
									playShowAnimation = false;
								}
								this.previewScene = SceneSelection.CINEMA;

								this.EnableCinemaScene();
								this.mediaCompare.ChangePresentContent(SceneSelection.CINEMA);
							}
							if (parameter.Equals("EyeCare")) {
								if (this.previewScene == SceneSelection.EYECARE) {
									playShowAnimation = false;
								}
								this.previewScene = SceneSelection.EYECARE;

								this.EnableEyeCareScene();
								this.mediaCompare.ChangePresentContent(SceneSelection.EYECARE);
							}
							if (parameter.Equals("Gaming")) {
								if (this.previewScene == SceneSelection.GAMING) {
									playShowAnimation = false;
								}
								this.previewScene = SceneSelection.GAMING;

								this.EnableGamingScene();
								this.mediaCompare.ChangePresentContent(SceneSelection.GAMING);
							}
						}

						if (playShowAnimation) {
							Storyboard showExtend = FindResource("showExtend") as Storyboard;
							Timeline thisClone = showExtend.Children[0].Clone();
							Timeline gridMainClone = showExtend.Children[1].Clone();
							Timeline gridExtendClone = showExtend.Children[2].Clone();

							Storyboard.SetTarget(thisClone, this);
							Storyboard.SetTarget(gridMainClone, gridExtend);
							Storyboard.SetTarget(gridExtendClone, gridExtend);

							Storyboard storyboard = new Storyboard();
							storyboard.Children.Add(thisClone);
							storyboard.Children.Add(gridMainClone);
							storyboard.Children.Add(gridExtendClone);
							storyboard.Begin();
						}
					}
				});
			}
		}
		/// <summary>
		/// The parameter is cast to String, so a non-string parameter throws; the hide animation
		/// plays whichever branch runs.
		/// </summary>
		public ICommand HideExtendCommand {
			get {
				return new DelegateCommand((parameter) => {
					this.previewScene = SceneSelection.STANDARD;
					this.mediaCompare.ReleasePresentContent();

					// Cancel re-applies the committed scene, which undoes whatever the preview
					// wrote to gamma and brightness.
					if (((String)parameter).Contains("Cancel")) {
						this.GetScene();
					}else if (((String)parameter).Contains("Apply")) {
						// The first selected button in this order wins; if none is selected
						// nothing is committed, but user data is still saved.
						if (buttonStandard.IsSelected) {
							App.CurrentScene = SceneSelection.STANDARD;
							this.EnableStandardScene();
						} else if (buttonCinema.IsSelected) {
							App.CurrentScene = SceneSelection.CINEMA;
							this.EnableCinemaScene();
						} else if (buttonEyeCare.IsSelected) {
							App.CurrentScene = SceneSelection.EYECARE;
							this.EnableEyeCareScene();
						} else if (buttonGaming.IsSelected) {
							App.CurrentScene = SceneSelection.GAMING;
							this.EnableGamingScene();
						} else if (buttonCustom.IsSelected) {
							App.CurrentScene = SceneSelection.CUSTOM;
							this.EnableCustomScene();
						}
						App.SaveUserData();
					}

					Storyboard hideExtend = FindResource("hideExtend") as Storyboard;
					Timeline thisClone = hideExtend.Children[0].Clone();
					Timeline gridMainClone = hideExtend.Children[1].Clone();
					Timeline gridExtendClone = hideExtend.Children[2].Clone();

					Storyboard.SetTarget(thisClone, this);
					Storyboard.SetTarget(gridMainClone, gridExtend);
					Storyboard.SetTarget(gridExtendClone, gridExtend);

					Storyboard storyboard = new Storyboard();
					storyboard.Children.Add(thisClone);
					storyboard.Children.Add(gridMainClone);
					storyboard.Children.Add(gridExtendClone);
					storyboard.Begin();
				});
			}
		}

		/// <summary>
		/// Re-applies App.CurrentScene without touching previewScene; an unknown value changes
		/// nothing.
		/// </summary>
		private void GetScene() {
			switch (App.CurrentScene) {
				case SceneSelection.STANDARD:
					EnableStandardScene();
					break;
				case SceneSelection.CINEMA:
					EnableCinemaScene();
					break;
				case SceneSelection.EYECARE:
					EnableEyeCareScene();
					break;
				case SceneSelection.GAMING:
					EnableGamingScene();
					break;
				case SceneSelection.CUSTOM:
					EnableCustomScene();
					break;
				default:
					break;
			}
		}
		public MainWindow() {
			// A duplicate instance returns before InitializeComponent, leaving this window
			// uninitialized.
			if (App.isDuplicatedShutdown) {
				return;
			}
			
			InitializeComponent();
			// Default ramps must exist before the committed scene is applied by GetScene below,
			// since ResetFactoryDefault writes rampStandard and rampLowLight.
			this.CreateDefaultRamp();
			rampCurrent = App.RampInit;
			this.CreateStaticRamp();
			App._main = this;

			this.mediaCompare = new MediaCompareControl();
			this.userDefine = new UserDefineControl();
			this.gridExtend.Children.Add(this.mediaCompare);
			this.gridExtend.Children.Add(this.userDefine);

			// The detect timer starts now; the HDR timer is only configured here and is started by
			// EnableDynamicHdr.
			this.timerDetectCurrent.Interval = TimeSpan.FromMilliseconds(500.0);
			this.timerDetectCurrent.Tick += timerDetectCurrent_Tick;
			this.timerDetectCurrent.Start();

			// InitData runs before InitHdr.
			AdjustHdr.InitData();
			this.CreateDynamicHdrRamp();
			this.timerDynamicHdr.Interval = TimeSpan.FromMilliseconds(500.0);
			this.timerDynamicHdr.Tick += timerDynamicHdr_Tick;

			this.buttonExit.Click += buttonExit_Click;
			this.buttonMinimize.Click += buttonMinimize_Click;
			this.borderBackground.PreviewMouseLeftButtonDown += (object sender, MouseButtonEventArgs e) => { this.DragMove(); };

			this.GetScene();
			this.previewScene = SceneSelection.STANDARD;

			// The hook can only be added once the HWND exists; if the handle is zero the exception
			// is swallowed and no hook is installed.
			this.SourceInitialized += (object sender, EventArgs e) => {
				IntPtr hwnd = IntPtr.Zero;
				try {
					hwnd = new WindowInteropHelper(this).Handle;
					if (hwnd == IntPtr.Zero) {
						throw new InvalidOperationException("no");
					}

					HwndSource.FromHwnd(hwnd).AddHook(WndProc);
				} catch (InvalidOperationException) { }
			};
		}

		/// <summary>
		/// Treats hits on the top strip as caption hits so the system moves the window; every other
		/// message returns zero with handled left unchanged.
		/// </summary>
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled) {
			switch (msg) {
				case 0x0084://WM_NCHITTEST
					if (has_valid_wndproc) {
						// The low 16 bits are sign-extended by shifting left then right; for
						// lParam 0x00C8FFF6, X is -10 and Y is 200.
						int X = ((int)lParam.ToInt64() << 16 >> 16);
						int Y = ((int)lParam.ToInt64() >> 16);
						var position = this.PointFromScreen(new Point(X, Y));
						// Screen coordinates are converted to window coordinates, so the 535 by 50
						// area is measured from the window's top-left corner.
						if (position.X >= 0 && position.X <= 535 && position.Y >= 0 && position.Y <= 50) {
							handled = true;
							return new IntPtr(2);//HTCAPTION
						}
					}
					return IntPtr.Zero;
			}

			return IntPtr.Zero;
		}
		/// <summary>
		/// AdjustHdr is cleared before the base close handling runs.
		/// </summary>
		protected override void OnClosed(EventArgs e) {
			AdjustHdr.ClearUp();
			base.OnClosed(e);
		}

		private void CreateDefaultRamp() {
			for (int i = 0; i < 256; i++) {
				// Identity ramp: entry 0 is 255 and entry 255 is (256*256)-1 = 65535, which still
				// fits in UInt16.
				rampStandard.Red[i] = rampStandard.Green[i] = rampStandard.Blue[i] = rampCustom.Red[i] = rampCustom.Green[i] = rampCustom.Blue[i] = (UInt16)((i + 1) * 256 - 1);
			}
			FileAccess.ReadResourceRamp(ref rampLowLight, "lowlight");
		}
		private void CreateStaticRamp() {
			FileAccess.ReadResourceRamp(ref rampEyeCare, "eyecare");
			for (int i = 0; i < rampEyeCare.Blue.Length; i++) {
				// Blue is scaled to 80 percent and truncated, so 65535 becomes 52428.
				rampEyeCare.Blue[i] = (UInt16)(rampEyeCare.Blue[i] * 0.8);
			}
			FileAccess.ReadResourceRamp(ref rampGaming, "gaming");
		}
		private void CreateDynamicHdrRamp() {
			AdjustHdr.InitHdr();
		}
		/// <summary>
		/// The desktop DC is fetched lazily once and cached in App.DesktopDC; both helpers return
		/// the GDI call's result, which callers here ignore.
		/// </summary>
		private bool GetGammaRamp(ref Gdi32dll.RAMP ramp) {
			if (App.DesktopDC == IntPtr.Zero) {
				App.DesktopDC = User32dll.GetDC(IntPtr.Zero);
			}
			return Gdi32dll.GetDeviceGammaRamp(App.DesktopDC, ref ramp);
		}
		private bool SetGammaRamp(ref Gdi32dll.RAMP ramp) {
			if (App.DesktopDC == IntPtr.Zero) {
				App.DesktopDC = User32dll.GetDC(IntPtr.Zero);
			}
			return Gdi32dll.SetDeviceGammaRamp(App.DesktopDC, ref ramp);
		}

		/// <summary>
		/// Writes the standard ramp, then switches to the low-light ramp when the known brightness
		/// is under 40 percent of the top level.
		/// </summary>
		private void ResetFactoryDefault() {
			this.DisableDynamicHdr();

			rampCurrent = rampStandard;
			this.SetGammaRamp(ref rampStandard);
			if (Brightness.IsEnabled && standardBrightness != 0) {
				Brightness.SetBrightness(standardBrightness);

				// The last BrightnessLevel entry is taken as the maximum; with a top level of 100
				// and brightness 30 the ratio is 0.3, so low light is chosen.
				double ratio = (double)standardBrightness / Brightness.BrightnessLevel[Brightness.BrightnessLevel.Length - 1];
				if (ratio < 0.4) {
					rampCurrent = rampLowLight;
					this.SetGammaRamp(ref rampLowLight);
				}
			}
		}
		/// <summary>
		/// App.isHdrEnabled guards both methods, so repeated calls neither restart the timer nor
		/// reset AdjustHdr twice.
		/// </summary>
		private void EnableDynamicHdr() {
			if (!App.isHdrEnabled) {
				App.isHdrEnabled = true;
				timerDynamicHdr.Start();
			}
		}
		private void DisableDynamicHdr() {
			if (App.isHdrEnabled) {
				App.isHdrEnabled = false;
				timerDynamicHdr.Stop();
				AdjustHdr.ResetIndex();
			}
		}

		private void timerDetectCurrent_Tick(object sender, EventArgs e) {
			// Stopping and restarting makes the 500 ms interval count from the end of each tick's
			// work.
			this.timerDetectCurrent.Stop();
			this.GetGammaRamp(ref rampCurrent);

			if (Brightness.IsEnabled && Brightness.GetBrightness()) {
				// The ramp is only re-chosen while standard is both committed and previewed, and
				// only when brightness actually changed.
				if (App.CurrentScene == SceneSelection.STANDARD && this.previewScene == SceneSelection.STANDARD) {
					if (this.standardBrightness != Brightness.CurrentBrightness) {
						this.standardBrightness = Brightness.CurrentBrightness;
						double ratio = (double)this.standardBrightness / Brightness.BrightnessLevel[Brightness.BrightnessLevel.Length - 1];
						if (ratio < 0.4) {
							this.SetGammaRamp(ref rampLowLight);
						} else {
							this.SetGammaRamp(ref rampStandard);
						}
					}
				}

				// Custom brightness is recorded while custom is committed with the panel closed,
				// or while custom is being previewed.
				if ((App.CurrentScene == SceneSelection.CUSTOM && this.previewScene == SceneSelection.STANDARD) || this.previewScene == SceneSelection.CUSTOM) {
					if (this.customBrightness != Brightness.CurrentBrightness) {
						this.customBrightness = Brightness.CurrentBrightness;
					}
				}
			}

			this.timerDetectCurrent.Start();
		}
		private void timerDynamicHdr_Tick(object sender, EventArgs e) {
			timerDynamicHdr.Stop();
			AdjustHdr.SetGamma();
			timerDynamicHdr.Start();
		}

		private void EnableStandardScene() {
			this.DisableDynamicHdr();
			this.ResetFactoryDefault();
			this.buttonStandard.IsSelected = true;
		}
		private void EnableCinemaScene() {
			this.EnableDynamicHdr();
			if (Brightness.IsEnabled) {
				// Cinema sets no ramp, because the HDR timer writes gamma; with 10 levels the
				// index is (int)(10*0.8-1) = 7, and with one level it truncates to 0.
				Brightness.SetBrightness(Brightness.BrightnessLevel[(int)(Brightness.BrightnessLevel.Length * 0.8 - 1)]);
			}
			this.buttonCinema.IsSelected = true;
		}
		private void EnableEyeCareScene() {
			this.DisableDynamicHdr();
			this.SetGammaRamp(ref rampEyeCare);
			if (Brightness.IsEnabled) {
				// With 10 levels the index is (int)(10*0.5-1) = 4.
				Brightness.SetBrightness(Brightness.BrightnessLevel[(int)(Brightness.BrightnessLevel.Length * 0.5 - 1)]);
			}
			this.buttonEyeCare.IsSelected = true;
		}
		private void EnableGamingScene() {
			this.DisableDynamicHdr();
			this.SetGammaRamp(ref rampGaming);
			if (Brightness.IsEnabled) {
				Brightness.SetBrightness(Brightness.BrightnessLevel[Brightness.BrightnessLevel.Length - 1]);
			}
			this.buttonGaming.IsSelected = true;
		}
		private void EnableCustomScene() {
			this.DisableDynamicHdr();
			this.SetGammaRamp(ref rampCustom);
			// A zero custom brightness means none has been recorded, so the current brightness is
			// kept.
			if (Brightness.IsEnabled && this.customBrightness != 0) {
				Brightness.SetBrightness(this.customBrightness);
			}
			this.buttonCustom.IsSelected = true;
		}

		private void buttonMinimize_Click(object sender, RoutedEventArgs e) {
			this.WindowState = System.Windows.WindowState.Minimized;
		}
		private void buttonExit_Click(object sender, RoutedEventArgs e) {
			timerDynamicHdr.Stop();
			timerDetectCurrent.Stop();

			// An open panel may be showing a preview, so the committed scene is re-applied before
			// shutting down.
			if (Height > 210) {
				this.GetScene();
			}
			has_valid_wndproc = false;
			App.Current.Shutdown();
		}
	}
}
