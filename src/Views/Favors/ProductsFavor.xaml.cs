/*
 * Builds a form page entirely in code where the user lists products to buy, with a quantity
 * stepper, a photo, an estimated cost and comments. It also wires a right swipe back and a
 * reconnect panel. Saved products are read from preferences as JSON and bound to the suggestion
 * expander and the product list. A running "frequent" history of joined product names is also
 * updated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LeoJHarris.FormsPlugin.Abstractions;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Velnobex.Behaviors;
using Velnobex.Controls;
using Velnobex.Effects;
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.Singleton;
using Velnobex.ViewModels;
using XamEffects;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Favors
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProductsFavor : ContentPage
	{
		private bool btnCOntinue = true;

		private StackLayout NoInternet;
		private Button TryConnection;
		private StackLayout ContentMain;
		private Expander expanderCoincidencias;
		private Label iconCamera;
		private Image imageSelected;
		private EnhancedEntry entryNameProduct;
		private Button btnRest;
		private Label lblCantidad;
		private Button btnSum;
		private Label addProduct;
		private Label cancelEdition;
		private EnhancedEntry entryCostoEstimado;
		private CustomEditor entryComentarios;
		private Button btnContinuar;
		private ProductsFavor products;
		private StackLayout Productos;

		public ProductsFavor ()
		{
			// Must run before the swipe is added, because it creates ContentMain.
			InitializeComponent ();
			Shell.SetNavBarIsVisible (this, false);
			SwipeGestureRecognizer swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
			swipe.Swiped += SwipeGestureRecognizer_Swiped;
			ContentMain.GestureRecognizers.Add(swipe);
		}

		/// <summary>
		/// Creates and assigns every control field. It also registers the page under the name
		/// "products" so name-based lookups resolve to it.
		/// </summary>
		private void InitializeComponent()
		{
			products = this;
			Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
			Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
			nameScope.RegisterName("products", this);
			NavigationPage.SetHasNavigationBar(this, false);

			var root = new StackLayout();
			var swipeBack = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
			swipeBack.Swiped += SwipeGestureRecognizer_Swiped;
			root.GestureRecognizers.Add(swipeBack);

			var backLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Start,
				HeightRequest = 60,
				WidthRequest = 60,
				Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 10, 0, -10) : Device.RuntimePlatform == Device.Android ? new Thickness(0, 0, 0, -10) : new Thickness(0)
			};
			backLayout.SetValue(TouchEffect.ColorProperty, Color.White);
			backLayout.SetBinding(Commands.TapProperty, new Binding("BackCommand", source: this));
			backLayout.Children.Add(new Label
			{
				Text = (string)Application.Current.Resources["arrowLine"],
				FontFamily = "fontelloFavores",
				Margin = new Thickness(10, 15, 0, 0),
				TextColor = Color.Gray,
				FontSize = 20,
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand
			});
			root.Children.Add(backLayout);

			NoInternet = new StackLayout
			{
				IsVisible = false,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				BindingContext = new BaseViewModel()
			};
			NoInternet.Children.Add(new Image
			{
				Source = "SIN_CONEXION.png",
				HeightRequest = 250,
				WidthRequest = 200,
				VerticalOptions = LayoutOptions.CenterAndExpand
			});
			TryConnection = new Button
			{
				CornerRadius = 10,
				BackgroundColor = Color.White,
				BorderColor = Color.Black,
				BorderWidth = 1,
				Text = "Reconectar",
				Margin = new Thickness(20, 0, 20, 0)
			};
			TryConnection.Clicked += TryConnection_Clicked;
			var shakeBehavior = new ButtonShakeBehavior();
			shakeBehavior.SetBinding(ButtonShakeBehavior.ShakeProperty, new Binding("ShakeCommand", source: this));
			TryConnection.Behaviors.Add(shakeBehavior);
			NoInternet.Children.Add(TryConnection);
			root.Children.Add(NoInternet);

			ContentMain = new StackLayout
			{
				Padding = new Thickness(20, 0, 20, 20),
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			var scroll = new ScrollView { Margin = new Thickness(0, -10, 0, 0) };
			var form = new StackLayout { Padding = new Thickness(1, 0, 1, 3) };
			form.Children.Add(new Label
			{
				Text = "¿Qué vamos a comprar?",
				TextColor = Color.Black,
				FontSize = 25
			});
			form.Children.Add(new Label
			{
				Text = "Nuestra mochila puede cargar un máximo de 12kg y puede transportar objetos de hasta 35 x 50 cm.",
				TextColor = Color.Black,
				FontSize = 12,
				LineHeight = 0.9
			});

			expanderCoincidencias = new Expander { IsExpanded = false };
			var productFrame = new Frame
			{
				Padding = new Thickness(10, 0, 0, 0),
				CornerRadius = 10,
				HeightRequest = 40,
				HasShadow = Device.RuntimePlatform == Device.Android,
				BorderColor = Device.RuntimePlatform == Device.iOS ? Color.Gray : default(Color)
			};
			var productRow = new StackLayout { Orientation = StackOrientation.Horizontal };
			var photoLayout = new StackLayout();
			photoLayout.SetValue(TouchEffect.ColorProperty, Color.White);
			photoLayout.SetBinding(Commands.TapProperty, new Binding("PhotoCommand", source: this));
			photoLayout.SetBinding(Commands.LongTapProperty, new Binding("DeletePhotoCommand", source: this));
			iconCamera = new Label
			{
				Text = (string)Application.Current.Resources["cameraOutline"],
				FontFamily = "fontelloFavores",
				TextColor = Color.FromHex("#00916E"),
				FontSize = 25,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			photoLayout.Children.Add(iconCamera);
			imageSelected = new Image
			{
				IsVisible = false,
				HeightRequest = 30,
				WidthRequest = 30,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			photoLayout.Children.Add(imageSelected);
			productRow.Children.Add(photoLayout);

			entryNameProduct = new EnhancedEntry
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Placeholder = "Escribe un producto",
				CornerRadius = 30,
				FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Entry)),
				MaxLength = 100,
				Style = (Style)Application.Current.Resources["Entry-Palanquin-Regular"]
			};
			entryNameProduct.TextChanged += entryNameProduct_TextChanged;
			productRow.Children.Add(entryNameProduct);

			btnRest = new Button
			{
				Text = "-",
				CornerRadius = 100,
				FontSize = 25,
				BackgroundColor = Color.White,
				BorderColor = Color.Black,
				WidthRequest = 30,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 30,
				BorderWidth = 1,
				TextColor = Color.Black,
				Padding = new Thickness(0, -3, 0, 0)
			};
			btnRest.Clicked += btnRest_Clicked;
			productRow.Children.Add(btnRest);

			lblCantidad = new Label
			{
				Text = "1",
				TextColor = Color.Black,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			productRow.Children.Add(lblCantidad);

			btnSum = new Button
			{
				Text = "+",
				TextColor = Color.Black,
				CornerRadius = 100,
				BackgroundColor = Color.White,
				BorderColor = Color.Black,
				WidthRequest = 30,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 30,
				BorderWidth = 1,
				Padding = new Thickness(0)
			};
			btnSum.Clicked += btnSum_Clicked;
			productRow.Children.Add(btnSum);

			productFrame.Content = productRow;
			expanderCoincidencias.Header = productFrame;

			var coincidenciasLayout = new StackLayout();
			coincidenciasLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("ArticulosCoincidencia"));
			BindableLayout.SetItemTemplate(coincidenciasLayout, CreateCoincidenciaTemplate());
			expanderCoincidencias.Content = coincidenciasLayout;
			form.Children.Add(expanderCoincidencias);

			var actionsLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
			addProduct = new Label
			{
				Text = "Agregar producto",
				TextDecorations = TextDecorations.Underline,
				TextColor = Color.Black
			};
			var addProductTap = new TapGestureRecognizer();
			addProductTap.Tapped += AddProduct_Tapped;
			addProduct.GestureRecognizers.Add(addProductTap);
			actionsLayout.Children.Add(addProduct);

			cancelEdition = new Label
			{
				IsVisible = false,
				Text = "Cancelar edición",
				TextDecorations = TextDecorations.Underline,
				TextColor = Color.Red,
				HorizontalOptions = LayoutOptions.EndAndExpand
			};
			var cancelEditionTap = new TapGestureRecognizer();
			cancelEditionTap.Tapped += CancelEdition_Tapped;
			cancelEdition.GestureRecognizers.Add(cancelEditionTap);
			actionsLayout.Children.Add(cancelEdition);
			form.Children.Add(actionsLayout);

			var productosLayout = Productos = new StackLayout { Margin = new Thickness(0, 15, 0, 0) };
			productosLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Productos"));
			BindableLayout.SetItemTemplate(productosLayout, new DataTemplate(new ProductTemplate { parentValues = new object[] { this } }.LoadDataTemplate));
			form.Children.Add(productosLayout);

			var costoFrame = new Frame
			{
				Padding = new Thickness(10, 0, 10, 0),
				CornerRadius = 10,
				HeightRequest = 40,
				Margin = new Thickness(0, 25, 0, 0),
				HasShadow = Device.RuntimePlatform == Device.Android,
				BorderColor = Device.RuntimePlatform == Device.iOS ? Color.Gray : default(Color)
			};
			var costoLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
			entryCostoEstimado = new EnhancedEntry
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Placeholder = "Escribe el costo estimado, ejemplo $234.00",
				CornerRadius = 30,
				FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Entry)),
				Keyboard = Keyboard.Numeric,
				MaxLength = 7,
				Style = (Style)Application.Current.Resources["Entry-Palanquin-Regular"]
			};
			entryCostoEstimado.TextChanged += entryCostoEstimado_TextChanged;
			costoLayout.Children.Add(entryCostoEstimado);
			costoFrame.Content = costoLayout;
			form.Children.Add(costoFrame);

			form.Children.Add(new Label
			{
				Text = "Costo máximo que pagarías por tus prodcutos,(puede ser un aproximado de lo que gastas habitualmente).",
				FontSize = 12,
				LineHeight = 0.9
			});
			form.Children.Add(new Label
			{
				Text = "Comentarios adicionales",
				Margin = new Thickness(0, 25, 0, 0),
				TextColor = Color.Black,
				FontSize = 25
			});

			var comentariosFrame = new Frame
			{
				Margin = new Thickness(0),
				Padding = new Thickness(10, 0, 10, 0),
				CornerRadius = 10,
				HasShadow = Device.RuntimePlatform == Device.Android,
				BorderColor = Device.RuntimePlatform == Device.iOS ? Color.Gray : default(Color)
			};
			var comentariosLayout = new StackLayout();
			entryComentarios = new CustomEditor
			{
				MaxLength = 200,
				WidthRequest = 250,
				PlaceholderColor = Color.Gray,
				AutoSize = EditorAutoSizeOption.TextChanges,
				IsSpellCheckEnabled = true,
				IsTextPredictionEnabled = true,
				TextColor = Color.Gray,
				FontSize = 15,
				Placeholder = "Ej. Si no hay Fabuloso comprar pinol de un litro."
			};
			comentariosLayout.Children.Add(entryComentarios);
			comentariosFrame.Content = comentariosLayout;
			form.Children.Add(comentariosFrame);

			scroll.Content = form;
			ContentMain.Children.Add(scroll);

			var bottomLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.EndAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 0, 0, 0) : Device.RuntimePlatform == Device.Android ? new Thickness(0, 0, 0, -10) : new Thickness(0)
			};
			btnContinuar = new Button
			{
				Text = "Continuar",
				WidthRequest = 120,
				TextTransform = TextTransform.None,
				BackgroundColor = (Color)Application.Current.Resources["GreenVelnobex"],
				HeightRequest = 35,
				Padding = new Thickness(0),
				TextColor = Color.White,
				CornerRadius = Device.RuntimePlatform == Device.iOS ? 15 : Device.RuntimePlatform == Device.Android ? 40 : 0
			};
			btnContinuar.Clicked += btnContinuar_Clicked;
			bottomLayout.Children.Add(btnContinuar);

			var cancelLabel = new Label
			{
				Text = "Cancelar",
				HorizontalTextAlignment = TextAlignment.Center,
				TextDecorations = TextDecorations.Underline
			};
			var cancelTap = new TapGestureRecognizer();
			cancelTap.Tapped += Cancel_Tapped;
			cancelLabel.GestureRecognizers.Add(cancelTap);
			bottomLayout.Children.Add(cancelLabel);
			ContentMain.Children.Add(bottomLayout);

			root.Children.Add(ContentMain);
			Content = root;
		}






		/// <summary>
		/// Copies from the stream's current position to its end. The caller's stream is left open;
		/// only the in-memory copy is disposed.
		/// </summary>
		private static byte[] StreamToArray(Stream stream)
		{
			using (var memoryStream = new MemoryStream())
			{
				stream.CopyTo(memoryStream);
				return memoryStream.ToArray();
			}
		}

		private void CancelEdition()
        {
			this.addProduct.Text = "Agregar más productos";
			this.cancelEdition.IsVisible = false;
			// Also resets the quantity label? No: the quantity stays as it was; only the name
			// entry is cleared.
			this.entryNameProduct.Text = "";
			this.btnContinuar.IsEnabled = true;
		}

		private void ClearFields()
        {
			this.entryNameProduct.Text = "";
			this.entryCostoEstimado.Text = "";
			this.entryComentarios.Text = "";
			this.imageSelected.SetValue(VisualElement.IsVisibleProperty, false);
			this.imageSelected.Source = null;
			// The quantity returns to "1", the stepper's starting value.
			this.lblCantidad.Text = "1";
		}

		/// <summary>
		/// Async void, so callers cannot await it. The 500 ms delay runs before the saved list is
		/// read.
		/// </summary>
		private async void RefreshListadoProductos()
        {
			await Task.Delay(500);
			var productos = Preferences.Get(PreferenceKey.productos, "");
            // An empty string means nothing is saved, and the bindings keep their previous
            // context.
            if (productos != "")
            {
				var listado = JsonConvert.DeserializeObject<List<ProductoServicioSolicitadoModel>>(productos);
				foreach (var producto in listado)
				{
					if(producto.Imagen != null)
                    {
						// The factory opens a new MemoryStream on each load, so the image can be
						// decoded again.
						producto.ImageSource = ImageSource.FromStream(() => new MemoryStream(producto.Imagen));
					}					
				}
				var list = listado.Select(x => { x.ImageSource = x.Imagen == null ? null : x.ImageSource; return x; }).ToList();

				this.expanderCoincidencias.BindingContext = list;
				this.Productos.BindingContext = list;
			}

			var listProductsFrequence = Xamarin.Essentials.Preferences.Get(PreferenceKey.frecuentes, "");
			if (listProductsFrequence != "" && productos != "")
			{
				var listado = JsonConvert.DeserializeObject<List<ProductoServicioSolicitadoModel>>(productos);
				
				var listFrecuentes = JsonConvert.DeserializeObject<List<string>>(listProductsFrequence);

	            foreach (var producto in listado)
	            {
		            // The match is a case-insensitive substring test, but Remove deletes only an
		            // entry exactly equal to the uppercased name.
		            if (listFrecuentes.Where(x => x.ToUpper().Contains(producto.Nombre.ToUpper())).Any())
		            {
			            listFrecuentes.Remove(producto.Nombre.ToUpper());
		            }

		            // When the history holds exactly three entries, the oldest is dropped before
		            // the new one is appended.
		            if (listFrecuentes.Count == 3)
		            {
			            listFrecuentes.RemoveAt(0);
		            }
	            }
	            // For example, the names Pan and Leche become "Pan,Leche", in their original
	            // casing.
	            var listaProductos = String.Join(",", listado.Select(x => x.Nombre));
	            listFrecuentes.Add(listaProductos);
	            Xamarin.Essentials.Preferences.Set(PreferenceKey.frecuentes,JsonConvert.SerializeObject(listFrecuentes));
			}
		}






		public void FormatoCosto(object sender, EventArgs e)
		{
			var entry = sender as CustomEntry;

			// An input of "234" becomes "234.00". Non-numeric text makes Convert.ToDecimal throw.
			entry.Text = String.Format("{0:0.00}", Convert.ToDecimal(entry.Text));
		}

		public void TapToFormatedNumber(object sender, EventArgs e)
		{
			var entry = sender as Entry;
			// This clears the "0.00" that FormatoCosto produces, so typing starts from an empty
			// field.
			if (entry.Text == "0.00")
			{
				entry.Text = "";
			}
		}
	}
}
