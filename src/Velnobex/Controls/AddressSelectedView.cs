/*
 * Shows an address as three stacked labels for the nickname, the address and the reference, each
 * bound to this view's own bindable properties. Setting a property, directly or through a binding
 * from a page, updates its label at once. isClose, Latitud and Longitud are held as bindable
 * values, but this view does not display them.
 */
using Xamarin.Forms;

namespace Velnobex.Controls
{
    public class AddressSelectedView : ContentView
    {
        /// <summary>
        /// The text properties default to null, which leaves their labels empty, while Latitud and
        /// Longitud default to 0 and isClose to false.
        /// </summary>
        public static readonly BindableProperty ApodoDireccionProperty = BindableProperty.Create(nameof(ApodoDireccion), typeof(string), typeof(AddressSelectedView), null);
        public static readonly BindableProperty DireccionProperty = BindableProperty.Create(nameof(Direccion), typeof(string), typeof(AddressSelectedView), null);
        public static readonly BindableProperty ReferenciaProperty = BindableProperty.Create(nameof(Referencia), typeof(string), typeof(AddressSelectedView), null);
        public static readonly BindableProperty isCloseProperty = BindableProperty.Create(nameof(isClose), typeof(bool), typeof(AddressSelectedView), false);
        public static readonly BindableProperty LatitudProperty = BindableProperty.Create(nameof(Latitud), typeof(double), typeof(AddressSelectedView), 0d);
        public static readonly BindableProperty LongitudProperty = BindableProperty.Create(nameof(Longitud), typeof(double), typeof(AddressSelectedView), 0d);

        public string ApodoDireccion { get => (string)GetValue(ApodoDireccionProperty); set => SetValue(ApodoDireccionProperty, value); }
        public string Direccion { get => (string)GetValue(DireccionProperty); set => SetValue(DireccionProperty, value); }
        public string Referencia { get => (string)GetValue(ReferenciaProperty); set => SetValue(ReferenciaProperty, value); }
        public bool isClose { get => (bool)GetValue(isCloseProperty); set => SetValue(isCloseProperty, value); }
        public double Latitud { get => (double)GetValue(LatitudProperty); set => SetValue(LatitudProperty, value); }
        public double Longitud { get => (double)GetValue(LongitudProperty); set => SetValue(LongitudProperty, value); }

        public AddressSelectedView()
        {
            var apodo = new Label();
            // Using source: this points each label at the view itself rather than at its
            // BindingContext, so the labels keep showing these properties even when a parent sets
            // the context to a model.
            apodo.SetBinding(Label.TextProperty, new Binding(nameof(ApodoDireccion), source: this));
            var direccion = new Label();
            direccion.SetBinding(Label.TextProperty, new Binding(nameof(Direccion), source: this));
            var referencia = new Label();
            referencia.SetBinding(Label.TextProperty, new Binding(nameof(Referencia), source: this));

            Content = new StackLayout { Children = { apodo, direccion, referencia } };
        }
    }
}
