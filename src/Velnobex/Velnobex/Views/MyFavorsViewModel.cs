/*
 * Backs a screen of the user's favors, split into three tabs. LoadListFavors takes a status
 * filter, shows a loading popup and requests the favors for that status from
 * InformacionController. It maps each result into a display-ready FavorUI whose titles, button
 * label and total depend on the filter and the service type. The finished collection replaces
 * Favors as a whole, which raises PropertyChanged for bound views.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;

namespace Velnobex.ViewModels
{
    public class MyFavorsViewModel : INotifyPropertyChanged
    {
        public List<TabOption> TabOptions { get; set; }

        private ObservableCollection<FavorUI> favors { get; set; } = new ObservableCollection<FavorUI>();

        public ObservableCollection<FavorUI> Favors 
        { 
            get => favors; 
            set
            {
                if (object.Equals(this.Favors, value))
                    return;
                favors = value;
                OnPropertyChange(nameof(Favors));
            }
        }

        public MyFavorsViewModel()
        {
            // The tab labels are listed in the same order as the EN_CURSO, PASADOS and CANCELADOS
            // members of ESTATUS_FAVORES.
            TabOptions = new List<TabOption>()
            {
                 new TabOption()
                 {
                      Name = "En curso"
                 },
                 new TabOption()
                 {
                      Name = "Pasados"
                 },
                 new TabOption()
                 {
                      Name = "Cancelados"
                 }
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChange([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Because this is async void, callers cannot await it or see its errors; an exception is
        /// logged through CoreController and the loader popup is still removed.
        /// </summary>
        internal async void LoadListFavors(ESTATUS_FAVORES filtro)
        {
            var loader = Methods.Loader();

            try
            {
                // A fresh collection is filled and assigned at the end, so Favors changes
                // reference and notifies once rather than once per added item.
                var favors = new ObservableCollection<FavorUI>();
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader, true);

                // The filter is sent as its integer value, so PASADOS is sent as 2.
                var responseFavores = await InformacionController.GetFavores((int)filtro);
                // Both the outer response and its inner result must succeed; otherwise the
                // still-empty collection replaces Favors, which clears the list.
                if (responseFavores.IsSuccess() && responseFavores.Result.IsSuccess())
                {
                    responseFavores.Result.Result.Result.ForEach(f =>
                    {
                        string buttonText = "";
                        // The button label follows the filter: for example, CANCELADOS gives
                        // "Detalle", and NA falls to the default with an empty label.
                        switch (filtro)
                        {
                            case ESTATUS_FAVORES.EN_CURSO: buttonText = "Seguir"; break;
                            case ESTATUS_FAVORES.PASADOS: buttonText = "Calificar"; break;
                            case ESTATUS_FAVORES.CANCELADOS: buttonText = "Detalle"; break;
                            default: buttonText = ""; break;
                        }

                        // Service type 3 gets purchase wording ("Compra:", "Productos comprados:")
                        // and the total from costoEstimadoTotal; every other type gets pickup
                        // wording and costoTotalFavor. Totals are formatted as currency for the
                        // current culture, Hora is the creation time converted to local 24-hour
                        // HH:mm, and VisibleButton is true only while the favor has no ratings.
                        favors.Add(new FavorUI
                        {
                            Origen = f.DireccionOrigen.calle + " " + f.DireccionOrigen.numeroExterior + " " + f.DireccionOrigen.colonia,
                            Destino = f.DireccionDestino.calle + " " + f.DireccionDestino.numeroExterior + " " + f.DireccionDestino.colonia,
                            ID = f.id_servicio,
                            NumeroObjetos = f.Articulos.Count.ToString(),
                            TitleDestino = (f.id_tipo_servicio.Equals(3)) ? "Entrega:" : "Entrega:",
                            TitleOrigen = (f.id_tipo_servicio.Equals(3)) ? "Compra:" : "Recolección:",
                            TitleFavor = (f.id_tipo_servicio.Equals(3)) ? "Necesito un favor" : "Necesito recoger algo",
                            TitleID = string.Format("Favor {0}", f.id_servicio),
                            TitleNumeroObjetos = (f.id_tipo_servicio.Equals(3)) ? "Productos comprados:" : "Objetos transportados:",
                            Hora = f.fechaCreacion.ToLocalTime().ToString("HH:mm"),
                            BotonText = buttonText,
                            Total = (f.id_tipo_servicio.Equals(3)) ? f.Pago.costoEstimadoTotal.ToString("C") : f.Pago.costoTotalFavor.ToString("C"),
                            IdTipoServicio = f.id_tipo_servicio,
                            Articulos = f.Articulos,
                            ClienteProporciona = f.ClienteProporciona,
                            ClienteRecibe = f.ClienteRecibe,
                            Fecha = f.fechaCreacion,
                            VisibleButton = f.Calificaciones.Count.Equals(0),
                            Pago = f.Pago,
                            comentarioRechazo = f.comentarioRechazo,
                            idEstatus = f.id_estatus
                            
                        });
                    });
                }
                
                this.Favors = favors;

                // The loader is removed only after Favors is set; on the exception path the catch
                // block removes it instead.
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader);

            }
            catch(Exception ex)
            {
                Velnobex.Controller.CoreController.SendLogError(Clases.Methods.GetInfoDevice(ex.Message, "MyFavorsViewModel","LoadListFavores"));
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader);
            }
        }

        /// <summary>
        /// GetFavores receives these integer values, so the numbering must stay as it is.
        /// </summary>
        public enum ESTATUS_FAVORES
        {
            NA = 0,
            EN_CURSO = 1,
            PASADOS = 2,
            CANCELADOS = 3
        }

        /// <summary>
        /// Display model for one favor: the strings are preformatted for binding, while Articulos,
        /// both clients, Pago and Fecha keep the raw service data alongside them.
        /// </summary>
        public class FavorUI
        {
            public long ID { get; set; }
            public long IdTipoServicio { get; set; }
            public string TitleID { get; set; }
            public string TitleFavor { get; set; }
            public string TitleOrigen { get; set; }
            public string TitleDestino { get; set; }
            public string Origen { get; set; }
            public string Destino { get; set; }
            public string TitleNumeroObjetos { get; set; }
            public string NumeroObjetos { get; set; }
            public string Total { get; set; }
            public string Hora { get; set; }
            public string BotonText { get; set; }

            /// <summary>
            /// The default is true, but LoadListFavors always overwrites it from the favor's rating
            /// count.
            /// </summary>
            public bool VisibleButton { get; set; } = true;

            public List<ServicioArticulos> Articulos { get; set; }
            public ServicioClientes ClienteProporciona { get; set; }
            public ServicioClientes ClienteRecibe { get; set; }

            public ServicioPago Pago { get; set; }

            public DateTime Fecha { get; set; }
            public string comentarioRechazo { get; set; }
            public int idEstatus { get; set; }
        }
    }
}
