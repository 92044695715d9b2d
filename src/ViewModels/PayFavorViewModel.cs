/*
 * View model for a payment screen for a favor or delivery request. It exposes bindable flags,
 * totals and lists, and raises PropertyChanged so a bound view refreshes. The constructor picks
 * the logged-in client's favorite card as the default card. The caller then invokes LoadDataFavor
 * or LoadDataEnvio with the request. Each one fetches commissions, reverse-geocodes origin and
 * destination to get country codes, fetches shipping costs, computes the total, and fetches
 * payment methods to decide which payment options are shown. Several values are stored as a
 * private/public property pair, and both names are notified on a change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using static Velnobex.Models.Comisiones;
using static Velnobex.Models.CreditCard;
using Velnobex.Views.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace Velnobex.ViewModels
{
    /// <summary>
    /// Every setter below compares the new value with the current one before assigning, so bindings
    /// are notified only on a real change.
    /// </summary>
    public class PayFavorViewModel : INotifyPropertyChanged
    {
        private bool cardIsSelected;

        /// <summary>
        /// Set by the constructor to true when a favorite card was found.
        /// </summary>
        public bool CardIsSelected
        {
            get { return cardIsSelected; }
            set
            {
                if (cardIsSelected == value) return;
                cardIsSelected = value;
                OnPropertyChanged(nameof(CardIsSelected));
            }
        }
        /// <summary>
        /// Starts true. The load methods set it to false when the commissions call fails or returns
        /// an empty list, and nothing in this class sets it back to true.
        /// </summary>
        private bool comisionValid = true;
        public bool ComisionValid
        {
            get { return comisionValid; }
            set
            {
                if (comisionValid == value) return;
                comisionValid = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Starts true. Only LoadDataFavor sets it to false (failed or empty costs); LoadDataEnvio
        /// never changes it.
        /// </summary>
        private bool costoValid = true;
        public bool CostoValid
        {
            get { return costoValid; }
            set
            {
                if (costoValid == value) return;
                costoValid = value;
                OnPropertyChanged();
            }
        }
        
        private bool visibleEfectivo;
       

        /// <summary>
        /// This is a plain public field, so changing it raises no notification. It starts at -1,
        /// and the load methods set it to 0 when cash is the only visible payment option.
        /// </summary>
        public int TypePagoEfectivo = -1;


        /// <summary>
        /// True when the service lists method 0 as active and the client also has a method with ID
        /// 0.
        /// </summary>
        public bool VisibleEfectivo
        {
            get { return visibleEfectivo; }
            set
            {
                if (visibleEfectivo == value) return;
                visibleEfectivo = value;
                OnPropertyChanged("VisibleEfectivo");
            }
        }
        private bool visibleTarjeta;

        /// <summary>
        /// Same rule as VisibleEfectivo, applied to method 1.
        /// </summary>
        public bool VisibleTarjeta
        {
            get { return visibleTarjeta; }
            set
            {
                if (visibleTarjeta == value) return;
                visibleTarjeta = value;
                OnPropertyChanged("VisibleTarjeta");
            }
        }
        private bool visibleTerminal;

        /// <summary>
        /// Same rule as VisibleEfectivo, applied to method 4.
        /// </summary>
        public bool VisibleTerminal
        {
            get { return visibleTerminal; }
            set
            {
                if (visibleTerminal == value) return;
                visibleTerminal = value;
                OnPropertyChanged("VisibleTerminal");
            }
        }
        private bool showAddCard;

        /// <summary>
        /// The constructor sets it to the opposite of CardIsSelected: it is shown only when no
        /// favorite card exists.
        /// </summary>
        public bool ShowAddCard
        {
            get { return showAddCard; }
            set
            {
                if (showAddCard == value) return;
                showAddCard = value;
                OnPropertyChanged("ShowAddCard");
            }
        }

        private bool _framePagarasCon = false;
        /// <summary>
        /// Set to true together with IconSuccessEfectivo when cash ends up as the only visible
        /// option.
        /// </summary>
        public bool framePagarasCon
        {
            get { return _framePagarasCon; }
            set
            {
                if (_framePagarasCon == value) return;
                _framePagarasCon = value;
                OnPropertyChanged();
            }
        }
        private bool _IconSuccessEfectivo = false;
        public bool IconSuccessEfectivo
        {
            get { return _IconSuccessEfectivo; }
            set
            {
                if (_IconSuccessEfectivo == value) return;
                _IconSuccessEfectivo = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Keeps its default text unless a bound view or another caller assigns it; nothing in this
        /// class changes it.
        /// </summary>
        private string _pagaConTexto = "No especificado";

        public string pagaConTexto
        {
            get { return _pagaConTexto; }
            set
            {
                if (string.Equals(_pagaConTexto,value)) return;
                _pagaConTexto = value;
                OnPropertyChanged();
            }
        }
        
        private InfoCard cardDB;

        /// <summary>
        /// The setter changes the card it receives. TypeCard "credit" becomes "Tarjeta de crédito",
        /// and any other value becomes "Tarjeta de débito". CardImage is chosen from the client's
        /// favorite card type, not from the assigned card.
        /// </summary>
        public InfoCard CardDB
        {
            get { return cardDB; }
            set
            {
                if (cardDB == value) return;

                var tarjeta = AppEnvironment.LogInCliente.MisTarjetas?.Find(x => x.favorita);
                cardDB = value;
                var iconCard = cardDB.TypeCard.Equals("credit") ? "Tarjeta de crédito" : "Tarjeta de débito";
                cardDB.CardImage = SelectImage(tarjeta.tipo);
                cardDB.TypeCard = iconCard;
                OnPropertyChanged(nameof(CardDB));
            }
        }

        /// <summary>
        /// Returns the label for the card button, which depends on whether a card is currently held
        /// in cardDB.
        /// </summary>
        public string SetText()
        {
            if (cardDB == null)
                return "Agregar nueva tarjeta";
            return "Usar otro método de pago";
        }

        private List<ComisionServicio> comisiones = new List<ComisionServicio>();

        /// <summary>
        /// Equals on two lists compares references, so assigning a new list always raises a
        /// notification, even when its contents match.
        /// </summary>
        public List<ComisionServicio> Comisiones
        {
            get { return comisiones; }
            set
            {
                if (Equals(Comisiones, value)) return;
                comisiones = value;
                OnPropertyChanged();
            }
        }
        private List<CostoServicio>  costos = new List<CostoServicio>();

        public List<CostoServicio> Costos
        {
            get { return costos; }
            set
            {
                if (Equals(Costos, value)) return;
                costos = value;
                OnPropertyChanged();
            }
        }

        private List<MetodoPagoServicio> metodosPago = new List<MetodoPagoServicio>();
        public List<MetodoPagoServicio> MetodosPago
        {
            get { return metodosPago; }
            set
            {
                if (Equals(MetodosPago, value)) return;
                metodosPago = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Maps a card brand string to an image file name, and the string converts implicitly to an
        /// ImageSource. For example, "visa" gives "visa.png"; an unknown value or null falls
        /// through to "pagar.png".
        /// </summary>
        private ImageSource SelectImage(string typeCard) =>
          typeCard switch
          {
              "carnet" => "carnet.png",
              "american_express" => "americanE.png",
              "mastercard" => "mastercard.png",
              "visa" => "visa.png",
              _ => "pagar.png",
          };



        /// <summary>
        /// Builds an InfoCard from the first card marked favorita and stores it through the CardDB
        /// setter. Returns null when there is no card list, no favorite, or an exception; an
        /// exception is logged first.
        /// </summary>
        public InfoCard SetFavoriteCard()
        {
            try
            {
                var tarjeta = AppEnvironment.LogInCliente.MisTarjetas?.Find(x => x.favorita);
                if (tarjeta == null) return null;

                var card = new InfoCard
                {
                    CardId = tarjeta.id_tarjeta,
                    NumberCard = tarjeta.numero,
                    TypeCard = tarjeta.tipo,
                    CardImage = SelectImage(tarjeta.tipo),
                    Bank_Name = tarjeta.nombreBanco
                };
                // Assigning through the setter rewrites TypeCard. Here TypeCard holds the raw
                // tipo, so a tipo of "visa" is not "credit" and becomes "Tarjeta de débito".
                CardDB = card;
                return CardDB;
            }
            catch (Exception e)
            {
                CoreController.SendLogError(Methods.GetInfoDevice(e.StackTrace, "ShoppingCarVM.cs", "SetFavoriteCard"));
                return null;
            }
        }


        private decimal totalEstimadoPrductos;
        /// <summary>
        /// Estimated cost of the products. Only LoadDataFavor sets it, from the request's
        /// Pago.costoEstimadoProductos.
        /// </summary>
        public decimal TotalEstimadoPrductos
        {
            get { return totalEstimadoPrductos; }
            set
            {
                if (decimal.Equals(totalEstimadoPrductos, value)) return;
                totalEstimadoPrductos = value;
                OnPropertyChanged();
            }
        }


        private decimal _totalEstimado;

        /// <summary>
        /// Backing property that notifies both "TotalEstimado" and its own name. Through the public
        /// setter, TotalEstimado is therefore announced twice per change.
        /// </summary>
        private decimal totalEstimado
        {
            get { return _totalEstimado; }
            set
            {
                if (decimal.Equals(_totalEstimado, value)) return;
                _totalEstimado = value;
                OnPropertyChanged(nameof(TotalEstimado));
                OnPropertyChanged();
            }
        }
        public decimal TotalEstimado
        {
            get { return totalEstimado; }
            set
            {
                if (decimal.Equals(TotalEstimado, value)) return;
                totalEstimado = value;
                OnPropertyChanged(nameof(TotalEstimado));
            }
        }
        private decimal _comisionFavor;

        /// <summary>
        /// Same private/public pattern as totalEstimado. Both load methods fill it with costoEnvio
        /// from the costs list.
        /// </summary>
        private decimal comisionFavor
        {
            get { return _comisionFavor; }
            set
            {
                if (decimal.Equals(_comisionFavor, value)) return;
                _comisionFavor = value;
                OnPropertyChanged(nameof(ComisionFavor));
                OnPropertyChanged();
            }
        }

        public decimal ComisionFavor
        {
            get { return comisionFavor; }
            set
            {
                if (decimal.Equals(ComisionFavor, value)) return;
                comisionFavor = value;
                OnPropertyChanged(nameof(ComisionFavor));
            }
        }
        private decimal _comisionVelnobex;

        /// <summary>
        /// Set only by LoadDataEnvio, from the matching commission's valor.
        /// </summary>
        private decimal comisionVelnobex
        {
            get { return _comisionVelnobex; }
            set
            {
                if (decimal.Equals(_comisionVelnobex, value)) return;
                _comisionVelnobex = value;
                OnPropertyChanged(nameof(ComisionVelnobex));
                OnPropertyChanged();
            }
        }

        public decimal ComisionVelnobex
        {
            get { return comisionVelnobex; }
            set
            {
                if (decimal.Equals(ComisionVelnobex, value)) return;
                comisionVelnobex = value;
                OnPropertyChanged(nameof(ComisionVelnobex));
            }
        }
        private string _tituloTotal;

        /// <summary>
        /// Same pattern as totalEstimado. Each load method writes its own heading text.
        /// </summary>
        private string tituloTotal
        {
            get { return _tituloTotal; }
            set
            {
                if (string.Equals(_tituloTotal, value)) return;
                _tituloTotal = value;
                OnPropertyChanged(nameof(TituloTotal));
                OnPropertyChanged();
            }
        }
        public string TituloTotal
        {
            get { return tituloTotal; }
            set
            {
                if (string.Equals(TituloTotal, value)) return;
                tituloTotal = value;
                OnPropertyChanged(nameof(TituloTotal));
            }
        }
        private decimal eta;
        /// <summary>
        /// Taken from the cost row whose id_tipo_vehiculo is 4.
        /// </summary>
        public decimal ETA
        {
            get { return eta; }
            set
            {
                if (decimal.Equals(eta, value)) return;
                eta = value;
                OnPropertyChanged();
            }
        }
        private decimal distanciaEnvio;
        /// <summary>
        /// Taken from the same vehicle-type-4 cost row.
        /// </summary>
        public decimal DistanciaEnvio
        {
            get { return distanciaEnvio; }
            set
            {
                if (decimal.Equals(distanciaEnvio, value)) return;
                distanciaEnvio = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// SetFavoriteCard must run first because both flags read CardDB. Without a favorite card,
        /// CardIsSelected is false and ShowAddCard is true.
        /// </summary>
        public PayFavorViewModel()
        {
            SetFavoriteCard();
            CardIsSelected = CardDB != null;
            ShowAddCard = CardDB == null;
        }
        /// <summary>
        /// This is async void, so callers cannot await it or see its errors. It pushes a loader
        /// popup, catches and logs any exception, and always tries to dismiss the loader.
        /// </summary>
        public async void LoadDataFavor(FavorClienteRegistro favorClienteRegistro)
        {
            var loader = Methods.Loader();
            try
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader);

                //Comision
                var transListComisiones = await InformacionController.GetComisionFavorV2(Convert.ToDouble(favorClienteRegistro.DireccionOrigen.latitud), Convert.ToDouble(favorClienteRegistro.DireccionOrigen.longitud), TipoServicio.FAVOR);

                // The outer check covers the call itself and the inner check covers the service's
                // answer; both must succeed before the list is used.
                if (transListComisiones.IsSuccess() && transListComisiones.Result.IsSuccess())
                {
                    var listComisiones = transListComisiones.Result.Result;
                    // An empty list leaves the previous Comisiones unchanged and marks commissions
                    // invalid instead.
                    if (!listComisiones.Count.Equals(0))
                    {
                        //Guardar comisiones para envio de pedidos
                        Comisiones = listComisiones;
                    }
                    else
                    {
                        ComisionValid = false;
                    }
                }
                else
                {
                    ComisionValid = false;
                }

                //Costos
                var codePaisO = await Geocoding.GetPlacemarksAsync(new Location(Convert.ToDouble(favorClienteRegistro.DireccionOrigen.latitud), Convert.ToDouble(favorClienteRegistro.DireccionOrigen.longitud)));
                // Each address is reverse-geocoded, and the country code of the first placemark is
                // sent with the cost request.
                var codePaisD = await Geocoding.GetPlacemarksAsync(new Location(Convert.ToDouble(favorClienteRegistro.DireccionDestino.latitud), Convert.ToDouble(favorClienteRegistro.DireccionDestino.longitud)));



                var transListCostos = await InformacionController.GetCostosFavor(new ServicioEntregaDistancia()
                {
                    latitudOrigen = favorClienteRegistro.DireccionOrigen.latitud,
                    longitudOrigen = favorClienteRegistro.DireccionOrigen.longitud,
                    latitudDestino = favorClienteRegistro.DireccionDestino.latitud,
                    longitudDestino = favorClienteRegistro.DireccionDestino.longitud,
                    codigoPaisOrigen = codePaisO.FirstOrDefault().CountryCode,
                    codigoPaisDestino = codePaisD.FirstOrDefault().CountryCode,
                });

                if (transListCostos.IsSuccess() && transListCostos.Result.IsSuccess())
                {
                    var listCostos = transListCostos.Result.Result;
                    if (!listCostos.Count.Equals(0))
                    {
                        Costos = listCostos;

                        // The cost row for vehicle type 4 supplies cost, ETA and distance. Find
                        // runs once for each of the three values. If no row matches, the resulting
                        // exception ends the load in the catch block.
                        ComisionFavor = Costos.Find(c => c.id_tipo_vehiculo == 4).costoEnvio;
                        ETA = Costos.Find(c => c.id_tipo_vehiculo == 4).eta;
                        DistanciaEnvio = Costos.Find(c => c.id_tipo_vehiculo == 4).distanciaEnvio;
                    }
                    else
                    {
                        // The alert shows the Log from the commissions response, not from the
                        // costs response.
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertDialog(transListComisiones.Result.Log, Velnobex.Views.Popups.Type.Success, false));
                        CostoValid = false;
                    }
                }
                else
                {
                    CostoValid = false;
                }

                TotalEstimadoPrductos = favorClienteRegistro.Pago.costoEstimadoProductos;
                // Worked example: products at 150.00 plus a cost of 35.50 gives 185.50. If the
                // costs step failed, ComisionFavor keeps its earlier value, which is 0 on a fresh
                // instance.
                TotalEstimado = TotalEstimadoPrductos + ComisionFavor;
                TituloTotal = "Total a pagar (estimado)";



                // The favor flow requests payment methods with argument 3; the delivery flow
                // passes 2.
                var transMetodosPago = await InformacionController.GetInfoMetodosPagoServicios(3);

                if (transMetodosPago.IsSuccess() && transMetodosPago.Result.IsSuccess())
                {
                    MetodosPago = transMetodosPago.Result.Result;
                    if (!MetodosPago.Count.Equals(0))
                    {
                        // IDs 4, 0 and 1 drive the terminal, cash and card options. An option is
                        // visible only when the service lists it as active and the client's own
                        // methods include the same ID.
                        var togo = MetodosPago.Exists(x => x.id_metodo_pago == 4 && x.activo);
                        var efectivo = MetodosPago.Exists(x => x.id_metodo_pago == 0 && x.activo);
                        var tarjeta = MetodosPago.Exists(x => x.id_metodo_pago == 1 && x.activo);

                        var UsertoGo = AppEnvironment.LogInCliente.MetodosPago.Exists(x => x.ID == 4);
                        var UserEfectivo = AppEnvironment.LogInCliente.MetodosPago.Exists(x => x.ID == 0);
                        var UserCardC = AppEnvironment.LogInCliente.MetodosPago.Exists(x => x.ID == 1);



                        VisibleEfectivo = efectivo && UserEfectivo;

                        VisibleTarjeta = tarjeta && UserCardC;

                        VisibleTerminal = togo && UsertoGo;

                    }
                    // This check runs even when the list was empty, so it uses flags left from
                    // earlier (all false on a fresh instance). When cash is the only visible
                    // option, cash is preselected. Nothing here clears these values when the
                    // condition is false.
                    if (VisibleEfectivo && !VisibleTarjeta && !VisibleTerminal)
                    {
                        IconSuccessEfectivo = true;
                        framePagarasCon = true;
                        TypePagoEfectivo = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace.
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "PayFavorViewModel", "LoadDataFavor"));
            }
            finally
            {
                // The loader is removed only while it is still on the popup stack, in case it was
                // already dismissed.
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Contains(loader))
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader);
            }
        }


        /// <summary>
        /// Follows the same flow as LoadDataFavor, with these differences: no loader popup, ENVIO
        /// commissions, GetCostosEnvio, ComisionVelnobex added to the total, and CostoValid
        /// untouched. Exceptions are swallowed without logging.
        /// </summary>
        internal async void LoadDataEnvio(EnvioClienteRegistro envioClienteRegistro)
        {
            try
            {
                //Comision
                var transListComisiones = await InformacionController.GetComisionFavorV2(Convert.ToDouble(envioClienteRegistro.DireccionOrigen.latitud), Convert.ToDouble(envioClienteRegistro.DireccionOrigen.longitud), TipoServicio.ENVIO);

                if (transListComisiones.IsSuccess() && transListComisiones.Result.IsSuccess())
                {
                    var listComisiones = transListComisiones.Result.Result;
                    if (!listComisiones.Count.Equals(0))
                    {
                        //Guardar comisiones para envio de pedidos
                        Comisiones = listComisiones;

                        // Uses the commission whose id_metodo_pago is 0 or null. If none matches,
                        // Find returns null, reading valor throws, and the empty catch ends the
                        // load.
                        ComisionVelnobex = Comisiones.Find(c => c.id_metodo_pago == default(int) || c.id_metodo_pago == null).valor;

                    }
                    else
                    {
                        ComisionValid = false;
                    }
                }
                else
                {
                    ComisionValid = false;
                }

                //Costos
                var codePaisO = await Geocoding.GetPlacemarksAsync(new Location(Convert.ToDouble(envioClienteRegistro.DireccionOrigen.latitud), Convert.ToDouble(envioClienteRegistro.DireccionOrigen.longitud)));
                var codePaisD = await Geocoding.GetPlacemarksAsync(new Location(Convert.ToDouble(envioClienteRegistro.DireccionDestino.latitud), Convert.ToDouble(envioClienteRegistro.DireccionDestino.longitud)));



                var transListCostos = await InformacionController.GetCostosEnvio(new ServicioEntregaDistancia()
                {
                    latitudOrigen = envioClienteRegistro.DireccionOrigen.latitud,
                    longitudOrigen = envioClienteRegistro.DireccionOrigen.longitud,
                    latitudDestino = envioClienteRegistro.DireccionDestino.latitud,
                    longitudDestino = envioClienteRegistro.DireccionDestino.longitud,
                    codigoPaisOrigen = codePaisO.FirstOrDefault().CountryCode,
                    codigoPaisDestino = codePaisD.FirstOrDefault().CountryCode,
                });

                if (transListCostos.IsSuccess() && transListCostos.Result.IsSuccess())
                {
                    var listCostos = transListCostos.Result.Result;
                    if (!listCostos.Count.Equals(0))
                    {
                        Costos = listCostos;

                        ComisionFavor = Costos.Find(c => c.id_tipo_vehiculo == 4).costoEnvio;
                        ETA = Costos.Find(c => c.id_tipo_vehiculo == 4).eta;
                        DistanciaEnvio = Costos.Find(c => c.id_tipo_vehiculo == 4).distanciaEnvio;
                    }
                    else
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertDialog(transListComisiones.Result.Log, Velnobex.Views.Popups.Type.Success, false));
                    }
                }

                // TotalEstimadoPrductos is not set in this method, so it keeps its earlier value
                // (0 on a fresh instance). Example: 0 + 40 + 12 gives 52.
                TotalEstimado = TotalEstimadoPrductos + ComisionFavor + ComisionVelnobex;
                TituloTotal = "Total a pagar";

                // The argument 2 requests the payment methods for the delivery flow.
                var transMetodosPago = await InformacionController.GetInfoMetodosPagoServicios(2);

                if (transMetodosPago.IsSuccess() && transMetodosPago.Result.IsSuccess())
                {
                    MetodosPago = transMetodosPago.Result.Result;
                    if (!MetodosPago.Count.Equals(0))
                    {
                        var togo = MetodosPago.Exists(x => x.id_metodo_pago == 4 && x.activo);
                        var efectivo = MetodosPago.Exists(x => x.id_metodo_pago == 0 && x.activo);
                        var tarjeta = MetodosPago.Exists(x => x.id_metodo_pago == 1 && x.activo);

                        var UsertoGo = AppEnvironment.LogInCliente.MetodosPago.Exists(x => x.ID == 4);
                        var UserEfectivo = AppEnvironment.LogInCliente.MetodosPago.Exists(x => x.ID == 0);
                        var UserCardC = AppEnvironment.LogInCliente.MetodosPago.Exists(x => x.ID == 1);


                        VisibleEfectivo = efectivo && UserEfectivo;
                        VisibleTarjeta = tarjeta && UserCardC;

                        VisibleTerminal = togo && UsertoGo;

                    }
                    // Same rule as in LoadDataFavor: when cash alone is visible, it is preselected
                    // with TypePagoEfectivo 0.
                    if (VisibleEfectivo && !VisibleTarjeta && !VisibleTerminal)
                    {
                        IconSuccessEfectivo = true;
                        framePagarasCon = true;
                        TypePagoEfectivo = 0;
                    }

                }
            }
            catch (Exception)
            { }
        }



        /// <summary>
        /// Raised by every setter. The view subscribes through data binding.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when no argument is given. The
        /// private backing properties therefore announce their lower-case names, in addition to the
        /// explicit public names they raise.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
