// Stand-in for XamEffects 1.x (not the real package): the TouchEffect and Commands attached properties; StandIn.Touch performs the tap they stand for.
using System.Windows.Input;
using Xamarin.Forms;

namespace XamEffects
{
    public static class TouchEffect
    {
        /// <summary>
        /// These attached properties have no change callbacks here, so setting them adds no effect
        /// to the view, unlike XamEffects, which attaches its touch effect when they are set.
        /// </summary>
        public static readonly BindableProperty ColorProperty =
            BindableProperty.CreateAttached("Color", typeof(Color), typeof(TouchEffect), Color.Default);

        public static readonly BindableProperty NativeAnimationProperty =
            BindableProperty.CreateAttached("NativeAnimation", typeof(bool), typeof(TouchEffect), false);

        public static void SetColor(BindableObject view, Color value) => view.SetValue(ColorProperty, value);
        public static Color GetColor(BindableObject view) => (Color)view.GetValue(ColorProperty);
        public static void SetNativeAnimation(BindableObject view, bool value) => view.SetValue(NativeAnimationProperty, value);
        public static bool GetNativeAnimation(BindableObject view) => (bool)view.GetValue(NativeAnimationProperty);
    }

    public static class Commands
    {
        public static readonly BindableProperty TapProperty =
            BindableProperty.CreateAttached("Tap", typeof(ICommand), typeof(Commands), null);

        public static readonly BindableProperty TapParameterProperty =
            BindableProperty.CreateAttached("TapParameter", typeof(object), typeof(Commands), null);

        public static readonly BindableProperty LongTapProperty =
            BindableProperty.CreateAttached("LongTap", typeof(ICommand), typeof(Commands), null);

        public static readonly BindableProperty LongTapParameterProperty =
            BindableProperty.CreateAttached("LongTapParameter", typeof(object), typeof(Commands), null);

        public static void SetTap(BindableObject view, ICommand value) => view.SetValue(TapProperty, value);
        public static ICommand GetTap(BindableObject view) => (ICommand)view.GetValue(TapProperty);
        public static void SetTapParameter(BindableObject view, object value) => view.SetValue(TapParameterProperty, value);
        public static object GetTapParameter(BindableObject view) => view.GetValue(TapParameterProperty);
        public static void SetLongTap(BindableObject view, ICommand value) => view.SetValue(LongTapProperty, value);
        public static ICommand GetLongTap(BindableObject view) => (ICommand)view.GetValue(LongTapProperty);
        public static void SetLongTapParameter(BindableObject view, object value) => view.SetValue(LongTapParameterProperty, value);
        public static object GetLongTapParameter(BindableObject view) => view.GetValue(LongTapParameterProperty);
    }
}

namespace XamEffects.StandIn
{
    // Stand-in only: the user's finger on a view that carries XamEffects commands. Returns whether a command ran.
    public static class Touch
    {
        /// <summary>
        /// A null command or a CanExecute that returns false gives false and runs nothing.
        /// </summary>
        static bool Run(ICommand command, object parameter)
        {
            if (command == null || !command.CanExecute(parameter)) return false;
            command.Execute(parameter);
            return true;
        }

        public static bool Tap(BindableObject view) => Run(Commands.GetTap(view), Commands.GetTapParameter(view));
        public static bool LongTap(BindableObject view) => Run(Commands.GetLongTap(view), Commands.GetLongTapParameter(view));
    }
}
