/*
 * Builds the status timeline for one taxi service. LoadTimeline fetches the catalogue of statuses
 * and turns each one into a gray, inactive EstatusTimeline row, then assigns that list to Estatus.
 * It then fetches the statuses the taxi has already reached and marks the matching rows green with
 * their local time. The last reached status is underlined and flagged active only if it is one of
 * four closing statuses. A failed call or any exception shows a warning popup and stops the load,
 * and exceptions are also sent to the error log.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Velnobex.Controller;
using Velnobex.Models;
using Xamarin.Forms;
using System.ComponentModel;
using Rg.Plugins.Popup.Services;
using Velnobex.Views.Popups;
using Velnobex.Clases;
using PropertyChanged;

namespace Velnobex.ViewModels.Taxi
{
    [AddINotifyPropertyChangedInterface]
    public class TimeLineTaxiViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<EstatusTimeline> estatus { get; set; } = new ObservableCollection<EstatusTimeline>();
        /// <summary>
        /// Assigning a new collection raises PropertyChanged for Estatus, which is how LoadTimeline
        /// publishes the list it builds.
        /// </summary>
        public ObservableCollection<EstatusTimeline> Estatus
        {
            get { return estatus; }
            set
            {
                estatus = value;
                OnPropertyChanged1();
            }
        }
        private string title { get; set; } = "Taxi";
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged1();
            }
        }

        public TimeLineTaxiViewModel()
        {
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling setter's name, so the Title setter
        /// raises "Title".
        /// </summary>
        protected virtual void OnPropertyChanged1([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Because this is async void, callers cannot await it or see when it completes. Every
        /// exception is handled inside, including a missing "GreenVelnobex" resource.
        /// </summary>
        public async void LoadTimeline(int idTaxi)
        {
            try
            {
                // Title is set before any await, so setting it with idTaxi 42 shows "Taxi 42" even
                // if loading later fails.
                Title = $"Taxi {idTaxi}";
                ObservableCollection<EstatusTimeline> estatus = new ObservableCollection<EstatusTimeline>();
                var taxiStatus = await InformacionController.GetEstatusTaxi();
                // Both the outer response and its inner Result must succeed. Otherwise the method
                // returns before Estatus is replaced, and the previous list stays bound.
                if (!taxiStatus.IsSuccess() || !taxiStatus.Result.IsSuccess())
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al cargar el TimeLine", Velnobex.Views.Popups.Type.Warning));
                    return;
                }
                taxiStatus.Result.Result.ForEach(e => {
                    // Rows are made for every catalogue status except Ok and FinalizadoIncidencia.
                    if(e.id_estatus != (int)EstatusTimeLineTaxi.Ok && e.id_estatus != (int)EstatusTimeLineTaxi.FinalizadoIncidencia)
                        estatus.Add(new EstatusTimeline()
                        {
                            Activo = false,
                            Hora = "",
                            idEstatus = e.id_estatus,
                            nombreEstatus = e.descripcion,
                            idServicio = idTaxi
                        });
                });
                // The list is published while every row is still gray. Later changes reach the
                // view through each row's own PropertyChanged.
                Estatus = estatus;

                var currentStatus = await InformacionController.GetEstatusActualTaxi(idTaxi);
                // If this call fails, the all-gray list that was just published stays on screen.
                if (!currentStatus.IsSuccess() || !currentStatus.Result.IsSuccess())
                {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al cargar el TimeLine", Velnobex.Views.Popups.Type.Warning));
                    return;
                }
                var lst = currentStatus.Result.Result;

                lst.ForEach(e => {
                    // Find returns the first row whose id matches, or null. Reached statuses that
                    // have no row are skipped.
                    var estat = Estatus.ToList().Find(x => x.idEstatus == e.id_estatus);
                    if(estat != null)
                    {
                        estat.ColorFill = (Color)Application.Current.Resources["GreenVelnobex"];
                        // The registration time is shown in local 24-hour form, such as "14:05". A
                        // null date gives an empty string.
                        estat.Hora = e.fechaRegistro.HasValue ? Convert.ToDateTime(e.fechaRegistro).ToLocalTime().ToString("HH:mm") : "";
                        estat.IconTaxiSource = "taxiTLGreen.png";

                    }
                });
                // The last entry, in the order the service returns, is taken as the current
                // status.
                var lastEstatus = lst.LastOrDefault();
                if (lastEstatus != null)
                {
                    var estati = Estatus.ToList().Find(x => x.idEstatus == lastEstatus.id_estatus);
                    // If the current status has no row in the timeline, nothing is underlined or
                    // activated.
                    if (estati == null)
                        return;
                    // Underline and Activo use the same four-status test. Any other current status
                    // gets TextDecorations.None, and Activo stays false.
                    estati.IsUnderline = lastEstatus.id_estatus.Equals((int)EstatusTimeLineTaxi.ServicioTermiando) ||
                       lastEstatus.id_estatus.Equals((int)EstatusTimeLineTaxi.FinalizadoIncidencia) ||
                       lastEstatus.id_estatus.Equals((int)EstatusTimeLineTaxi.ConductorLiberado) ||
                       lastEstatus.id_estatus.Equals((int)EstatusTimeLineTaxi.CobroRealizado)
                       ? TextDecorations.Underline : TextDecorations.None;
                    estati.Activo = lastEstatus.id_estatus.Equals((int)EstatusTimeLineTaxi.ServicioTermiando) ||
                        lastEstatus.id_estatus.Equals((int)EstatusTimeLineTaxi.FinalizadoIncidencia) ||
                        lastEstatus.id_estatus.Equals((int)EstatusTimeLineTaxi.ConductorLiberado) ||
                        lastEstatus.id_estatus.Equals((int)EstatusTimeLineTaxi.CobroRealizado);
                }

            }
            catch (Exception ex)
            {
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un error al cargar el TimeLine", Velnobex.Views.Popups.Type.Warning));
                // The log call is discarded rather than awaited, so a failure to log is not
                // observed here.
                _ = CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, nameof(TimeLineTaxiViewModel), nameof(LoadTimeline)));
            }
        }
    }

    /// <summary>
    /// One timeline row. Its setters raise PropertyChanged, so a row changed after it is bound
    /// still updates the view.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class EstatusTimeline : INotifyPropertyChanged
    {
        private string hora { get; set; }
        public string Hora
        {
            get { return hora; }
            set
            {
                hora = value;
                OnPropertyChanged1();
            }
        }
        /// <summary>
        /// These three plain properties raise no change notification and are only set when the row
        /// is created.
        /// </summary>
        public string nombreEstatus { get; set; }
        public int idEstatus { get; set; }
        public int idServicio { get; set; }
        private bool activo { get; set; }
        public bool Activo
        {
            get { return activo; }
            set
            {
                activo = value;
                OnPropertyChanged1();
            }
        }
        /// <summary>
        /// A row stays gray with the gray icon until LoadTimeline finds the status among those
        /// already reached.
        /// </summary>
        private Color colorFill { get; set; } = Color.Gray;
        public Color ColorFill
        {
            get { return colorFill; }
            set
            {
                colorFill = value;
                OnPropertyChanged1();
            }
        }
        private TextDecorations isUnderline { get; set; }
        public TextDecorations IsUnderline
        {
            get { return isUnderline; }
            set
            {
                isUnderline = value;
                OnPropertyChanged1();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged1([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// The file name string converts implicitly to an ImageSource.
        /// </summary>
        private ImageSource iconTaxiSource { get; set; } = "taxiTLgray.png";
        public ImageSource IconTaxiSource
        {
            get { return iconTaxiSource; }
            set
            {
                iconTaxiSource = value;
                OnPropertyChanged1();
            }
        }
    }
}
