/*
 * Popup page that shows one product's details through a view model built from the login flag and
 * product, and reports its two button presses to subscribers as Close or Agregar events.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using Velnobex.Models;
using Velnobex.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpDetailProduct : PopupPage
    {
        public enum Eventos
        {
            Close,
            Agregar
        }
        /// <summary>
        /// Handlers are stored in a list, so subscribing the same handler twice calls it twice, and
        /// each removal drops only one copy.
        /// </summary>
        public event Action<Eventos> Actions
        {
            add
            {
                actions.Add(value);
            }
            remove
            {
                actions.Remove(value);
            }
        }
        List<Action<Eventos>> actions = new List<Action<Eventos>>();

        public PopUpDetailProduct(bool IsLogin, ProductoDetalle producto)
        {
            InitializeComponent();

            // Tapping outside the popup dismisses it without raising any event.
            this.CloseWhenBackgroundIsClicked = true;
            this.BindingContext = new DetailsProductViewModel(IsLogin, producto);
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Null handlers added through the event are skipped instead of throwing.
            actions.ForEach(x => x?.Invoke(Eventos.Close));
        }

        private void Button_Clicked_1(object sender, EventArgs e)
        {
            actions.ForEach(x => x?.Invoke(Eventos.Agregar));
        }
    }
}
