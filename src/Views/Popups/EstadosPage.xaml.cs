/*
 * A popup asks the user to choose either the current location or one state name from a picker, and
 * returns the choice through an awaitable task. ShowDialog opens the popup and returns that task.
 * SelectEstado_Clicked completes it with "UbicacionActual" or the picked name, and OnDisappearing
 * completes it with null if the popup closes without a choice.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Velnobex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EstadosPage : PopupPage
    {
        TaskCompletionSource<String> TaskCompletionSource = new TaskCompletionSource<String>();
        List<String> ItemsEstados = new List<String>();
        private List<Estado> estados = new List<Estado>();
        /// <summary>
        /// Marks that a choice was delivered, so OnDisappearing skips the null completion.
        /// </summary>
        private Boolean resultSended = false;
        public EstadosPage(List<Estado> estados)
        {
            this.estados = estados;
            InitializeComponent();
            foreach (var item in estados)
            {
                ItemsEstados.Add(item.estado);
            }
            Estadospicker.ItemsSource = ItemsEstados;
            // Disable close when background is clicked
            CloseWhenBackgroundIsClicked = false;
        }
        public Task<String> ShowDialog()
        {
            // The push is not awaited, so callers wait on the returned task instead.
            PopupNavigation.Instance.PushAsync(this, true);
            return TaskCompletionSource.Task;
        }
        private void SelectEstado_Clicked(object sender, EventArgs e)
        {
            String Result = "";
            // If neither radio button is checked, Result stays empty and the empty string is
            // returned.
            if (RbUbicacionActual.IsChecked) { Result = "UbicacionActual"; } else if (RbEstado.IsChecked)
            {
                Result = (Estadospicker.SelectedItem as String);
                // The state option is chosen but nothing is picked, so the popup stays open and
                // the task stays pending.
                if (String.IsNullOrEmpty(Result)) return;
            }
            resultSended = true;
            TaskCompletionSource.TrySetResult(Result);
            Exit_Tapped(this, new EventArgs());
        }
        private void Exit_Tapped(object sender, EventArgs e)
        {
            PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        protected override void OnDisappearing()
        {
            if (!resultSended)
                TaskCompletionSource.TrySetResult(null);
            base.OnDisappearing();
        }

        /// <summary>
        /// Hides the state picker while the current-location option is chosen;
        /// RbEstado_CheckedChanged shows it again.
        /// </summary>
        private void RbUbicacionActual_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            frameEstado.IsVisible = false;
        }

        private void RbEstado_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            frameEstado.IsVisible = true;
        }
    }
}
