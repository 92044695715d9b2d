/*
 * Loads the user's points screen data for a Xamarin.Forms view: the current total, a history
 * grouped by day, and a list of rewards. The constructor reads the user's address once. GetInfo
 * then shows a popup loader, refreshes the total through GetVelnobexPuntos, fetches and groups the
 * history, asks for rewards using the address coordinates, and removes the loader. Property
 * setters raise PropertyChanged only when the value differs, so bound views refresh on assignment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.Controller;
using Velnobex.Models;
using Xamarin.Forms;

namespace Velnobex.ViewModels
{
    public class VelnobexPointsViewModel : INotifyPropertyChanged
    {
        private string totalPoints;
        public string TotalPoints { get => totalPoints; set { if (string.Equals(TotalPoints, value)) return;totalPoints = value;OnPropertyChanged("TotalPoints"); } }
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        List<VinculacionList> infoVelnobexPointsList = new List<VinculacionList>();
        /// <summary>
        /// List Equals compares references, so assigning any new list instance notifies, even if
        /// its contents match the old one.
        /// </summary>
        public List<VinculacionList> InfoVelnobexPointsList { get => infoVelnobexPointsList; set { if (Equals(InfoVelnobexPointsList, value)) return; infoVelnobexPointsList = value; OnPropertyChanged(nameof(InfoVelnobexPointsList)); } }

        List<VelnobexPremios> regalosList = new List<VelnobexPremios>();

        public List<VelnobexPremios> RegalosList { get => regalosList; set { if (Equals(RegalosList, value)) return; regalosList = value; OnPropertyChanged(nameof(RegalosList)); } }

        DireccionCliente direccion;
        public VelnobexPointsViewModel()
        {

            // Read once; when it is null, GetInfo asks for rewards at coordinates 0,0.
            direccion = Methods.GetMyAdress(AppEnvironment.MiUsuario.id_usuario);

        }

        /// <summary>
        /// Callers can't await this async void method. Exceptions are caught here, the loader is
        /// removed and the error is logged.
        /// </summary>
        public async void GetInfo()
        {
            var loader = Methods.Loader();
            try
            {
                // The push is queued to the main thread and not awaited, so the requests below
                // start without waiting for the loader to appear.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader);
                });

                await GetVelnobexPuntos();
                TotalPoints = AppEnvironment.LogInCliente.MiUsuario.totalVelnobexPuntos.ToString();

                var response = await InformacionController.GetHistoricoVelnobexPoints();

                if (response.IsSuccess())
                {
                    // Groups history entries by local calendar date, newest day first; two entries
                    // worth 10 and 5 on one day become one row showing "+15".
                    var result = response.Result.Result.GroupBy(x => x.fecha.ToLocalTime().Date).Select(group => new
                    { fecha = group.Key, VelnobexPoints = group.ToList() }).OrderByDescending(x => x.fecha).ToList();

                    List<VinculacionList> infoList = new List<VinculacionList>();

                    // When there are no days, InfoVelnobexPointsList keeps its previous rows.
                    if (result.Count != 0)
                    {
                        foreach (var item in result.ToList())
                        {
                            // Day number, month name in the current culture, then year. The sum
                            // has a leading plus sign.
                            infoList.Add(new VinculacionList { fecha = $"{item.fecha.Day} de {item.fecha:MMMM} del {item.fecha.Year}", numero = $"+{item.VelnobexPoints.Sum(x => x.valor)}" });
                        }

                        InfoVelnobexPointsList = infoList;
                    }

                }

                var latitu = direccion != null ? (float)Convert.ToDouble(direccion.latitud) : 0;
                var longit = direccion != null ? (float)Convert.ToDouble(direccion.longitud) : 0;

                var responserecompensas = await InformacionController.GetVelnobexPremios(latitu, longit);

                if (responserecompensas.IsSuccess())
                {
                    // Clearing first makes the setter notify even when the response holds the same
                    // list reference as before.
                    RegalosList = null;
                    RegalosList = responserecompensas.Result.Result;
                }

                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader);

            }
            catch (Exception ex)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader);
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "velnobexPointsViewModel.cs", "GetInfo"));
            }

        }

        /// <summary>
        /// Stores the fetched total on success and shows response.Log as a toast otherwise. It logs
        /// exceptions and does not rethrow them, so GetInfo goes on to the history and rewards.
        /// </summary>
        async Task GetVelnobexPuntos()
        {
            try
            {
                var response = await InformacionController.GetVelnobexPuntos();
                if (response.IsSuccess())
                {
                    AppEnvironment.MiUsuario.totalVelnobexPuntos = response.Result.Result;

                }
                else
                    Methods.Toast(response.Log);
            }
            catch (Exception ex)
            {
                await CoreController.SendLogError(Methods.GetInfoDevice(ex.Message, "velnobexPointsViewModel.cs", "GetVelnobexPuntos"));
            }
        }

        /// <summary>
        /// One history row: a formatted day and that day's summed points.
        /// </summary>
        public class VinculacionList
        {
            public string fecha { get; set; }
            public string numero { get; set; }
        }

        public class Regalos
        {
            public string ImgRegalo { get; set; }
        }

    }
}
