/*
 * Loads a customer's favorite products from the server, prepares each one for display and
 * publishes them as a bindable collection. GetFavoirteProducts shows a loader popup and fetches
 * the favorites. For each item it builds the photo URL and checks stock against the locally stored
 * product of the same branch, writing the server stock back to that local record when the item is
 * out of stock. It also sets five star images from the rating. Only after every item is prepared
 * is the whole list assigned to Favoritos, which raises the change events the view binds to.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.Views.Popups;

namespace Velnobex.ViewModels
{
    public class MyFavoritesVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing list for Favoritos; it starts empty, so bindings never see null before the first
        /// load.
        /// </summary>
        private ObservableCollection<VProductoFavorito> listaFavoritos = new ObservableCollection<VProductoFavorito>();

        /// <summary>
        /// Stores the collection and raises change events under both names. Equals compares
        /// references here, so a new collection with the same items still counts as a change.
        /// </summary>
        private ObservableCollection<VProductoFavorito> favoritos
        {
            get => listaFavoritos;
            set
            {
                if (Equals(favoritos, value))
                    return;

                listaFavoritos = value;
                OnPropertyChanged(nameof(Favoritos));
                OnPropertyChanged(property: nameof(favoritos));
            }
        }

        public ObservableCollection<VProductoFavorito> Favoritos
        {
            // Reads and writes go through the private favoritos property, so an assignment here
            // raises the Favoritos event from both setters.
            get => favoritos;
            set
            {
                if (Equals(favoritos, value))
                    return;

                favoritos = value;
                OnPropertyChanged(property: nameof(Favoritos));
            }
        }

        public MyFavoritesVM(int id_cliente)
        {
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; the loader popup is the only sign that
        /// loading is in progress.
        /// </summary>
        public async void GetFavoirteProducts(int id_cliente)
        {
            var loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader);

                var result = await InformacionController.GetFavoritesProducts(id_cliente);

                if (result.IsSuccess())
                {
                    foreach (var favorito in result.Result)
                    {
                        // Local products of the favorite's branch; the stock check below matches
                        // against these by server ID.
                        var productos =
                            ProductoDAO.Instance.Collection.Find(x => x.id_sucursal == favorito.id_sucursal);

                        // A null or empty photo stays empty; otherwise the relative path is joined
                        // to the API base with a slash.
                        favorito.foto = string.IsNullOrEmpty(favorito.foto) ? string.Empty : APIService.URL + "/" + favorito.foto;
                        favorito.action = true;

                        Producto producto_db = productos.FirstOrDefault(x => x.IsProducto && x.IDServer == favorito.id_producto);

                        // Items that may be sold without stock skip the check and stay actionable.
                        if (!favorito.venderSinStock)
                        {
                            // The item is out of stock when the server stock is zero or less, or
                            // when the local quantity already meets or exceeds it. Stock 3 with
                            // local 5 marks it out, and stock 3 with local 2 leaves it available.
                            // Stock 0 marks it out even with no local record.
                            if (favorito.stock <= 0 || (producto_db != null && producto_db.cantidad >= favorito.stock))
                            {
                                if (producto_db != null)
                                {
                                    // Brings the local record down to the server stock (for
                                    // example 5 becomes 3) and saves it.
                                    producto_db.cantidad = favorito.stock;
                                    ProductoDAO.Instance.Collection.Update(producto_db);
                                }

                                favorito.action = false;
                                favorito.sinExistencias = true;
                            }
                        }

                        SetQualifyProducto(producto: favorito, calificacion: favorito.calificacion);
                    }

                    // Wraps the prepared server list in a new collection, replacing the previous
                    // one in a single assignment.
                    Favoritos = new ObservableCollection<VProductoFavorito>(result.Result);
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Error al descargar tus productos favoritos", Velnobex.Views.Popups.Type.Error, false));
                }

                // Reached after either branch, so the loader goes away once the list or the error
                // dialog is in place.
                await PopupNavigation.Instance.RemovePageAsync(loader);
            }
            catch (Exception)
            {
                // The exception may come after the loader was already removed, so it is removed
                // only while it is still on the popup stack.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    await PopupNavigation.Instance.RemovePageAsync(loader);

                await PopupNavigation.Instance.PushAsync(new AlertDialog("Error al descargar tus productos favoritos", Velnobex.Views.Popups.Type.Error, false));
            }
        }

        /// <summary>
        /// Maps a rating on an even scale to five star images: 2 gives one full star, 4 gives two,
        /// and so on up to 10 for all five. Any other value, such as 0, 7 or 12, leaves all five
        /// empty.
        /// </summary>
        private void SetQualifyProducto(VProductoFavorito producto, int calificacion)
        {
            switch (calificacion)
            {
                case 2:
                    producto.star1 = "star_full";
                    producto.star2 = "star_empty";
                    producto.star3 = "star_empty";
                    producto.star4 = "star_empty";
                    producto.star5 = "star_empty";
                    break;
                case 4:
                    producto.star1 = "star_full";
                    producto.star2 = "star_full";
                    producto.star3 = "star_empty";
                    producto.star4 = "star_empty";
                    producto.star5 = "star_empty";
                    break;
                case 6:
                    producto.star1 = "star_full";
                    producto.star2 = "star_full";
                    producto.star3 = "star_full";
                    producto.star4 = "star_empty";
                    producto.star5 = "star_empty";
                    break;
                case 8:
                    producto.star1 = "star_full";
                    producto.star2 = "star_full";
                    producto.star3 = "star_full";
                    producto.star4 = "star_full";
                    producto.star5 = "star_empty";
                    break;
                case 10:
                    producto.star1 = "star_full";
                    producto.star2 = "star_full";
                    producto.star3 = "star_full";
                    producto.star4 = "star_full";
                    producto.star5 = "star_full";
                    break;
                default:
                    producto.star1 = "star_empty";
                    producto.star2 = "star_empty";
                    producto.star3 = "star_empty";
                    producto.star4 = "star_empty";
                    producto.star5 = "star_empty";
                    break;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string property = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }
}
