/*
 * Code-behind for a Xamarin.Forms page that, whenever a non-null binding context arrives, creates
 * a command which moves keyboard focus to the destination entry and exposes it through a two-way
 * bindable property.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace Velnobex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPlacePage : ContentPage
    {
        /// <summary>
        /// Two-way mode lets the command created in OnBindingContextChanged flow back to whatever
        /// source property is bound here.
        /// </summary>
        public static readonly BindableProperty FocusOriginCommandProperty = BindableProperty.Create("FocusOriginCommand", typeof(ICommand), typeof(SearchPlacePage), null, BindingMode.TwoWay, null);
        public ICommand FocusOriginCommand
        {
            get
            {
                return (ICommand)GetValue(FocusOriginCommandProperty);
            }
            set
            {
                // Equal values return early, so no redundant property-changed notification is
                // raised.
                if (object.Equals((object)this.FocusOriginCommand, (object)value))
                    return;
                this.SetValue(SearchPlacePage.FocusOriginCommandProperty, (object)value);
                this.OnPropertyChanged("FocusOriginCommand");
            }
        }

        public SearchPlacePage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A null context leaves the previous command in place.
            if (this.BindingContext != null)
                FocusOriginCommand = new Command(this.OnOriginFocus);
        }

        private void OnOriginFocus()
        {
            // destinationEntry comes from the XAML loaded by InitializeComponent.
            destinationEntry.Focus();
        }
    }
}
