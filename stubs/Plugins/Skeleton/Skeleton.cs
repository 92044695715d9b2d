// Stand-in for Xamarin.Forms.Skeleton 2.x (not the real package): the Skeleton attached properties and animation settings (nothing is animated).
using System;
using Xamarin.Forms.Skeleton.Animations;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.Skeleton.Animations
{
    public enum AnimationTypes { None, Beat, Fade, HorizontalShake, VerticalShake }

    public abstract class BaseAnimation
    {
        protected BaseAnimation(uint interval, double? parameter)
        {
            Interval = interval;
            Parameter = parameter;
        }

        public uint Interval { get; }
        public double? Parameter { get; }
    }

    public class BeatAnimation : BaseAnimation { public BeatAnimation(uint interval = 500, double? parameter = 1.1) : base(interval, parameter) { } }
    public class FadeAnimation : BaseAnimation { public FadeAnimation(uint interval = 500, double? parameter = 0.6) : base(interval, parameter) { } }
    public class HorizontalShakeAnimation : BaseAnimation { public HorizontalShakeAnimation(uint interval = 200, double? parameter = 20) : base(interval, parameter) { } }
    public class VerticalShakeAnimation : BaseAnimation { public VerticalShakeAnimation(uint interval = 200, double? parameter = 20) : base(interval, parameter) { } }
}

namespace Xamarin.Forms.Skeleton
{
    public static class Skeleton
    {
        public static readonly BindableProperty IsParentProperty =
            BindableProperty.CreateAttached("IsParent", typeof(bool), typeof(Skeleton), false);

        /// <summary>
        /// None of these attached properties has a change callback here, so setting IsBusy starts
        /// no Animation and applies no BackgroundColor, unlike Xamarin.Forms.Skeleton, which reacts
        /// to IsBusy changes on the view.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.CreateAttached("IsBusy", typeof(bool), typeof(Skeleton), false);

        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.CreateAttached("BackgroundColor", typeof(Color), typeof(Skeleton), Color.Default);

        public static readonly BindableProperty AnimationProperty =
            BindableProperty.CreateAttached("Animation", typeof(BaseAnimation), typeof(Skeleton), null);

        public static void SetIsParent(BindableObject b, bool value) => b.SetValue(IsParentProperty, value);
        public static bool GetIsParent(BindableObject b) => (bool)b.GetValue(IsParentProperty);
        public static void SetIsBusy(BindableObject b, bool value) => b.SetValue(IsBusyProperty, value);
        public static bool GetIsBusy(BindableObject b) => (bool)b.GetValue(IsBusyProperty);
        public static void SetBackgroundColor(BindableObject b, Color value) => b.SetValue(BackgroundColorProperty, value);
        public static Color GetBackgroundColor(BindableObject b) => (Color)b.GetValue(BackgroundColorProperty);
        public static void SetAnimation(BindableObject b, BaseAnimation value) => b.SetValue(AnimationProperty, value);
        public static BaseAnimation GetAnimation(BindableObject b) => (BaseAnimation)b.GetValue(AnimationProperty);
    }

    public class DefaultAnimationExtension : IMarkupExtension<BaseAnimation>
    {
        public AnimationTypes Source { get; set; }
        public uint Interval { get; set; }
        public double? Parameter { get; set; }

        public BaseAnimation ProvideValue(IServiceProvider serviceProvider)
        {
            switch (Source)
            {
                case AnimationTypes.Beat: return Interval > 0 ? new BeatAnimation(Interval, Parameter ?? 1.1) : new BeatAnimation(parameter: Parameter ?? 1.1);
                case AnimationTypes.Fade: return Interval > 0 ? new FadeAnimation(Interval, Parameter ?? 0.6) : new FadeAnimation(parameter: Parameter ?? 0.6);
                case AnimationTypes.HorizontalShake: return Interval > 0 ? new HorizontalShakeAnimation(Interval, Parameter ?? 20) : new HorizontalShakeAnimation(parameter: Parameter ?? 20);
                case AnimationTypes.VerticalShake: return Interval > 0 ? new VerticalShakeAnimation(Interval, Parameter ?? 20) : new VerticalShakeAnimation(parameter: Parameter ?? 20);
                default: return null;
            }
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
