// Stand-in for Com.Airbnb.Xamarin.Forms.Lottie 2.x/3.0 (not the real package): AnimationView keeps its playing state (nothing is drawn).
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Lottie.Forms
{
    public class AnimationView : View
    {
        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create(nameof(Progress), typeof(float), typeof(AnimationView), 0f);

        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(string), typeof(AnimationView), null,
                propertyChanged: (b, o, n) => ((AnimationView)b).AutoPlayIfNeeded());

        public static readonly BindableProperty ImageAssetsFolderProperty =
            BindableProperty.Create(nameof(ImageAssetsFolder), typeof(string), typeof(AnimationView), null);

        public static readonly BindableProperty IsPlayingProperty =
            BindableProperty.Create(nameof(IsPlaying), typeof(bool), typeof(AnimationView), false);

        public static readonly BindableProperty DurationProperty =
            BindableProperty.Create(nameof(Duration), typeof(TimeSpan), typeof(AnimationView), default(TimeSpan));

        public static readonly BindableProperty LoopProperty =
            BindableProperty.Create(nameof(Loop), typeof(bool), typeof(AnimationView), false,
                propertyChanged: (b, o, n) => ((AnimationView)b).AutoPlayIfNeeded());

        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(AnimationView), false,
                propertyChanged: (b, o, n) => ((AnimationView)b).AutoPlayIfNeeded());

        public static readonly BindableProperty SpeedProperty =
            BindableProperty.Create(nameof(Speed), typeof(float), typeof(AnimationView), 1f);

        public static readonly BindableProperty CacheCompositionProperty =
            BindableProperty.Create(nameof(CacheComposition), typeof(bool), typeof(AnimationView), true);

        public static readonly BindableProperty ClickedCommandProperty =
            BindableProperty.Create(nameof(ClickedCommand), typeof(ICommand), typeof(AnimationView), null);

        public static readonly BindableProperty PlaybackStartedCommandProperty =
            BindableProperty.Create(nameof(PlaybackStartedCommand), typeof(ICommand), typeof(AnimationView), null);

        public static readonly BindableProperty PlaybackFinishedCommandProperty =
            BindableProperty.Create(nameof(PlaybackFinishedCommand), typeof(ICommand), typeof(AnimationView), null);

        public event EventHandler OnPlay;
        public event EventHandler OnPause;
        public event EventHandler OnFinish;
        public event EventHandler OnClick;

        public float Progress { get => (float)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
        public string Animation { get => (string)GetValue(AnimationProperty); set => SetValue(AnimationProperty, value); }
        public string ImageAssetsFolder { get => (string)GetValue(ImageAssetsFolderProperty); set => SetValue(ImageAssetsFolderProperty, value); }
        public bool IsPlaying { get => (bool)GetValue(IsPlayingProperty); set => SetValue(IsPlayingProperty, value); }
        public TimeSpan Duration { get => (TimeSpan)GetValue(DurationProperty); set => SetValue(DurationProperty, value); }
        public bool Loop { get => (bool)GetValue(LoopProperty); set => SetValue(LoopProperty, value); }
        public bool AutoPlay { get => (bool)GetValue(AutoPlayProperty); set => SetValue(AutoPlayProperty, value); }
        public float Speed { get => (float)GetValue(SpeedProperty); set => SetValue(SpeedProperty, value); }
        public bool CacheComposition { get => (bool)GetValue(CacheCompositionProperty); set => SetValue(CacheCompositionProperty, value); }
        public ICommand ClickedCommand { get => (ICommand)GetValue(ClickedCommandProperty); set => SetValue(ClickedCommandProperty, value); }
        public ICommand PlaybackStartedCommand { get => (ICommand)GetValue(PlaybackStartedCommandProperty); set => SetValue(PlaybackStartedCommandProperty, value); }
        public ICommand PlaybackFinishedCommand { get => (ICommand)GetValue(PlaybackFinishedCommandProperty); set => SetValue(PlaybackFinishedCommandProperty, value); }

        // An auto-playing looping animation is playing as soon as it has something to play.
        void AutoPlayIfNeeded()
        {
            if (AutoPlay && Loop && !string.IsNullOrEmpty(Animation)) IsPlaying = true;
        }

        static void Run(ICommand command)
        {
            if (command != null && command.CanExecute(null)) command.Execute(null);
        }

        public void Play()
        {
            IsPlaying = true;
            OnPlay?.Invoke(this, EventArgs.Empty);
            Run(PlaybackStartedCommand);
            // Without Loop, playback finishes at once. Progress jumps to 1, and OnFinish and
            // PlaybackFinishedCommand run before Play returns, whereas the Lottie library plays
            // over the animation's duration and finishes later.
            if (!Loop)
            {
                Progress = 1f;
                IsPlaying = false;
                OnFinish?.Invoke(this, EventArgs.Empty);
                Run(PlaybackFinishedCommand);
            }
        }

        public void Pause()
        {
            IsPlaying = false;
            OnPause?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The to bound is ignored: playback starts at from and runs as a full Play, unlike the
        /// library, which plays only the segment between the two progress values.
        /// </summary>
        public void PlayProgressSegment(float from, float to)
        {
            Progress = from;
            Play();
        }

        /// <summary>
        /// Both frame bounds are ignored, so this is a plain Play, unlike the library, which plays
        /// only the given frames.
        /// </summary>
        public void PlayFrameSegment(int from, int to) => Play();

        // Stand-in only: the user taps the animation.
        public void SendClicked()
        {
            OnClick?.Invoke(this, EventArgs.Empty);
            Run(ClickedCommand);
        }
    }
}
