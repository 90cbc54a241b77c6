/*
 * Xunit tests for the CyleVel player: CustomMediaElement2, its CustomMediaTransportControls2, and
 * the 360° controls Camera360TrackingControl, Camera360PauseControl, ThumbnailPreviewControl and
 * DirectionPadControl. Files come from Mp4, optionally with spherical metadata whose two values
 * are the initial camera spins. Tests set properties in object initializers, then read the player
 * state, the VideoEffectDefinitions on the first clip of the player's composition, and the
 * transport controls' VisualStates. No template is applied, so the handlers a template part would
 * fire are invoked by name through Raise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using CyleVel;
using CyleVel.Controls;
using CyleVel.Util;
using EffectsLibrary;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.UI;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Graphics.Imaging;
using Windows.Media;
using Windows.Media.Effects;
using Windows.Media.Streaming.Adaptive;
using Windows.Storage;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Xunit;

namespace Tests
{
    public class CyleVelTests
    {
        /// <summary>
        /// The "90" and "-10" metadata values reappear as SpinX 90 and SpinY −10 when the media
        /// ends, in the end-of-media test.
        /// </summary>
        private static StorageFile SphericalFile(string name)
        {
            return Mp4.File(name, Mp4.Spherical("90", "-10"));
        }

        /// <summary>
        /// What an app does: spherical view enabled, then the file set as the source.
        /// </summary>
        private static CustomMediaElement2 Play(StorageFile file)
        {
            // Object initializers assign in the order written, so the flag is already set when the
            // SourceToPlay setter loads the file.
            return new CustomMediaElement2 { IsSphericalViewEnabled = true, SourceToPlay = file };
        }

        private static IList<VideoEffectDefinition> Effects(CustomMediaElement2 player)
        {
            // Every test here plays a single file, so only the first clip is read.
            return player.currentMediaComposition.Clips[0].VideoEffectDefinitions;
        }

        private static CustomMediaTransportControls2 TransportControls(CustomMediaElement2 player)
        {
            return (CustomMediaTransportControls2)player.MediaElement.TransportControls;
        }

        /// <summary>
        /// No template is applied here, so a handler that a template part would call is called by name.
        /// </summary>
        private static void Raise(object control, string handler, params object[] args)
        {
            // Only non-public instance methods are found; a public or static handler returns null
            // and Invoke then throws a NullReferenceException, and overloads with the same name
            // make GetMethod throw.
            control.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, args);
        }

        private static PointerRoutedEventArgs Pointer(double x, double y)
        {
            return new PointerRoutedEventArgs(new Point(x, y), true);
        }

        private static Matrix4x4 LookAt(double spinXDegrees, double spinYDegrees)
        {
            // X spins around the vertical axis through sine and cosine, and Y tilts the look
            // target by its tangent. For example, LookAt(10, 0) looks from the origin toward (sin
            // 10°, 0, cos 10°) with Y up.
            return Matrix4x4.CreateLookAt(Vector3.Zero, new Vector3((float)Math.Sin(Math.PI * spinXDegrees / 180), (float)Math.Tan(Math.PI * spinYDegrees / 180), (float)Math.Cos(Math.PI * spinXDegrees / 180)), Vector3.UnitY);
        }

        /// <summary>
        /// Stands in for the app's VideoSnapshot command: it accepts any parameter and keeps the
        /// last one passed, so a test can read what the player handed over.
        /// </summary>
        private sealed class Command : ICommand
        {
            public object Parameter { get; private set; }

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                Parameter = parameter;
            }
        }

        [Fact]
        public async Task LoadingAFilePlaysItAndAReloadKeepsThePosition()
        {
            // Setting SourceToPlay alone both loads the file and starts playback.
            CustomMediaElement2 player = new CustomMediaElement2 { SourceToPlay = Mp4.File("load.mp4") };
            Assert.True(player.IsSourceLoaded);
            Assert.Equal(MediaElementState.Playing, player.MediaElement.CurrentState);
            player.Position = TimeSpan.FromSeconds(5);

            // Starting spherical view reopens the file, and the position set before it must
            // survive.
            await player.StartSphericalViewAsync();

            Assert.Equal(TimeSpan.FromSeconds(5), player.Position);
        }

        [Fact]
        public async Task AFileThatCannotBeOpenedForTheSphericalViewFailsTheLoadForItsCaller()
        {
            StorageFile file = Mp4.File("gone.mp4");
            // The backing file is deleted so that opening it for the spherical view fails; the
            // caller must see the FormatException.
            System.IO.File.Delete(file.Path);

            await Assert.ThrowsAsync<FormatException>(() => new CustomMediaElement2().SetSourceAsync(file, true).AsTask());
        }

        [Fact]
        public async Task AnAdaptiveStreamLoadsAsAVideoStream()
        {
            // A stream set through StreamToPlay is marked as a video stream and plays as soon as
            // it is set.
            AdaptiveMediaSource stream = (await AdaptiveMediaSource.CreateFromUriAsync(new Uri("http://localhost/video.m3u8"))).MediaSource;

            CustomMediaElement2 player = new CustomMediaElement2 { StreamToPlay = stream };

            Assert.True(player.IsSourceLoaded);
            Assert.True(player.IsVideoStream);
            Assert.Equal(MediaElementState.Playing, player.MediaElement.CurrentState);
        }

        [Fact]
        public void TakingTheSourceAwayStopsAtTheStart()
        {
            CustomMediaElement2 player = new CustomMediaElement2 { SourceToPlay = Mp4.File("unload.mp4") };
            player.Position = TimeSpan.FromSeconds(5);

            // Removing the source both stops playback and rewinds the position from 5 s to zero.
            player.SourceToPlay = null;

            Assert.Equal(MediaElementState.Stopped, player.MediaElement.CurrentState);
            Assert.Equal(TimeSpan.Zero, player.Position);
        }

        [Fact]
        public async Task ASphericalFilePlaysThroughSingleView360EffectAndMultiViewSwapsIt()
        {
            // A spherical file with spherical view enabled gets exactly one SingleView360Effect
            // and is stretched to fill.
            CustomMediaElement2 player = Play(SphericalFile("spherical.mp4"));
            Assert.True(player.IsInSphericalViewMode);
            Assert.Equal(typeof(SingleView360Effect).FullName, Assert.Single(Effects(player)).ActivatableClassId);
            Assert.Equal(Stretch.Fill, player.MediaElement.Stretch);

            // Multi view replaces the single-view effect rather than adding a second one, so the
            // clip keeps one definition.
            await player.StartMultiSphericalViewAsync();
            Assert.True(player.IsInMultiSphericalViewMode);
            Assert.Equal(typeof(MultiView360Effect).FullName, Assert.Single(Effects(player)).ActivatableClassId);

            await player.StopMultiSphericalViewAsync();
            Assert.False(player.IsInMultiSphericalViewMode);
            Assert.Equal(typeof(SingleView360Effect).FullName, Assert.Single(Effects(player)).ActivatableClassId);

            // Leaving spherical view removes every effect and puts the stretch back to Uniform.
            await player.StopSphericalViewAsync();
            Assert.False(player.IsInSphericalViewMode);
            Assert.Empty(Effects(player));
            Assert.Equal(Stretch.Uniform, player.MediaElement.Stretch);
        }

        [Fact]
        public void ASecondSphericalFileInThePlayerGetsItsOwn360View()
        {
            CustomMediaElement2 player = Play(SphericalFile("first.mp4"));

            // The second file's metadata strings are read as 270.5 and 30. The media end below
            // proves that the 360 view uses these values, not the first file's 90 and −10.
            player.SourceToPlay = Mp4.File("second.mp4", Mp4.Spherical("270.5", "30"));
            Assert.True(player.IsInSphericalViewMode);
            Assert.Equal(typeof(SingleView360Effect).FullName, Assert.Single(Effects(player)).ActivatableClassId);

            player.MediaElement.RaiseMediaEnded();
            Assert.Equal(270.5f, Effects(player)[0].Properties["SpinX"]);
            Assert.Equal(30f, Effects(player)[0].Properties["SpinY"]);
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void AFileWithoutMetadataOrAPlayerWithoutSphericalViewPlaysFlat(bool sphericalFile, bool sphericalViewEnabled)
        {
            // Each row drops one of the two conditions; either one missing leaves the file flat,
            // with no effect and the Flat visual state.
            StorageFile file = sphericalFile ? SphericalFile("flat-disabled.mp4") : Mp4.File("flat-enabled.mp4");

            CustomMediaElement2 player = new CustomMediaElement2 { IsSphericalViewEnabled = sphericalViewEnabled, SourceToPlay = file };

            Assert.False(player.IsInSphericalViewMode);
            Assert.Empty(Effects(player));
            Assert.Equal("Flat", TransportControls(player).VisualStates.Last());
        }

        [Fact]
        public async Task MultiViewNeedsSphericalView()
        {
            // Multi view is asked for on a flat file, so neither the mode nor an effect appears.
            CustomMediaElement2 player = new CustomMediaElement2 { SourceToPlay = Mp4.File("multi-flat.mp4") };

            await player.StartMultiSphericalViewAsync();

            Assert.False(player.IsInMultiSphericalViewMode);
            Assert.Empty(Effects(player));
        }

        [Fact]
        public void CameraUpdatesReachTheEffectsSpin()
        {
            CustomMediaElement2 player = Play(SphericalFile("camera.mp4"));

            // The point's X becomes the effect's SpinX and its Y becomes SpinY, both as floats.
            Raise(TransportControls(player), "OnCameraUpdated", null, new CameraUpdateEventArgs(new Point(30, -20), CameraOperation.POINTER));

            Assert.Equal(30f, Effects(player)[0].Properties["SpinX"]);
            Assert.Equal(-20f, Effects(player)[0].Properties["SpinY"]);
        }

        [Fact]
        public void TheTransportControlsSizeReachesTheEffect()
        {
            CustomMediaElement2 player = Play(SphericalFile("size.mp4"));

            // Arranging the transport controls passes their arranged size, 1280×720, to the
            // effect's Width and Height.
            TransportControls(player).Arrange(new Rect(0, 0, 1280, 720));

            Assert.Equal(1280f, Effects(player)[0].Properties["Width"]);
            Assert.Equal(720f, Effects(player)[0].Properties["Height"]);
        }

        [Fact]
        public void TheMediaEndTurnsTheCameraBackToTheFilesInitialViewAndStops()
        {
            CustomMediaElement2 player = Play(SphericalFile("end.mp4"));
            // The camera is moved away from the file's initial 90, −10 first, so the media end
            // must turn it back.
            Raise(TransportControls(player), "OnCameraUpdated", null, new CameraUpdateEventArgs(new Point(30, -20), CameraOperation.POINTER));

            player.MediaElement.RaiseMediaEnded();

            Assert.Equal(90f, Effects(player)[0].Properties["SpinX"]);
            Assert.Equal(-10f, Effects(player)[0].Properties["SpinY"]);
            Assert.Equal(MediaElementState.Stopped, player.MediaElement.CurrentState);
        }

        [Fact]
        public void PausingSphericalPlaybackShowsThePausedViewAndBlanksTheEffectsTexture()
        {
            CustomMediaElement2 player = Play(SphericalFile("pause.mp4"));
            Assert.Equal("SphericalPlaying", TransportControls(player).VisualStates.Last());
            // Duration and position put the pause in the middle of the media.
            player.MediaElement.NaturalDuration = new Duration(TimeSpan.FromSeconds(60));
            player.Position = TimeSpan.FromSeconds(10);

            player.Pause();

            Assert.Equal("SphericalPaused", TransportControls(player).VisualStates.Last());
            // Pausing moves the effect's ReturningFromPause to PausedStageOne as well as switching
            // the visual state.
            Assert.Equal(PlaybackState.PausedStageOne, Effects(player)[0].Properties["ReturningFromPause"]);
            player.Play();
            Assert.Equal("SphericalPlaying", TransportControls(player).VisualStates.Last());
        }

        [Fact]
        public void PlayPauseAndStopDriveTheMediaElementAndTheSystemStatus()
        {
            // Each call sets both the MediaElement state and the matching system media controls
            // status.
            CustomMediaElement2 player = new CustomMediaElement2 { SourceToPlay = Mp4.File("playback.mp4") };

            player.Pause();
            Assert.Equal(MediaElementState.Paused, player.MediaElement.CurrentState);
            Assert.Equal(MediaPlaybackStatus.Paused, player.SystemControls.PlaybackStatus);
            player.Play();
            Assert.Equal(MediaElementState.Playing, player.MediaElement.CurrentState);
            Assert.Equal(MediaPlaybackStatus.Playing, player.SystemControls.PlaybackStatus);
            player.Stop();
            Assert.Equal(MediaElementState.Stopped, player.MediaElement.CurrentState);
            Assert.Equal(MediaPlaybackStatus.Stopped, player.SystemControls.PlaybackStatus);
        }

        [Fact]
        public void TheSystemTransportButtonsControlPlaybackWhileEnabled()
        {
            CustomMediaElement2 player = new CustomMediaElement2 { SourceToPlay = Mp4.File("system-buttons.mp4") };
            // Until the system controls are enabled, their Pause button has no effect on playback.
            player.SystemControls.RaiseButtonPressed(SystemMediaTransportControlsButton.Pause);
            Assert.Equal(MediaElementState.Playing, player.MediaElement.CurrentState);

            player.IsSystemMediaTransportControlsEnabled = true;
            Assert.True(player.SystemControls.IsEnabled && player.SystemControls.IsPlayEnabled && player.SystemControls.IsPauseEnabled && player.SystemControls.IsStopEnabled);
            player.SystemControls.RaiseButtonPressed(SystemMediaTransportControlsButton.Pause);
            Assert.Equal(MediaElementState.Paused, player.MediaElement.CurrentState);
            player.SystemControls.RaiseButtonPressed(SystemMediaTransportControlsButton.Stop);
            Assert.Equal(MediaElementState.Stopped, player.MediaElement.CurrentState);
            player.SystemControls.RaiseButtonPressed(SystemMediaTransportControlsButton.Play);
            Assert.Equal(MediaElementState.Playing, player.MediaElement.CurrentState);

            // Once disabled again, button presses are ignored and the play button is no longer
            // enabled.
            player.IsSystemMediaTransportControlsEnabled = false;
            player.SystemControls.RaiseButtonPressed(SystemMediaTransportControlsButton.Pause);
            Assert.Equal(MediaElementState.Playing, player.MediaElement.CurrentState);
            Assert.False(player.SystemControls.IsPlayEnabled);
        }

        [Fact]
        public async Task TheScreenshotButtonHandsAScreenshotAtThePositionAndTheFilesSizeToTheVideoSnapshotCommand()
        {
            Command snapshot = new Command();
            // A 10 s, 1280×640 spherical movie: the screenshot takes its size from the file and
            // its duration limits the time below.
            CustomMediaElement2 player = Play(Mp4.Movie("screenshot.mp4", 10, 1280, 640, Mp4.Spherical("90", "-10")));
            player.VideoSnapshot = snapshot;
            player.MediaElement.Position = TimeSpan.FromSeconds(5);

            Raise(TransportControls(player), "ScreenshotButton_Tap", null, new TappedRoutedEventArgs());

            // The tap hands a ScreenshotEventArgs to the VideoSnapshot command, carrying the
            // position and a copy of the clip's effect.
            ImageStream screenshot = Assert.IsType<ScreenshotEventArgs>(snapshot.Parameter).ImageStream;
            Assert.Equal((TimeSpan.FromSeconds(5), 1280, 640), (screenshot.TimeFromStart, screenshot.Width, screenshot.Height));
            Assert.Equal(typeof(SingleView360Effect).FullName, Assert.Single(screenshot.VideoEffectDefinitions).ActivatableClassId);

            // A position of 11 s is past the 10 s end, so the screenshot time stops at 10 s.
            player.MediaElement.Position = TimeSpan.FromSeconds(11);
            Assert.Equal(TimeSpan.FromSeconds(10), (await player.GetScreenshotAsync()).TimeFromStart);
        }

        [Fact]
        public void ScreenshotSubscribersAreForwardedToTheTransportControlsOnce()
        {
            CustomMediaElement2 player = new CustomMediaElement2 { SourceToPlay = Mp4.File("screenshot-event.mp4") };
            int taps = 0;
            EventHandler<ScreenshotEventArgs> handler = (sender, e) => taps++;

            // The same handler is added twice and tapped once, then removed once and tapped again.
            // One tap in total means the duplicate was forwarded once, and a single removal
            // detaches it.
            player.ScreenshotButtonTapped += handler;
            player.ScreenshotButtonTapped += handler;
            Raise(TransportControls(player), "ScreenshotButton_Tap", null, new TappedRoutedEventArgs());
            player.ScreenshotButtonTapped -= handler;
            Raise(TransportControls(player), "ScreenshotButton_Tap", null, new TappedRoutedEventArgs());

            Assert.Equal(1, taps);
        }

        [Fact]
        public async Task APausedFrameIsCapturedWithoutTakingTheEffectOffTheClip()
        {
            CustomMediaElement2 player = Play(Mp4.Movie("capture.mp4", 10, 1280, 640, Mp4.Spherical("90", "-10")));
            player.Pause();

            // The captured frame is 3840×1920 rather than the file's 1280×640. It carries no
            // effects, while the clip itself keeps its one effect.
            ImageStream frame = await player.CapturePausedFrameWithoutEffectAsync();

            Assert.Equal((3840, 1920), (frame.Width, frame.Height));
            Assert.Empty(frame.VideoEffectDefinitions);
            Assert.Single(Effects(player));
        }

        [Fact]
        public async Task WithoutASourceThereIsNoScreenshot()
        {
            CustomMediaElement2 player = new CustomMediaElement2();

            // With no source loaded, both capture paths return null instead of throwing.
            Assert.Null(await player.GetScreenshotAsync());
            Assert.Null(await player.CapturePausedFrameWithoutEffectAsync());
        }

        [Fact]
        public void AFileDroppedOnThePlayerPlays()
        {
            // With IsDropPlay set, dropping a storage item on the player's Grid loads and plays
            // it.
            CustomMediaElement2 player = new CustomMediaElement2 { IsDropPlay = true };
            DataPackage package = new DataPackage();
            package.SetStorageItems(new[] { Mp4.File("drop.mp4") });

            ((Grid)player.Content).RaiseDrop(new DragEventArgs(package.GetView()));

            Assert.True(player.IsSourceLoaded);
            Assert.Equal(MediaElementState.Playing, player.MediaElement.CurrentState);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ADropIsRefusedWithoutDropPlayAndGoesToTheAppsHandlerWhenItHasOne(bool appHandlesDrop)
        {
            // In one row neither IsDropPlay nor a handler is set and the drop is ignored. In the
            // other the DropPlayDrop handler receives the drop, and the player still loads
            // nothing.
            CustomMediaElement2 player = new CustomMediaElement2 { IsDropPlay = appHandlesDrop };
            DragEventArgs dropped = null;
            if (appHandlesDrop)
            {
                player.DropPlayDrop += (sender, e) => dropped = e;
            }
            DataPackage package = new DataPackage();
            package.SetStorageItems(new[] { Mp4.File("drop-refused.mp4") });
            DragEventArgs drop = new DragEventArgs(package.GetView());

            ((Grid)player.Content).RaiseDrop(drop);

            Assert.False(player.IsSourceLoaded);
            Assert.Equal(appHandlesDrop ? drop : null, dropped);
        }

        [Fact]
        public void AMediaFailureReachesThePlayersMediaFailedEvent()
        {
            CustomMediaElement2 player = new CustomMediaElement2();
            ExceptionRoutedEventArgs failure = new ExceptionRoutedEventArgs("unsupported");
            ExceptionRoutedEventArgs received = null;
            player.MediaFailed += (sender, e) => received = e;

            // The same args instance must arrive, not a copy.
            player.MediaElement.RaiseMediaFailed(failure);

            Assert.Same(failure, received);
        }

        [Fact]
        public void ThePlaybackRateButtonCyclesFromOneToOneAndAHalfToTwoAndBack()
        {
            CustomMediaElement2 player = new CustomMediaElement2();
            List<double> rates = new List<double>();

            // Three taps step the rate through 1.5, 2 and back to 1, and DefaultPlaybackRate is
            // kept equal to the rate after each tap.
            for (int tap = 0; tap < 3; tap++)
            {
                Raise(TransportControls(player), "ChangePlaybackRate_Tap", null, new TappedRoutedEventArgs());
                rates.Add(player.MediaElement.PlaybackRate);
                Assert.Equal(player.MediaElement.PlaybackRate, player.MediaElement.DefaultPlaybackRate);
            }

            Assert.Equal(new[] { 1.5, 2, 1 }, rates);
        }

        [Fact]
        public void ScrubbingPausesThePlayerUntilTheSliderIsLetGoAndNeedsNoPlayer()
        {
            CustomMediaElement2 player = new CustomMediaElement2 { SourceToPlay = Mp4.File("scrub.mp4") };

            // Scrubbing pauses the player, and letting go resumes playback.
            Raise(TransportControls(player), "ProgressSliderManipulationStarted", null, null);
            Assert.Equal(MediaElementState.Paused, player.MediaElement.CurrentState);
            Raise(TransportControls(player), "ProgressSliderManipulationCompleted", null, null);
            Assert.Equal(MediaElementState.Playing, player.MediaElement.CurrentState);

            // Fresh controls with no player attached must handle both slider events without
            // throwing.
            Raise(new CustomMediaTransportControls2(), "ProgressSliderManipulationStarted", null, null);
            Raise(new CustomMediaTransportControls2(), "ProgressSliderManipulationCompleted", null, null);
        }

        [Fact]
        public void ARateSetElsewhereRestartsTheCycleAndPausingAtTheStartResetsIt()
        {
            CustomMediaElement2 player = new CustomMediaElement2 { SourceToPlay = Mp4.File("rate.mp4") };
            // One tap raises the rate to 1.5; the pause that follows at position zero puts it back
            // to 1.
            Raise(TransportControls(player), "ChangePlaybackRate_Tap", null, new TappedRoutedEventArgs());

            player.Pause();
            Assert.Equal(1, player.MediaElement.PlaybackRate);

            // From a rate the cycle does not produce, such as 0.5, the next tap goes to 1.
            player.MediaElement.PlaybackRate = 0.5;
            Raise(TransportControls(player), "ChangePlaybackRate_Tap", null, new TappedRoutedEventArgs());
            Assert.Equal(1, player.MediaElement.PlaybackRate);
        }

        [Fact]
        public void AMeasurePassCopiesThePlayersButtonSettingsToTheTransportControls()
        {
            CustomMediaElement2 player = new CustomMediaElement2 { IsPlaybackRateEnabled = true, IsScreenshotEnabled = true, IsFastForwardButtonVisible = true, IsFastRewindEnabled = true };
            CustomMediaTransportControls2 controls = TransportControls(player);

            // The measure pass copies the four settings the player sets. FastForwardEnabled and
            // FastRewindButtonVisible were left unset on the player and stay false.
            controls.Measure(new Size(800, 600));

            Assert.True(controls.IsPlaybackRateEnabled && controls.IsScreenshotEnabled && controls.IsFastForwardButtonVisible && controls.IsFastRewindEnabled);
            Assert.False(controls.IsFastForwardEnabled || controls.IsFastRewindButtonVisible);
        }

        [Fact]
        public void TheControlPanelFadesInOnAPointerMoveAndOutWhenItsTimerTicks()
        {
            CustomMediaElement2 player = new CustomMediaElement2 { SourceToPlay = Mp4.File("fade.mp4") };
            CustomMediaTransportControls2 controls = TransportControls(player);
            // The fade timer is a non-public property, read by reflection so its running state can
            // be checked.
            DispatcherTimer timer = (DispatcherTimer)controls.GetType().GetProperty("Timer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controls);

            Raise(controls, "RootGrid_PointerMoved", null, Pointer(0, 0));
            Assert.Equal("ControlPanelFadeIn", controls.VisualStates.Last());
            Assert.True(timer.IsEnabled);
            Raise(controls, "Timer_Tick", timer, null);
            Assert.Equal("ControlPanelFadeOut", controls.VisualStates.Last());
            Assert.False(timer.IsEnabled);

            // While paused, a pointer move does not start the fade-out timer.
            player.Pause();
            Raise(controls, "RootGrid_PointerMoved", null, Pointer(0, 0));
            Assert.False(timer.IsEnabled);
        }

        [Fact]
        public void DraggingTurnsTheCameraAndStopsAtNinetyDegreesUpOrDown()
        {
            // The control is arranged so that drag deltas can be turned into angles; pressing the
            // pointer switches autoplay off.
            Camera360TrackingControl tracking = new Camera360TrackingControl { IsAutoplayEnabled = true };
            tracking.Arrange(new Rect(0, 0, 135, 110));
            CameraUpdateEventArgs update = null;
            tracking.CameraUpdated += (sender, e) => update = e;

            tracking.RaisePointerPressed(Pointer(0, 0));
            Assert.False(tracking.IsAutoplayEnabled);
            tracking.RaisePointerMoved(Pointer(10, 30));
            Assert.Equal(new Point(10, 30), update.Value);
            // A move of 130 would tilt past 90°, so Y stops at 90. Without autoplay on offer, the
            // update carries the absolute angles under DEFAULT.
            tracking.RaisePointerMoved(Pointer(10, 130));

            Assert.Equal(new Point(10, 90), update.Value);
            Assert.Equal(CameraOperation.DEFAULT, update.CameraOperation);
            Assert.Equal(90, tracking.CameraAngleY);
        }

        [Fact]
        public void DirectionStepsTurnTheCameraThirtyDegreesAndStopAtNinety()
        {
            Camera360TrackingControl tracking = new Camera360TrackingControl();
            CameraUpdateEventArgs update = null;
            tracking.CameraUpdated += (sender, e) => update = e;

            // Left adds 30° to X and each Right subtracts 30°: 30, then 0, then −30.
            Raise(tracking, "OnLeft", null, new RoutedEventArgs());
            Assert.Equal(30, tracking.CameraAngleX);
            Raise(tracking, "OnRight", null, new RoutedEventArgs());
            Raise(tracking, "OnRight", null, new RoutedEventArgs());
            Assert.Equal(-30, tracking.CameraAngleX);
            // Four Up steps give 30, 60, 90 and 90, since the last one is capped. The Down after
            // them lands on 60.
            for (int step = 0; step < 4; step++)
            {
                Raise(tracking, "OnUp", null, new RoutedEventArgs());
            }
            Assert.Equal(90, tracking.CameraAngleY);
            Raise(tracking, "OnDown", null, new RoutedEventArgs());

            Assert.Equal(new Point(-30, 60), update.Value);
            Assert.Equal(CameraOperation.DEFAULT, update.CameraOperation);
        }

        [Fact]
        public void WithAutoplayOfferedStepsAndDragsSendOnlyTheChange()
        {
            // ResetState(true) offers and enables autoplay and zeroes the 50° X angle set before
            // it.
            Camera360TrackingControl tracking = new Camera360TrackingControl { CameraAngleX = 50 };
            tracking.Arrange(new Rect(0, 0, 135, 110));
            tracking.ResetState(true);
            Assert.True(tracking.CanAutoplay && tracking.IsAutoplayEnabled);
            Assert.Equal(0, tracking.CameraAngleX);
            List<CameraUpdateEventArgs> updates = new List<CameraUpdateEventArgs>();
            tracking.CameraUpdated += (sender, e) => updates.Add(e);

            // With autoplay offered, each update carries only the change: Up sends (0, 30). The
            // drag from 0,0 to 5,5 sends (5, 5), and the move on to 15,5 sends (10, 0).
            Raise(tracking, "OnUp", null, new RoutedEventArgs());
            tracking.RaisePointerPressed(Pointer(0, 0));
            tracking.RaisePointerMoved(Pointer(5, 5));
            tracking.RaisePointerMoved(Pointer(15, 5));

            Assert.False(tracking.IsAutoplayEnabled);
            Assert.Equal(new[] { new Point(0, 30), new Point(5, 5), new Point(10, 0) }, updates.Select(update => update.Value));
            Assert.Equal(new[] { CameraOperation.UP, CameraOperation.POINTER, CameraOperation.POINTER }, updates.Select(update => update.CameraOperation));
        }

        [Fact]
        public void TheAutoplayToggleTurnsAutoplayOnAndReportsIt()
        {
            Camera360TrackingControl tracking = new Camera360TrackingControl();
            AutoplayUpdateEventArgs update = null;
            tracking.AutoplayUpdated += (sender, e) => update = e;

            // The toggle button passed as sender is checked, so autoplay turns on and the event
            // reports it as enabled.
            Raise(tracking, "OnAutoplayButtonClick", new Windows.UI.Xaml.Controls.Primitives.ToggleButton { IsChecked = true }, new RoutedEventArgs());

            Assert.True(tracking.IsAutoplayEnabled);
            Assert.True(update.IsEnabled);
        }

        /// <summary>
        /// Runs the pause control's draw handler on a session over a fresh frame's surface and
        /// returns the frame, so its draw calls can be read.
        /// </summary>
        private static VideoFrame Draw(Camera360PauseControl pause, CanvasAnimatedControl canvas)
        {
            VideoFrame frame = Host.Frame(0);
            Raise(pause, "OnDraw", canvas, new CanvasAnimatedDrawEventArgs(CanvasRenderTarget.CreateFromDirect3D11Surface(new CanvasDevice(), frame.Direct3DSurface).CreateDrawingSession()));
            return frame;
        }

        /// <summary>
        /// The 800×600 arrangement sets the projection's aspect ratio, and resources are created
        /// before any draw.
        /// </summary>
        private static Camera360PauseControl Paused(CanvasAnimatedControl canvas)
        {
            Camera360PauseControl pause = new Camera360PauseControl();
            pause.Arrange(new Rect(0, 0, 800, 600));
            Raise(pause, "OnCreateResources", canvas, new CanvasCreateResourcesEventArgs());
            return pause;
        }

        [Fact]
        public void ThePausedViewDrawsTheLastFrameOnTheSphereEasingTowardThePausedAngle()
        {
            CanvasAnimatedControl canvas = new CanvasAnimatedControl();
            Camera360PauseControl pause = Paused(canvas);
            Color[] lastFrame = { Colors.White, Colors.Black, Colors.Black, Colors.White };
            // A 2×2 bitmap stands for the last frame, so its pixels can be matched on the draw.
            pause.SetBitmap(CanvasBitmap.CreateFromColors(canvas, lastFrame, 2, 2));
            pause.PausedAngleX = 40;

            // PausedAngleX is 40, but the first draw looks at 10°, so the view moves only part of
            // the way toward the paused angle in one draw.
            DrawCall draw = Assert.Single(Draw(pause, canvas).Direct3DSurface.DrawCalls);

            Assert.Equal("Renderer.Draw", draw.Name);
            Assert.Equal(lastFrame, ((CanvasBitmap)draw.Args[0]).GetPixelColors());
            Assert.Equal(LookAt(10, 0), draw.Args[1]);
            // The projection uses a field of view of 1 radian, an aspect of 800/600, and near and
            // far planes at 0.1 and 10.
            Assert.Equal(Matrix4x4.CreatePerspectiveFieldOfView(1, 800f / 600f, 0.1f, 10), draw.Args[2]);
        }

        [Fact]
        public void AfterTheBitmapIsClearedTheViewJumpsToThePausedAngleOnABlankTexture()
        {
            CanvasAnimatedControl canvas = new CanvasAnimatedControl();
            Camera360PauseControl pause = Paused(canvas);
            pause.PausedAngleX = 40;

            // After ClearBitmap the texture is the control's size (800×600) in default colours,
            // and the view goes straight to 40° with no easing.
            pause.ClearBitmap();
            DrawCall draw = Draw(pause, canvas).Direct3DSurface.DrawCalls[0];

            Assert.Equal(new Color[800 * 600], ((CanvasBitmap)draw.Args[0]).GetPixelColors());
            Assert.Equal(LookAt(40, 0), draw.Args[1]);
        }

        [Fact]
        public void AutoplaySpinsAcrossAndEasesTheViewTowardLevelUntilReset()
        {
            CanvasAnimatedControl canvas = new CanvasAnimatedControl();
            Camera360PauseControl pause = Paused(canvas);
            pause.PausedAngleY = -20;
            Draw(pause, canvas);
            pause.IsAutoplayEnabled = true;

            // One autoplay update spins X by 0.2. Y moves from −20 toward level by ln(20)·0.04.
            Raise(pause, "OnUpdate", canvas, new CanvasAnimatedUpdateEventArgs());
            Assert.Equal(0.2f, pause.PausedAngleX);
            Assert.Equal(-20 + (float)Math.Log(20) * 0.04f, pause.PausedAngleY);
            // Level already, with the view still easing up from below: it stays level.
            pause.PausedAngleY = 0;
            // At level the Y step stays zero, so the view does not overshoot.
            Raise(pause, "OnUpdate", canvas, new CanvasAnimatedUpdateEventArgs());
            Assert.Equal(0, pause.PausedAngleY);

            // ResetState(false) puts both angles back to zero, and an update with autoplay off
            // leaves them there.
            pause.ResetState(false);
            Raise(pause, "OnUpdate", canvas, new CanvasAnimatedUpdateEventArgs());
            Assert.Equal(0, pause.PausedAngleX);
            Assert.Equal(0, pause.PausedAngleY);
        }

        private static ThumbnailPreviewControl Preview(CustomMediaElement2 player, Slider slider)
        {
            ThumbnailPreviewControl preview = new ThumbnailPreviewControl();
            // The window is 1280 wide. The slider spans x 100 to 400, and the media lasts 200 s.
            Window.Current.Bounds = new Rect(0, 0, 1280, 720);
            slider.Arrange(new Rect(100, 600, 300, 20));
            player.MediaElement.NaturalDuration = new Duration(TimeSpan.FromSeconds(200));
            preview.SetSliderControl(slider);
            preview.Initialize(player, player.currentStorageFile.OpenAsync(FileAccessMode.Read).GetAwaiter().GetResult());
            preview.IsThumbnailPreviewEnabled = true;
            return preview;
        }

        /// <summary>
        /// At pointer x 250 the slider is half covered (150 of 300), giving 100 s, and the
        /// preview's left edge is 150. Past the slider's end the time stops at 198 s and the left
        /// edge at 1080, inside the 1280 window. Left of the slider both are clamped to 0.
        /// </summary>
        [Theory]
        [InlineData(250, 150, 100)]
        [InlineData(1250, 1080, 198)]
        [InlineData(60, 0, 0)]
        public void ThePreviewShowsTheTimeUnderThePointerOnTheSliderAndStaysInTheWindow(double pointerX, double left, double seconds)
        {
            Slider slider = new Slider();
            ThumbnailPreviewControl preview = Preview(new CustomMediaElement2 { SourceToPlay = Mp4.File("preview-" + pointerX + ".mp4") }, slider);

            slider.RaisePointerEntered(Pointer(pointerX, 610));

            Grid content = (Grid)preview.Content;
            Assert.Equal(Visibility.Visible, preview.Visibility);
            Assert.Equal(left, preview.Margin.Left);
            Assert.Equal(TimeSpan.FromSeconds(seconds), ((MediaElement)content.Children[0]).Position);
            // The label shows the same time as the preview's position, formatted as hh:mm:ss.
            Assert.Equal(TimeSpan.FromSeconds(seconds).ToString(@"hh\:mm\:ss"), ((TextBlock)content.Children[1]).Text);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void NoPreviewShowsInSphericalViewOrOnceThePreviewIsTurnedOff(bool spherical)
        {
            Slider slider = new Slider();
            ThumbnailPreviewControl preview = Preview(spherical ? Play(SphericalFile("preview-spherical.mp4")) : new CustomMediaElement2 { SourceToPlay = Mp4.File("preview-off.mp4") }, slider);
            // In the spherical row the preview stays enabled but the player is in spherical view;
            // in the flat row the preview is turned off. Both rows must stay collapsed.
            preview.IsThumbnailPreviewEnabled = spherical;

            slider.RaisePointerEntered(Pointer(250, 610));

            Assert.Equal(Visibility.Collapsed, preview.Visibility);
        }

        [Fact]
        public void TheDirectionPadsButtonsRaiseUpDownLeftAndRight()
        {
            DirectionPadControl pad = new DirectionPadControl();
            List<string> raised = new List<string>();
            pad.Up += (sender, e) => raised.Add("Up");
            pad.Down += (sender, e) => raised.Add("Down");
            pad.Left += (sender, e) => raised.Add("Left");
            pad.Right += (sender, e) => raised.Add("Right");

            foreach (string button in new[] { "Up", "Down", "Left", "Right" })
            {
                // The handler names are built from the button names, for example OnUpBtnClick.
                Raise(pad, "On" + button + "BtnClick", null, new RoutedEventArgs());
            }

            Assert.Equal(new[] { "Up", "Down", "Left", "Right" }, raised);
        }
    }
}
