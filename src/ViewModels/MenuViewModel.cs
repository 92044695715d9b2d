/*
 * Prepares one branch's menu screen from a SucursalInfo: the constructor copies header data and a
 * star rating, then picks at most one display mode from MenuInfo. The modes are a
 * category-filtered product list, a photo gallery paged by Next and Previous commands, or a PDF
 * address. Relative paths are made absolute by prefixing APIService.URL, with 'ic_prodef' as the
 * fallback image. The gallery position lives in IndexGalery, which ShowPhotoMenu resets and the
 * commands move, while FilterList reads the AllProductos that ShowNormalMenu fills.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using System.Linq;
using Velnobex.Models;
using Velnobex.Clases;
using Velnobex.Controller;
using Plugin.Geolocator;
using Velnobex.Services;

namespace Velnobex.ViewModels
{
	public class MenuViewModel : INotifyPropertyChanged
	{
		#region Variables
		/// <summary>
		/// Zero-based position in Photos of the page now shown. ShowPhotoMenu sets it, and
		/// ImageNext and ImagePrevious move it one step at a time.
		/// </summary>
		int IndexGalery;
		const int MENU_PRODUCTOS = 0;
		const int MENU_GALERIA = 1;
		const int MENU_PDF = 2;
		bool isMenuProductos;
		bool isMenuPDF;
		bool isMenuGalery;
		string nombreSucursal;
		int calificacion;
		string direccion;
		string mensajeMenu;
		string horario;
		string foto;
		/// <summary>
		/// Each star field holds an image name, 'star_full' or 'star_empty', set by
		/// SetQualifySucursal from the branch rating.
		/// </summary>
		string star1;
		string star2;
		string star3;
		string star4;
		string star5;
		decimal _Latitud;
		decimal _Longitud;
		/// <summary>
		/// Starts as an empty list so bindings see a list even before the constructor assigns the
		/// branch categories.
		/// </summary>
		List<SucursalCategoria> categorias = new List<SucursalCategoria>();
		List<MenuArchivos> photosTemp = new List<MenuArchivos>();
		string photoTemp;
		/// <summary>
		/// Empty at start. FilterList later replaces it with one category's products, or with null.
		/// </summary>
		List<SucursalProducto> productosTemp = new List<SucursalProducto>();
		/// <summary>
		/// Complete product list of the branch, with photo URLs and stars already prepared. It
		/// stays null until ShowNormalMenu finds at least one product, and FilterList filters from
		/// it.
		/// </summary>
		List<SucursalProducto> allProductos;
		string indic;
		string urlPDFTemp;
		#endregion
		#region Metodos publicos

		public bool IsMenuProductos
        {
            get { return isMenuProductos; }
            set
            {
                if (isMenuProductos == value)
                    return;
                isMenuProductos = value;
                OnPropertyChanged("IsMenuProductos");
            }
        }
        public bool IsMenuPDF
        {
            get { return isMenuPDF; }  set
            {
                if (isMenuPDF == value)
                    return;
                isMenuPDF = value;
                OnPropertyChanged("IsMenuPDF");
            }
        }
        public bool IsMenuGaleria
        {
            get { return isMenuGalery; }  set
            {
				if (isMenuGalery == value)
					return;
				isMenuGalery = value;
                OnPropertyChanged("IsMenuGaleria");
            }
        }
        public string NombreSucursal
        {
            get { return nombreSucursal; }
            set
            {
                // Ordinal comparison, so only an exact character-for-character change raises a
                // notification.
                if (String.Equals(nombreSucursal, value, StringComparison.Ordinal))
                    return;
                nombreSucursal = value;
                OnPropertyChanged("NombreSucursal");
            }
        }
        public int Calificacion
        {
            get { return calificacion; }
            set
            {
                if (calificacion == value)
                    return;
                calificacion = value;
                OnPropertyChanged("Calificacion");
            }
        }
        public string Direccion
        {
            get { return direccion; }
            set
            {
                if (String.Equals(direccion, value, StringComparison.Ordinal))
                    return;
                direccion = value;
                OnPropertyChanged("Direccion");
            }
        }
        public string MensajeMenu
        {
            get { return mensajeMenu; }
            set
            {
                if (String.Equals(mensajeMenu, value, StringComparison.Ordinal))
                    return;
                mensajeMenu = value;
                OnPropertyChanged("MensajeMenu");
            }
        }
        public string Horario
        {
            get { return horario; }
			set
            {
                if (String.Equals(horario, value, StringComparison.Ordinal))
                    return;
                horario = value;
                OnPropertyChanged("Horario");
            }
        }
        public string Foto
        {
            get { return foto; }
            set
            {
                if (String.Equals(foto, value, StringComparison.Ordinal))
                    return;
                foto = value;
                OnPropertyChanged("Foto");
            }
        }
        public string Star1
        {
            get { return star1; }
            set
            {
                if (String.Equals(star1, value, StringComparison.Ordinal))
                    return;
                star1 = value;
                OnPropertyChanged("Star1");
            }
        }
        public string Star2
        {
            get { return star2; }
            set
            {
                if (String.Equals(star2, value, StringComparison.Ordinal))
                    return;
                star2 = value;
                OnPropertyChanged("Star2");
            }
        }
        public string Star3
        {
            get { return star3; }
			set
            {
                if (String.Equals(star3, value, StringComparison.Ordinal))
                    return;
                star3 = value;
                OnPropertyChanged("Star3");
            }
        }
        public string Star4
        {
            get { return star4; }
			set
            {
                if (String.Equals(star4, value, StringComparison.Ordinal))
                    return;
                star4 = value;
                OnPropertyChanged("Star4");
            }
        }
        public string Star5
        {
            get { return star5; }
			set
            {
                if (String.Equals(star5, value, StringComparison.Ordinal))
                    return;
                star5 = value; ;
                OnPropertyChanged("Star5");
            }
        }
        public decimal latitud
        {
            get { return _Latitud; }
			set
            {
                if (_Latitud == value)
                    return;
                _Latitud = value; ;
                OnPropertyChanged("latitud");
            }
        }
        public decimal longitud
        {
            get { return _Longitud; }
			set
            {
                if (_Longitud == value)
                    return;
                _Longitud = value; ;
                OnPropertyChanged("longitud");
            }
        }
        public List<SucursalCategoria> Categorias
        {
            get { return categorias; }
			set
            {
                if (categorias == value)
                    return;
                categorias = value;
                OnPropertyChanged("Categorias");
            }
        }
        /// <summary>
        /// Private wrapper over photosTemp that notifies under both 'Photos' and 'photos'. The
        /// public Photos setter writes through it and then notifies 'Photos' once more.
        /// </summary>
        List<MenuArchivos> photos
        {
            get { return photosTemp; }
            set
            {
                if (photosTemp == value)
                    return;
                photosTemp = value;
                OnPropertyChanged("Photos");
                OnPropertyChanged("photos");
            }
        }
        public List<MenuArchivos> Photos
        {
            get { return photos; }  set
            {
				if (photos == value)
					return;
				photos = value;
                OnPropertyChanged("Photos");
            }
        }
        /// <summary>
        /// Same double-notifying wrapper pattern as photos, here for the URL of the gallery image
        /// now shown; indicador and urlPDF follow it too.
        /// </summary>
        private string photoProduct
        {
            get { return photoTemp; }  set
            {
                if (String.Equals(photoTemp, value, StringComparison.Ordinal))
                    return;
                photoTemp = value;
                OnPropertyChanged("PhotoProduct");
                OnPropertyChanged("photoProduct");
            }
        }
        public string PhotoProduct { 
			get { return photoProduct; } 
			set 
			{
				if (photoProduct == value)
					return;
				photoProduct = value;
				OnPropertyChanged("PhotoProduct");
			} 
		}
		List<SucursalProducto> productos
        {
            get { return productosTemp; }
            set
            {
                if (productosTemp == value)
                    return;
                productosTemp = value;
                OnPropertyChanged("Productos");
                OnPropertyChanged("productos");
            }
        }
		public List<SucursalProducto> Productos
        {
            get { return productos; }  set
            {
                if (productos == value)
                    return;
				productos = value;
                OnPropertyChanged("Productos");
            }
        }
        /// <summary>
        /// Private, so it is not a public binding source; it only serves as the full source list
        /// that FilterList filters.
        /// </summary>
        List<SucursalProducto> AllProductos
        {
            get { return allProductos; }
            set
            {
                if (AllProductos == value)
                    return;
                allProductos = value;
                OnPropertyChanged("AllProductos");
            }
        }
        private string indicador
        {
            get { return indic; }  set
            {
                if (String.Equals(indic, value, StringComparison.Ordinal))
                    return;
                indic = value;
                OnPropertyChanged("Indicador");
                OnPropertyChanged("indicador");
            }
        }
        public string Indicador { 
			get { return indicador; } 
			set 
			{
				if (indicador == value)
					return;
				indicador = value;
				OnPropertyChanged("Indicador");
			} 
		}
		private string urlPDF
        {
            get { return urlPDFTemp; }  set
            {
                if (String.Equals(urlPDFTemp, value, StringComparison.Ordinal))
                    return;
                urlPDFTemp = value;
                OnPropertyChanged("UrlPDF");
                OnPropertyChanged("urlPDF");
            }
        }
        public string UrlPDF { 
			get { return urlPDF; } 
			set 
			{
				if (urlPDF == value)
					return;
				urlPDF = value;
				OnPropertyChanged("UrlPDF");
			} 
		}

        private ICommand previusImage;
        public ICommand PreviusImage
        {
            get { return previusImage; }
            set
            {
                if (Equals(previusImage, value))
                    return;
                previusImage = value;
                OnPropertyChanged("PreviusImage");
            }
        }
        private ICommand nextImage;
        public ICommand NextImage
        {
            get { return nextImage; }
            set
            {
                if (Equals(nextImage, value))
                    return;
                nextImage = value;
                OnPropertyChanged("NextImage");
            }
        }
        #endregion
        #region Constructor
        public MenuViewModel(SucursalInfo sucursalInfo)
		{
			// Commands are assigned before the null check, so they exist even when no branch data
			// is passed.
			PreviusImage = new Command(ImagePrevious);
			NextImage = new Command(ImageNext);
            if (sucursalInfo != null)
            {
                #region informacion de la sucursal
                NombreSucursal = sucursalInfo.sucursal;
                // An empty or null photo falls back to the local image name 'ic_prodef'. Otherwise
                // the relative path is joined to APIService.URL with a slash, e.g. 'img/a.jpg'
                // becomes URL + '/img/a.jpg'.
                Foto = String.IsNullOrEmpty(sucursalInfo.foto) ? "ic_prodef" : APIService.URL + "/" + sucursalInfo.foto;
                Calificacion = sucursalInfo.calificacion;
                Direccion = sucursalInfo.direccion;
                MensajeMenu = sucursalInfo.mensajeMenu;
                // A null category list is replaced by a single placeholder category, so the
                // category list always has at least one entry.
                this.Categorias = sucursalInfo.Categorias ?? new List<SucursalCategoria> { new SucursalCategoria { categoria = "Sin categorias" } };
                latitud = sucursalInfo.latitud;
                longitud = sucursalInfo.longitud;
                SetQualifySucursal(sucursalInfo.calificacion);
                #endregion
                #region informacion del menu
                // Runs last, after the header fields are set; it chooses the display mode and
                // loads that mode's content.
                ShowMenuForOption(sucursalInfo);
                #endregion
            }
        }
		
        /// <summary>
        /// A null MenuInfo selects the product list, tipo_menu 1 the gallery and 2 the PDF. Only
        /// the chosen flag is set to true. Any other tipo_menu leaves all three flags false and
        /// loads nothing.
        /// </summary>
        void ShowMenuForOption(SucursalInfo sucursalrInfo)
        {
			if (sucursalrInfo.MenuInfo == null)
			{
				IsMenuProductos = true;
				ShowNormalMenu(sucursalrInfo);
			}
			else
			{
				if (sucursalrInfo.MenuInfo.tipo_menu == 1)
				{
					IsMenuGaleria = true;
					ShowPhotoMenu(sucursalrInfo);
				}
				else if (sucursalrInfo.MenuInfo.tipo_menu == 2)
				{
					IsMenuPDF = true;
					ShowPDF(sucursalrInfo.MenuInfo.pdf_url);
				}
			}
		}
        /// <summary>
        /// Rewrites each product's foto in place to an absolute URL or 'ic_prodef' and fills its
        /// Stars. Because the objects themselves change, this must run only once per list, or the
        /// URL prefix would be added again. With a null or empty list AllProductos stays null, so
        /// FilterList then gives null.
        /// </summary>
        public void ShowNormalMenu(SucursalInfo sucursalInfo)
        {
            if (sucursalInfo.Productos != null && sucursalInfo.Productos.Count > 0)
            {
                foreach (var product in sucursalInfo.Productos)
                {
                    product.foto = String.IsNullOrEmpty(product.foto) ? "ic_prodef" : APIService.URL + "/" + product.foto;
                    SetQualifyProducto(product);
                }
                AllProductos = sucursalInfo.Productos;
            }
            
        }
        /// <summary>
        /// Maps a 1 to 10 rating onto five stars, with the number of full stars equal to
        /// (calificacion + 1) / 2 in integer division. For example, 7 gives four full and one
        /// empty, and 10 gives five full. Zero, negative or above-10 values fall to the default
        /// case and show five empty stars.
        /// </summary>
        private void SetQualifySucursal(int calificacion)
        {
            switch (calificacion)
            {
                case 1:
                    Star1 = "star_full";
                    Star2 = "star_empty";
                    Star3 = "star_empty";
                    Star4 = "star_empty";
                    Star5 = "star_empty";
                    break;
                case 2:
                    Star1 = "star_full";
                    Star2 = "star_empty";
                    Star3 = "star_empty";
                    Star4 = "star_empty";
                    Star5 = "star_empty";
                    break;
                case 3:
                    Star1 = "star_full";
                    Star2 = "star_full";
                    Star3 = "star_empty";
                    Star4 = "star_empty";
                    Star5 = "star_empty";
                    break;
                case 4:
                    Star1 = "star_full";
                    Star2 = "star_full";
                    Star3 = "star_empty";
                    Star4 = "star_empty";
                    Star5 = "star_empty";
                    break;
                case 5:
                    Star1 = "star_full";
                    Star2 = "star_full";
                    Star3 = "star_full";
                    Star4 = "star_empty";
                    Star5 = "star_empty";
                    break;
                case 6:
                    Star1 = "star_full";
                    Star2 = "star_full";
                    Star3 = "star_full";
                    Star4 = "star_empty";
                    Star5 = "star_empty";
                    break;
                case 7:
                    Star1 = "star_full";
                    Star2 = "star_full";
                    Star3 = "star_full";
                    Star4 = "star_full";
                    Star5 = "star_empty";
                    break;
                case 8:
                    Star1 = "star_full";
                    Star2 = "star_full";
                    Star3 = "star_full";
                    Star4 = "star_full";
                    Star5 = "star_empty";
                    break;
                case 9:
                    Star1 = "star_full";
                    Star2 = "star_full";
                    Star3 = "star_full";
                    Star4 = "star_full";
                    Star5 = "star_full";
                    break;
                case 10:
                    Star1 = "star_full";
                    Star2 = "star_full";
                    Star3 = "star_full";
                    Star4 = "star_full";
                    Star5 = "star_full";
                    break;
                default:
                    Star1 = "star_empty";
                    Star2 = "star_empty";
                    Star3 = "star_empty";
                    Star4 = "star_empty";
                    Star5 = "star_empty";
                    break;
            }
        }
        /// <summary>
        /// Builds a fresh list of five empty stars for the product, then fills from the left with
        /// the same mapping as SetQualifySucursal, e.g. a rating of 5 gives three full stars.
        /// Ratings outside 1 to 10 keep all five empty.
        /// </summary>
        private void SetQualifyProducto(SucursalProducto producto)
        {
            producto.Stars = new List<Icon> { new Icon { star = "star_empty" }, new Icon { star = "star_empty" }, new Icon { star = "star_empty" }, new Icon { star = "star_empty" }, new Icon { star = "star_empty" } };
            switch (producto.calificacion)
            {
                case 1:
                    producto.Stars[0].star = "star_full";
                    break;
                case 2:
                    producto.Stars[0].star = "star_full";
                    break;
                case 3:
                    producto.Stars[0].star = "star_full";
                    producto.Stars[1].star = "star_full";
                    break;
                case 4:
                    producto.Stars[0].star = "star_full";
                    producto.Stars[1].star = "star_full";
                    break;
                case 5:
                    producto.Stars[0].star = "star_full";
                    producto.Stars[1].star = "star_full";
                    producto.Stars[2].star = "star_full";
                    break;
                case 6:
                    producto.Stars[0].star = "star_full";
                    producto.Stars[1].star = "star_full";
                    producto.Stars[2].star = "star_full";
                    break;
                case 7:
                    producto.Stars[0].star = "star_full";
                    producto.Stars[1].star = "star_full";
                    producto.Stars[2].star = "star_full";
                    producto.Stars[3].star = "star_full";
                    break;
                case 8:
                    producto.Stars[0].star = "star_full";
                    producto.Stars[1].star = "star_full";
                    producto.Stars[2].star = "star_full";
                    producto.Stars[3].star = "star_full";
                    break;
                case 9:
                    producto.Stars[0].star = "star_full";
                    producto.Stars[1].star = "star_full";
                    producto.Stars[2].star = "star_full";
                    producto.Stars[3].star = "star_full";
                    producto.Stars[4].star = "star_full";
                    break;
                case 10:
                    producto.Stars[0].star = "star_full";
                    producto.Stars[1].star = "star_full";
                    producto.Stars[2].star = "star_full";
                    producto.Stars[3].star = "star_full";
                    producto.Stars[4].star = "star_full";
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Orders the pages by secuencia into a new list, leaving the MenuInfo.Pages order
        /// untouched, then shows the first page. The indicator shows the page's secuencia rather
        /// than its position, so pages numbered 1, 2, 3 read '1 de 3'. Null or empty Pages leaves
        /// the gallery blank. Exceptions are logged and not rethrown.
        /// </summary>
        public void ShowPhotoMenu(SucursalInfo sucursalInfo)
        {
            try
            {
                if (sucursalInfo.MenuInfo.Pages != null && sucursalInfo.MenuInfo.Pages.Count > 0)
                {
                    Photos = sucursalInfo.MenuInfo.Pages;
                    Photos = Photos.OrderBy(x => x.secuencia).ToList();
                    PhotoProduct = APIService.URL + "/" + Photos[0].imagen_url;
                    // Photos[0] is the first element of the sorted list, so this resolves to 0.
                    IndexGalery = Photos.IndexOf(Photos[0]);
                    Indicador = String.Format("{0} de {1}", Photos[0].secuencia, Photos.Count);
                }
            }
            catch (Exception e)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "MenuViewModel.cs", "ShowPhotoMenu"));
            }
        }
        /// <summary>
        /// Publishes the absolute PDF address through UrlPDF. A null url yields APIService.URL
        /// followed by a slash, since concatenation treats null as empty.
        /// </summary>
        public async void ShowPDF(string url)
        {
            try
            {
                UrlPDF = APIService.URL + "/" + url;
            }catch(Exception e)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "Business.xaml.cs", "ShowPDF"));
            }
        }
        /// <summary>
        /// Moves forward one page when there is one. The URL and indicator are read at IndexGalery
        /// + 1 before IndexGalery itself moves, so the order of these three statements matters.
        /// With 3 pages and IndexGalery at 2, the test 3 &lt; 3 fails and nothing changes; an empty
        /// gallery likewise does nothing.
        /// </summary>
        private async void ImageNext(object obj)
        {
            try
            {
                if (IndexGalery + 1 < Photos.Count)
                {
                    PhotoProduct = APIService.URL + "/" + Photos[IndexGalery + 1].imagen_url;
                    Indicador = String.Format("{0} de {1}", Photos[IndexGalery + 1].secuencia, Photos.Count);
                    IndexGalery = Photos.IndexOf(Photos[IndexGalery + 1]);
                }
            }
            catch (Exception e)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "BusinessMenu.xaml.cs", "ImageNext"));
            }
        }
        /// <summary>
        /// Mirror of ImageNext. At IndexGalery 0 the test 0 - 1 &gt; -1 fails, so the first page is
        /// the lower bound.
        /// </summary>
        private async void ImagePrevious(object obj)
        {
            try
            {
                if (IndexGalery - 1 > -1)
                {
                    PhotoProduct = APIService.URL + "/" + Photos[IndexGalery-1].imagen_url;
                    Indicador = String.Format("{0} de {1}", Photos[IndexGalery - 1].secuencia, Photos.Count);
                    IndexGalery = Photos.IndexOf(Photos[IndexGalery - 1]);
                }
            }
            catch (Exception e)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(e.Message, "BusinessMenu.xaml.cs", "ImagePrevious"));
            }
        }
        /// <summary>
        /// Productos is cleared first so that a null selection or a missing AllProductos leaves it
        /// null rather than showing the previous category. Otherwise FindAll returns a new list,
        /// possibly empty, of the products whose id_categoria equals the category's ID.
        /// AllProductos itself is not modified.
        /// </summary>
        internal void FilterList(SucursalCategoria selectedItem)
        {
            Productos = null;
            if (selectedItem == null)
                return;
            if (AllProductos == null)
                return;
            Productos = AllProductos?.FindAll(x => x.id_categoria == selectedItem.ID);
        }
        #endregion

        #region PropertChage
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Callers in this class pass explicit names; CallerMemberName supplies a name only when
        /// the argument is omitted.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
