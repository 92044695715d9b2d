/*
 * Builds the shopping cart screen's data and the favorite payment card shown with it. On
 * construction it gathers the locally stored combos, then discounts, then plain products into one
 * list, normalizes each item's photo path and sets the empty-cart flags. It then looks up the
 * logged-in client's favorite card. Only Productos, CardDB and VisibleCard raise PropertyChanged;
 * the other setters store their value silently. An exception in either loader is sent to the
 * remote error log instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Velnobex.Clases;
using Velnobex.DAO;
using Velnobex.Models;
using static Velnobex.Models.CreditCard;
using Velnobex.Services;
using Xamarin.Forms;

namespace Velnobex.ViewModels
{
    public class ShoppingCarVM : INotifyPropertyChanged
    {
        private List<Models.Producto> productos { get; set; }
        private InfoCard cardDB { get; set; }
        private bool visibleCard { get; set; }
        private string numberCard;
        private string typeCard;
        private ImageSource cardImage;
        private bool existProducts;
        private bool dataFound;

        public List<Models.Producto> Productos
        {
            get => productos;
            set
            {
                if (Equals(productos, value)) return;
                productos = value;
                OnPropertyChange();
            }
        }

        public InfoCard CardDB
        {
            get => cardDB;
            set
            {
                if (Equals(cardDB, value)) return;
                cardDB = value;
                OnPropertyChange();
            }
        }

        public bool VisibleCard
        {
            get => visibleCard;
            set
            {
                if (VisibleCard == value)
                    return;

                visibleCard = value;
                OnPropertyChange();
            }
        }
        
        /// <summary>
        /// Filled together with TypeCard and CardImage by SetFavoriteCard; like those two, its
        /// setter raises no PropertyChanged.
        /// </summary>
        public string NumberCard
        {
            get => numberCard;
            set
            {
                if (Equals(numberCard, value)) return;
                numberCard = value;
            }
        }
        
        public string TypeCard
        {
            get => typeCard;
            set
            {
                if (Equals(typeCard, value)) return;
                typeCard = value;
            }
        }
        
        public ImageSource CardImage
        {
            get => cardImage;
            set
            {
                if (Equals(cardImage, value)) return;
                cardImage = value;
            }
        }

        /// <summary>
        /// Always set as the opposite of DataFound by GetProductos: true when the combined list has
        /// at least one item.
        /// </summary>
        public bool ExistProducts
        {
            get => existProducts;
            set
            {
                if (existProducts == value) return;
                existProducts = value;
            }
        }

        public bool DataFound
        {
            get => dataFound;
            set
            {
                if (dataFound == value) return;
                dataFound = value;
            }
        }

        /// <summary>
        /// Neither loader awaits anything outside its catch block, so both finish before the
        /// constructor returns unless an exception sends them to the async error log.
        /// </summary>
        public ShoppingCarVM()
        {
            GetProductos();
            SetFavoriteCard();
        }
        
        public async void SetFavoriteCard()
        {
            try
            {
                // Takes the first card flagged favorita; a null card list gives no card and hides
                // the card area, while a null LogInCliente throws and is logged.
                var card = AppEnvironment.LogInCliente.MisTarjetas?.Find(x => x.favorita);
                if (card != null)
                {
                    VisibleCard = true;
                    NumberCard = card.numero;
                    TypeCard = card.tipo;
                    CardImage = SelectImage(card.tipo);

                    // Same values as the individual properties plus the card id, bundled into one
                    // object.
                    CardDB = new InfoCard
                    {
                        CardId = card.id_tarjeta,
                        NumberCard = card.numero,
                        TypeCard = card.tipo,
                        CardImage = SelectImage(card.tipo)
                    };
                }
                else
                {
                    VisibleCard = false;
                }
            }
            catch (Exception e)
            {
                await Controller.CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "ShoppingCarVM.cs", "SetFavoriteCard"));
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "visa" gives "visa.png", but "Visa" or any unknown
        /// type falls back to "pagar.png". The returned strings become image sources through
        /// Xamarin.Forms' implicit string conversion.
        /// </summary>
        private ImageSource SelectImage(string typeCard)
        {
            switch (typeCard)
            {
                case "carnet":
                    return "carnet.png";
                case "american express":
                    return "americanE.png";
                case "Master Card":
                    return "mastercard.png";
                case "visa":
                    return "visa.png";
                default:
                    return "pagar.png";
            }
        }
        
        private async void GetProductos()
        {
            try
            {
                // Local list, built here and published at the end, so the bound property changes
                // only once the list is complete.
                var productos = new List<Models.Producto>();
                // Combos go in first and discounts second, so they appear ahead of plain products.
                LoadCombos(productos);
                LoadDescuentos(productos);
                var lst = ProductoDAO.Instance.Collection
                    .FindAll()
                    .ToList();
                productos.AddRange(lst);
                if (productos.Count > 0)
                {
                    ExistProducts = true;
                    DataFound = false;
                    
                    foreach (var producto in productos)
                    {
                        // Empty photos get the default image name. Others are prefixed with the
                        // API base URL unless they already contain it, so "img/a.png" becomes
                        // "{URL}/img/a.png" and an already prefixed path is left unchanged.
                        if (string.IsNullOrEmpty(producto.foto))
                        {
                            producto.foto = "ic_prodef";
                        }
                        else
                        {
                            producto.foto = producto.foto.Contains(APIService.URL)? producto.foto: $"{APIService.URL}/{producto.foto}";
                        }
                    }
                }
                else
                {
                    ExistProducts = false;
                    DataFound = true;
                }
                // Assigning null first raises a change with no list before the rebuilt list is
                // assigned, so a bound view clears before it receives the new items.
                this.Productos = null;
                this.Productos = productos;
            }
            catch (Exception e)
            {
                await Controller.CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "ShoppingCarVM.cs", "GetProductos"));
            }
        }

        /// <summary>
        /// Wraps each stored discount record as a cart item and appends it to the caller's list.
        /// </summary>
        private void LoadDescuentos(List<Models.Producto> prod)
        {
            DescuentoShoppingCarDAO.Instance.Collection.FindAll().ToList().ForEach(d=>
            {
                prod.Add(new DescuentoShoppingCarItem(d));
            });
        }

        /// <summary>
        /// Wraps each stored combo record as a cart item and appends it to the caller's list.
        /// </summary>
        private void LoadCombos(List<Models.Producto> prod)
        {
            var combos = ComboShoppingCarDAO.Instance.Collection.FindAll().ToList();
            combos.ForEach(c =>
            {
                prod.Add(new ComboShoppingCarItem(c));
            });
        }

        #region Property Changed
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the name of the property whose setter calls this.
        /// </summary>
        private void OnPropertyChange([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
        #endregion
    }
}
