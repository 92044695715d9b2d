/*
 * WebView subclass with three two-way bindable properties, Uri, Url and IsPdf, that other code can
 * bind to. Each setter skips the write when the new value equals the current one, comparing
 * strings ordinally. Otherwise it stores the value in the bindable property and raises a change
 * notification.
 */
using Xamarin.Forms;

namespace Velnobex.Controls
{
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty UriProperty =
        BindableProperty.Create(nameof(Uri), typeof(string), typeof(CustomWebView), default(string), BindingMode.TwoWay);

        /// <summary>
        /// The getter reads the bindable property, so the equality check also sees values that came
        /// in through a binding.
        /// </summary>
        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set
            {
                if (string.Equals(Uri, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                SetValue(UriProperty, value);
                OnPropertyChanged();
            }
        }
        public static readonly BindableProperty UrlProperty =
       BindableProperty.Create(nameof(Url), typeof(string), typeof(CustomWebView), default(string), BindingMode.TwoWay);
        public static readonly BindableProperty IsPdfProperty =
      BindableProperty.Create(nameof(IsPdf), typeof(bool), typeof(CustomWebView), false, BindingMode.TwoWay);
        public bool IsPdf
        {
            get { return (bool)GetValue(IsPdfProperty); }
            set
            {
                // Plain boolean comparison. The property is false until it is set.
                if (IsPdf == value)
                {
                    return;
                }
                SetValue(IsPdfProperty, value);
                OnPropertyChanged();
            }
        }
        public CustomWebView()
        {

        }
        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set
            {
                if (string.Equals(Url, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                SetValue(UrlProperty, value);
                OnPropertyChanged();
            }
        }

    }
}
