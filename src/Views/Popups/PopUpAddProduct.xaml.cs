/*
 * Shows a popup where the user picks a quantity of a product, writes instructions and toggles the
 * product as a favorite. The plus and minus commands change a counter kept in the page, capped by
 * the stock unless selling without stock is allowed, and show it in lblNumOrder. The confirm
 * button raises insertComentario once with the note, quantity and favorite flag, and the close tap
 * sends Event.No to every handler subscribed through Evento. The heart icon asks the server to add
 * or remove the favorite, updates the icon and reports the resulting flag through
 * UpdateProductFavorite.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Velnobex.Clases.Methods;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpAddProduct : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Handlers go into the actions list rather than a delegate field, so they are called one
        /// by one in the order they subscribed.
        /// </summary>
        public event Action<Event> Evento
        {
            add => actions.Add(value);
            remove => actions.Remove(value);
        }

        public event SetFavoriteValue UpdateProductFavorite;

        public event InsertComentario insertComentario;

        public delegate void InsertComentario(string comentario, int cantidad, bool resultSended, bool isFavorite);

        public delegate void SetFavoriteValue(bool IsFavorite);

        public enum Event
        {
            Si,
            No
        }

        private ICommand _restCommand;
        private ICommand _sumCommand;

        public ICommand RestCommand
        {
            get => _restCommand;
            set
            {
                if (object.Equals(_restCommand, value))
                    return;

                _restCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand SumCommand
        {
            get => _sumCommand;
            set
            {
                if (object.Equals(_sumCommand, value))
                    return;

                _sumCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set once in the constructor, so the stock limit used by SumarCantidad is the value
        /// passed in when the popup was created.
        /// </summary>
        public readonly int _stock;
        public readonly int _idProducto;
        public readonly bool _venderSinStock;

        /// <summary>
        /// Starts at 1 and RestarCantidad never takes it below 1.
        /// </summary>
        int cantidad = 1;
        bool IsFavarite;
        /// <summary>
        /// Becomes true on the first confirm tap and is never reset, so insertComentario fires at
        /// most once per popup.
        /// </summary>
        bool resultSended = false;
        private Guid _idSucursal;
        private readonly List<Action<Event>> actions = new List<Action<Event>>();

        public PopUpAddProduct(string nombre, int stock, bool venderSinStock, int idProducto, bool IsFavarite, Guid id_sucursal)
        {
            InitializeComponent();
            this.IsFavarite = IsFavarite;
            _idSucursal = id_sucursal;
            _stock = stock;
            _venderSinStock = venderSinStock;
            _idProducto = idProducto;
            RestCommand = new Command(RestarCantidad);
            SumCommand = new Command(SumarCantidad);
            lblTitle.Text = $"Estás agregando {nombre} a tu carrito";
            // The heart glyph comes from application resources and matches the favorite flag
            // passed in.
            IconFav.Text = IsFavarite ? (string)Application.Current.Resources["MB_HEART_FILL"] : (string)Application.Current.Resources["MB_HEART_EMPTY"];
        }

        private void SumarCantidad(object obj)
        {
            // Finding the product in the local collection does not change the outcome, because
            // both branches apply the same limit. For example, with stock 3 and selling without
            // stock turned off, taps raise the count 1, 2, 3, and the next tap shows the warning
            // and leaves it at 3.
            if (ProductoDAO.Instance.Collection.FindOne(x => x.IDServer == _idProducto) is Producto producto)
            {
                if (!_venderSinStock && cantidad >= _stock)
                {
                    PopupNavigation.Instance.PushAsync(new AlertDialog("Por el momento ya no hay más existencias de este producto en la tienda.", Type.Warning), true);
                    return;
                }
            }
            else
            {
                if (!_venderSinStock && cantidad >= _stock)
                {
                    PopupNavigation.Instance.PushAsync(new AlertDialog("Por el momento ya no hay más existencias de este producto en la tienda.", Type.Warning), true);
                    return;
                }
            }

            cantidad++;
            lblNumOrder.Text = cantidad.ToString();
        }

        private void RestarCantidad(object obj)
        {
            if (cantidad <= 1)
                return;

            cantidad--;
            lblNumOrder.Text = cantidad.ToString();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // A second tap does nothing, so listeners receive one quantity and note even if the
            // user taps repeatedly.
            if (!resultSended)
            {
                resultSended = true;
                // A null entry text is sent as an empty string, and resultSended is always true at
                // this point.
                insertComentario?.Invoke(indicacionesEntry.Text ?? string.Empty, cantidad, resultSended, IsFavarite);
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Each subscriber receives Event.No, and null entries in the list are skipped.
            actions.ForEach(x => x?.Invoke(Event.No));
        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            AddFavorite();
        }

        private void AddFavorite()
        {
            // The current flag decides the direction, so the heart works as a toggle.
            if (!IsFavarite)
                AddToFavorite();
            else
                DeleteToFavorite();
        }

        private async void DeleteToFavorite()
        {
            var loader = Methods.Loader();

            try
            {
                // The removal runs only when App.isPageOpen is false, and OnAppearing resets it to
                // false. When the removal is skipped, listeners still receive the unchanged flag.
                if (!App.isPageOpen)
                {
                    await PopupNavigation.Instance.PushAsync(loader, true);

                    App.isPageOpen = true;

                    App.isPageOpen = false;

                    var result = await CoreController.EliminarFavorite(_idProducto, AppEnvironment.MiUsuario.id_usuario);

                    // The outer result reflects the call itself and the inner Result reflects the
                    // server's answer. The flag turns false only when both succeed, and an inner
                    // failure leaves the flag and icon unchanged with no message.
                    if (result.IsSuccess())
                    {
                        if (result.Result.IsSuccess())
                        {
                            IsFavarite = false;
                            IconFav.Text = (string)Application.Current.Resources["MB_HEART_EMPTY"];
                        }
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema con el servidor", Type.Error), true);
                    }
                }

                UpdateProductFavorite?.Invoke(IsFavarite);
            }
            catch
            {
            }

            // This runs after the try and catch, so the loader is removed even when the server
            // call throws.
            await PopupNavigation.Instance.RemovePageAsync(loader, true);
        }

        private async void AddToFavorite()
        {
            var loader = Methods.Loader();

            try
            {
                await PopupNavigation.Instance.PushAsync(loader, true);

                // The favorite links the current user, this product and the branch id given to the
                // constructor.
                var favorito = new ProductoFavorito()
                {
                    id_cliente = AppEnvironment.MiUsuario.id_usuario,
                    id_producto = _idProducto,
                    id_sucursal = _idSucursal
                };

                var result = await CoreController.AddToFavorites(favorito);

                if (result.IsSuccess())
                {
                    if (result.Result.IsSuccess())
                    {
                        IsFavarite = true;

                        // With status code 1505 the flag still becomes true, but the warning is
                        // shown and the icon is not changed.
                        if (result.Result.StatusCode == 1505)
                            await PopupNavigation.Instance.PushAsync(new AlertDialog("Este producto ya es tu favorito", Type.Warning), true);
                        else
                            IconFav.Text = (string)Application.Current.Resources["MB_HEART_FILL"];
                    }
                }
                else
                {
                    // A failed call resets the flag to false before listeners are told.
                    IsFavarite = false;

                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error, Inténtelo de nuevo", Type.Error), true);
                }

                UpdateProductFavorite?.Invoke(IsFavarite);
            }
            catch
            {
            }

            await PopupNavigation.Instance.RemovePageAsync(loader, true);
        }

        protected override void OnAppearing()
        {
            // Clears the flag that DeleteToFavorite checks, so removal can run once this popup is
            // shown.
            App.isPageOpen = false;

            base.OnAppearing();
        }

        private void indicacionesEntry_Focused(object sender, FocusEventArgs e)
        {
            // Lifts the popup while the instructions entry has focus, and the Unfocused handler
            // restores it.
            HasKeyboardOffset = true;
        }

        private void indicacionesEntry_Unfocused(object sender, FocusEventArgs e)
        {
            HasKeyboardOffset = false;
        }

        private void IconFav_Clicked(object sender, EventArgs e)
        {
            // The button and the tap gesture both lead to the same toggle.
            AddFavorite();
        }
    }
}
