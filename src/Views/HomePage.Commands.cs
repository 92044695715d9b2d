/*
 * Handles the home page's commands: scanning a branch QR code, opening orders, the cart,
 * categories, branch details and combo offers, and routing a pending push notification to its
 * page. Each command pushes popups through the shared PopupNavigation stack. Boolean fields such
 * as IsScanning, PedidoPage, Carritopage, CategoriasInfo, Morepage, InfoSucursal, OpcSiCombo and
 * App.isPageOpen stop a second tap from opening the same page while the first is still in
 * progress. When a child page disappears, its handler reloads the view model from the user's
 * favourite stored address or the Direccion field, or switches to the no-internet view when
 * offline.
 */
#pragma warning disable CS0618 // Type or member is obsolete
using LeoJHarris.FormsPlugin.Abstractions;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Pages;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Velnobex.Models;
using Velnobex.Views.Popups;
using Velnobex.Clases;
using Xamarin.Essentials;
using System.Windows.Input;
using Velnobex.Controller;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations.Base;
using Rg.Plugins.Popup.Interfaces.Animations;
using System.Text.Json;
using Velnobex.Interfaces;
using Velnobex.ViewModels;
using Velnobex.Models;
using Velnobex.Views.Popups.ToolTips;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Velnobex.Services;

namespace Velnobex.Views
{
	public partial class HomePage : ContentPage
	{
		/// <summary>
		/// Asks for camera permission first. If it is refused, offers to open the app settings. If
		/// it is granted, pushes the scanner popup and then subscribes to its scanResult event, so
		/// results are handled only after the scanner is shown.
		/// </summary>
		async void OpenCameraQR()
		{
			if (await Methods.RequestAsync_Fixed<Permissions.Camera>() != PermissionStatus.Granted)
			{
				// The platform name only changes the wording of the alert: "iPhone" on iOS and
				// "Android" on every other platform.
				string device = "Android";

				if (Device.RuntimePlatform == Device.iOS)
				{
					device = "iPhone";
				}

				// DisplayAlert returns true only for the accept button, so the settings screen
				// opens only when the user chooses it.
				if (await Application.Current.MainPage.DisplayAlert("Esta función requiere acceso a la cámara.", $"En la configuración de {device}, selecciona Velnobex y activa la cámara.", "Ir a Configuración", "Ahora no"))
				{
					DependencyService.Get<IAppSettings>().OpenAppSettings();
				}
			}
			else
			{
				var scanningPage = new ScannerPage();
				await PopupNavigation.Instance.PushAsync(scanningPage);

				// Each result is moved to the main thread. The IsScanning check drops any result
				// that arrives while an earlier code is still being looked up.
				scanningPage.scanResult += resultText =>
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						if (IsScanning == false)
						{
							IsScanning = true;
							// Guests are reported with client id 0, and a missing Direccion sends
							// coordinates 0.0 / 0.0.
							var menuExterno = new MenuInterno()
							{
								id_cliente = AppEnvironment.UserInvitado ? 0 : AppEnvironment.MiUsuario.id_usuario,
								latitud = Direccion == null ? 0.0M : Direccion.latitud,
								longitud = Direccion == null ? 0.0M : Direccion.longitud,
							};

							var loader = Methods.Loader();
							try
							{

								await MainThread.InvokeOnMainThreadAsync(async () =>
								{
									await PopupNavigation.Instance.PushAsync(loader);

									// The scanned text is sent as the branch code. The outer
									// IsSuccess covers the request itself, and a null inner
									// Result.Result means the code matched no branch.
									var transSucursalInfo = await InformacionController.GetMenu(resultText);


									if (transSucursalInfo.IsSuccess())
									{
										// The unknown-code path closes the loader and the scanner
										// and clears IsScanning itself, because the early return
										// skips the shared cleanup at the end of the lambda.
										if (transSucursalInfo.Result.Result == null)
										{
											PopupNavigation.Instance.PushAsync(new AlertDialog("Código de sucursal inválido", Popups.Type.Error, false));
											PopupNavigation.Instance.RemovePageAsync(loader);
											PopupNavigation.Instance.RemovePageAsync(scanningPage);
											IsScanning = false;
											return;
										}
										else
										{
											menuExterno.id_sucursal_negocio = transSucursalInfo.Result.Result.ID;
											var result = await CoreController.SendInfoMenuInterno(menuExterno);

											// A branch without MenuInfo opens its detail page,
											// using the copy in LogInCliente.Sucursales with the
											// same ID if there is one. Otherwise the scanned
											// branch is used. A branch with MenuInfo opens the
											// digital menu instead.
											if (transSucursalInfo.Result.Result.MenuInfo == null)
											{
												var requestSucursal = AppEnvironment.LogInCliente.Sucursales.Find(x => x.ID == transSucursalInfo.Result.Result.ID);
												if (requestSucursal != null)
												{
													await PopupNavigation.Instance.PushAsync(new BusinessDetailPage(requestSucursal));
												}
												else
												{
													await PopupNavigation.Instance.PushAsync(new BusinessDetailPage(transSucursalInfo.Result.Result));
												}
											}
											else
											{
												await PopupNavigation.Instance.PushAsync(new BusinessMenu(transSucursalInfo.Result.Result));
											}
										}
									}
									else
									{
										PopupNavigation.Instance.PushAsync(new AlertDialog("Código de sucursal inválido", Popups.Type.Error, false));
									}

									// Both the success path and the failed-request path close the
									// scanner and the loader and clear IsScanning, so the next
									// scan is accepted.
									PopupNavigation.Instance.RemovePageAsync(scanningPage);
									PopupNavigation.Instance.RemovePageAsync(loader);
									IsScanning = false;
								});
							}
							catch (Exception ex)
							{
								// Clears the flag before cleanup and logging, so a later scan is
								// not blocked by this failure.
								IsScanning = false;
								PopupNavigation.Instance.RemovePageAsync(loader);
								PopupNavigation.Instance.RemovePageAsync(scanningPage);
								await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "LoginPage.xaml.cs", "BusinessQR"));
							}
						}
					});
				};

				scanningPage.Disappearing += ScannerPage_Disappearing;
			}
		}

		/// <summary>
		/// Clears QRPage and reloads the home data for the user's favourite stored address, falling
		/// back to Direccion. Offline, it only switches to the no-internet view.
		/// </summary>
		private void ScannerPage_Disappearing(object sender, EventArgs e)
		{
			QRPage = false;

			if (Connectivity.NetworkAccess != NetworkAccess.None)
			{
				var direccion = DAO.DireccionClienteDAO.Instance.Collection.FindOne(x => x.favorita && x.id_cliente == AppEnvironment.MiUsuario.id_usuario) ?? Direccion;
				vm.Direccion = direccion;
				// The decimal coordinates are converted through double to float for GetInfo. This
				// handler passes false as the third argument.
				vm.GetInfo((float)Convert.ToDouble(direccion.latitud), (float)Convert.ToDouble(direccion.longitud), false);
				vm.VisibleMain = true;
				vm.VisibleNoInternet = false;
			}
			else
			{
				vm.VisibleMain = false;
				vm.VisibleNoInternet = true;
			}
		}


		/// <summary>
		/// PedidoPage is set before the await and cleared after the push finishes, so repeated taps
		/// during the push are ignored. Guests get the invitation popup instead of their orders.
		/// </summary>
		async void AbrirPedidos(object obj)
		{
			if (!PedidoPage)
			{
				PedidoPage = true;
				if (AppEnvironment.UserInvitado)
				{
					await PopupNavigation.Instance.PushAsync(new PopUpInvitado());
					PedidoPage = false;
				}
                else
                {
					MyOrdersPage orderPage = new MyOrdersPage(false);
					orderPage.Animation = orderPageAnimation();
					await PopupNavigation.Instance.PushAsync(orderPage);
					// The handler is attached after the push, and it reloads the home data when
					// the orders page closes.
					orderPage.Disappearing += OrderPage_Disappearing;
					PedidoPage = false;
				}

			}
		}

		private void OrderPage_Disappearing(object sender, EventArgs e)
		{
			// Same reload as after the scanner, but GetInfo receives true as its third argument
			// and QRPage is left unchanged.
			if (Connectivity.NetworkAccess != NetworkAccess.None)
			{
				var direccion = DAO.DireccionClienteDAO.Instance.Collection.FindOne(x => x.favorita && x.id_cliente == AppEnvironment.MiUsuario.id_usuario) ?? Direccion;
				vm.Direccion = direccion;
				vm.GetInfo((float)Convert.ToDouble(direccion.latitud), (float)Convert.ToDouble(direccion.longitud), true);
				vm.VisibleMain = true;
				vm.VisibleNoInternet = false;
			}
			else
			{
				vm.VisibleMain = false;
				vm.VisibleNoInternet = true;
			}
		}

		/// <summary>
		/// Reads the notification data stored on App and opens the matching page: "0" opens the
		/// order timeline, "1" the order chat, "2" the order detail, "3" an announcement popup and
		/// "4" a coupon popup. Any other code opens nothing. NotificationAction is reset once the
		/// switch ends, even when a request failed, so the same notification is not handled again.
		/// </summary>
		internal static async void ShowPageFromNotification()
		{
			if (!App.NotificationAction) return;
			if (App.CodePage == null) return;

			switch (App.CodePage)
			{
				case "0":
					{
						var requestPedido = await InformacionController.GetInfoPedido(App.IdPedido, App.IdSucursal);
						if (requestPedido.IsSuccess())
						{
							var page = new TimelinePage(requestPedido.Result);
							// Cases "0" and "2" use the same bottom-anchored 1.2 scale animation,
							// with 400 ms in and out.
							var animation = new ScaleAnimation()
							{
								PositionIn = MoveAnimationOptions.Bottom,
								PositionOut = MoveAnimationOptions.Bottom,
								ScaleIn = 1.2,
								ScaleOut = 1.2,
								DurationIn = 400,
								DurationOut = 400,
								EasingIn = Easing.SpringIn,
								EasingOut = Easing.SpringOut,
								HasBackgroundAnimation = false
							};

							page.Animation = animation;

							// The push runs on the main thread, because the preceding await may
							// have resumed on another thread.
							Device.BeginInvokeOnMainThread(() =>
							{
								PopupNavigation.Instance.PushAsync(page);
							});
						}
						break;
					}

				case "1":
					{
						// GetChatPedido shows its own loader and error alerts, so a null result
						// here only means there is nothing to open.
						var requestChat = await GetChatPedido(App.IdPedido, App.IdSucursal);

						if (requestChat != null)
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								// The chat goes on the main navigation stack, not the popup stack.
								Application.Current.MainPage.Navigation.PushAsync(new Chat.Chat(requestChat, false));
							});
						}


						break;
					}

				case "2":
					{
						var requestPedido = await InformacionController.GetInfoPedido(App.IdPedido, App.IdSucursal);

						if (requestPedido.IsSuccess())
						{
							var page = new DetailPedidoPage(requestPedido.Result);
							var animation = new ScaleAnimation()
							{
								PositionIn = MoveAnimationOptions.Bottom,
								PositionOut = MoveAnimationOptions.Bottom,
								ScaleIn = 1.2,
								ScaleOut = 1.2,
								DurationIn = 400,
								DurationOut = 400,
								EasingIn = Easing.SpringIn,
								EasingOut = Easing.SpringOut,
								HasBackgroundAnimation = false
							};

							page.Animation = animation;

							Device.BeginInvokeOnMainThread(() =>
							{
								PopupNavigation.Instance.PushAsync(page);
							});

						}


						break;
					}

				case "3":
					Device.BeginInvokeOnMainThread(() => PopupNavigation.Instance.PushAsync(new PopUpNotification(App.Image, App.TitleNotif, App.SubtituloAnuncio)));
					break;

				case "4":
					Device.BeginInvokeOnMainThread(() => PopupNavigation.Instance.PushAsync(new PopUpDescCupon(App.IdCupon)));
					break;
			}
			App.NotificationAction = false;
		}

		/// <summary>
		/// Loads the chats for the order and branch, takes the first one with the same id_pedido,
		/// and copies it into a ViewCellChat with its members split by role. It returns null when
		/// the request fails, no chat matches, or the member list is null or empty. An error alert
		/// is shown in every one of those cases except no match. Every return path removes the
		/// loader.
		/// </summary>
		private static async Task<ViewCellChat> GetChatPedido(int id_pedido, Guid id_sucursal)
		{
			var loader = Methods.Loader();
			try
			{
				await PopupNavigation.Instance.PushAsync(loader);
				ViewCellChat conv = null;

				var request_chats = await InformacionController.GetChatsPedido(id_pedido, id_sucursal);

				if (request_chats.IsSuccess())
				{
					var listChats = request_chats.Result;
					ChatInfo convCliente = listChats.Find(x => x.id_pedido == id_pedido);

					if (convCliente != null)
					{
						conv = new ViewCellChat()
						{
							id_chat = convCliente.ID,
							ultimoMensaje = convCliente.ultimoMensaje,
							mensajesNuevos = convCliente.mensajesNuevos,
							fechaCreacion = (DateTime)convCliente.fechaCreacion,
							id_pedido = convCliente.id_pedido,
							activo = convCliente.activo
						};

						if (convCliente.Integrantes != null)
						{
							if (convCliente.Integrantes.Count() > 0)
							{
								conv.integrantes = convCliente.Integrantes;
								foreach (var item in conv.integrantes)
								{
									// Both administrator role strings write conv.admin, so the
									// last administrator in the list wins. Members with a role not
									// listed here stay only in integrantes.
									switch (item.tipoUsuario)
									{
										case "Administrador Negocio":
											conv.admin = item;
											break;
										case "Repartidor":
											conv.repartidor = item;
											break;
										case "Administrador":
											conv.admin = item;
											break;
									}

									// Turns each relative photo path into a full URL. For example,
									// "img/a.png" becomes APIService.URL + "/img/a.png".
									item.foto = APIService.URL + "/" + item.foto;
								}
								PopupNavigation.Instance.RemovePageAsync(loader);
								return conv;
							}
							else
							{
								PopupNavigation.Instance.RemovePageAsync(loader);
								await PopupNavigation.Instance.PushAsync(new AlertDialog("Se produjo un error al descargar chats, contacte a soporte", Popups.Type.Error, false));
								return null;
							}
						}
						else
						{
							PopupNavigation.Instance.RemovePageAsync(loader);
							await PopupNavigation.Instance.PushAsync(new AlertDialog("Se produjo un error al descargar chats, contacte a soporte", Popups.Type.Error, false));

							return null;
						}
					}
					else
					{
						PopupNavigation.Instance.RemovePageAsync(loader);

						return null;
					}

				}
				else
				{
					PopupNavigation.Instance.RemovePageAsync(loader);
					PopupNavigation.Instance.PushAsync(new AlertDialog("Se produjo un error al descargar chats, contacte a soporte", Popups.Type.Error, false));
					return null;

				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Enlarges the search entry and icon on iOS only. The tap recognizer binds its command to
		/// InfoSucursalCommand, and "." passes the tapped item's own binding context as the
		/// parameter.
		/// </summary>
		void RenderView()
		{

			if (Device.RuntimePlatform == Device.iOS)
			{
				entrySearch.HeightRequest = 40;
				imgSearch.WidthRequest = 12;
				imgSearch.HeightRequest = 12;
			}

			tap = new TapGestureRecognizer();
			tap.SetBinding(TapGestureRecognizer.CommandProperty, "InfoSucursalCommand");
			tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

		}

		async void OpenShoppingCar(object obj)
		{
			try
			{
				if (!Carritopage)
				{
					Carritopage = true;
					// Groups every locally stored product by id_sucursal, giving one group per
					// branch in the cart. For example, products from branches A, A and B give two
					// groups.
					var groups = (from x in DAO.ProductoDAO.Instance.Collection.FindAll().ToList()
								  group x by x.id_sucursal into @group
								  select new {
									  Key = @group.Key,
									  Values = @group.ToList()
								  }).ToList();

					// The tutorial appears only when the cart holds exactly one branch and
					// ShowTutorialCarrito is set. It waits 1.5 seconds before showing, and every
					// other case opens the cart directly. Both popups use the same disappearing
					// handler.
					if ((groups.Count.Equals(1) && App.ShowTutorialCarrito))
					{
						var shoppingCarTuto = new Popups.ToolTips.CarritoTutorial();
						await Task.Delay(1500);
						await PopupNavigation.Instance.PushAsync(shoppingCarTuto);
						shoppingCarTuto.Disappearing += ShoppingCarPage_Disappearing;
					}
					else
					{
						var shoppingCarPage = new Popups.ShoppingCarV2();
						await PopupNavigation.Instance.PushAsync(shoppingCarPage);
						shoppingCarPage.Disappearing += ShoppingCarPage_Disappearing;
					}

					Carritopage = false;
				}
			}
			catch (Exception ex)
			{
				// The flag is cleared before logging, so the cart can be opened again after a
				// failure.
				Carritopage = false;
				await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "HomePage.xaml.cs", "OpenShoppingCar"));
			}
		}

		async void CategoriaSelected(object obj)
		{
			try
			{
                if (CategoriasInfo) return;

				CategoriasInfo = true;

				// A null item or the "Menú Digital" entry opens the QR options. ID 0 opens the
				// full category list, and any other entry loads that category by id and name.
				var giroComercial = obj as GiroComercial;				

				if(giroComercial == null)
                {
					OpenQROptions(null);
				}
				else if (giroComercial.giro == "Menú Digital")
                {
					OpenQROptions(null);
				}
				else if (giroComercial.ID == 0)
				{
					ShowAllCategories();
				}
				else
				{
					GetCategorias(giroComercial.ID, giroComercial.giro);
				}

				// ShowAllCategories is not awaited, so this clears the flag as soon as the popup
				// has been started. ShowAllCategories also clears it once its push completes.
				CategoriasInfo = false;

			}
			catch (Exception ex)
			{
				await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "HomePage.xaml.cs", "CategoriaSelected"));
			}

		}

		private async void ShowAllCategories()
		{
			try
			{
				// The 100 ms vibration runs on Android only.
				if (Device.RuntimePlatform == Device.Android)
				{
					Vibration.Vibrate(TimeSpan.FromMilliseconds(100));
				}

				var moreCategories = new PopUpHomeMore();
				moreCategories.Animation = scaleAnimationBottom();
				// Morepage blocks a second category popup while the first is being pushed. The
				// popup object is built on every call, but it is shown only when the guard is
				// clear.
				if (Morepage == false)
				{
					Morepage = true;
					await PopupNavigation.Instance.PushAsync(moreCategories);
					Morepage = false;
					CategoriasInfo = false;
				}
			}
			catch (Exception ex)
			{
				Morepage = false;
				CategoriasInfo = false;
				await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "HomePage.xaml.cs", "ShowAllCategories"));
			}
		}

		async void ViewInfoSucursal(object obj)
		{
			PopupPage PopLoader = null;
			try
			{
				if (InfoSucursal)
					return;

				// When offline, this sets the page's stacks directly, without the view model, and
				// returns before setting InfoSucursal.
				if (Connectivity.NetworkAccess == NetworkAccess.None)
				{
					stackNoInternet.IsVisible = true;
					stackMain.IsVisible = false;
					return;
				}

				InfoSucursal = true;

				var endSucursal = obj as SucursalClienteLogIn;
				if (endSucursal != null)
				{
					// The "Ver más" placeholder item opens its category list instead of a branch.
					if (endSucursal.sucursal.Equals("Ver más"))
					{
						GetCategorias(endSucursal.id_giroComercial, null);
					}
					else
					{
						// Strips the API base prefix so foto holds a relative path. For example,
						// APIService.URL + "/b.jpg" becomes "b.jpg".
						string Banner = endSucursal.foto.Replace(APIService.URL + "/", "");
						endSucursal.foto = Banner;

						PopLoader = Methods.Loader();
						await PopupNavigation.Instance.PushAsync(PopLoader);

						var request_sucursal = await InformacionController.GetSucursalInfo(endSucursal.id_socio, endSucursal.ID);

						SucursalInfo response = null;

						if (request_sucursal.IsSuccess())
						{
							response = request_sucursal.Result;
							// Products are replaced only when the request succeeds. Otherwise the
							// item keeps the products it already had.
							endSucursal.Productos = response.Productos;
						}

						// A digital-menu branch with no products is looked up by its
						// codigoVinculacion. If it has MenuInfo, it opens as a pushed page on the
						// main navigation stack. Otherwise the user gets an alert that there is
						// neither a menu nor products.
						if (endSucursal.Productos.Count.Equals(0) && endSucursal.menuDigital)
						{
							var request_menu = await InformacionController.GetMenu(endSucursal.codigoVinculacion);

							if (request_menu.IsSuccess())
							{
								if (request_menu.Result.IsSuccess())
								{
									if (request_menu.Result.Result.MenuInfo != null)
									{
										var menuPage = new BusinessMenu(request_menu.Result.Result);
										await Navigation.PushAsync(menuPage);
										menuPage.Disappearing += MenuPage_Disappearing;
									}
									else
									{
										await PopupNavigation.Instance.PushAsync(new AlertDialog("La sucursal seleccionada no cuenta con menú digital ni productos disponibles", Popups.Type.Error, false));
									}
								}
							}
						}
						else
						{
							// Every other branch opens the detail popup. Its disappearing handler
							// is attached before the push.
							var loginPage = new BusinessDetailPage(request_sucursal.Result);
							loginPage.Disappearing += SucursalPage_Disappearing;
							await PopupNavigation.Instance.PushAsync(loginPage);
						}

						await PopupNavigation.Instance.RemovePageAsync(PopLoader);
					}
				}

				InfoSucursal = false;
			}
			catch (Exception ex)
			{
				// The loader is removed only if it had been created, because the failure may come
				// before the branch lookup starts.
				if (PopLoader != null)
					await PopupNavigation.Instance.RemovePageAsync(PopLoader);

				InfoSucursal = false;
				await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "HomePage.xaml.cs", "ViewInfoSucursal"));
			}

		}

		/// <summary>
		/// Reloads the home data from the Direccion field when the menu page closes, or shows the
		/// no-internet view when offline.
		/// </summary>
		private void MenuPage_Disappearing(object sender, EventArgs e)
		{
			if (Connectivity.NetworkAccess != NetworkAccess.None)
			{
				var direccion = DAO.DireccionClienteDAO.Instance.Collection.FindOne(x => x.favorita && x.id_cliente == AppEnvironment.MiUsuario.id_usuario);
				vm.Direccion = Direccion;
				vm.GetInfo((float)Convert.ToDouble(Direccion.latitud), (float)Convert.ToDouble(Direccion.longitud), false);
				vm.VisibleMain = true;
				vm.VisibleNoInternet = false;
			}
			else
			{
				vm.VisibleMain = false;
				vm.VisibleNoInternet = true;
			}
		}

		/// <summary>
		/// Refreshes the product values first, then does the same reload as after the menu page.
		/// Exceptions from either step are caught and dropped.
		/// </summary>
		private void SucursalPage_Disappearing(object sender, EventArgs e)
		{
			try
			{
				SetProductsValue();
				if (Connectivity.NetworkAccess != NetworkAccess.None)
				{
					var direccion = DAO.DireccionClienteDAO.Instance.Collection.FindOne(x => x.favorita && x.id_cliente == AppEnvironment.MiUsuario.id_usuario);
					vm.Direccion = Direccion;
					vm.GetInfo((float)Convert.ToDouble(Direccion.latitud), (float)Convert.ToDouble(Direccion.longitud), false);
					vm.VisibleMain = true;
					vm.VisibleNoInternet = false;
				}
				else
				{
					vm.VisibleMain = false;
					vm.VisibleNoInternet = true;
				}
			}
			catch (Exception e1)
            {}
		}

		/// <summary>
		/// Stores the tapped combo and its popup in fields, because the Confirm handler reads both
		/// later. An entry with ID 0 opens nothing.
		/// </summary>
		async void GetCombo(object obj)
		{
			try
			{
				if (App.isPageOpen == false)
				{
					combo = obj as ComboClienteLogIn;

					if (combo.ID == 0)
					{
						App.isPageOpen = false;
						return;
					}

					popUpDetailsCombo = new PopUpDetailsCombo(combo.id_sucursal, combo.ID, combo.IsDescuento);
					popUpDetailsCombo.Confirm += PopUpDetailsCombo_Confirm;
					// Closing the popup in any way clears App.isPageOpen, which reopens the guard
					// for the next combo.
					popUpDetailsCombo.Disappearing += PopUpDetailsCombo_Disappearing;

					App.isPageOpen = true;
					await PopupNavigation.Instance.PushAsync(popUpDetailsCombo);
				}
			}
			catch (Exception ex)
			{
				App.isPageOpen = false;
				await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "HomePage.xaml.cs", "GetCombo"));
			}
		}

		private void PopUpDetailsCombo_Disappearing(object sender, EventArgs e)
		{
			App.isPageOpen = false;
		}

		/// <summary>
		/// "No" just closes the popup. "Si" runs once at a time under OpcSiCombo. It claims either
		/// a discount or a combo, depending on IsDescuento, and each path returns a success flag
		/// and a message.
		/// </summary>
		private async void PopUpDetailsCombo_Confirm(PopUpDetailsCombo.Evento obj)
		{
			switch (obj)
			{
				case PopUpDetailsCombo.Evento.No:
					// close popup
					await PopupNavigation.Instance.RemovePageAsync(popUpDetailsCombo);
					App.isPageOpen = false;
					break;

				case PopUpDetailsCombo.Evento.Si:
					if (OpcSiCombo) return;
					var isSuccess = false;
					var message = "";

					OpcSiCombo = true;

					if (combo.IsDescuento)
					{
						(isSuccess, message) = await GetDescuento(combo);
					}
					else
					{
						(isSuccess, message) = await GetComboSelected(combo);
					}

					PopupNavigation.Instance.RemovePageAsync(popUpDetailsCombo);

					// The result alert is shown as success or error according to isSuccess, and
					// tapping its background does not close it.
					var popUp = new AlertDialog(message, isSuccess ? Velnobex.Views.Popups.Type.Success : Velnobex.Views.Popups.Type.Error, false)
					{
						CloseWhenBackgroundIsClicked = false
					};

					await PopupNavigation.Instance.PushAsync(popUp);
					App.isPageOpen = false;
					OpcSiCombo = false;
					break;
			}


		}
	}
}
#pragma warning restore CS0618 // Type or member is obsolete
