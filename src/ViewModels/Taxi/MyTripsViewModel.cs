/*
 * Loads the user's taxi trips for one status and turns each server record into a flat display item
 * whose button text and visibility flags depend on that status. The constructor sets the four tab
 * names. The view calls LoadListTaxis with a status: it pushes a popup loader, requests trips by
 * the status's integer value, builds a fresh ObservableCollection, assigns it to TaxisList and
 * removes the loader. A failed response leaves an empty list. An exception keeps the previous
 * list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Pages;
using System.Runtime.CompilerServices;
using Velnobex.Models;
using Velnobex.Clases;
using Velnobex.Controller;

namespace Velnobex.ViewModels.Taxi
{
    public class MyTripsViewModel : INotifyPropertyChanged
    {
        private List<TabOption> tabOptions;

        ObservableCollection<TaxiInterfaz> taxisList=new ObservableCollection<TaxiInterfaz>();
        /// <summary>
        /// Raises PropertyChanged twice with the same name. Inside this setter CallerMemberName
        /// resolves to "TaxisList", the same value nameof gives.
        /// </summary>
        public ObservableCollection<TaxiInterfaz> TaxisList { get => taxisList; set { if (Equals(taxisList, value)) return; taxisList = value; OnPropertyChange(); OnPropertyChange(nameof(TaxisList)); } }
        /// <summary>
        /// Reference equality: a new list with the same names still notifies.
        /// </summary>
        public List<TabOption> TabOptions { get => tabOptions; set { if (Equals(TabOptions, value)) return; tabOptions = value; OnPropertyChange(); } }

        public MyTripsViewModel()
        {


            TabOptions = new List<TabOption>
            {
                new TabOption { Name = "En curso" },
                new TabOption { Name = "Pasados" },
                new TabOption { Name = "Programados" },
                new TabOption { Name = "Cancelados" }
            };

        }

        /// <summary>
        /// Async void, so callers can't await it. Unlike the points screen, the loader push is
        /// awaited before the request starts.
        /// </summary>
        internal async void LoadListTaxis(ESTATUS_TAXI_HISTORICO idEstatus)
        {

            var loader = Methods.Loader();
            try
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader);



                ObservableCollection<TaxiInterfaz> list = new ObservableCollection<TaxiInterfaz>();
                // The enum's numeric value is sent to the server; choosing cancelled trips sends
                // -1 and scheduled trips send -2.
                var response = await InformacionController.GetTaxis((int)idEstatus);
                // Both the outer response and the inner result must succeed. Otherwise list stays
                // empty and TaxisList is cleared.
                if (response.IsSuccess() && response.Result.IsSuccess())
                {
                    response.Result.Result.ForEach(t =>
                    {
                        var textbutton = ""; bool visibleButton; bool visibleCancelTaxi;

                        // The choice depends only on idEstatus, so every trip in one load gets the
                        // same button setup. Active shows "Seguir", past shows "Detalle",
                        // scheduled hides the button but shows cancel, and cancelled or unknown
                        // statuses show neither.
                        switch (idEstatus)
                        {
                            case ESTATUS_TAXI_HISTORICO.ACTIVO:
                                textbutton = "Seguir";
                                visibleButton = true;
                                visibleCancelTaxi = false;
                                break;

                            case ESTATUS_TAXI_HISTORICO.HISTORICO:
                                textbutton = "Detalle";
                                visibleButton = true;
                                visibleCancelTaxi = false;
                                break;

                            case ESTATUS_TAXI_HISTORICO.PROGRAMADO:
                                textbutton = "";
                                visibleButton = false;
                                visibleCancelTaxi = true;
                                break;

                            case ESTATUS_TAXI_HISTORICO.CANCELADO:
                                textbutton = "";
                                visibleButton = false;
                                visibleCancelTaxi = false;
                                break;

                            default:
                                textbutton = "";
                                visibleButton = false;
                                visibleCancelTaxi = false;
                                break;
                        }
                        // Address index 0 is the origin and index 1 the destination. A trip with
                        // fewer than two addresses throws, and the catch keeps the earlier
                        // TaxisList. TiempoAprox uses integer division by 60, so 150 becomes "2
                        // minutos". Total is formatted as currency in the current culture; without
                        // payment data it reads "$0.00" and the numeric costs are 0. Driver
                        // details show only for active trips, plates for active or cancelled
                        // trips, and the scheduled date and time only for scheduled trips.
                        list.Add(new TaxiInterfaz
                        {
                            DireccionDestino = $"{t.direccion[1].calle} {t.direccion[1].numeroExterior} {t.direccion[1].colonia}",
                            DireccionOrigen = $"{t.direccion[0].calle} {t.direccion[0].numeroExterior} {t.direccion[0].colonia}",
                            Hora = t.fechaCreacion.ToLocalTime().ToString("HH:mm"),
                            ID = t.id,
                            Title = $"Taxi: {t.id}",
                            PlacasTaxi = (t.vehiculos != null && !t.vehiculos.Count.Equals(0)) ? t.vehiculos[0].placas : "En espera",
                            RadioBaseTaxi = "",
                            TextoButton = textbutton,
                            VisibleButton = visibleButton,
                            VisibleCancelTaxi = visibleCancelTaxi,
                            km = t.kmDestinoCliente == null ? 0 : t.kmDestinoCliente,
                            time = t.tiempoAproximado == null ? 0 : t.tiempoAproximado,
                            FechaP = t.fechaReservacion.ToString(),
                            MotivoCancel = (t.comentarioRechazo == null) ? "" : t.comentarioRechazo,
                            NombreConductor = (t.repartidor != null && !t.repartidor.Count.Equals(0)) ? t.repartidor[0].nombre : "En espera",
                            TiempoAprox = t.tiempoAproximado != null ? $"{t.tiempoAproximado / 60} minutos" : "NA",
                            VisibleBase = idEstatus.Equals(ESTATUS_TAXI_HISTORICO.ACTIVO) || idEstatus.Equals(ESTATUS_TAXI_HISTORICO.HISTORICO),
                            VisibleConductor = idEstatus.Equals(ESTATUS_TAXI_HISTORICO.ACTIVO),
                            VisibleFechaP = idEstatus.Equals(ESTATUS_TAXI_HISTORICO.PROGRAMADO),
                            VisibleMotivo = idEstatus.Equals(ESTATUS_TAXI_HISTORICO.CANCELADO),
                            VisiblePlacas = idEstatus.Equals(ESTATUS_TAXI_HISTORICO.ACTIVO) || idEstatus.Equals(ESTATUS_TAXI_HISTORICO.CANCELADO),
                            VisibleTiempo = idEstatus.Equals(ESTATUS_TAXI_HISTORICO.PROGRAMADO),
                            qrCode = t.qr,
                            Total = (t.pago != null && !t.pago.Count.Equals(0)) ? t.pago[0].costoEnvio.ToString("C") : "$0.00",
                            CostoAdicional = (t.pago != null && !t.pago.Count.Equals(0)) ? t.pago[0].costoAdicional : 0,
                            CostoFijo = (t.pago != null && !t.pago.Count.Equals(0)) ? t.pago[0].costoVariable : 0,
                            total = (t.pago != null && !t.pago.Count.Equals(0)) ? t.pago[0].costoEnvio : 0
                        });
                    });
                }


                // The new collection is a different reference, so the setter always notifies here.
                TaxisList = list;

                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader);


            }
            catch (Exception ex)
            {
                // The log call is not awaited, so the loader is removed without waiting for the
                // log to finish.
                CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "MyTripsViewModel", "LoadListTaxis"));
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader);
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no argument, CallerMemberName supplies the calling member's name.
        /// </summary>
        void OnPropertyChange([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public enum ESTATUS_DIRECCIONES
        {
            NA = 0,
            ORIGEN = 1,
            DESTINO = 2
        }

        /// <summary>
        /// These numbers are the values passed to the server when loading trips.
        /// </summary>
        public enum ESTATUS_TAXI_HISTORICO
        {
            PROGRAMADO = -2,
            CANCELADO = -1,
            HISTORICO = 0,
            ACTIVO = 1
        }

        /// <summary>
        /// Display row bound by the trips view. The nullable km and time still receive 0 when the
        /// source value is null.
        /// </summary>
        public class TaxiInterfaz
        {
            public string Title { get; set; }
            public int ID { get; set; }
            public string DireccionOrigen { get; set; }
            public string DireccionDestino { get; set; }
            public string PlacasTaxi { get; set; }
            public string RadioBaseTaxi { get; set; }
            public string Hora { get; set; }
            public string Total { get; set; }
            public string TiempoAprox { get; set; }
            public string NombreConductor { get; set; }
            public string FechaP { get; set; }
            public string MotivoCancel { get; set; }
            public bool VisibleButton { get; set; }
            public bool VisibleCancelTaxi { get; set; }
            public bool VisibleMotivo { get; set; }
            public bool VisibleFechaP { get; set; }
            public bool VisibleConductor { get; set; }
            public bool VisiblePlacas { get; set; }
            public bool VisibleBase { get; set; }
            public bool VisibleTiempo { get; set; }
            public string TextoButton { get; set; }
            public double? km { get; set; }
            public int? time { get; set; }

            public string qrCode { get; set; }

            public decimal CostoFijo { get; set; }


            public decimal CostoAdicional { get; set; }
            public decimal total { get; set; }


        }
    }
}
