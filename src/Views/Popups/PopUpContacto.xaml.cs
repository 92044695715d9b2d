/*
 * Shows a contact popup whose social, website, mail and WhatsApp entries open outside apps using
 * support links fetched from InformacionController. The constructor wires the link commands,
 * starts DownloadUrl without awaiting it and binds the page to a ContactoVM built from the given
 * address. Every link handler reads the shared UrlSoporte field, which stays null until a download
 * succeeds, and uses a per-link bool flag so repeated taps are ignored while a link is opening.
 * Failures in every handler are caught, and only the WhatsApp handler logs them.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Velnobex.Clases;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopUpContacto : Rg.Plugins.Popup.Pages.PopupPage
	{
		/// <summary>
		/// Set only by DownloadUrl after both result levels report success; null means the links
		/// have not loaded yet.
		/// </summary>
		Models.UrlSoporte UrlSoporte;
		/// <summary>
		/// Busy flags, one per link: each is true only while its open is in progress and is cleared
		/// on success, missing URL or exception.
		/// </summary>
		internal bool OpenFacebbokAction, OpenInstagramAction, OpenTikTokAction, OpenSiteAction,OpenWhatsAppAction;
		ICommand _OpenFacebookCommand, _OpenInstagramCommand, _OpenTikTokCommand, _OpenSiteCommand;
		public ICommand OpenFacebookCommand
		{
			get => _OpenFacebookCommand;
			set
			{
				if (Equals(_OpenFacebookCommand, value))
					return;
				_OpenFacebookCommand = value;
				OnPropertyChanged();
			}
		}

		public ICommand OpenInstagramCommand
		{
			get => _OpenInstagramCommand;
			set
			{
				if (Equals(_OpenInstagramCommand, value))
					return;
				_OpenInstagramCommand = value;
				OnPropertyChanged();
			}
		}
		public ICommand OpenTikTokCommand
		{
			get => _OpenTikTokCommand;
			set
			{
				if (Equals(_OpenTikTokCommand, value))
					return;
				_OpenTikTokCommand = value;
				OnPropertyChanged();
			}
		}
		public ICommand OpenSiteCommand
		{
			get => _OpenSiteCommand;
			set
			{
				if (Equals(_OpenSiteCommand, value))
					return;
				_OpenSiteCommand = value;
				OnPropertyChanged();
			}
		}
		public PopUpContacto(Models.DireccionCliente direccion)
		{
			InitializeComponent();
			OpenFacebookCommand = new Command(OpenFacebook);
			OpenInstagramCommand = new Command(OpenInstagram);
			OpenTikTokCommand = new Command(OpenTikTok);
			OpenSiteCommand = new Command(OpenSite);
			// DownloadUrl is async void, so the constructor continues at once and UrlSoporte may
			// still be null when the first tap arrives.
			DownloadUrl();
			BindingContext = new ViewModels.ContactoVM(direccion);

		}

		async void OpenSite(object obj)
		{
			try
			{
				// With no links loaded yet, the tap only starts a new download and returns; the
				// user must tap again once it finishes.
				if (UrlSoporte == null)
				{
					DownloadUrl();
					return;
				}
				// A second tap while the browser is still opening finds the flag true and does
				// nothing.
				if (!OpenSiteAction)
				{
					if (UrlSoporte.urlWeb == null)
					{
						OpenSiteAction = false;
						return;
					}
					OpenSiteAction = true;
					await Helpers.Utils.OpenBrowser(UrlSoporte.urlWeb);
					OpenSiteAction = false;
				}
			}
			catch (Exception ex)
			{
				OpenSiteAction = false;
			}
		}


		async void OpenTikTok(object obj)
		{

			try
			{
				if (UrlSoporte == null)
				{
					DownloadUrl();
					return;
				}
				if (!OpenTikTokAction)
				{
					if (UrlSoporte.urlTikTok == null)
					{
						OpenTikTokAction = false;
						return;
					}
					OpenTikTokAction = true;
					await Helpers.Utils.OpenBrowser(UrlSoporte.urlTikTok);
					OpenTikTokAction = false;
				}
			}
			catch (Exception ex)
			{
				OpenTikTokAction = false;
			}
		}

		async void OpenInstagram(object obj)
		{
			try
			{
				if (UrlSoporte == null)
				{
					DownloadUrl();
					return;
				}
				if (!OpenInstagramAction)
				{
					if (UrlSoporte.urlInstagram == null)
					{
						OpenInstagramAction = false;
						return;
					}
					OpenInstagramAction = true;
					await Helpers.Utils.OpenBrowser(UrlSoporte.urlInstagram);
					OpenInstagramAction = false;
				}
			}
			catch (Exception ex)
			{
				OpenInstagramAction = false;
			}
		}

		async void OpenFacebook(object obj)
		{
			try
			{
				if (UrlSoporte == null)
				{
					DownloadUrl();
					return;
				}
				if (!OpenFacebbokAction)
				{
					// Unlike the other handlers, the flag is raised before the null check, so the
					// missing-URL branch must clear it again.
					OpenFacebbokAction = true;
					if (UrlSoporte.urlFacebook == null)
					{
						OpenFacebbokAction = false;
						return;
					}
					await Helpers.Utils.OpenBrowser(UrlSoporte.urlFacebook);
					OpenFacebbokAction = false;
				}
			}
			catch (Exception ex)
			{
				OpenFacebbokAction = false;
			}
		}

		/// <summary>
		/// Exceptions are swallowed, leaving UrlSoporte as it was, so a failed fetch is retried on
		/// the next link tap.
		/// </summary>
		async void DownloadUrl()
		{
			try
			{
				var transaction = await Controller.InformacionController.GetUrlSoporte();
				// The outer result is checked first, then the wrapped inner result; the model is
				// taken only when both succeed.
				if (transaction.IsSuccess() && transaction.Result.IsSuccess())
				{
					UrlSoporte = transaction.Result.Result;
				}
			}
			catch (Exception ex)
			{

			}
		}

		private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			Navigation.PopPopupAsync();
		}

		private async void TapGestureRecognizer_Url(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The mail address comes from the label's text; compose failures, including unsupported
		/// devices, are silently ignored.
		/// </summary>
		private async void TapGestureRecognizer_Mail(object sender, EventArgs e)
		{
			List<string> recipients = new List<string>();
			recipients.Add(lblMail.Text);
			try
			{
				var message = new EmailMessage
				{
					To = recipients
				};
				await Email.ComposeAsync(message);
			}
			catch (FeatureNotSupportedException fbsEx)
			{
				// Email is not supported on this device
			}
			catch (Exception ex)
			{
				// Some other exception occurred
			}

		}

		/// <summary>
		/// The message includes the logged-in user's name; any exception is logged through
		/// SendLogError and the flag is cleared so another tap can retry.
		/// </summary>
		private void OpenWhatsApp(object sender, EventArgs e)
		{
			try
			{
				if (!OpenWhatsAppAction)
				{
					OpenWhatsAppAction = true;
					var MessageAplication = "Hola soy " + Clases.AppEnvironment.LogInCliente.MiUsuario.Usuario.nombre + ", tengo problemas con mi cuenta, me pueden ayudar";
					// Only on iOS is the message percent-escaped before it is handed to the chat
					// opener.
					if (Device.RuntimePlatform == "iOS")
					{
						var unEscapedMessage = Uri.UnescapeDataString(MessageAplication);
						MessageAplication = Uri.EscapeDataString(MessageAplication);
					}
					// The "+52" prefix is joined in front of the contacto number from UrlSoporte.
					Xamarin.Forms.OpenWhatsApp.Chat.Open("+52" + UrlSoporte.contacto, MessageAplication);
					OpenWhatsAppAction = false;
				}
			}
			catch (Exception ex)
			{
				Controller.CoreController.SendLogError(Clases.Methods.GetInfoDevice(ex.Message, "CodeSecurityV2.xaml.cs", "GoToWhatsApp_Tapped"));
				OpenWhatsAppAction = false;
			}
		}
	}
}
