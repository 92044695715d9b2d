/*
 * Shows a popup that asks for a CVV and hands the typed text back to an awaiting caller.
 * ShowDialog pushes the page and returns a pending task, which Accept completes with the entry
 * text when it parses as an int. Every close runs OnDisappearing, which completes the task with
 * null if Accept sent nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class cvv_dialog : PopupPage
    {
        /// <summary>
        /// Set by a valid Accept so OnDisappearing does not try to complete the task with null.
        /// </summary>
        bool resultSended = false;

        public event Action<Evento> Confirm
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

        private List<Action<Evento>> actions = new List<Action<Evento>>();

        private TaskCompletionSource<string> TaskCompletionSource = new TaskCompletionSource<string>();

        public cvv_dialog()
        {
            InitializeComponent();
        }

        public Task<string> ShowDialog()
        {
            PopupNavigation.Instance.PushAsync(this);

            // The push is not awaited, so callers get a task that stays pending while the popup is
            // open.
            return TaskCompletionSource.Task;
        }

        private async void Accept_Clicked(object sender, EventArgs e)
        {
            // The raw text is returned rather than the parsed number, so "012" stays "012". Text
            // such as "12a" fails the check and closes the popup, giving null.
            if (int.TryParse(entryCvv.Text, out _))
            {
                resultSended = true;

                TaskCompletionSource.TrySetResult(entryCvv.Text);
            }

            // The popup closes whether or not the input was valid.
            Cancel_Clicked(this, new EventArgs());
        }

        void Cancel_Clicked(object sender, System.EventArgs e)
        {
            PopupNavigation.Instance.RemovePageAsync(this);
        }

        private void entryCvv_Focused(object sender, FocusEventArgs e)
        {

        }

        protected override void OnDisappearing()
        {
            if (!resultSended)
            {
                TaskCompletionSource.TrySetResult(null);
            }

            base.OnDisappearing();
        }
    }
}
