/*
 * Shows a side-by-side preview of an original picture and an effect-applied picture for the
 * selected scene. ChangePresentContent chooses which pair of elements is visible. For the cinema
 * scene it checks that two video files exist under the Resources folder next to App.ExePath and
 * plays them, or shows still images if they are missing. A five-second timer reloads and replays
 * both videos, and ReleasePresentContent stops the timers and clears both media sources.
 */
using System;
using System.IO;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace DraroNia
{
    /// <summary>
    /// MediaCompareControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MediaCompareControl
    {
        /// <summary>
        /// Set only by the cinema branch of ChangePresentContent; the replay tick reads it so
        /// videos are reloaded only when both files were found.
        /// </summary>
        bool isContentFileExists;

        /// <summary>
        /// Ticks every 30 ms with an empty handler; ReleasePresentContent and ChangePresentContent
        /// stop it if it is enabled.
        /// </summary>
        DispatcherTimer redrawingTimer = new DispatcherTimer();
        DispatcherTimer replay = new DispatcherTimer();

        SceneSelection previewScene = SceneSelection.STANDARD;

        public MediaCompareControl()
        {
            // Returns before InitializeComponent, so in that case no child element is created and
            // neither timer gets an interval or a handler.
            if (App.isDuplicatedShutdown) return;

            InitializeComponent();

            // With scrubbing on, a MediaElement renders frames while seeking even when paused.
            this.CinemaOriginalMedia.ScrubbingEnabled = true;
            this.CinameEffectMedia.ScrubbingEnabled = true;

            redrawingTimer.Interval = TimeSpan.FromMilliseconds(30);
            redrawingTimer.Tick += (sender, e) =>
            {
            };

            replay.Interval = TimeSpan.FromSeconds(5);
            // Every five seconds both sources are reassigned and Play is called on each in turn,
            // so the original and effect clips start again side by side.
            replay.Tick += (sender, e) =>
            {
                if (isContentFileExists)
                {
                    this.CinemaOriginalMedia.Source = new Uri(App.ExePath + @"Resources\iq0s3cup.mp4", UriKind.RelativeOrAbsolute);
                    this.CinemaOriginalMedia.Play();

                    this.CinameEffectMedia.Source = new Uri(App.ExePath + @"Resources\s0ulvsku.mp4", UriKind.RelativeOrAbsolute);
                    this.CinameEffectMedia.Play();
                }
            };
        }

        /// <summary>
        /// Stops both timers and clears both sources, which stops playback; setting IsEnabled to
        /// false has the same effect as Stop.
        /// </summary>
        internal void ReleasePresentContent()
        {
            if (this.redrawingTimer.IsEnabled) redrawingTimer.Stop();
            this.redrawingTimer.IsEnabled = false;
            this.replay.IsEnabled = false;
            this.CinemaOriginalMedia.Source = null;
            this.CinameEffectMedia.Source = null;
        }

        internal void ChangePresentContent(SceneSelection previewScene)
        {
            this.previewScene = previewScene;
            if (this.redrawingTimer != null && this.redrawingTimer.IsEnabled) this.redrawingTimer.Stop();

            // Only the original video's source is cleared here; the effect video keeps its source
            // until the cinema branch reassigns it or ReleasePresentContent runs.
            this.CinemaOriginalMedia.Source = null;

            switch (previewScene)
            {
                // The standard scene changes no visibility or text, so whatever the previous scene
                // showed stays on screen.
                case SceneSelection.STANDARD:
                    break;

                case SceneSelection.CINEMA:
                    this.EffectPreviewText.Text = FindResource("StringDataEffectPreview") as string;
                    this.GamingOriginalImage.Visibility = Visibility.Hidden;
                    this.GamingEffectImage.Visibility = Visibility.Hidden;
                    this.EyeCareOriginalImage.Visibility = Visibility.Hidden;
                    this.EyeCareEffectImage.Visibility = Visibility.Hidden;

                    // The file check runs on every switch to the cinema scene, so videos added or
                    // removed since the last switch are noticed.
                    this.isContentFileExists = CheckContentExists();
                    if (this.isContentFileExists)
                    {
                        this.CinemaOriginalImage.Visibility = Visibility.Hidden;
                        this.CinameEffectImage.Visibility = Visibility.Hidden;

                        this.CinemaOriginalMedia.Visibility = Visibility.Visible;
                        this.CinameEffectMedia.Visibility = Visibility.Visible;

                        this.CinemaOriginalMedia.Source = new Uri(App.ExePath + @"Resources\iq0s3cup.mp4", UriKind.RelativeOrAbsolute);
                        this.CinameEffectMedia.Source = new Uri(App.ExePath + @"Resources\s0ulvsku.mp4", UriKind.RelativeOrAbsolute);

                        this.CinemaOriginalMedia.Play();
                        this.CinameEffectMedia.Play();
                        // Begins the five-second replay cycle; in the shown code only
                        // ReleasePresentContent disables it.
                        this.replay.Start();
                    }
                    else
                    {
                        // If either video is missing, the still cinema images are shown in the
                        // same slots.
                        this.CinemaOriginalMedia.Visibility = Visibility.Hidden;
                        this.CinameEffectMedia.Visibility = Visibility.Hidden;

                        this.CinemaOriginalImage.Visibility = Visibility.Visible;
                        this.CinameEffectImage.Visibility = Visibility.Visible;
                    }
                    break;

                case SceneSelection.EYECARE:
                    // The eye-care label is built from the preview string resource and the
                    // blue-light string resource, with the second in parentheses.
                    this.EffectPreviewText.Text = FindResource("StringDataEffectPreview") as string + " (" + FindResource("StringDataLessBlueLight") as string + ")";
                    this.CinemaOriginalMedia.Visibility = Visibility.Hidden;
                    this.CinameEffectMedia.Visibility = Visibility.Hidden;
                    this.CinemaOriginalImage.Visibility = Visibility.Hidden;
                    this.CinameEffectImage.Visibility = Visibility.Hidden;
                    this.GamingOriginalImage.Visibility = Visibility.Hidden;
                    this.GamingEffectImage.Visibility = Visibility.Hidden;
                    this.EyeCareOriginalImage.Visibility = Visibility.Visible;
                    this.EyeCareEffectImage.Visibility = Visibility.Visible;
                    break;

                case SceneSelection.GAMING:
                    this.EffectPreviewText.Text = FindResource("StringDataEffectPreview") as string;
                    this.CinemaOriginalMedia.Visibility = Visibility.Hidden;
                    this.CinameEffectMedia.Visibility = Visibility.Hidden;
                    this.CinemaOriginalImage.Visibility = Visibility.Hidden;
                    this.CinameEffectImage.Visibility = Visibility.Hidden;
                    this.GamingOriginalImage.Visibility = Visibility.Visible;
                    this.GamingEffectImage.Visibility = Visibility.Visible;
                    this.EyeCareOriginalImage.Visibility = Visibility.Hidden;
                    this.EyeCareEffectImage.Visibility = Visibility.Hidden;
                    break;
            }


        }

        /// <summary>
        /// Returns true only when the Resources folder and both video files exist; any exception
        /// thrown during the checks yields false instead of propagating.
        /// </summary>
        private bool CheckContentExists()
        {
            try
            {
                if (Directory.Exists(App.ExePath + "Resources\\"))
                {
                    if (File.Exists(App.ExePath + @"Resources\iq0s3cup.mp4") &&
                        File.Exists(App.ExePath + @"Resources\s0ulvsku.mp4"))
                        return true;
                    else
                        return false;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
