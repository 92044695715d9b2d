/*
 * Loads the signed-in user's payment customer and saved cards for a bindable payment-methods
 * screen. Construction runs ExecuteConekta at once: it shows a loader popup, asks
 * ExistsClientConekta for the customer, and calls InsertClientConekta only when that returns
 * false. Inserting then queries the customer again. Parsing stores the customer id and card list
 * on AppEnvironment, sets an image and a display brand on each card, flips ExistsCards and
 * NotDataFound, and replaces Tarjetas.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Clases;
using Velnobex.Controller;
using Xamarin.Forms;

namespace Velnobex.ViewModels.Conekta
{
    public class PaymentMethodsViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts as an empty collection, so bindings have a non-null list before the fetch
        /// finishes.
        /// </summary>
        ObservableCollection<UsuarioTarjetas> _tarjetas = new ObservableCollection<UsuarioTarjetas>();
        private ObservableCollection<UsuarioTarjetas> tarjetas
        {
            get => _tarjetas;
            // Raises change events for both names, so a binding to either the private or the
            // public property refreshes.
            set
            {
                if (Equals(tarjetas, value))
                    return;
                _tarjetas = value;
                OnPropertyChanged(nameof(Tarjetas));
                OnPropertyChanged(nameof(tarjetas));
            }
        }
        public ObservableCollection<UsuarioTarjetas> Tarjetas
        {
            get => tarjetas;
            set
            {
                if (tarjetas == value)
                    return;
                tarjetas = value;
                OnPropertyChanged(nameof(Tarjetas));
            }
        }

        /// <summary>
        /// ExistsCards and NotDataFound are set as opposites after a fetch. Both stay false until a
        /// fetch reaches one of the assignments.
        /// </summary>
        bool existsCards;
        public bool ExistsCards 
        {
            get => existsCards;
            set
            {
                if (existsCards == value)
                    return;
                existsCards = value;
                OnPropertyChanged(nameof(ExistsCards));
            }
        }

        bool notDataFound;
        public bool NotDataFound
        {
            get => notDataFound;
            set
            {
                if (notDataFound == value)
                    return;
                notDataFound = value;
                OnPropertyChanged(nameof(NotDataFound));
            }
        }

        Command<Object> addCardCommand;
        public Command<Object> AddCardCommand
        {
            get => addCardCommand;
            set
            {
                if (Equals(AddCardCommand, value))
                    return;
                addCardCommand = value;
                OnPropertyChanged(nameof(AddCardCommand));
            }
        }


        ICommand executeConektaCommand;
        public ICommand ExecuteConektaCommand
        {
            get => executeConektaCommand;
            set
            {
                if (Equals(executeConektaCommand, value))
                    return;
                executeConektaCommand = value;
                OnPropertyChanged(nameof(ExecuteConektaCommand));
            }
        }


        /// <summary>
        /// ExecuteConekta is async void, so the constructor returns before loading finishes, and
        /// its errors are caught inside that method.
        /// </summary>
        public PaymentMethodsViewModel()
        {
            ExecuteConektaCommand = new Command(ExecuteConekta);
            ExecuteConekta();
        }


        /// <summary>
        /// The loader is removed after the try/catch, so it is dismissed whether the lookup
        /// succeeds or throws.
        /// </summary>
        private async void ExecuteConekta()
        {
            PopupPage loader = Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader);

                // False comes back only for an empty customer id or a 404. Every other outcome,
                // including a thrown exception, returns true and skips insertion.
                var existCurstomer = await ExistsClientConekta();

                if (!existCurstomer)
                    await InsertClientConekta();
            }
            catch (Exception ex)
            {

                Debug.WriteLine("ERROR: " + ex.Message);
            }
            await PopupNavigation.Instance.RemovePageAsync(loader);
        }


        /// <summary>
        /// Builds the new customer from the logged-in user's name, phone and email, with empty
        /// source and contact lists. On success it calls ExistsClientConekta again to load the new
        /// customer and its cards. True is returned on every path, and exceptions are swallowed.
        /// </summary>
        private async Task<bool> InsertClientConekta()
        {
            try
            {
                Transaction<Transaction<object>> rs = await ConektaController.AddClientConekta(new
                {
                    reference_id = AppEnvironment.IdSuc,
                    name = AppEnvironment.MiUsuario.Usuario.nombre,
                    phone = AppEnvironment.MiUsuario.Usuario.celular,
                    email = AppEnvironment.MiUsuario.Usuario.correo,
                    payment_sources = new List<object>(),
                    shipping_contacts = new List<object>(),
                    corporate = false,
                    antifraud_info = new List<object>()
                });
                if (rs.IsSuccess() && rs.Result != null)
                {
                    var jsonResponse = Newtonsoft.Json.JsonConvert.SerializeObject(rs.Result);
                    await ExistsClientConekta();
                    return true;
                }
            }
            catch (Exception e)
            { }

            return true;
        }

        public async Task<bool> ExistsClientConekta()
        {
            try
            {
                

                // The response is nested: the outer transaction, its inner result and the inner
                // payload are each checked in turn.
                var rs = await ConektaController.GetInfoCustomerConekta();

                if (rs.IsSuccess())
                {
                    if (rs.Result.IsSuccess())
                    {
                        if (rs.Result.Result != null)
                        {
                            

                            // Round-tripping through JSON into a JObject lets fields be read by
                            // name without a typed customer model.
                            var jsonResponse = JsonConvert.SerializeObject(rs.Result.Result);
                            var customerObject = JObject.Parse(jsonResponse);
                            // A missing id key makes ToString throw. The catch below then returns
                            // true, and no insert is attempted.
                            var customerId = customerObject["id"].ToString();
                            if (string.IsNullOrEmpty(customerId))
                                return false;

                            AppEnvironment.LogInCliente.MiUsuario.id_customer_conekta = customerId;
                            // A missing key and a JSON null both serialize to the text "null", so
                            // either case counts as a customer with no cards.
                            var paymentSources = JsonConvert.SerializeObject(customerObject["payment_sources"]);
                            if (paymentSources.Equals("null"))
                            {
                                ExistsCards = false;
                                NotDataFound = true;
                                return true;
                            }
                            // payment_sources is read as an object whose data array holds the
                            // cards.
                            var responseSources = JObject.Parse(paymentSources);
                            var rsTarjetas = JsonConvert.SerializeObject(responseSources["data"]);
                            List<UsuarioTarjetas> listCards = JsonConvert.DeserializeObject<List<UsuarioTarjetas>>(rsTarjetas);
                            // The same list object backs both AppEnvironment and Tarjetas, so the
                            // loop and ForEach below edit both.
                            AppEnvironment.LogInCliente.MiUsuario.Tarjetas = listCards;
                            if (AppEnvironment.LogInCliente.MiUsuario.Tarjetas.Count > 0)
                            {
                                foreach (var card in AppEnvironment.LogInCliente.MiUsuario.Tarjetas)
                                {
                                    // The image is chosen from the raw brand before title-casing,
                                    // because SelectImage matches forms like "american_express".
                                    // For example, "american_express" gets "americanE.png" here
                                    // and then becomes "American Express".
                                    card.CardImage = SelectImage(card.brand);
                                }

                                TextInfo textInfo = App.AppCulture.TextInfo;
                                // Underscores become spaces and each word is capitalized using the
                                // app culture's text rules.
                                listCards.ForEach(x => { x.brand = textInfo.ToTitleCase(x.brand.Replace("_", " ")); });
                                ExistsCards = true;
                                NotDataFound = false;
                            }
                            else
                            {
                                ExistsCards = false;
                                NotDataFound = true;
                            }
                            // Assigning a new collection gives bindings one replacement notice
                            // rather than one event per card.
                            Tarjetas = new ObservableCollection<UsuarioTarjetas>(listCards);
                            return true;
                        }
                    }
                    else if (rs.Result.StatusCode == 404)
                    {
                        return false;
                    }
                }

            }
            catch (Exception ex)
            {

                Debug.WriteLine("SSSS: " + ex.Message);
            }


            // Reached after an outer failure, an inner failure other than 404, a null payload, or
            // a caught exception. In each case no insert follows.
            return true;
        }



        /// <summary>
        /// Matching is exact and case-sensitive. Any other brand, including null or an already
        /// title-cased name, falls to the generic image.
        /// </summary>
        private string SelectImage(string typeCard)
        {
            switch (typeCard)
            {
                case "carnet":
                    return "carnet.png";
                case "american_express":
                    return "americanE.png";
                case "mastercard":
                    return "mastercard.png";
                case "visa":
                    return "visa.png";
                default:
                    return "pagar.png";
            }
        }

       
    }
}
