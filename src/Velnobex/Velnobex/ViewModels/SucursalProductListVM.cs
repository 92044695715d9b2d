/*
 * Prepares a branch's product catalogue for display. It fills the branch's name, photo, address
 * and rating, marks products that cannot be bought, and groups products by category into two
 * parallel lists. The one-argument constructor marks the user as logged in and fetches branch info
 * from the server behind a loader popup before calling LoadInfo. The two-argument constructor
 * takes info already loaded and leaves IsLoggin false, so every product's action ends false. Both
 * chain through the private constructor, so Categorias is never null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Models;
using Velnobex.Services;

namespace Velnobex.ViewModels
{
    public class SucursalProductListVM : INotifyPropertyChanged
    {
        private SucursalInfo sucursal1;
        private bool isLoggin;
        private ObservableCollection<LstProductsGroups> categorias;
        private string nombreSucursal;
        private string foto;
        private string direccion;
        private int calificacion;
        private bool existsProductos;

        #region Properties

        /// <summary>
        /// Raises no notification; it must be set before LoadInfo runs because it seeds every
        /// product's action flag.
        /// </summary>
        public bool IsLoggin
        {
            get => isLoggin;
            set
            {
                if (isLoggin == value) return;
                isLoggin = value;
            }
        }

        public ObservableCollection<LstProductsGroups> Categorias
        {
            get => categorias;
            set
            {
                if (Equals(Categorias, value)) return;
                categorias = value;
                OnPropertyChange();
            }
        }
        
        public List<Categorias> Groups
        {
            get => _groups;
            set
            {
                if (Equals(Groups, value)) return;
                _groups = value;
                OnPropertyChange();
            }
        }
        
        public string NombreSucursal
        {
            get => nombreSucursal;
            private set
            {
                if (string.Equals(nombreSucursal, value)) return;
                nombreSucursal = value;
                OnPropertyChange();
            }
        }
        
        public string Foto
        {
            get => foto;
            private set
            {
                if (string.Equals(foto, value)) return;
                foto = value;
                OnPropertyChange();
            }
        }
        
        public string Direccion
        {
            get => direccion;
            private set
            {
                if (string.Equals(direccion, value)) return;
                direccion = value;
                OnPropertyChange();
            }
        }
        
        public int Calificacion
        {
            get => calificacion;
            private set
            {
                if (calificacion == value) return;
                calificacion = value;
                OnPropertyChange();
            }
        }
        
        public bool ExistsProductos
        {
            get => existsProductos;
            private set
            {
                if (existsProductos == value) return;
                existsProductos = value;
                OnPropertyChange();
            }
        }
        #endregion
        
        /// <summary>
        /// Starts as an empty list so Groups is not null before LoadInfo finishes.
        /// </summary>
        private List<Categorias> _groups = new List<Categorias>();

        private SucursalProductListVM()
        {
            Categorias = new ObservableCollection<LstProductsGroups>();
        }
        
        /// <summary>
        /// IsLoggin is set before the fetch starts, because LoadInfo copies it into each product.
        /// </summary>
        public SucursalProductListVM(SucursalClienteLogIn sucursal):this()
        {
            IsLoggin = true;
            GetInfoSucursal(sucursal);
        }

        public SucursalProductListVM(SucursalClienteLogIn sucursal, SucursalInfo sucursal1) :this()
        {
            this.sucursal1 = sucursal1;
            LoadInfo(sucursal, sucursal1);
        }
        
        /// <summary>
        /// Async void, so the constructor returns before data arrives and the properties fill in
        /// later through their notifications. If the server call is not successful, nothing is
        /// loaded and no message is shown.
        /// </summary>
        public async void GetInfoSucursal(SucursalClienteLogIn sucursal)
        {
            var loader = Methods.Loader();
            await PopupNavigation.Instance.PushAsync(loader);

            try
            {
                var transSucursalInfo = await InformacionController.GetSucursalInfo(sucursal.id_socio, sucursal.ID);
                if (transSucursalInfo.IsSuccess())
                {
                    LoadInfo(sucursal, transSucursalInfo.Result);
                }
            }
            catch (Exception e)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "DetailsBusinessVM.cs",
                    "GetInfoSucursal"));
            }

            // Not awaited, and it pops every popup on the stack, not only this loader; it runs
            // after both success and a logged failure.
            PopupNavigation.Instance.TryPopAllAsync();
        }

        public async void LoadInfo(SucursalClienteLogIn sucursal, SucursalInfo transSucursalInfo)
        {
            try
            {
                // Local cart entries for this branch, matched to server products below by
                // IDServer.
                var lstCarrito = ProductoDAO.Instance.Collection.Find(x =>
                    x.id_sucursal == transSucursalInfo.ID);

                NombreSucursal = sucursal.sucursal;
                // An empty photo gives "ic_prodef"; "a.jpg" gives "{URL}/a.jpg".
                Foto = string.IsNullOrEmpty(sucursal.foto) ? "ic_prodef" : $"{APIService.URL}/{sucursal.foto}";
                Direccion = transSucursalInfo.direccion;
                Calificacion = transSucursalInfo.calificacion;

                if (transSucursalInfo.Productos.Count > 0)
                {
                    ExistsProductos = true;

                    foreach (var producto in transSucursalInfo.Productos)
                    {
                        // Purchasable only when logged in; the checks below can clear it.
                        producto.action = IsLoggin;

                        producto.iconFavorito = producto.esFavorito
                            ? "resource://Velnobex.Svg.icon_fav.svg"
                            : "resource://Velnobex.Svg.icon_no_fav.svg";
                        
                        var p = lstCarrito.FirstOrDefault(x => x.IsProducto && x.IDServer == producto.ID);

                        // Applies when selling without stock is off and either stock is zero or
                        // below, or the cart already holds at least the stock. Example: stock 3
                        // with cart quantity 5 clamps the cart entry to 3, saves it and blocks the
                        // product. Cart quantity 3 with stock 3 also blocks further adding.
                        if (!producto.venderSinStock && (producto.stock <= 0 || (p != null && p.cantidad >= producto.stock)))
                        {
                            if (p != null)
                            {
                                p.cantidad = producto.stock;
                                ProductoDAO.Instance.Collection.Update(p);
                            }
                            
                            producto.action = false;
                            producto.sinExistencias = true;
                        }
                        
                        // Runs after the stock check, so an unavailable product always gets this
                        // label, whatever its stock.
                        if (!producto.disponible)
                        {
                            producto.action = false;
                            producto.sinExistencias = true;
                            producto.textLabel = "Producto no disponible";
                        }
                        
                        // Unlike the cart view, the URL prefix is added without checking whether
                        // it is already there.
                        if (string.IsNullOrEmpty(producto.foto))
                        {
                            producto.HasImage = false;
                        }
                        else
                        {
                            producto.foto = $"{APIService.URL}/{producto.foto}";
                        }
                    }
                }
                else
                {
                    ExistsProductos = false;
                }

                // Built in step: each category yields a product group and a Categorias entry that
                // points to that same group. Products whose id_categoria matches no category
                // appear in neither list; a category without products gets an empty group.
                var lstGrp = new List<LstProductsGroups>();
                var lstGrp1 = new List<Categorias>();
                
                // A null category list leaves both lists empty.
                transSucursalInfo.Categorias?.ForEach(p =>
                {
                    var item = new LstProductsGroups
                    {
                        ID = p.ID,
                        Categoria = p.categoria
                    };
                    
                    transSucursalInfo.Productos.FindAll(x => x.id_categoria == p.ID)?.ForEach(x =>
                    {
                        item.Add(x);
                    });
                    
                    lstGrp.Add(item);
                    lstGrp1.Add(new Categorias
                    {
                        ID = p.ID,
                        Categoria = p.categoria,
                        IsSelected = false,
                        SucursalProductos = item
                    });
                });

                // Whole collections are replaced, so each raises a single change notification.
                Categorias = new ObservableCollection<LstProductsGroups>(lstGrp);
                Groups = new List<Categorias>(lstGrp1);
            }
            catch (Exception e)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "DetailsBusinessVM.cs",
                    "LoadInfo"));
            }
        }
        
        #region Property Changed
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChange([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
        #endregion
    }
}
