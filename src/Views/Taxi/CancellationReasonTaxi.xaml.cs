/*
 * Shows a popup where the user picks one of four cancellation reasons and hands the choice back
 * through a task. ShowDialog pushes the page and returns a task that stays pending until the user
 * responds. Continue completes the task with the chosen button's text, or with the typed comment
 * when the fourth reason is chosen. Cancelling or closing the page completes it with null, and
 * only the first completion counts.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Velnobex.Views.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Type = Velnobex.Views.Popups.Type;

namespace Velnobex.Views.Taxi {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class CancellationReasonTaxi : Rg.Plugins.Popup.Pages.PopupPage {
		/// <summary>
		/// Becomes true on the first reason tap and is never reset.
		/// </summary>
		bool HasComment;
		/// <summary>
		/// Blocks reentry, so a second Continue tap while an alert is awaited is ignored.
		/// </summary>
		bool action;
		/// <summary>
		/// Completed only once, so a second ShowDialog on the same instance returns an already
		/// finished task.
		/// </summary>
		TaskCompletionSource<string> TaskCompletionSource = new TaskCompletionSource<string> ();

		string Comment;

		public CancellationReasonTaxi () {
			InitializeComponent ();
		}

		/// <summary>
		/// Does not await the push, so the caller's await lasts until the user answers.
		/// </summary>
		public Task<string> ShowDialog () {
			PopupNavigation.Instance.PushAsync (this);
			return TaskCompletionSource.Task;
		}

		void btn_Clicked (object sender, EventArgs e) {
			var button = sender as Button;
			
			// Marks only the tapped button as enabled; only "btn4" shows the comment entry.
			switch (button.AutomationId) {
				case "btn1":
					HasComment = true;
					Comment = button.Text;

					btn1.Style = (Style)Application.Current.Resources ["buttonEnabled"];
					btn2.Style = (Style)Application.Current.Resources ["buttonDisabled"];
					btn3.Style = (Style)Application.Current.Resources ["buttonDisabled"];
					btn4.Style = (Style)Application.Current.Resources ["buttonDisabled"];
					entryComentario.IsVisible = false;
					break;
				case "btn2":
					HasComment = true;
					Comment = button.Text;

					btn1.Style = (Style)Application.Current.Resources ["buttonDisabled"];
					btn2.Style = (Style)Application.Current.Resources ["buttonEnabled"];
					btn3.Style = (Style)Application.Current.Resources ["buttonDisabled"];
					btn4.Style = (Style)Application.Current.Resources ["buttonDisabled"];
					entryComentario.IsVisible = false;
					break;
				case "btn3":
					HasComment = true;
					Comment = button.Text;

					btn1.Style = (Style)Application.Current.Resources ["buttonDisabled"];
					btn2.Style = (Style)Application.Current.Resources ["buttonDisabled"];
					btn3.Style = (Style)Application.Current.Resources ["buttonEnabled"];
					btn4.Style = (Style)Application.Current.Resources ["buttonDisabled"];
					entryComentario.IsVisible = false;
					break;
				case "btn4":
					HasComment = true;
					Comment = button.Text;

					btn1.Style = (Style)Application.Current.Resources ["buttonDisabled"];
					btn2.Style = (Style)Application.Current.Resources ["buttonDisabled"];
					btn3.Style = (Style)Application.Current.Resources ["buttonDisabled"];
					btn4.Style = (Style)Application.Current.Resources ["buttonEnabled"];
					entryComentario.IsVisible = true;
					break;
			}
		}

		async void btnContinuar_Clicked (object sender, EventArgs e) {
			if (!action) {
				action = true;
				// Reason is checked before comment, so with nothing selected only the reason alert
				// appears.
				if (!HasComment) {
					await PopupNavigation.Instance.PushAsync (new AlertDialog ("Selecciona un motivo", Type.Error));
					action = false;
					return;
				}

				if (entryComentario.IsVisible && string.IsNullOrWhiteSpace (entryComentario.Text)) {
					await PopupNavigation.Instance.PushAsync (new AlertDialog ("Ingresa un comentario", Type.Error));
					action = false;
					return;
				}

				// For "btn4" the typed text replaces the button text as the result.
				if (entryComentario.IsVisible) {
					TaskCompletionSource.TrySetResult (entryComentario.Text);
					PopupNavigation.Instance.RemovePageAsync (this);
					action = false;
				} else {
					TaskCompletionSource.TrySetResult (Comment);
					PopupNavigation.Instance.RemovePageAsync (this);
					action = false;
				}
			}
		}

		void Cancel_Tapped (object sender, EventArgs e) {
			if (!action) {
				action = true;
				TaskCompletionSource.TrySetResult (null);
				PopupNavigation.Instance.RemovePageAsync (this);
				action = false;
			}
		}

		/// <summary>
		/// Gives any pending caller null if the page closes another way; after Continue this call
		/// has no effect.
		/// </summary>
		protected override void OnDisappearing () {
			TaskCompletionSource.TrySetResult (null);

			base.OnDisappearing ();
		}
	}
}
