/*
 * A popup page that shows a message and reports the user's choice to an awaiting caller as an int.
 * ShowDialog pushes the page and returns a task that one of three paths completes: the finish
 * button with the constructor's task type, the cancel tap with CANCEL, or any other closing with
 * UNDEFINED.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups.Tasks
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogTask : PopupPage
    {
        // Vars
        private bool resultSended = false;
        /// <summary>
        /// Only the first result counts, because TrySetResult ignores any later attempt.
        /// </summary>
        private TaskCompletionSource<int> TaskCompletionSource = new TaskCompletionSource<int>();
        private string mensaje;
        private string textButton;
        private Tasks TypeTask;
        public DialogTask(string mensaje, string textButton, Tasks TypeTask, bool HideCancel = false)
        {
            this.mensaje = mensaje;
            this.textButton = textButton;
            this.TypeTask = TypeTask;

            InitializeComponent();

            if (HideCancel)
            {
                Cancelar.IsVisible = false;
            }
                

            this.lblMessage.Text = this.mensaje;
            this.FinishTask.Text = this.textButton;

            // The same flag that hides cancel also switches the message to HTML rendering.
            if (HideCancel)
                lblMessage.TextType = TextType.Html;
        }

        /// <summary>
        /// PushAsync isn't awaited, so the returned task completes only once the popup closes.
        /// </summary>
        public Task<int> ShowDialog()
        {
            // Show Dialog
            PopupNavigation.Instance.PushAsync(this);

            // Espera respuesta
            return TaskCompletionSource.Task;
        }

        private void FinishTask_Clicked(object sender, EventArgs e)
        {
            resultSended = true;
            // The cast yields the enum position, for example LOGIN gives 1.
            TaskCompletionSource.TrySetResult((int)TypeTask);
            PopupNavigation.Instance.RemovePageAsync(this);
        }

        protected override void OnDisappearing()
        {

            // Button handlers also close the page, and the flag keeps UNDEFINED from being sent
            // then.
            if (!resultSended)
            {
                TaskCompletionSource.TrySetResult((int)Tasks.UNDEFINED);
            }
            
            base.OnDisappearing();
        }


        /// <summary>
        /// Results are these positions as ints, so reordering members changes what callers receive.
        /// </summary>
        public enum Tasks
        {
            WRITE_PASSWORD,

            LOGIN,

            UNDEFINED,

            ALTER_CARRITO,

            CANCEL,
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            resultSended = true;
            TaskCompletionSource.TrySetResult((int)Tasks.CANCEL);
            PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}
