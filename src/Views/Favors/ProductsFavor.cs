/*
 * Lets the user build a list of up to ten products for a favor, each with a name, a quantity from
 * 1 to 10 and an optional photo, and then enter an estimated cost. Typing a name asks
 * InformacionController for matches and shows up to five in an expander, and tapping one fills the
 * entry. One form both adds and edits items: the add button's text "Guardar cambios" marks edit
 * mode, and the item flagged isEditing is the one overwritten. Continuing copies the list, the
 * comment and a whole-number cost into the FavorClienteRegistro given to the constructor, then
 * pushes ResumeFavor. Boolean flags block repeated taps while an action is pending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using LeoJHarris.FormsPlugin.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Acr.UserDialogs;
using Velnobex.Clases;
using Velnobex.Controller;
using System.Net;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Velnobex.Services;
using Xamarin.Essentials;
namespace Velnobex.Views.Favors
{
	public partial class ProductsFavor : ContentPage
	{
		public ICommand BackCommand { get; set; }
		public ICommand PhotoCommand { get; set; }
		public ICommand DeletePhotoCommand { get; set; }
		public ICommand DeleteProductCommand { get; set; }
		public ICommand EditProductCommand { get; set; }
		public ICommand SelectedCoincidenciaCommand { get; set; }
		public ICommand ShakeCommand { get; set; }
		/// <summary>
		/// Shared singleton; the constructor subscribes to its event, and
		/// OnAppearing/OnDisappearing keep that subscription to a single handler while the page is
		/// shown.
		/// </summary>
		NetworkService NetworkService;
		ViewModels.ProductsFavorViewModel _ViewModel;
		Models.FavorClienteRegistro FavorClienteRegistro;
		/// <summary>
		/// Photo bytes currently on the form, or null for none; passed to the saved item and
		/// cleared after each save or cancelled edit.
		/// </summary>
		byte[] FotoProducto;
		/// <summary>
		/// Name of the last tapped suggestion, so the TextChanged raised by filling the entry with
		/// it does not start a new lookup.
		/// </summary>
		string nameSelected;
		/// <summary>
		/// Re-entry guards: each is set when its action starts and cleared when the action ends or
		/// fails validation.
		/// </summary>
		bool BackAction = false;
		bool ContinueAction = false;
		bool AddProductAction = false;
		bool CancelAction = false;
		bool GoToHomeAction = false;
		bool SaveCoincidencia = false;
		bool HasFoto = false;
		public ProductsFavor(Models.FavorClienteRegistro favorClienteRegistro)
		{
			InitializeComponent();
			FavorClienteRegistro = favorClienteRegistro;
			BindingContext = _ViewModel = new ViewModels.ProductsFavorViewModel();
			BackCommand = new Command(Back);
			PhotoCommand = new Command(OpenCameraOptions);
			DeletePhotoCommand = new Command(DeletePhoto);
			EditProductCommand = new Command(EditProduct);
			DeleteProductCommand = new Command(DeleteProduct);
			SelectedCoincidenciaCommand = new Command(SelectedCoincidencia);
			NetworkService = NetworkService.Instance;
			NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;
		}

		/// <summary>
		/// Any status other than full Internet access, limited access included, hides the form and
		/// shows the offline view.
		/// </summary>
		void NetworkService_NetworkListenerEvent()
		{
			if (NetworkService.NetworkStatus != NetworkAccess.Internet)
			{
				ContentMain.IsVisible = false;
				NoInternet.IsVisible = true;
			}
			else
			{
				ContentMain.IsVisible = true;
				NoInternet.IsVisible = false;
			}
		}

		/// <summary>
		/// Only CoincidenciaUI items are handled; the name is stored before the entry is set,
		/// because setting Text fires entryNameProduct_TextChanged, which compares against
		/// nameSelected.
		/// </summary>
		void SelectedCoincidencia(object obj)
		{
			if(obj is ViewModels.ProductsFavorViewModel.CoincidenciaUI nombre)
            {
				nameSelected = nombre.nombre;
				entryNameProduct.Text = nombre.nombre;
				expanderCoincidencias.ForceUpdateSize();
				expanderCoincidencias.IsExpanded = false;
            }
		}
		/// <summary>
		/// Each keystroke queries for matches; the result has two levels, the outer transaction for
		/// the call and the inner Result for the lookup.
		/// </summary>
		async void entryNameProduct_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (e.NewTextValue.Equals(nameSelected))
			{
				expanderCoincidencias.IsExpanded = false;
				return;
			}
			var transaction = await InformacionController.GetCoincidencias(e.NewTextValue);
			if (transaction.IsSuccess())
			{
				if (transaction.Result.IsSuccess())
				{
					// At most five suggestions are shown, whatever the lookup returns.
					var nombres = transaction.Result.Result.Take(5).ToList();
					if (nombres.Count.Equals(0))
					{
						expanderCoincidencias.IsExpanded = false;
						expanderCoincidencias.ForceUpdateSize();
						return;
					}
					// The expander is collapsed and resized before loading, then reopened, so it
					// opens showing the new list.
					expanderCoincidencias.IsExpanded = false;
					expanderCoincidencias.ForceUpdateSize();
					_ViewModel.LoadCoincidencias(nombres);
					if (!expanderCoincidencias.IsExpanded)
						expanderCoincidencias.IsExpanded = true;
				}
			}
			else
			{
				// Only a failed call collapses here; a failed inner result leaves the expander as
				// it was.
				expanderCoincidencias.IsExpanded = false;
				expanderCoincidencias.ForceUpdateSize();
			}
		}
		void DeleteProduct(object obj)
		{
			// Removes the tapped item from the bound list, so it disappears from the view.
			if(obj is ViewModels.ProductsFavorViewModel.ProductoFavor productTapped)
            {
				_ViewModel.Productos.Remove(productTapped);
            }
		}
		/// <summary>
		/// Resets every item first, so only one item is ever in edit mode, then dims and disables
		/// the tapped one and loads its values into the form.
		/// </summary>
		void EditProduct(object obj)
		{
			if (obj is ViewModels.ProductsFavorViewModel.ProductoFavor productTapped)
			{		
				_ViewModel.Productos.ForEach(p =>
				{
					p.isEditing = false;
					p.EnabledFrame = true;
					p.OpacityFrame = 1;
				});
				productTapped.EnabledFrame = false;
				productTapped.OpacityFrame = 0.5m;
				productTapped.isEditing = true;
				entryNameProduct.Text = productTapped.Nombre;
				lblCantidad.Text = productTapped.Cantidad.ToString();
				iconCamera.IsVisible = productTapped.Foto == null;
				imageSelected.IsVisible = productTapped.Foto != null;
				// The stream factory runs only when the image loads, and the image is shown only
				// when Foto is non-null.
				imageSelected.Source = ImageSource.FromStream(() => new MemoryStream(productTapped.Foto));
				addProduct.Text = "Guardar cambios";
				cancelEdition.IsVisible = true;
				
				// The item's photo becomes the form's photo, so saving without touching the photo
				// keeps it.
				FotoProducto = productTapped.Foto;
				HasFoto = productTapped.HasFoto;
			}
		}
		void DeletePhoto(object obj)
		{
			// Does nothing when no image is shown on the form.
			if (!imageSelected.IsVisible)
				return;
			var confirm = new Views.Popups.ConfirmDialog("¿Deseas eliminar esta imagen?");
			PopupNavigation.Instance.PushAsync(confirm);
			// The popup removes itself and the photo is cleared only when the answer is Si; any
			// other answer keeps it.
			confirm.Confirm += (evento) =>
			{
				PopupNavigation.Instance.RemovePageAsync(confirm);
				if (evento == Views.Popups.Evento.Si)
				{
					imageSelected.IsVisible = false;
					iconCamera.IsVisible = true;
					HasFoto = false;
					FotoProducto = null;
				}
			};
		}
		/// <summary>
		/// Bottom action sheet whose two choices call OpenCamera or OpenGalery; cancel does
		/// nothing.
		/// </summary>
		void OpenCameraOptions(object obj)
		{
			var config = new ActionSheetConfig()
					   .SetUseBottomSheet(true);
			config.Message = "Opciones";
			config.Title = "Escoge una opción";
			config.SetCancel("Cancelar", null);
			config.Add("Cámara", () => { OpenCamera(); }, "camera_icon.png");
			config.Add("Galería", () => { OpenGalery(); }, "photo_icon.png");
			UserDialogs.Instance.ActionSheet(config);
		}
		async void OpenCamera()
		{
			// When permission is not granted, the user may open the app's settings, and no photo
			// is taken either way.
			var cameraStatus = await Methods.RequestAsync_Fixed<Permissions.Camera>();
			if (cameraStatus != PermissionStatus.Granted)
			{
				var os = (Device.RuntimePlatform == "Android" ? "dispositivo" : "iPhone");
				if (await Application.Current.MainPage.DisplayAlert("Esta función requiere acceso a la cámara.", $"En la configuración del {os}, selecciona Velnobex y activa la cámara.", "Ir a Configuración", "Ahora no"))
				{
					DependencyService.Get<Interfaces.IAppSettings>().OpenAppSettings();
				}
				return;
			}
			var media = CrossMedia.Current;
			// A small photo saved under a name built from the current time.
			var mediaMoptions = new StoreCameraMediaOptions
			{
				Directory = "Profile",
				Name = $"{DateTime.Now:ddMyyyy_HHmmss}profilePhoto.png",
				PhotoSize = PhotoSize.Small
			};
			var file = await media.TakePhotoAsync(mediaMoptions);
			// Null when the user backs out of the camera.
			if (file == null)
				return;
			// The whole file is read into memory; each image load gets a new MemoryStream over the
			// same bytes.
			var byteArray = File.ReadAllBytes(file.Path);
			FotoProducto = byteArray;
			ImageSource source = ImageSource.FromStream(() => { return new MemoryStream(byteArray); });
			iconCamera.IsVisible = false;
			imageSelected.IsVisible = true;
			imageSelected.Source = source;
			HasFoto = true;
		}
		async void OpenGalery()
		{

			// Same flow as OpenCamera, with photo-library permission and the picker instead of
			// capture.
			var cameraStatus = await Methods.RequestAsync_Fixed<Permissions.Photos>();
			if (cameraStatus != PermissionStatus.Granted)
			{
				var os = (Device.RuntimePlatform == "Android" ? "dispositivo" : "iPhone");
				if (await Application.Current.MainPage.DisplayAlert("Esta función requiere acceso a la geleria.", $"En la configuración del {os}, selecciona Velnobex y activa la galeria.", "Ir a Configuración", "Ahora no"))
				{
					DependencyService.Get<Interfaces.IAppSettings>().OpenAppSettings();
				}
				return;
			}
			var file = await CrossMedia.Current.PickPhotoAsync();
			// Null when the user closes the picker without choosing.
			if (file == null)
				return;
			var byteArray = File.ReadAllBytes(file.Path);
			ImageSource source = ImageSource.FromStream(() => { return new MemoryStream(byteArray); });
			FotoProducto = byteArray;
			iconCamera.IsVisible = false;
			imageSelected.IsVisible = true;
			imageSelected.Source = source;
			HasFoto = true;

		}
		/// <summary>
		/// Quantity is capped at 10: at "10" a tap leaves it unchanged.
		/// </summary>
		void btnSum_Clicked(object sender, EventArgs e)
		{
			var cantidad = Convert.ToInt32(lblCantidad.Text);
			if (cantidad < 10)
			{
				cantidad = cantidad + 1;
				lblCantidad.Text = cantidad.ToString();
			}
		}
		/// <summary>
		/// Quantity never goes below 1.
		/// </summary>
		void btnRest_Clicked(object sender, EventArgs e)
		{
			var cantidad = Convert.ToInt32(lblCantidad.Text);
			if (cantidad > 1)
			{
				cantidad = cantidad - 1;
				lblCantidad.Text = cantidad.ToString();
			}
		}

		async void AddProduct_Tapped(object sender, EventArgs e)
		{
            try
            {
                // The flag is cleared on each validation exit, in the catch, and at the end of
                // SaveArticulo.
                if (AddProductAction)
                    return;
                AddProductAction = true;
                // The limit is ten items; the add button is blocked once the list holds exactly
                // ten.
                if (_ViewModel.Productos.Count == 10)
                {
                    await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Haz alcanzado el limite de productos.", Popups.Type.Error, false));
                    AddProductAction = false;
                    return;
                }
                if (string.IsNullOrWhiteSpace(entryNameProduct.Text))
                {
                    await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Ingresa el nombre del producto.", Popups.Type.Error, false));
                    AddProductAction = false;
                    return;
                }
                SaveArticulo();
            }
            catch (Exception ex)
            {
                AddProductAction = false;
                var info = Methods.GetInfoDevice(ex.Message, "ProductsFavor.xaml.cs", "AddProduct_Tapped");
                CoreController.SendLogError(info);
            }
		}
		/// <summary>
		/// FotoProducto is copied to a local first because the field is set to null at the end,
		/// while the image stream lambdas run later and must still see the bytes.
		/// </summary>
		void SaveArticulo()
		{
			var foto = FotoProducto;
			// The button text serves as the mode flag: "Guardar cambios" means edit mode, and
			// First picks the item EditProduct flagged.
			if (addProduct.Text.Equals("Guardar cambios"))
			{
				var producto = _ViewModel.Productos.First(x => x.isEditing);
				producto.Foto = FotoProducto;
				producto.Cantidad = Convert.ToInt32(lblCantidad.Text);
				producto.isEditing = false;
				producto.EnabledFrame = true;
				producto.OpacityFrame = 1;
				producto.Nombre = entryNameProduct.Text;
				// Display text is the name plus the quantity, e.g. "Leche" with quantity 3 becomes
				// "Leche (3)".
				producto.NombreUI = entryNameProduct.Text + " (" + lblCantidad.Text + ")";
				producto.VisibleIcon = FotoProducto == null;
				producto.VisibleImage = FotoProducto != null;
				producto.FotoSource = FotoProducto != null ? ImageSource.FromStream(() => { return new MemoryStream(foto); }) : null;
				addProduct.Text = "Agregar producto";
				cancelEdition.IsVisible = false;
			}
			else
			{
				// In add mode a new item is appended with the same fields that edit mode
				// overwrites.
				_ViewModel.Productos.Add(new ViewModels.ProductsFavorViewModel.ProductoFavor
				{
					Cantidad = Convert.ToInt32(lblCantidad.Text),
					EnabledFrame = true,
					Foto = FotoProducto,
					isEditing = false,
					NombreUI = entryNameProduct.Text + " (" + lblCantidad.Text + ")",
					Nombre = entryNameProduct.Text,
					OpacityFrame = 1,
					VisibleIcon = FotoProducto == null,
					VisibleImage = FotoProducto != null,
					FotoSource = FotoProducto != null ? ImageSource.FromStream(() => { return new MemoryStream(foto); }) : null
				});

			}
			// Both paths end by resetting the form to an empty name, no photo and quantity 1.
			entryNameProduct.Text = "";
			iconCamera.IsVisible = true;
			imageSelected.IsVisible = false;
			FotoProducto = null;
			lblCantidad.Text = "1";
			AddProductAction = false;
		}
		/// <summary>
		/// Leaves edit mode without applying changes: every item is re-enabled and the form is
		/// reset.
		/// </summary>
		void CancelEdition_Tapped(object sender, EventArgs e)
		{
			_ViewModel.Productos.ForEach(p =>
			{
				p.isEditing = false;
				p.EnabledFrame = true;
				p.OpacityFrame = 1;
			});
			entryNameProduct.Text = "";
			addProduct.Text = "Agregar producto";
			iconCamera.IsVisible = true;
			imageSelected.IsVisible = false;
			FotoProducto = null;
			lblCantidad.Text = "1";
			cancelEdition.IsVisible = false;
		}
		void Cancel_Tapped(object sender, EventArgs e)
		{
			// CancelAction is cleared when the popup disappears, so the dialog can be opened
			// again.
			if (CancelAction)
				return;
			CancelAction = true;
			var popup = new ConfirmCancelFavor("Al cancelar se perderá toda la configuración de tu favor.");
			PopupNavigation.Instance.PushAsync(popup);
			popup.ConfirmTappedEvent += Confirm_ConfirmTappedEvent;
			popup.Disappearing += Confirm_Disappearing;
		}
		/// <summary>
		/// The flag is not reset because the page is removed from the stack.
		/// </summary>
		void Back(object obj)
		{
			if (BackAction)
				return;
			BackAction = true;
			Navigation.RemovePage(this);
		}
		/// <summary>
		/// ContinueAction is cleared on each validation exit and in OnAppearing, so returning from
		/// ResumeFavor allows continuing again.
		/// </summary>
		async void btnContinuar_Clicked(object sender, EventArgs e)
		{
			if (ContinueAction)
				return;
			ContinueAction = true;
			if (_ViewModel.Productos.Count.Equals(0))
			{
				await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Agrega por lo menos un producto.", Popups.Type.Error, false));
				ContinueAction = false;
				return;
			}
			if (string.IsNullOrWhiteSpace(entryCostoEstimado.Text))
			{
				await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Agrega el costo estimado de tus productos.", Popups.Type.Error, false));
				ContinueAction = false;
				return;
			}
			// Rejects text that holds only a sign and/or decimal point.
			if (entryCostoEstimado.Text.Equals(".") || entryCostoEstimado.Text.Equals("-") || entryCostoEstimado.Text.Equals("-."))
			{
				await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Formato incorrecto en el costo estimado.", Popups.Type.Error, false));
				ContinueAction = false;
				return;
			}
			SaveAndContinueFavor();
		}
		/// <summary>
		/// Articulos is rebuilt from scratch each time, so continuing twice does not duplicate
		/// items; photos go in fotoByte and foto stays null.
		/// </summary>
		async void SaveAndContinueFavor()
		{
			var loader = Methods.Loader();
			await PopupNavigation.Instance.PushAsync(loader);
			FavorClienteRegistro.Articulos = new List<Models.ArticuloFavorRegistro>();
			foreach (var item in _ViewModel.Productos)
			{
				FavorClienteRegistro.Articulos.Add(new Models.ArticuloFavorRegistro
				{
					cantidad = item.Cantidad,
					foto = null,
					nombre = item.Nombre,
					fotoByte = item.Foto
				});
			}
			FavorClienteRegistro.comentario = entryComentarios.Text;
			// Strips the formatting added by entryCostoEstimado_TextChanged, e.g. "$1,250" becomes
			// "1250", before parsing with invariant culture.
			var separador = entryCostoEstimado.Text.Replace("$", "").Replace(",", "");
			if (!decimal.TryParse(separador, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var valorCosto))
			{
				await PopupNavigation.Instance.RemovePageAsync(loader);
				await PopupNavigation.Instance.PushAsync(new Popups.AlertDialog("Formato incorrecto en el costo estimado.", Popups.Type.Error, false));
				ContinueAction = false;
				return;
			}
			// Convert.ToInt32 on a decimal rounds to the nearest integer, with halves going to
			// even: 12.5 gives 12, 13.5 gives 14.
			var costo = Convert.ToInt32(valorCosto);
			FavorClienteRegistro.Pago.costoEstimadoProductos = costo;
			await Navigation.PushAsync(new ResumeFavor(0, FavorClienteRegistro, null));
			// The loader stays up until the summary page has been pushed.
			await PopupNavigation.Instance.RemovePageAsync(loader);
		}
		void Confirm_Disappearing(object sender, EventArgs e)
		{
			CancelAction = false;
		}
		/// <summary>
		/// Pushes a new Home page, then removes every other page from the stack so Home is the only
		/// one left, ignoring removal errors, and closes all popups.
		/// </summary>
		void Confirm_ConfirmTappedEvent()
		{
			if (GoToHomeAction)
				return;
			GoToHomeAction = true;
			var homePage = new Redesign.Home();
			Device.BeginInvokeOnMainThread(async () =>
			{
				//start our new page
				await Application.Current.MainPage.Navigation.PushAsync(homePage);
				//now clean up the nav stack.
				foreach (var existingPage in Application.Current.MainPage.Navigation.NavigationStack.ToList())
				{
					if (existingPage != homePage)
					{
						try
						{
							Application.Current.MainPage.Navigation.RemovePage(existingPage);
						}
						catch (Exception)
						{

						}
					}
				}
				await PopupNavigation.Instance.TryPopAllAsync();
			});
			CancelAction = false;
		}
		/// <summary>
		/// The constructor already subscribed, so removing before adding keeps exactly one handler
		/// after repeated appearances.
		/// </summary>
		protected override void OnAppearing()
		{
			ContinueAction = false;
			NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
			NetworkService.NetworkListenerEvent += NetworkService_NetworkListenerEvent;

			base.OnAppearing();
		}
		protected override void OnDisappearing()
		{
			NetworkService.NetworkListenerEvent -= NetworkService_NetworkListenerEvent;
			base.OnDisappearing();
		}
		/// <summary>
		/// Reformats the cost with thousands separators and a "$" prefix, e.g. typing "1250" gives
		/// "$1,250"; setting Text raises this handler again with the formatted text.
		/// </summary>
		void entryCostoEstimado_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				var valor = e.NewTextValue.Replace("$", "");
				if (string.IsNullOrEmpty(valor))
					return;
				// Conversion errors are swallowed by the catch, leaving the text as typed.
				var convert = Convert.ToDouble(valor);
				var stringValue = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:#,#}", convert);
				var result = stringValue.Insert(0, "$");
				// A result longer than MaxLength is not applied, so the entry keeps its current
				// text.
				if (result.Length > entryCostoEstimado.MaxLength)
					return;
				entryCostoEstimado.Text = result;
			}
			catch (Exception)
			{

			}
		}

        private void TryConnection_Clicked(object sender, EventArgs e)
        {
			// Only acts while still offline; once online, the network event has already restored
			// the form.
			if (NetworkService.NetworkStatus != NetworkAccess.Internet)
            {
				ShakeCommand.Execute(null);
				return;
            }
        }

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // A right swipe removes the page on iOS only, without the BackAction guard.
            if (e.Direction==SwipeDirection.Right && Device.RuntimePlatform=="iOS")
            {
				Navigation.RemovePage(this);
			}
        }
    }
}
