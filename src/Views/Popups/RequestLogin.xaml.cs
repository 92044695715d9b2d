/*
 * Shows a popup that asks for a password and returns it to the caller as an awaited string.
 * ShowDialog pushes the page and returns the pending task. Accept completes the task with the
 * trimmed entry, and closing the popup any other way completes it with an empty string in
 * OnDisappearing.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestLogin : PopupPage
    {
        /// <summary>
        /// Set once the entered text has been given to the task, so OnDisappearing skips setting
        /// the empty result.
        /// </summary>
        private bool resultSended;
        private TaskCompletionSource<string> TaskCompletionSource = new TaskCompletionSource<string>();

        public RequestLogin()
        {           
            InitializeComponent();
        }

        public Task<string> ShowDialog()
        {
            PopupNavigation.Instance.PushAsync(this);
            // The push is not awaited, so this task completes on accept or close, not when the
            // popup appears.
            return TaskCompletionSource.Task;
        }

        private void Accept_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Empty input keeps the popup open and the task pending.
                if(string.IsNullOrEmpty(entrycontraseña.Text))
                    return;

                resultSended = true;
                // Trimming comes after the empty check, so input of "  " passes the check and
                // yields an empty string.
                TaskCompletionSource.TrySetResult(entrycontraseña.Text.Trim());
                Exit_Tapped(this, new EventArgs());
            }
            catch (Exception)
            {
            }            
        }

        private void Exit_Tapped(object sender, EventArgs e)
        {
            PopupNavigation.Instance.RemovePageAsync(this);
        }

        protected override void OnDisappearing()
        {          
            try
            {
                if(!resultSended)
                    TaskCompletionSource.TrySetResult(string.Empty);
            }
            catch (Exception)
            {
            }
            base.OnDisappearing();
        }       

        private void Password_Tapped(object sender, EventArgs e)
        {
            var img = sender as Image;
            entrycontraseña.IsPassword = !entrycontraseña.IsPassword;
            if(entrycontraseña.IsPassword)
            {
                img.Source = "ic_visible_pass";
                return;
            }
            img.Source = "ic_hidden_pass";
        }
    }
}
