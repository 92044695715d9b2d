/*
 * A popup page shows a branch's menu from the SucursalInfo it is given, which builds a
 * MenuViewModel used as binding context. The pdfView binds to the view model's UrlPDF. Picking a
 * category filters the view model's list, and a command opens driving directions to its
 * coordinates. Taps or an iOS right swipe remove the popup.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Velnobex.Models;
using Velnobex.ViewModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;

namespace Velnobex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BusinessMenu : PopupPage
	{
		private readonly SucursalInfo _SucursalInfo;
		MenuViewModel VM;

		ICommand _OpenDirectionCommand;
		public ICommand OpenDirectionCommand
		{
			get { return _OpenDirectionCommand; }
			set
			{
				// Skips the change notification when the same command is assigned again.
				if (Equals(_OpenDirectionCommand, value))
				{
					return;
				}

				_OpenDirectionCommand = value;
				OnPropertyChanged("OpenDirectionCommand");
			}
		}

		public BusinessMenu(SucursalInfo sucursalInfo)
		{
			_SucursalInfo = sucursalInfo;
			InitializeComponent();

			OpenDirectionCommand = new Command(OpenDirection);
			BindingContext = VM = new MenuViewModel(_SucursalInfo);
			VM =  BindingContext as MenuViewModel;

			// Android binds the control's UriProperty, other platforms its UrlProperty.
			if (Device.RuntimePlatform == "Android")
			{
				pdfView.SetBinding(Controls.CustomWebView.UriProperty, new Binding("UrlPDF"));
			}
			else
			{
				pdfView.SetBinding(Controls.CustomWebView.UrlProperty, new Binding("UrlPDF"));
			}
		}

		async void OpenDirection(object obj)
		{
			var location = new Location(Convert.ToDouble(VM.latitud), Convert.ToDouble(VM.longitud));
			var options = new MapLaunchOptions { Name = "Maps", NavigationMode = NavigationMode.Driving };
			await Map.OpenAsync(location, options);
		}

		void segment_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
		{
			// SelectedItem is cast directly, so segment items must be SucursalCategoria or the
			// cast throws.
			VM.FilterList((SucursalCategoria)e.SelectedItem);
		}

		async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			await PopupNavigation.Instance.RemovePageAsync(this);
		}

		void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
		{
			// Not awaited, so this handler returns before removal finishes.
			PopupNavigation.Instance.RemovePageAsync(this);

		}

		void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
		{
			// Swipes in other directions, and every swipe off iOS, are ignored.
			if (e.Direction == SwipeDirection.Right && Device.RuntimePlatform == "iOS")
			{
				PopupNavigation.Instance.RemovePageAsync(this);
			}
		}
	}
}
