// Stand-in for LeoJHarris.XForms.Plugin.EnhancedEntry (not the real package): an Entry with border settings that moves focus to NextEntry on Completed.
using Xamarin.Forms;

namespace LeoJHarris.FormsPlugin.Abstractions
{
    public enum ReturnKeyTypes { Default, Go, Google, Join, Next, Route, Search, Send, Yahoo, Done, EmergencyCall }

    public class EnhancedEntry : Entry
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(EnhancedEntry), Color.Transparent);

        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(int), typeof(EnhancedEntry), 0);

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(EnhancedEntry), 0);

        public static readonly BindableProperty TopBottomPaddingProperty =
            BindableProperty.Create(nameof(TopBottomPadding), typeof(int), typeof(EnhancedEntry), 0);

        public static readonly BindableProperty LeftRightPaddingProperty =
            BindableProperty.Create(nameof(LeftRightPadding), typeof(int), typeof(EnhancedEntry), 0);

        public static readonly BindableProperty PaddingLeftProperty =
            BindableProperty.Create(nameof(PaddingLeft), typeof(int), typeof(EnhancedEntry), 0);

        public static readonly BindableProperty LeftIconProperty =
            BindableProperty.Create(nameof(LeftIcon), typeof(string), typeof(EnhancedEntry), null);

        public static readonly BindableProperty ReturnKeyTypeProperty =
            BindableProperty.Create(nameof(ReturnKeyType), typeof(ReturnKeyTypes), typeof(EnhancedEntry), ReturnKeyTypes.Done);

        public static readonly BindableProperty NextEntryProperty =
            BindableProperty.Create(nameof(NextEntry), typeof(View), typeof(EnhancedEntry), null);

        public EnhancedEntry()
        {
            Completed += (sender, e) => NextEntry?.Focus();
        }

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public int BorderWidth { get => (int)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public int TopBottomPadding { get => (int)GetValue(TopBottomPaddingProperty); set => SetValue(TopBottomPaddingProperty, value); }
        public int LeftRightPadding { get => (int)GetValue(LeftRightPaddingProperty); set => SetValue(LeftRightPaddingProperty, value); }
        public int PaddingLeft { get => (int)GetValue(PaddingLeftProperty); set => SetValue(PaddingLeftProperty, value); }
        public string LeftIcon { get => (string)GetValue(LeftIconProperty); set => SetValue(LeftIconProperty, value); }
        public ReturnKeyTypes ReturnKeyType { get => (ReturnKeyTypes)GetValue(ReturnKeyTypeProperty); set => SetValue(ReturnKeyTypeProperty, value); }
        public View NextEntry { get => (View)GetValue(NextEntryProperty); set => SetValue(NextEntryProperty, value); }
    }
}
