/*
 * Shows a popup where the user picks a business category, then searches for nearby places in that
 * category and opens a results page or an empty-result page. Choosing a category runs
 * CategoriaSelectedCommand, which sets a busy flag so taps are ignored while a search runs, then
 * passes the category's ID and name to GetCategorias. GetCategorias shows a loader, reads the
 * device position and runs the search around it. The flag is cleared when GetCategorias ends, or
 * in CategoriaSelected's catch if the hand-off throws. Swiping down or right closes the popup.
 */
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Windows.Input;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopUpHomeMore:PopupPage
	{
		ICommand _CategoriaSelectedCommand;
		/// <summary>
		/// Busy flag that prevents overlapping searches; set in CategoriaSelected and reset when
		/// GetCategorias finishes.
		/// </summary>
		bool CategoriasInfo = false;

		public ICommand CategoriaSelectedCommand
		{
			get { return _CategoriaSelectedCommand; }
			set
			{
				// Setting the same command instance again skips both the assignment and the change
				// notification.
				if (Equals(_CategoriaSelectedCommand, value))
					return;
				_CategoriaSelectedCommand = value;
				OnPropertyChanged("CategoriaSelectedCommand");
			}
		}

		public PopUpHomeMore()
		{
			InitializeComponent();

			// The command's parameter reaches CategoriaSelected as obj.
			CategoriaSelectedCommand = new Command(CategoriaSelected);
        }

        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            if(e.Direction == SwipeDirection.Down)
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        private async void CategoriaSelected(object obj)
        {
            try
            {
                if (CategoriasInfo) return;
                CategoriasInfo = true;
                // If obj is not a GiroComercial, giro is null and reading giro.ID throws; the
                // catch then clears the flag and logs the error.
                GiroComercial giro = obj as GiroComercial;

                // Not awaited, because GetCategorias is async void; it clears the flag itself when
                // it finishes.
                GetCategorias(giro.ID,giro.giro);

            }catch(Exception ex)
            {
                CategoriasInfo = false;
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message,"PopupHomeMore.xaml.cs", "CategoriaSelected"));
            }
        }

        private async void GetCategorias(int id_GiroComeercial, string giro)
        {
            PopupPage popupLoader = null;
            try
            {
            popupLoader = Methods.Loader();
            await PopupNavigation.Instance.PushAsync(popupLoader);

            Position location = await CoordinatesService.GetCurrentPosition();

            // Without a position there is nothing to search around, so the loader is removed and
            // an error alert is shown instead.
            if (location == null)
            {
                PopupNavigation.Instance.RemovePageAsync(popupLoader);
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al obtener tu localización", Type.Error, false));
                return;
            }

            // Searches with the mode string "giro" around the current coordinates, filtered by the
            // selected category ID.
            Transaction<PaginationClass<SearchResponse>> response = await InformacionController.Search(location.Latitude, location.Longitude, "giro", 1, 80, id_GiroComeercial);

            if (response.IsSuccess())
            {
                PopupNavigation.Instance.RemovePageAsync(popupLoader);

                // An empty branch list opens SadPage with the category name instead of the results
                // page.
                if (response.Result.Result.Sucursals.Count == 0)
                {
                    await PopupNavigation.Instance.PushAsync(new SadPage(giro));
                    return;
                }

                await PopupNavigation.Instance.PushAsync(new CategoriesPage(giro,response, id_GiroComeercial));

            }
            else
            {
                PopupNavigation.Instance.RemovePageAsync(popupLoader);
                PopupNavigation.Instance.PushAsync(new AlertDialog("Error al obtener lugares cerca de tu ubicación", Type.Error, false));
            }

            CategoriasInfo = false;
            }
            catch (Exception ex)
            {
                // The loader is removed only if it was created and is still on the popup stack,
                // since the exception may occur before the push or after an earlier removal.
                if (popupLoader != null && PopupNavigation.Instance.PopupStack.Contains(popupLoader))
                    await PopupNavigation.Instance.RemovePageAsync(popupLoader);
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PopupHomeMore.xaml.cs", "GetCategorias"));
            }
            finally
            {
                // Runs on every path, including the early returns, so the next category tap is
                // accepted.
                CategoriasInfo = false;
            }
        }

        /// <summary>
        /// Closes the popup on a right swipe; unlike the down-swipe handler, it does not await the
        /// removal.
        /// </summary>
        private void SwipeGestureRecognizer_Swiped_1(object sender, SwipedEventArgs e)
        {
            if (e.Direction == SwipeDirection.Right)
            {
                PopupNavigation.Instance.RemovePageAsync(this);
            }
        }
    }
}
