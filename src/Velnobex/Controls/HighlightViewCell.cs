/*
 * Declares a ViewCell with a bindable SelectedBackgroundColor that defaults to Color.Default; the
 * class itself only stores the value.
 */
using Xamarin.Forms;

namespace Velnobex.Controls
{
    // Celda de lista que se resalta con SelectedBackgroundColor al seleccionarla (BusinessDetailPage)
    public class HighlightViewCell : ViewCell
    {
        public static readonly BindableProperty SelectedBackgroundColorProperty =
            BindableProperty.Create(nameof(SelectedBackgroundColor), typeof(Color), typeof(HighlightViewCell), Color.Default);

        public Color SelectedBackgroundColor
        {
            get => (Color)GetValue(SelectedBackgroundColorProperty);
            set => SetValue(SelectedBackgroundColorProperty, value);
        }
    }
}
