/*
 * View model for a location-based search screen that queries the back end with the text in Filtro,
 * around Latitud and Longitud. Each change to Filtro starts a suggestion lookup that fills
 * Coincidencias, while SearchCommand runs the full search that fills Productos and Sucursales,
 * sets the visibility flags and raises ShowdataEvent. FindConincidenceCommand runs the same full
 * search with IgnoreSerach set, so results go to the side lists ProductosConicidencias and
 * SucursalesConicidencias. It then narrows Productos and Sucursales to the one product and the one
 * branch named by the chosen suggestion. IgnoreSerach must be set before Search runs and cleared
 * afterwards, which FindSugention does in its try and finally.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Velnobex.Services;
using Xamarin.Forms;

namespace Velnobex.ViewModels.Redesign
{
  /// <summary>
  /// Every setter here returns early when the new value equals the stored one, so OnPropertyChanged
  /// fires only on a real change; for lists this is reference equality.
  /// </summary>
  public class ResultSearchVM : BaseViewModel
  {
    /// <summary>
    /// May be null as well as empty: Search sets it to null on every successful response and
    /// assigns a list only when branches come back and IgnoreSerach is false.
    /// </summary>
    private List<SucursalSearchResponse> sucursales = new List<SucursalSearchResponse>();
    public List<SucursalSearchResponse> Sucursales
    {
      get
      {
        return sucursales;
      }
      set
      {
        if (sucursales == value)
          return;
        sucursales = value;
        OnPropertyChanged("Sucursales");
      }
    }
    private List<ProductosSearchResponse> productos = new List<ProductosSearchResponse>();
    public List<ProductosSearchResponse> Productos
    {
      get
      {
        return productos;
      }
      set
      {
        if (productos == value)
          return;
        productos = value;
        OnPropertyChanged("Productos");
      }
    }

    private List<BusquedaCoincidencias> coincidencias = new List<BusquedaCoincidencias>();
    public List<BusquedaCoincidencias> Coincidencias
    {
      get
      {
        return coincidencias;
      }
      set
      {
        if (coincidencias == value)
          return;
        coincidencias = value;
        OnPropertyChanged("Coincidencias");
      }
    }

    /// <summary>
    /// Written only by Search while IgnoreSerach is true, with items added to whatever is already
    /// there, and read only by FindSugention to pick the item that matches a suggestion.
    /// </summary>
    private List<ProductosSearchResponse> productosConicidencias = new List<ProductosSearchResponse>();
    private List<SucursalSearchResponse> sucursalesConicidencias = new List<SucursalSearchResponse>();

    public List<ProductosSearchResponse> ProductosConicidencias { get => productosConicidencias; set { if (productosConicidencias == value) return; productosConicidencias = value; OnPropertyChanged("ProductosConicidencias"); } }
    public List<SucursalSearchResponse> SucursalesConicidencias { get => sucursalesConicidencias; set { if (sucursalesConicidencias == value) return; sucursalesConicidencias = value; OnPropertyChanged("SucursalesConicidencias"); } }

    private string filtro = string.Empty;
    /// <summary>
    /// When ExcecuteConicidences is false the value is only stored, with no notification and no
    /// lookup. Otherwise a non-empty value starts a lookup, and an empty one clears suggestions and
    /// results.
    /// </summary>
    public string Filtro
    {
      get
      {
        return filtro;
      }
      set
      {
        if (string.Equals(Filtro, value, StringComparison.Ordinal))
        {
          return;
        }

        if (!ExcecuteConicidences)
        {
          filtro = value;
        }
        else
        {
          if (filtro == value)
            return;

          filtro = value;

          // Clearing the text, for example from "pizza" to "", empties the suggestions, hides them
          // and sets both result lists to null.
          if (string.IsNullOrEmpty(filtro))
          {
            Coincidencias = new List<BusquedaCoincidencias>();
            ShowCoincidences = false;
            ExistData = false;

            Productos = null;
            Sucursales = null;
          }
          else
          {
            // Result panels are hidden while the user types, so stale results are not shown next
            // to new suggestions.
            ShowCoincidences = false;
            ShowProducts = false;
            ShowSucursals = false;

            // Searchcoincidences is async void, so the setter returns before any suggestions
            // arrive and the Filtro notification below is raised first.
            Searchcoincidences();

            OnPropertyChanged("Filtro");
          }
        }
      }
    }

    /// <summary>
    /// Raised at the end of each successful Search, including searches started by FindSugention,
    /// after the lists and flags are set.
    /// </summary>
    public event ShowData ShowdataEvent;
    public delegate void ShowData();
    private bool showProducts;
    public bool ShowProducts
    {
      get => showProducts;
      set
      {
        if (showProducts == value)
          return;
        showProducts = value;
        OnPropertyChanged("ShowProducts");
      }
    }

    private bool showSucursals;
    public bool ShowSucursals
    {
      get => showSucursals;
      set
      {
        if (showSucursals == value)
          return;
        showSucursals = value;
        OnPropertyChanged("ShowSucursals");
      }
    }


    private bool showCoincidences;
    public bool ShowCoincidences
    {
      get => showCoincidences;
      set
      {
        if (showCoincidences == value)
          return;
        showCoincidences = value;
        OnPropertyChanged("ShowCoincidences");
      }
    }

    private bool existData;
    public bool ExistData
    {
      get => existData;
      set
      {
        if (existData == value)
          return;
        existData = value;
        OnPropertyChanged("ExistData");
      }
    }

    private double latitud;
    public double Latitud
    {
      get => latitud;
      set
      {
        if (latitud == value)
          return;
        latitud = value;
        OnPropertyChanged("Latitud");
      }
    }

    private double longitud;
    public double Longitud
    {
      get => longitud;
      set
      {
        if (longitud == value)
          return;
        longitud = value;
        OnPropertyChanged("Longitud");
      }
    }

    private int? id_actividad_comercial;
    public int? Id_actividad_comercial
    {
      get => id_actividad_comercial;
      set
      {
        if (id_actividad_comercial == value)
          return;
        id_actividad_comercial = value;
        OnPropertyChanged("Id_actividad_comercial");
      }
    }

    /// <summary>
    /// Defaults to true. Turning it off lets code change Filtro without a suggestion request and
    /// without a Filtro notification.
    /// </summary>
    private bool excecuteConicidences = true;
    public bool ExcecuteConicidences
    {
      get => excecuteConicidences;
      set
      {
        if (excecuteConicidences == value)
          return;
        excecuteConicidences = value;
        OnPropertyChanged("ExcecuteConicidences");


      }
    }


    private bool notDataFoun;
    public bool NotDataFoun
    {
      get => notDataFoun;
      set
      {
        if (notDataFoun == value)
          return;
        notDataFoun = value;
        OnPropertyChanged("NotDataFoun");
      }
    }

    /// <summary>
    /// When true, Search routes products and branches into the side lists instead of Productos and
    /// Sucursales, but still sets ShowProducts, ShowSucursals and ExistData.
    /// </summary>
    private bool ignoreSerach;
    public bool IgnoreSerach
    {
      get => ignoreSerach;
      set
      {
        if (ignoreSerach == value)
          return;
        ignoreSerach = value;
        OnPropertyChanged("IgnoreSerach");
      }
    }

    private bool showSucursalSelected;
    public bool ShowSucursalSelected
    {
      get => showSucursalSelected;
      set
      {
        if (showSucursalSelected == value)
          return;
        showSucursalSelected = value;
        OnPropertyChanged("ShowSucursalSelected");
      }
    }



    private Command<BusquedaCoincidencias> findConincidenceCommand;
    public Command<BusquedaCoincidencias> FindConincidenceCommand
    {
      get => findConincidenceCommand;
      set
      {
        if (Equals(findConincidenceCommand, value))
          return;
        findConincidenceCommand = value;
        OnPropertyChanged("FindConincidenceCommand");
      }
    }

    private ICommand searchCommand;
    public ICommand SearchCommand
    {
      get => searchCommand;
      set
      {
        if (Equals(searchCommand, value))
          return;
        searchCommand = value;
        OnPropertyChanged("SearchCommand");
      }
    }

    private ICommand searchcoincidencesCommand;
    public ICommand SearchcoincidencesCommand
    {
      get => searchcoincidencesCommand;
      set
      {
        if (Equals(searchcoincidencesCommand, value))
          return;
        searchcoincidencesCommand = value;
        OnPropertyChanged("SearchcoincidencesCommand");
      }
    }

    /// <summary>
    /// The coordinates and activity id are kept for later searches. Only Search sends
    /// Id_actividad_comercial; the suggestion lookup always sends null for it.
    /// </summary>
    public ResultSearchVM(double latitud, double longitud, int? id_actividad_comercial)
    {
      Latitud = latitud;
      Longitud = longitud;
      Id_actividad_comercial = id_actividad_comercial;
      SearchCommand = new Command(async () =>
      {
        await Search();
      });

      SearchcoincidencesCommand = new Command(Searchcoincidences);

      FindConincidenceCommand = new Command<BusquedaCoincidencias>(FindSugention);
    }


    /// <summary>
    /// Asks for up to 15 matches for the trimmed Filtro near the stored coordinates, with both
    /// coordinates narrowed to float. Any exception is swallowed, and a failed response leaves the
    /// current suggestions unchanged.
    /// </summary>
    private async void Searchcoincidences()
    {
      try
      {
        if (string.IsNullOrEmpty(Filtro))
          return;

        var group = await InformacionController.SearchConicidences(new SucursalesCoincidencias
        {
          busqueda = Filtro.Trim(),
          idActividadComercial = null,
          idSocio = AppEnvironment.IdSocio,
          latitud = (float)Latitud,
          longitud = (float)Longitud,
          numeroCoincidencias = 15
        });

        // Both the outer call result and the wrapped service result must report success before
        // state is touched.
        if (group.IsSuccess() && group.Result.IsSuccess())
        {
          NotDataFoun = false;
          // Reset before the count check, so an empty successful answer leaves Coincidencias as an
          // empty list with the panel hidden.
          Coincidencias = new List<BusquedaCoincidencias>();
          var temp = new List<BusquedaCoincidencias>();
          if (group.Result.Result.Count > 0)
          {
            ShowCoincidences = true;

            foreach (var item in group.Result.Result)
            {
              temp.Add(item);
            }

            // Sorting by IsSucursal descending puts the entries flagged true, the branch matches,
            // ahead of product matches when the flag is a bool.
            Coincidencias = temp.OrderByDescending(c => c.IsSucursal).ToList();
          }
          else
          {
            ShowCoincidences = false;
          }
        }
      }
      catch (Exception ex)
      {
      }
    }

    /// <summary>
    /// The loader is pushed only after the input checks pass. It is removed after both the success
    /// path and a caught exception, while the early returns exit before it is ever shown.
    /// </summary>
    private async System.Threading.Tasks.Task Search()
    {
      var loader = Methods.Loader();

      try
      {
        if (string.IsNullOrEmpty(Filtro))
          return;

        // Text with any of these five characters ends the search silently, with no loader and no
        // state change; "pizza/2" returns at once.
        if (Filtro.Contains("#") || Filtro.Contains("%") || Filtro.Contains("/") || Filtro.Contains("(") || Filtro.Contains(")"))
        {
          return;
        }

        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader);

        ExistData = false;
        // Only the first page of up to 100 results is requested.
        var group = await InformacionController.SearchV4(new SucursalesSearchV4
        {
          idActividadComercial = Id_actividad_comercial,
          idSocio = AppEnvironment.IdSocio,
          lat = Latitud,
          lng = Longitud,
          page = 1,
          pageSize = 100,
          search = Filtro.Trim()
        });

        if (group.IsSuccess())
        {
          // On success the suggestions are cleared and both lists set to null first, so an empty
          // category stays null rather than keeping old results.
          ShowCoincidences = false;
          Sucursales = null;
          Productos = null;
          Coincidencias = new List<BusquedaCoincidencias>();

          var tempSucursal = new List<SucursalSearchResponse>();


          if (group.Result.Result.Productos.Count > 0)
          {
            var listProdutc = new List<ProductosSearchResponse>();
            ShowProducts = true;
            foreach (var item in group.Result.Result.Productos)
            {
              // Only the first photo is used, turned into a full address by prefixing the API base
              // URL.
              if (item.Fotos.Count > 0)
              {
                item.foto = APIService.URL + "/" + item.Fotos[0].foto;
              }
              // A product whose store is closed, or whose open state is unknown, is shown without
              // its action.
              if (item.abierta == null || !item.abierta.Value)
                item.action = false;

              if (item.stock <= 0 && !item.venderSinStock)
              {
                item.action = false;
                item.sinExistencias = true;
                item.textLabel = "Producto agotado";
              }

              // This check runs after the stock check, so an item that is both out of stock and
              // unavailable ends with the label "Producto no disponible".
              if (!item.disponible)
              {
                item.action = false;
                item.sinExistencias = true;
                item.textLabel = "Producto no disponible";
              }

              if (IgnoreSerach)
              {
                ProductosConicidencias.Add(item);
              }
              else
              {
                listProdutc.Add(item);
              }
            }

            if (!IgnoreSerach)
            {
              // Ordering by the nullable abierta descending places open items first, then closed
              // ones, then those with no value, since null sorts lowest.
              Productos = listProdutc.OrderByDescending(p => p.abierta).ToList();
            }
          }
          else
          {
            ShowProducts = false;
          }

          if (group.Result.Result.Sucursals.Count > 0)
          {
            ShowSucursals = true;
            foreach (var sucursal in group.Result.Result.Sucursals)
            {
              if (string.IsNullOrEmpty(sucursal.foto))
              {
                // A branch with no photo falls back to the photo of the first partner whose ID
                // matches its id_socio, and stays empty if there is none.
                sucursal.foto = group.Result.Result.Socio?.Find(x => x.ID == sucursal.id_socio)?.foto;
              }

              sucursal.direccion = sucursal.calle + " " + sucursal.noExt + " " + sucursal.colonia + " " + sucursal.municipio + " " + sucursal.estado;

              // Converts the numeric rating into the five star resources on the branch.
              SetQualifySucursal(sucursal, sucursal.calificacion);

              // Distance is kept to one decimal, so 3.14159 becomes 3.1.
              sucursal.distancia = Math.Round(sucursal.distancia, 1);
              // The URL prefix is added only when a photo exists, so a branch without one keeps an
              // empty string rather than a bare base URL.
              sucursal.foto = string.IsNullOrEmpty(sucursal.foto) ? string.Empty : APIService.URL + "/" + sucursal.foto;
              sucursal.TiempoPreparacionUI = "Tiempo de preparación: " + sucursal.TiempoPreparacion;
              sucursal.AnimationNegocio = sucursal.menu ? "anim_menu2.json" : "anim_delivery.json";


              // The address is cut to at most 33 characters and ".." is appended in every case, so
              // a 40-character address shows as its first 33 characters followed by "..".
              sucursal.direccion = sucursal?.direccion?.Length > 33 ? sucursal.direccion.Substring(0, 33) : sucursal?.direccion;
              sucursal.direccion = sucursal.direccion + "..";

              // Closed branches, or those with unknown state, get a dimmed image at 0.8 opacity.
              if (sucursal.abierta == null || !sucursal.abierta.Value)
              {
                sucursal.OpacityImage = 0.8M;
              }
              if (IgnoreSerach)
              {
                SucursalesConicidencias.Add(sucursal);
              }
              else
              {
                tempSucursal.Add(sucursal);
              }

              if (!IgnoreSerach)
              {
                // Runs on every loop pass. Because tempSucursal is the same list each time,
                // setting null first makes the equality check in the setter let the reassignment
                // through and raise a notification.
                Sucursales = null;
                Sucursales = tempSucursal;
              }
            }
          }
          else
          {
            ShowSucursals = false;
          }

          // Set from the visibility flags, which are also true when results went only to the side
          // lists.
          if (ShowProducts || ShowSucursals)
          {
            ExistData = true;
          }

          ShowdataEvent?.Invoke();
        }
        else
        {
          // A failed response shows an error popup with the response log, and the previous lists
          // remain.
          await PopupNavigation.Instance.PushAsync(new Views.Popups.AlertDialog(group.Log, Views.Popups.Type.Error, false));
        }
      }
      catch (Exception ex)
      {
        // Exceptions are sent to the remote error log with the device information, then the loader
        // is removed below.
        await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "ResultSearchVM.cs", nameof(Search)));
      }

      await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader);
    }

    /// <summary>
    /// The search uses the current Filtro, not the suggestion text, and runs before the argument is
    /// checked, so an argument of another type still triggers a full search.
    /// </summary>
    private async void FindSugention(object obj)
    {
      try
      {
        // Must be set before Search so that its results land in the side lists, which the lookups
        // below read.
        IgnoreSerach = true;
        await Search();

        if (!(obj is BusquedaCoincidencias busquedaCoincidencias))
          return;

        var listProducto = new List<ProductosSearchResponse>();
        // Find returns the first product whose IDServer equals the suggestion's id_producto; if
        // none matches, Productos stays null as Search left it.
        var producto = ProductosConicidencias.Find(p => p.IDServer == busquedaCoincidencias.id_producto);

        if (producto != null)
        {
          listProducto.Add(producto);
          // Setting null first forces a notification even when a list reference would otherwise
          // compare equal.
          Productos = null;
          Productos = listProducto;
        }

        var listSucursal = new List<SucursalSearchResponse>();
        // Matches the suggestion's id_sucursal against branch IDs in the same way; with no match,
        // Sucursales stays null.
        var sucursal = SucursalesConicidencias.Find(p => p.ID == busquedaCoincidencias.id_sucursal);

        if (sucursal != null)
        {
          listSucursal.Add(sucursal);
          Sucursales = null;
          Sucursales = listSucursal;
        }


      }
      catch (Exception ex)
      {
      }
      finally
      {
        // Always cleared, even after an exception, so later searches fill the main lists again.
        IgnoreSerach = false;
      }
    }

    /// <summary>
    /// Maps a score from 1 to 10 onto five stars, with two points per star and the lower of each
    /// pair rounding down: 1–2 give one filled star, 3–4 two, 5–6 three, 7–8 four and 9–10 five.
    /// Both resource keys must exist in the application resources and hold strings.
    /// </summary>
    internal void SetQualifySucursal(Sucursal sucursal, int calificacion)
    {
      switch (calificacion)
      {
        case 1:
          sucursal.star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star2 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          sucursal.star3 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          sucursal.star4 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          sucursal.star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          break;
        case 2:
          sucursal.star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star2 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          sucursal.star3 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          sucursal.star4 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          sucursal.star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          break;
        case 3:
          sucursal.star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star3 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          sucursal.star4 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          sucursal.star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          break;
        case 4:
          sucursal.star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star3 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          sucursal.star4 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          sucursal.star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          break;
        case 5:
          sucursal.star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star3 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star4 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          sucursal.star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          break;
        case 6:
          sucursal.star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star3 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star4 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          sucursal.star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          break;
        case 7:
          sucursal.star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star3 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star4 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          break;
        case 8:
          sucursal.star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star3 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star4 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          break;
        case 9:
          sucursal.star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star3 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star4 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star5 = (string)Application.Current.Resources["MB_STAR_FILL"];
          break;
        case 10:
          sucursal.star1 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star2 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star3 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star4 = (string)Application.Current.Resources["MB_STAR_FILL"];
          sucursal.star5 = (string)Application.Current.Resources["MB_STAR_FILL"];
          break;
        // Zero, negative and values above 10 all show five empty stars.
        default:
          sucursal.star1 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          sucursal.star2 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          sucursal.star3 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          sucursal.star4 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          sucursal.star5 = (string)Application.Current.Resources["MB_STAR_EMPTY"];
          break;
      }
    }
  }
}
