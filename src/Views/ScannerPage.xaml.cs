using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ScannerPage : PopupPage
	{
		/// <summary>
		/// Subscribers receive the display text of the first barcode in each detection.
		/// </summary>
		public delegate void ScanResult(string resultText);
		public event ScanResult scanResult;

		bool actionQR = false;

		private ICommand gtk;
			
		public ICommand ScannerCommand { 
			get => gtk;
			set
			{
				// Setting the same command again skips both the assignment and the change
				// notification, so bindings are not refreshed needlessly.
				if (Equals(gtk, value)) return;
				gtk = value;
				OnPropertyChanged(nameof(ScannerCommand));
			}
		}

		public ScannerPage()
		{
			InitializeComponent();
		}

		private async void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
		{

			await PopupNavigation.Instance.PopAsync(true);
			
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}


		private async void CameraView_OnDetected(object sender, GoogleVisionBarCodeScanner.OnDetectedEventArg e)
		{
			// With no network access, the popup closes and no result is reported.
			if (Connectivity.NetworkAccess == NetworkAccess.None) {

				await PopupNavigation.Instance.PopAsync(true);
				return;
			}

			var res = e.BarcodeResults;

			// A null or empty detection is ignored, and only the first of several barcodes is
			// reported.
			if (res != null && !res.Count.Equals(0)) {

				if (!actionQR) {

					// The flag is cleared right after the synchronous invoke, so it only blocks a
					// detection that arrives while subscribers are still running.
					actionQR = true;
					scanResult?.Invoke(res[0].DisplayValue);
					actionQR = false;

				}

			}
		}

	}
}
