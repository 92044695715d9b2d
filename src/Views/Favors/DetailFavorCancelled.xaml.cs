/*
 * Shows a cancelled favor's details in a popup by filling labels from the FavorUI given to the
 * constructor, and closes on a downward swipe, or on a rightward swipe only on iOS.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Favors
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DetailFavorCancelled : PopupPage
	{
		MyFavorsViewModel.FavorUI FavorUI;
		public DetailFavorCancelled(MyFavorsViewModel.FavorUI favorUI)
		{
			FavorUI = favorUI;
			// Must run before SetValuesPedido, which writes to labels this creates.
			InitializeComponent();
			SetValuesPedido();
		}
		private void SetValuesPedido()
		{
			this.lblComentario.Text = FavorUI.comentarioRechazo;
			this.lblTitle.Text =  $"Favor {FavorUI.ID}";
			this.lblFecha.Text = FavorUI.Fecha.ToShortDateString();
			this.lblPrecio.Text = FavorUI.Total;
			this.lblNombreSucursal.Text = $"Favor {FavorUI.ID}";
			// Item names are joined with a bare comma, e.g. "a,b".
			this.lblDescripcion.Text = string.Join(",", FavorUI.Articulos.Select(a => a.nombre));
		}
		private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
		{
			switch (e.Direction)
			{
				case SwipeDirection.Right:
					// On other platforms a right swipe leaves the popup open.
					if (Device.RuntimePlatform == "iOS")
						await PopupNavigation.Instance.RemovePageAsync(this, true);

					break;
				case SwipeDirection.Down:
					await PopupNavigation.Instance.RemovePageAsync(this, true);
					break;
			}
		}
	}
}
