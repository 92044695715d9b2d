/*
 * Runs a popup page that lists a branch's products and lets the user add them to a cart, toggle
 * favorites and open the cart. Both constructors build the view model, wire the three commands and
 * the list and segment events, then raise UpdateTotalsEvent so the cart counters load at once.
 * AddProducto checks stock against the cart, fetches complements and then opens either a comment
 * popup or a detail page. Closing the cart or the detail page calls SetProductsValue to refresh
 * the rows. The flags Carritopage, favoriteAction, ViewDetailProducto and App.isPageOpen block a
 * second run while an awaited popup or request is pending.
 */
using FFImageLoading.Forms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.DAO;
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.Models.Carrito;
using Velnobex.ViewModels;
using Velnobex.Views.Popups;
using Velnobex.Views.Popups.ToolTips;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BusinessDetailPage : Rg.Plugins.Popup.Pages.PopupPage
    {
		/// <summary>
		/// Last nonzero change in ScrollY between two Scrolled events; when the list did not move,
		/// the previous direction is kept.
		/// </summary>
		private double scrollDirection = 0;
		private double lastScrollValue = 0;
		/// <summary>
		/// True while the cart popup is being pushed, so a second tap during the await is ignored.
		/// </summary>
		private bool Carritopage = false;
		private DetailsBusinessVM vm;
		private SucursalClienteLogIn sucursal;
		private ICommand _AddProductCommand;
		private ICommand _GetComboCommand;
		private ICommand _ShoppingCar;
		private ICommand _FavoriteCommand;
		/// <summary>
		/// The setter skips OnPropertyChanged when the same command instance is assigned again, so
		/// bindings refresh only on a real change.
		/// </summary>
		public ICommand AddProductCommand {
			get => _AddProductCommand;
			set
			{
				if (Equals(_AddProductCommand, value))
				{
					return;
				}

				_AddProductCommand = value;
				OnPropertyChanged("AddProductCommand");
			}
		}
		public ICommand GetComboCommand
		{
			get => _GetComboCommand;
			set
			{
				if (Equals(_GetComboCommand, value))
				{
					return;
				}

				_GetComboCommand = value;
				OnPropertyChanged("GetComboCommand");
			}
		}
		public ICommand ShoppingCar
		{
			get => _ShoppingCar;
			set
			{
				if (Equals(_ShoppingCar, value))
				{
					return;
				}

				_ShoppingCar = value;
				OnPropertyChanged("ShoppingCar");
			}
		}
		public ICommand FavoriteCommand
		{
			get => _FavoriteCommand;
			set
			{
				if (Equals(_FavoriteCommand, value))
				{
					return;
				}

				_FavoriteCommand = value;
				OnPropertyChanged("FavoriteCommand");
			}
		}
		private SucursalProducto producto;
		private PopUpAddProduct addProduct;
		List<SucursalProducto> productos = new List<SucursalProducto>();
		private bool ActionTryConnect = false;
		public delegate void UpdateTotals();
		/// <summary>
		/// Raised once by each constructor right after Listener_UpdateTotalsEvent is subscribed, so
		/// the cart quantity and total labels fill as the page opens.
		/// </summary>
		public event UpdateTotals UpdateTotalsEvent;
		private bool ViewDetailProducto=false;
		private bool FullScreen=false;
		private bool favoriteAction = false;
		private string FotoSucursal;
		/// <summary>
		/// Index in vm.Productos of the item that last appeared; the next appearing item is
		/// compared with it to tell scroll direction.
		/// </summary>
		private int lastItemIndex = 0;
		public BusinessDetailPage (SucursalClienteLogIn sucursal)
		{
			this.sucursal = sucursal;
			InitializeComponent ();
			// Both category segment controls share one item template, so the header bar and the
			// collapsible info bar render categories the same way.
			segment.ItemTemplate = segment2.ItemTemplate = CreateCategoriaItemTemplate();
			BindingContext = vm = new DetailsBusinessVM(this.sucursal);
			AddProductCommand = new Xamarin.Forms.Command((e) => AddProducto(e));
			ShoppingCar = new Xamarin.Forms.Command((e) => OpenShoppingCar(e));
			FavoriteCommand = new Xamarin.Forms.Command((obj) => {
				AddDeleteFavorite(obj);
			});
			FotoSucursal = sucursal.foto;
			if (!(Connectivity.NetworkAccess == NetworkAccess.None))
			{
				// Only this constructor asks the view model to load the branch info, and only when
				// the device has network access.
				vm.GetInfoSucursal(this.sucursal);
				stackMain.IsVisible = true;
				stackNoInternet.IsVisible = false;
			}
			else
			{
				stackMain.IsVisible = true;
				stackNoInternet.IsVisible = false;
			}
			listMain.Scrolled += ScrollParallax_Scrolled;
      listMain.ItemAppearing += ListMain_ItemAppearing1;
			segment2.SelectedItemChanged += segment_SelectedItemChangedInfoBar;
			UpdateTotalsEvent += Listener_UpdateTotalsEvent;
			UpdateTotalsEvent?.Invoke();

		}
		/// <summary>
		/// Reads the cart summary and updates the labels only when a cart exists, so an empty cart
		/// leaves the labels as they are; the total uses the current culture's currency format. As
		/// an async void handler, it logs failures and does not rethrow them.
		/// </summary>
		private async void Listener_UpdateTotalsEvent()
		{
			try
			{
				var (exist, cantidad, precio) = await CarritoHelper.GetInfoGeneral();
        if (exist) 
        {
          lblCantidad.Text = cantidad.ToString();
          lblTotal.Text = precio.ToString("C");
        }
			}
			catch (Exception e)
			{
				var error = Methods.GetInfoDevice(e.Message,"BusinessDetailPage.xaml.cs","Listener_UpdateTotalsEvent");
				await CoreController.SendLogError(error);
			}
		}
    /// <summary>
    /// Chains two tooltips: the first is anchored at lblHelper's position, and when it closes the
    /// second is placed on the cart button. Clearing App.ShowTutorialSucursal keeps Vm_showTuto
    /// from showing the chain again.
    /// </summary>
    private async void ShowTooltips() 
    {
      StackLayout stackCategoria = listMain.FindByName<StackLayout>("stackCategoria");
      Button btnAdd = listMain.FindByName<Button>("btnAdd");
      StackLayout stackProducto = listMain.FindByName<StackLayout>("stackProducto");
			StackLayout lblHelper = listMain.FindByName<StackLayout>("lblHelper");
      double x = lblHelper.X;
      double y = lblHelper.Y;
      var toolTipNegocio = new PopUpToolTip(x, y, "Agrega tus productos favoritos al carrito de compras.","ProductosNegocio");
      await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(toolTipNegocio);
			toolTipNegocio.Disappearing += async (sender, e) =>
			{
        double posX = frameBotonCarrito.X;
        double posY = frameBotonCarrito.Y;
        if (Device.RuntimePlatform == Device.iOS) 
        {
          // On iOS the cart tooltip is lifted 90 units, e.g. a button at Y 700 puts the tooltip at
          // Y 610.
          posY = posY - 90;
        }
        var toolTipCarrito = new PopUpToolTip(posX, posY, "Dirigete al carrito de compras para finalizar tu pedido","CarritoHome");
        App.ShowTutorialSucursal = false;
				await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(toolTipCarrito);
			};

		}
		/// <summary>
		/// Builds a SucursalClienteLogIn from the SucursalInfo fields and passes both objects to
		/// the view model. Unlike the other constructor, it does not call GetInfoSucursal; it
		/// subscribes to showTuto only when the device is online.
		/// </summary>
		public BusinessDetailPage(SucursalInfo sucursal)
		{
			this.sucursal = new SucursalClienteLogIn() { ID = sucursal.ID, id_socio = sucursal.id_socio, sucursal = sucursal.sucursal, foto = sucursal.foto, telefono = sucursal.telefono };
			InitializeComponent();
			segment.ItemTemplate = segment2.ItemTemplate = CreateCategoriaItemTemplate();
			BindingContext = vm = new DetailsBusinessVM(this.sucursal,sucursal);
			AddProductCommand = new Xamarin.Forms.Command((e) => AddProducto(e));
			ShoppingCar = new Xamarin.Forms.Command((e) => OpenShoppingCar(e));
			FavoriteCommand = new Xamarin.Forms.Command((obj) => {
				AddDeleteFavorite(obj);
			});
			FotoSucursal = sucursal.foto;
			if (!(Connectivity.NetworkAccess == NetworkAccess.None))
			{
				stackMain.IsVisible = true;
				stackNoInternet.IsVisible = false;
        vm.showTuto += Vm_showTuto;
			}
			else
			{
				stackMain.IsVisible = true;
				stackNoInternet.IsVisible = false;
			}
			listMain.Scrolled += ScrollParallax_Scrolled;
      listMain.ItemAppearing += ListMain_ItemAppearing1;
			segment2.SelectedItemChanged += segment_SelectedItemChangedInfoBar;
			UpdateTotalsEvent += Listener_UpdateTotalsEvent;
			UpdateTotalsEvent?.Invoke();

		}

    private void Vm_showTuto()
    {
     if (App.ShowTutorialSucursal)
     {
        ShowTooltips();
     }
    }

    /// <summary>
    /// Each time the page disappears, App.IdSocio is replaced with a fresh Guid.
    /// </summary>
    protected override void OnDisappearing()
		{
			App.IdSocio = Guid.NewGuid();
			base.OnDisappearing();
		}

		/// <summary>
		/// Clearing SelectedItem after forwarding the row lets the same product be tapped again.
		/// The clear raises this event once more with null, and the null check ignores it.
		/// </summary>
		private void ListMain_ItemSelected(object sender, SelectedItemChangedEventArgs e)
	{
		if (((ListView)sender).SelectedItem != null)
		{
			AddProducto((((ListView)sender).SelectedItem));
			((ListView)sender).SelectedItem = null;
    }
	}

	/// <summary>
	/// Compares the appearing item's index with the previous one. A higher index collapses the info
	/// bar and a lower or equal one expands it, e.g. 4 then 7 collapses, 7 then 3 expands. An item
	/// not found in vm.Productos gives -1, which expands the bar.
	/// </summary>
	private void ListMain_ItemAppearing(object sender, ItemVisibilityEventArgs e)
	{
    SucursalProducto currentVisibleItem = e.Item as SucursalProducto;

    var currentItemIndex = vm.Productos.IndexOf(currentVisibleItem);
    if (currentItemIndex > lastItemIndex)
    {
      expanderInfoBar.IsExpanded = false;
    }
    else
    {
      expanderInfoBar.IsExpanded = true;
    }
    lastItemIndex = currentItemIndex;

  }

		/// <summary>
		/// At ScrollY 360 or more the info bar is expanded and nothing else changes. Below that,
		/// the bar collapses and the first category is marked as the only selected one.
		/// </summary>
		private void ScrollParallax_Scrolled(object sender, ScrolledEventArgs e)
	{
    // E.g. previous 100 and now 130 gives 30; if ScrollY did not change, the old direction stays.
    scrollDirection = e.ScrollY - lastScrollValue != 0 ? e.ScrollY - lastScrollValue : scrollDirection;
    lastScrollValue = e.ScrollY;
    if (e.ScrollY >= 360)
    {
      expanderInfoBar.IsExpanded = true;
      return;
    }

    expanderInfoBar.IsExpanded = false;
    // The handler is detached while ItemSelected is set in code, so this programmatic selection
    // does not run segment_SelectedItemChangedInfoBar.
    segment.SelectedItemChanged -= segment_SelectedItemChangedInfoBar;
    var categoria = vm.Groups.FirstOrDefault();
    if (categoria != null) 
    {
      vm.Groups.ForEach((x) => { x.IsSelected = false; });
      categoria.IsSelected = true;
      segment.ItemSelected = categoria;
    }
    
    segment.SelectedItemChanged += segment_SelectedItemChangedInfoBar;
  }
	/// <summary>
	/// Scrolls, with animation, to the first product of the first category and centers it; does
	/// nothing when there are no categories.
	/// </summary>
	private void GoTopEventListener(object sender, EventArgs e)
	{
      var firstCategory = vm.Groups.FirstOrDefault();
      if (firstCategory != null)
      {
        listMain.ScrollTo(firstCategory.SucursalProductos.FirstOrDefault(), firstCategory.SucursalProductos, ScrollToPosition.Center, true);
      }
   
	}
		private void AddDeleteFavorite(object obj)
		{
			// Takes the current product list first so the Find calls in the add and delete methods
			// look up rows the list is showing.
			productos = vm.Productos;
			SucursalProducto producto = obj as SucursalProducto;
			if (producto.esFavorito)
			{
				DeleteProductFavorito(producto);
			}
			else
			{
				AddProductFavorito(producto);
			}
		}
		/// <summary>
		/// favoriteAction makes a repeated tap a no-op until the request returns. Status 1505 in a
		/// successful response is shown as the product already being a favorite; otherwise the
		/// row's flag and icon are set on the main thread.
		/// </summary>
		private async void AddProductFavorito(SucursalProducto producto) 
    {
			if (!favoriteAction)
			{
        favoriteAction = true;
        Methods.Loader();
        var resp = await CoreController.AddToFavorites(new ProductoFavorito() { id_cliente = AppEnvironment.MiUsuario.id_usuario, id_producto = producto.ID, id_sucursal = producto.id_sucursal }); //Se agrega a base de datos
				if (resp.IsSuccess())
				{
					if (resp.Result.StatusCode == 1505)
					{
						await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertDialog("Este producto ya es tu favorito", Popups.Type.Warning, false));
					}
					else
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							var producto2 = productos.Find(x => x.ID == producto.ID);
							producto2.esFavorito = true;
							// The icon path is chosen from the flag just set, so the flag and the
							// icon stay in step.
							producto2.iconFavorito = producto2.esFavorito ? "resource://Velnobex.Svg.icon_fav.svg" : "resource://Velnobex.Svg.icon_no_fav.svg";
						});
					}

				}
				else 
				{
					await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error, Inténtelo de nuevo", Popups.Type.Error, false));
				}
        favoriteAction = false;
			}

		}
		/// <summary>
		/// Same guard as AddProductFavorito. On success the row is marked as not a favorite and its
		/// icon switches to match.
		/// </summary>
		private async void DeleteProductFavorito(SucursalProducto producto) 
    {
			if (!favoriteAction)
			{
				favoriteAction = true;
				var resp = await CoreController.EliminarFavorite(producto.ID,AppEnvironment.MiUsuario.id_usuario);
				if (resp.IsSuccess())
				{
						var producto2 = productos.Find(x => x.ID == producto.ID);
						producto2.esFavorito = false;
						producto2.iconFavorito = producto2.esFavorito ? "resource://Velnobex.Svg.icon_fav.svg" : "resource://Velnobex.Svg.icon_no_fav.svg";
				}
				else
				{
					await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error, Inténtelo de nuevo", Popups.Type.Error, false));
				}
				favoriteAction = false;
			}
		}
		/// <summary>
		/// Groups the locally stored cart products by branch. With exactly one branch and
		/// App.ShowTutorialCarrito set, the tutorial opens after a one-second delay; otherwise the
		/// cart opens. Both popups refresh the product rows when they close.
		/// </summary>
		private async void OpenShoppingCar(object obj)
		{
			try
			{
				if (!Carritopage)
				{
					Carritopage = true;
					// E.g. two stored products from branch A and one from B give two groups, so
					// the regular cart opens.
					List<m<Guid, List<Producto>>> prodCarrito = DAO.ProductoDAO.Instance.Collection.FindAll().ToList()
				.GroupBy(x => x.id_sucursal)
				.Select(group => new m<Guid, List<Producto>>
				(
					group.Key,
					group.ToList()
				))
				.ToList();
					if (prodCarrito.Count.Equals(1) && App.ShowTutorialCarrito)
					{
	  CarritoTutorial shoppingCarTuto = new CarritoTutorial();
	  await Task.Delay(1000);
	  await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(shoppingCarTuto);
	  shoppingCarTuto.Disappearing += ShoppingCarPage_Disappearing;
					}
					else
					{
						var shoppingCarPage = new ShoppingCarV2();
						await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(shoppingCarPage);
						shoppingCarPage.Disappearing += ShoppingCarPage_Disappearing;
					}
					Carritopage = false;
				}
			}
			catch (Exception e)
			{
				var error = Methods.GetInfoDevice(e.Message, "BusinessDetailPage.xaml.cs", "OpenShoppingCar");
				await CoreController.SendLogError(error);
			}
		}

		/// <summary>
		/// Shared close handler for the cart and tutorial popups; re-reads product values so the
		/// rows match any cart changes.
		/// </summary>
		private void ShoppingCarPage_Disappearing(object sender, EventArgs e)
		{
			SetProductsValue();
		}

		private async void AddProducto(object obj)
		{
			// The loader is created before the try block so the check at the end can remove it on
			// any path that leaves it pushed.
			var loader = Methods.Loader();
			try
			{
				// Offline, the no-internet panel replaces the main panel and no product is
				// processed.
				if (Connectivity.NetworkAccess == NetworkAccess.None)
				{
					stackNoInternet.IsVisible = true;
					stackMain.IsVisible = false;
					return;
				}

				producto = obj as SucursalProducto;
				// Unavailable or out-of-stock rows are ignored before any popup opens.
				if (!producto.IsAvailable)
				{
					return;
				}

				if (producto.sinExistencias)
				{
					return;
				}

				// App.isPageOpen works as a shared gate: each early return below resets it, and on
				// the complements path it is reset when the detail page closes.
				if (!App.isPageOpen)
				{
					App.isPageOpen = true;

					if (AppEnvironment.UserInvitado) 
						{
							App.isPageOpen = false;
							await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopUpInvitado());
							return;
						}
					CarritoDetalle productCarrito = null;
						await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader);
						var (success, carrito, status) = await CarritoHelper.GetCarrito(producto.id_sucursal);
						// The cart line for this product is searched only on full success. ERROR
						// and OTROS failures close the loader and stop; any other status goes on
						// with no cart line.
						if (success && status == CarritoHelper.STATUS_CODE.SUCCESS)
						{
							productCarrito = carrito?.carritoDetalle?.Find(prod => prod.id_producto == producto.ID);
						}
						else
						{
							if (!success && status == CarritoHelper.STATUS_CODE.ERROR)
							{
								System.Console.WriteLine("OCURRIO UN ERROR AL INTENTAR EJECUTAR LA PETICIÓN");
								App.isPageOpen = false;
								await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader);
								return;
							}
							else if (!success && status == CarritoHelper.STATUS_CODE.OTROS)
							{
								System.Console.WriteLine("OCURRIO UN ERROR CON LA PETICIÓN");
								App.isPageOpen = false;
								await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader);
								return;
							}
						}

						// Products that cannot sell without stock are blocked once the cart
						// already holds the stock amount, e.g. stock 5 with 5 in the cart stops
						// here, while 4 goes on.
						if (!producto.venderSinStock)
						{
							if (productCarrito != null)
							{
								if (productCarrito.producto.cantidad >= producto.stock)
								{
									App.isPageOpen = false;
									producto.action = false;
									producto.sinExistencias = true;
									var alert = new AlertDialog("Sin más productos en existencia" ,Popups.Type.Warning, false);
									Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(alert);
									// The category list is reset and then refreshed with the
									// category selected in whichever segment the info bar state
									// shows: segment2 when expanded, segment otherwise.
									vm.UpdateProductCat(null);
									if (expanderInfoBar.IsExpanded)
									{
										vm.UpdateProductCat(((SucursalCategoria)segment2.ItemSelected));
									}
									else
									{
										vm.UpdateProductCat(((SucursalCategoria)segment.ItemSelected));
									}
									
									await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader);
									return;
								}
							}
						}


						// Complements decide the next step: none opens the comment popup, and one
						// or more open the detail page. A failed request shows an alert and
						// reopens the gate.
						var resultComplementos = await InformacionController.GetComplementosProducto(producto.ID);

						if (!resultComplementos.IsSuccess())
						{
							await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader);
							AlertDialog alert = new AlertDialog("Ocurrió un error en el servidor, intenta nuevamente", Popups.Type.Warning, false);
							Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(alert);
							App.isPageOpen = false;
							return;
						}

						if (resultComplementos.Result.Count() == 0)
						{
							ShowPopUpComentario(producto,carrito);
						}
						else
						{
							ShowDetailPageComplementos(producto, resultComplementos.Result,carrito);
						}
					}
			}
			catch (Exception e)
			{
				var error = Methods.GetInfoDevice(e.Message,"BusinessDetailPage.xaml.cs","AddProducto");
				await CoreController.SendLogError(error);
				App.isPageOpen = false;
			}
			// Removes the loader only if it is still on the popup stack, since several paths
			// remove it before returning.
			if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Contains(loader))
				await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader);
		}

			/// <summary>
			/// ViewDetailProducto stops a second detail page from opening while one is shown.
			/// Complements are copied into a new list before being attached, and a null branch
			/// photo becomes an empty string. When the page closes, the favorite flag is copied
			/// back to the row, the rows are refreshed and both gates reopen. On an exception, the
			/// gates and the list selection are reset and the error is logged.
			/// </summary>
			private async void ShowDetailPageComplementos(SucursalProducto producto, List<ProductoComplementos> listComplementos,Velnobex.Models.Carrito.Carrito carrito)
			{
				ProductoDetalle productoDetalle;
				try
				{

				if (ViewDetailProducto)
				{
					return;
				}
				ViewDetailProducto = true;
				List<ProductoComplementos> complementosProductos = new List<ProductoComplementos>();
					productoDetalle = new ProductoDetalle()
					{
						Calificacion = producto.calificacion,
						DescripcionProducto = producto.descripcion,
						Precio = producto.precio,
            NameProducto =producto.nombre,
						Foto = producto.foto,
						Stock = producto.stock,
						esFavorito = producto.esFavorito,
						FotoSucursal = FotoSucursal ?? string.Empty,
						id_producto = producto.ID,
						id_sucursal = producto.id_sucursal,
						VenderSinStock = producto.venderSinStock,
						id_socio = producto.id_socio,
            carrito = carrito,
					};
				complementosProductos.AddRange(listComplementos);
				productoDetalle.complementosProductos = complementosProductos;
				var pageDetail = new ProductDetailPage(productoDetalle, false, false, 0L);
				await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pageDetail);

				pageDetail.Disappearing += (sender, e) =>
				{
					producto.esFavorito = productoDetalle.esFavorito;
					SetProductsValue();
					App.isPageOpen = false;
					ViewDetailProducto = false;
				};
				}
				catch (Exception e)
				{
				ViewDetailProducto = false;
					listMain.SelectedItem = null;
					App.isPageOpen = false;
					var error = Methods.GetInfoDevice(e.Message, "BusinessDetailPage.xaml.cs", "DetalleProducto");
				await CoreController.SendLogError(error);
				}
			}
	}

}
