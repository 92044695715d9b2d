/*
 * A popup page that shows a catalogue's combos, promotions and coupons, and checks coupon codes
 * against the REST API. RequestPromotionsCatalogue loads the catalogue into SingletonCataloguesV2,
 * then calls GetListOffers. GetListOffers picks a local id from token values and reads that
 * local's offers through SqliteOffers. LoadDataView then rebuilds both horizontal lists, and
 * Temp_SizeChanged resizes them once item heights are known. The cart methods share state through
 * SingletonCarrito: each one replaces ResponseData and then rebuilds ItemsCarrito from it. The UI
 * is built in code by InitializeComponent, which the constructor runs before anything touches the
 * controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Svg.Forms;
using LeoJHarris.FormsPlugin.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ServicesTB.Models;
using ServicesTB.Responses.Carrito;
using ServicesTB.Services;
using ServicesTB.Singleton;
using Velnobex.Behaviors;
using Velnobex.Controls;
using Velnobex.Effects;
using Velnobex.Helpers;
using Velnobex.Models;
using Velnobex.Services;
using Velnobex.Singleton;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace Velnobex.Views.Popups
{
    public partial class PopUpPromotions : PopupPage
    {
        /// <summary>
        /// Shared cart state. ValidationCouponCode, ActionAddCouponCodeVal, ValidateCarrito and
        /// both Add methods read or replace its ResponseData and ItemsCarrito, so changes here are
        /// seen by every other screen that uses the singleton.
        /// </summary>
        internal SingletonCarrito _carrito = SingletonCarrito.Instance;

        internal SingletonCataloguesV2 _catalogueSingle = SingletonCataloguesV2.Instance;

        internal SingletonListCategories _listCategories = SingletonListCategories.Instance;

        internal SingletonSignalR _signalRSingleton = SingletonSignalR.Instance;

        internal SingletonToken _tokenSingleton = SingletonToken.Instance;

        internal SingletonUserVelnobex _userVelnobexSpring = SingletonUserVelnobex.Instance;

        internal SingletonTempCoupon _tempCoupon = SingletonTempCoupon.Instance;

        /// <summary>
        /// Points back to this page; InitializeComponent uses it as the binding source for the
        /// CombosCommand and DescuentosCommand tap bindings.
        /// </summary>
        private PopUpPromotions Promotions;
        private ScrollView stackNoInternet;
        private Button btnTryConnection;
        private Grid stackMain;
        private StackLayout stackCombos;
        private Label lblCombos;
        private StackLayout stackDescuentos;
        private Label lblDescuentos;
        private Grid gridCodeVal;
        private EnhancedEntry entryCodeCupon;
        private Button BtnValidar;
        /// <summary>
        /// Holds the combos list. LoadDataView clears its children and replaces them with a fresh
        /// CollectionView.
        /// </summary>
        private StackLayout scrollCombos;
        /// <summary>
        /// Holds the promotions list. LoadDataView replaces its children in the same way as
        /// scrollCombos.
        /// </summary>
        private StackLayout scrollDescuentos;

        public PopUpPromotions()
        {
            InitializeComponent();

            // Both containers are created inside InitializeComponent, so these effect
            // registrations must come after that call or they would hit null fields.
            scrollCombos.Effects.Add(Effect.Resolve("Effects.OverScrollEffect"));
            scrollDescuentos.Effects.Add(Effect.Resolve("Effects.OverScrollEffect"));
        }



        /// <summary>
        /// Validates the typed coupon. The text is trimmed and upper-cased (" abc12 " becomes
        /// "ABC12") before the API lookup and the duplicate check. Coupons already saved locally
        /// are compared case-sensitively against that upper-case form. The page is told to add the
        /// coupon through MessagingCenter only when no saved coupon has the same code.
        /// </summary>
        public async void ValidationCouponCode()
        {
            var coupon = (entryCodeCupon.Text ?? string.Empty).Trim();
            var editedCoupon = coupon.ToUpper();

            try
            {
                if (!String.IsNullOrEmpty(coupon))
                {
                    var name = _catalogueSingle.Name.Trim();
                    var _urlApiRest = _catalogueSingle.GetUrlApiRest().Trim();

                    RecoveryCuponsToDataBse rescueListCoupon = new RecoveryCuponsToDataBse();
                    // Coupons already stored on the device. The list is used both for the
                    // zero-total rule below and for the duplicate check after a valid response.
                    List<SchemaCuponCodes> dataBaseCupon = await rescueListCoupon.ListCupon();

                    // Once at least one coupon is saved, a cart whose total is 0 cannot take
                    // another coupon. With an empty saved list, a zero-total cart goes on to the
                    // API call.
                    if(dataBaseCupon.Count >= 1)
                    {
                        if (_carrito.ResponseData.total == 0)
                        {
                            await DisplayAlert(Resx.AppResources.Sorry, Resx.AppResources.IsNotPossibleCouponFirstBuy, Resx.AppResources.Accept);
                            return;
                        }
                    }

                    // Builds the lookup URL from the catalogue's API root, its trimmed Name as a
                    // path segment, and the upper-cased code as the query value.
                    var url = $"{_urlApiRest}api/mobil/coupons/codes/mobil/{name}?code={editedCoupon}";
                    var servicesaws = new ValidateCouponGeneralResponsesAWS();
                    var responsecoupon = await servicesaws.GetServicesAWSCoupons(url, _tokenSingleton.Token);
                    var coupondetails = servicesaws.GetFieldAWS(responsecoupon);

                    // Any status other than "error" counts as a valid coupon. An "error" status
                    // shows the server's own message instead.
                    if (responsecoupon.status != "error")
                    {
                        var alert = Resx.AppResources.NumeroReferencia + " " + coupondetails.reference + "\n" + Resx.AppResources.FechaVencimiento + " " + coupondetails.end_date + "\n" + Resx.AppResources.Description + " " + coupondetails.description;

                        // When the cart already has items, the user must confirm.
                        // ActionAddCouponCodeVal is set as the right-button action, so it reworks
                        // the cart with the coupon code. The add message is sent only when the
                        // dialog result is true.
                        if( _carrito.ItemsCarrito.Count > 0 )
                        {
                            var alertCodeVal = new CustomAlertButton(Resx.AppResources.DatoCupon, alert, Resx.AppResources.Cancelar, Resx.AppResources.Accept, true);
                            alertCodeVal.ActionRight = () => ActionAddCouponCodeVal(coupondetails, editedCoupon);
                            var resultCodeVal = await alertCodeVal.getResult();

                            if (resultCodeVal)
                            {
                                SchemaCuponCodes resultsCuponCodes = dataBaseCupon.Find(member => member.Code.Equals(editedCoupon));

                                if (resultsCuponCodes == null)
                                {
                                    // The message is sent on the main thread, so subscribers that
                                    // update the UI run there.
                                    Device.BeginInvokeOnMainThread(() => {
                                        MessagingCenter.Send(this, Constants.MessageEvents.Home.AddCouponCode, coupondetails);
                                    });
                                }
                                else
                                {
                                    await DisplayAlert(Resx.AppResources.Sorry, Resx.AppResources.CuponAlreadyAdded, Resx.AppResources.Accept);
                                }
                            }
                        }
                        else
                        {
                            // An empty cart skips the confirmation and goes straight to the
                            // duplicate check and the add message.
                            SchemaCuponCodes resultsCuponCodes = dataBaseCupon.Find(member => member.Code.Equals(editedCoupon));

                            if (resultsCuponCodes == null)
                            {
                                Device.BeginInvokeOnMainThread(() => {
                                    MessagingCenter.Send(this, Constants.MessageEvents.Home.AddCouponCode, coupondetails);
                                });
                            }
                            else
                            {
                                await DisplayAlert(Resx.AppResources.Sorry, Resx.AppResources.CuponAlreadyAdded, Resx.AppResources.Accept);
                            }
                        }
                    }
                    else
                    {
                        await DisplayAlert(Resx.AppResources.DatoCupon, responsecoupon.message, Resx.AppResources.Accept);
                    }
                }
                else
                {
                    await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.FieldEntryCupon, Resx.AppResources.Accept);
                }
            }
            catch (Exception ex)
            {
                ex.Data["Class"] = "PopUpRegister";
                ex.Data["Method"] = "ValidationCouponCode";

                await App.ErrorSender?.SendErrorMessage(ex);
            }
            
        }

        /// <summary>
        /// Applies a confirmed coupon to the cart. With items present,
        /// Util.EliminaCuponesSplachScreen builds a new cart response from the coupon code. The
        /// singleton is then refreshed in a fixed order: response, cleared item list, ids, menu
        /// flag, rebuilt items, and a flag marking that a coupon changed the cart. With no items,
        /// the response is just reset to an empty CarritoResponse.
        /// </summary>
        public void ActionAddCouponCodeVal(SchemaProductCouponResponse entity, string editedCoupon)
        {
            try
            {
                if (_carrito.ItemsCarrito.Count > 0)
                {
                    var resultado = Util.EliminaCuponesSplachScreen(editedCoupon);
                    _carrito.ResponseData = resultado;
                    // Empties the current list object before the field is pointed at the list
                    // rebuilt from the new response. Anything holding the old reference then sees
                    // it empty rather than stale.
                    _carrito.ItemsCarrito.Clear();
                    _carrito.IdCarrito = resultado.id_carrito;
                    _carrito.LocalCarrito = resultado.localcarrito;
                    _carrito.SwitchMenu = false;
                    _carrito.ItemsCarrito = Util.ListProduct(null, _carrito.ResponseData);
                    _carrito.FlagAddCarritoCoupon = true;
                }
                else
                {
                    _carrito.ResponseData = new CarritoResponse();
                }
            }
            catch (Exception ex)
            {
                ex.Data["Class"] = "PopUpRegister";
                ex.Data["Method"] = "AddCouponCode";

                App.ErrorSender.SendErrorMessage(ex);
            }
        }

        /// <summary>
        /// Runs cart validation only when the response carries a positive cart id. A cart id of 0
        /// or less shows the no-cart-selected alert instead.
        /// </summary>
        public async void GetValidateCarrito()
        {
            try
            {
                if (_carrito.ResponseData.id_carrito > 0)
                {
                    await ValidateCarrito();
                }
                else
                {
                    await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.MessageCarNoSelecion, Resx.AppResources.Accept);
                }
            }
            catch (Exception ex)
            {
                ex.Data["Class"] = "PopUpPromotions";
                ex.Data["Method"] = "GetValidateCarrito";

                App.ErrorSender.SendErrorMessage(ex);
            }
        }

        /// <summary>
        /// Asks the server which products, combos and promotions are no longer valid for this cart,
        /// and removes them locally with Util.EliminaProductosCarrito. On an expired token it
        /// refreshes and calls itself again after each successful refresh. If the refresh fails it
        /// returns with the cart unchanged.
        /// </summary>
        public async Task ValidateCarrito()
        {
            var _urlApiRest = _catalogueSingle.GetUrlApiRest();

            var url = $"{_urlApiRest}api/mobil/carrito/validaciontotalcarrito/{_carrito.ResponseData.id_carrito}";
            var services = new ValidateCuponResponses();
            var response = await services.GetServicesDeliveryValidates(url, _tokenSingleton.Token);

            if (Util.ExpiredToken(response))
            {
                var result = await _userVelnobexSpring.GetNewToken(true);

                if (result)
                {
                    await ValidateCarrito();
                }

                return;
            }

            // Only a response whose three deleted lists are all present goes on to change the
            // cart. If any one of them is null, the cart stays as it was.
            if (response != null && (response.deletedproducts == null || response.deletedcombos == null || response.deletedpromotions == null))
            {
                return;
            }

            CarritoResponse resultado = Util.EliminaProductosCarrito(response.promotions, response.deletedproducts, response.deletedcombos, response.deletedpromotions, _carrito.ResponseData);

            _carrito.ResponseData = resultado;
            _carrito.ItemsCarrito.Clear();
            _carrito.IdCarrito = resultado.id_carrito;
            _carrito.LocalCarrito = resultado.localcarrito;
            _carrito.SwitchMenu = false;
            _carrito.ItemsCarrito = Util.ListProduct(null, _carrito.ResponseData);
        }

        /// <summary>
        /// Adds one unit of a product. The page's HeightRequest becomes the item height, and the
        /// entry is marked as not added and not an offer. Util.GetAddCarrito merges the one-item
        /// list into the current response, and the item list is then rebuilt from the result. The
        /// item appended just before is therefore replaced by the rebuilt list.
        /// </summary>
        public void AddProductsPosCarrito(SchemaProductDetail product)
        {
            List<ProductSelectModel> listproduct = new List<ProductSelectModel>();

            ProductSelectModel producto = new ProductSelectModel();

            producto.IdLocal = _carrito.ResponseData.id_carrito;
            producto.product = product;
            producto.nameproduct = product.nombre;
            producto.quantity = 1;
            producto.Height = HeightRequest;
            producto.OpenPopupFromHome = false;
            producto.IsAdded = false;
            producto.HasOffer = false;

            listproduct.Add(producto);

            _carrito.ItemsCarrito.Add(producto);

            var resultado = Util.GetAddCarrito(listproduct, _carrito.ResponseData, "");

            _carrito.ResponseData = resultado;
            _carrito.ItemsCarrito.Clear();
            _carrito.IdCarrito = resultado.id_carrito;
            _carrito.LocalCarrito = resultado.localcarrito;
            _carrito.SwitchMenu = false;
            _carrito.ItemsCarrito = Util.ListProduct(null, _carrito.ResponseData);
            _carrito.FlagAddCarritoCoupon = true;
        }

        /// <summary>
        /// Adds a combo. The new item is appended first because Util.AddComboCarrito takes the
        /// whole ItemsCarrito list, new combo included, to build the updated response.
        /// </summary>
        public void AddCombosCarrito(SchemaComboDetail combo)
        {
            var item = Util.CreateComboToCarrito(combo);
            _carrito.ItemsCarrito.Add(item);

            var resultado = Util.AddComboCarrito(_carrito.ItemsCarrito, _carrito.ResponseData);

            _carrito.ResponseData = resultado;
            _carrito.ItemsCarrito.Clear();
            _carrito.IdCarrito = resultado.id_carrito;
            _carrito.LocalCarrito = resultado.localcarrito;
            _carrito.SwitchMenu = false;
            _carrito.ItemsCarrito = Util.ListProduct(null, _carrito.ResponseData);
        }

        /// <summary>
        /// Loads the catalogue entry whose node_type is "baseball_root_collectable_item" and marks
        /// it as the selected menu with search turned off. It fetches that menu from the API and
        /// hands the result to the singleton, then shows the offers. The busy indicator is switched
        /// off in finally on every exit path.
        /// </summary>
        public async void RequestPromotionsCatalogue()
        {
            try
            {
                Busy(true);

                var menu = _catalogueSingle.ListCataloguesV2.Find(member => member.node_type.Equals("baseball_root_collectable_item"));
                if (menu != null)
                {
                    _catalogueSingle.CatalogueMenuSelected = menu;
                    _catalogueSingle.OnSearch = false;

                    var url = $"{_catalogueSingle.GetUrlApiRest()}api/mobil/{_catalogueSingle.IdServicemenu}/{_catalogueSingle.Name}";
                    var service = new ServicesCatalogueV2();
                    var responseCatalogue = await service.GetServices(url, _tokenSingleton.Token);

                    // On an expired token the method refreshes it and, if that works, starts
                    // itself again without awaiting. This call then stops.
                    if (Util.ExpiredToken(responseCatalogue))
                    {
                        var result = await _userVelnobexSpring.GetNewToken(true);

                        if (result)
                        {
                            RequestPromotionsCatalogue();
                        }
                        Busy(false);
                        return;
                    }

                    // The response gets Id 1 before it is handed to ResponseCatalogueV2SignalR.
                    responseCatalogue.Id = 1;
                    _catalogueSingle.ResponseCatalogueV2SignalR(responseCatalogue);

                    GetListOffers();
                }
                else
                {
                    await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.CatalogueNoExist, Resx.AppResources.Accept);
                }
            }
            catch (NotInternetException ex)
            {
                await DisplayAlert(Resx.AppResources.Sorry, ex.Message, Resx.AppResources.Accept);
                InternetView(false);
            }
            catch (UpdateAppException ex)
            {
                await DisplayAlert(Resx.AppResources.Sorry, ex.Message, Resx.AppResources.Accept);
            }
            catch (CatalogueNullException ex)
            {
                await DisplayAlert(Resx.AppResources.Sorry, ex.Message, Resx.AppResources.Accept);
            }
            catch (Exception ex)
            {
                ex.Data["Class"] = "RequestCatalogueV2";
                ex.Data["Method"] = "RequestCatalogueV2";

                await App.ErrorSender?.SendErrorMessage(ex);
            }
            finally
            {
                Busy(false);
            }
        }



        /// <summary>
        /// The global busy message is sent only while OffersPopUp.IsOpenPopUp is false, so this
        /// page cannot toggle the indicator while that popup is open.
        /// </summary>
        public void Busy(bool IsBusy)
        {
            if(!OffersPopUp.IsOpenPopUp)
            {
                MessagingCenter.Send(this, Constants.MessageEvents.Global.Busy, IsBusy);
            }
        }


        /// <summary>
        /// Shows either the main content or the no-connection view, never both.
        /// </summary>
        private void InternetView(bool hasInternet)
        {
            if (hasInternet)
            {
                stackMain.IsVisible = true;
                stackNoInternet.IsVisible = false;
            }
            else
            {
                stackMain.IsVisible = false;
                stackNoInternet.IsVisible = true;
            }
        }

        /// <summary>
        /// Chooses which local's offers to show. For the national catalogue, a user with a local
        /// outside the USA uses the catalogue's IdLocal. A USA user with a local gets the empty
        /// view. Anyone else is matched by DefaultPosId against catalogue titles, ignoring case and
        /// surrounding spaces. Any other catalogue is matched by category name on a background
        /// task.
        /// </summary>
        public void GetListOffers()
        {
            stackNoInternet.IsVisible = false;

            // The token values are compared as strings: "false"/"true" for IsUsa, and
            // true.ToString() ("True") for HasLocal.
            var isUsa = _tokenSingleton.GetTokenResponse("IsUsa");

            if (_catalogueSingle.Name == Constants.GlobalsTextcs.NationalName)
            {
                if (_tokenSingleton.GetTokenResponse("HasLocal") == true.ToString() &&
                    isUsa == "false")
                {
                    var combosGenerales = SqliteOffers.GetOffersCombos(_catalogueSingle.IdLocal);
                    var promoGenerales = SqliteOffers.GetOffersPromotions(_catalogueSingle.IdLocal);
                    var cuponesGenerales = SqliteOffers.GetOffersCoupons(_catalogueSingle.IdLocal);

                    // The empty view appears only when all three lists exist and are empty. For
                    // example, 0 combos, 2 promotions and 0 coupons go to LoadDataView, and so
                    // does a null list.
                    if ((combosGenerales != null && combosGenerales.Count == 0) &&
                        (promoGenerales != null && promoGenerales.Count == 0) &&
                        (cuponesGenerales != null && cuponesGenerales.Count == 0))
                    {
                        stackMain.IsVisible = false;
                        stackNoInternet.IsVisible = true;
                    }
                    else
                    {
                        // Fills each offer's ProductDetail before display. Combos without a
                        // Product get an empty SchemaProduct. Promotions flagged IsOffer use their
                        // Product as is, and the rest go through Util.BindCombos.
                        if (combosGenerales != null)
                            combosGenerales.For(combo => combo.ProductDetail = combo.Product != null ? Util.BindCombos(combo.Product) : new SchemaProduct());
                        if (promoGenerales != null)
                            promoGenerales.For(promotion => promotion.ProductDetail = promotion.IsOffer == true ? promotion.Product : Util.BindCombos(promotion.Product));

                        LoadDataView(promoGenerales, combosGenerales, cuponesGenerales);
                    }
                }
                else
                {
                    if (_tokenSingleton.GetTokenResponse("HasLocal") == true.ToString() && isUsa == "true")
                    {
                        stackMain.IsVisible = false;
                        stackNoInternet.IsVisible = true;
                    }
                    else
                    {
                        var namelocal = _tokenSingleton.GetTokenResponse("DefaultPosId");
                        var generales = _catalogueSingle.ListCataloguesV2.Find(member => member.title.Trim().ToLower().Equals(namelocal.Trim().ToLower()));

                        if (generales != null)
                        {
                            int idlocal;
                            // USA users always take the LocalID token value. Other users take the
                            // matched catalogue's field_id_mobilespring, and fall back to LocalID
                            // only when that field is 0.
                            if (isUsa == "true")
                            {
                                idlocal = Convert.ToInt32(_tokenSingleton.GetTokenResponse(Constants.UserPrefrerences.LocalID));
                            }
                            else
                            {
                                idlocal = generales.field_id_mobilespring == 0 ? Convert.ToInt32(_tokenSingleton.GetTokenResponse(Constants.UserPrefrerences.LocalID)) : generales.field_id_mobilespring;
                            }

                            var combosGenerales = SqliteOffers.GetOffersCombos(idlocal);
                            var promoGenerales = SqliteOffers.GetOffersPromotions(idlocal);
                            var cuponesGenerales = SqliteOffers.GetOffersCoupons(idlocal);

                            if ((combosGenerales != null && combosGenerales.Count == 0) &&
                                (promoGenerales != null && promoGenerales.Count == 0) &&
                                (cuponesGenerales != null && cuponesGenerales.Count == 0))
                            {
                                stackMain.IsVisible = false;
                                stackNoInternet.IsVisible = true;
                            }
                            else
                            {
                                if (combosGenerales != null)
                                    combosGenerales.For(combo => combo.ProductDetail = combo.Product != null ? Util.BindCombos(combo.Product) : new SchemaProduct());
                                if (promoGenerales != null)
                                    promoGenerales.For(promotion => promotion.ProductDetail = promotion.IsOffer == true ? promotion.Product : Util.BindCombos(promotion.Product));

                                LoadDataView(promoGenerales, combosGenerales, cuponesGenerales);
                            }
                        }
                        else
                        {
                            stackMain.IsVisible = false;
                            stackNoInternet.IsVisible = true;
                        }
                    }
                }
            }
            else
            {
                // This branch runs off the UI thread, so every change to a view below is posted
                // back with Device.BeginInvokeOnMainThread.
                Task.Run(() =>
                {
                    // Picks the first category whose lower-cased c_name contains the lower-cased
                    // catalogue name. For example, a catalogue named "Norte" matches a category
                    // named "Zona Norte".
                    var category = _listCategories.GetCategory().FirstOrDefault(member => member.c_name.ToLower().Contains(_catalogueSingle.Name.ToLower()));

                    var combosOffer = SqliteOffers.GetOffersCombos(category.field_local_id);
                    var promoOffer = SqliteOffers.GetOffersPromotions(category.field_local_id);
                    var cuponesOffer = SqliteOffers.GetOffersCoupons(category.field_local_id);

                    if ((combosOffer != null && combosOffer.Count == 0) &&
                         (promoOffer != null && promoOffer.Count == 0) &&
                         (cuponesOffer != null && cuponesOffer.Count == 0))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            stackMain.IsVisible = false;
                            stackNoInternet.IsVisible = true;
                        });
                    }
                    else
                    {
                        if (combosOffer != null)
                            combosOffer.For(combo => combo.ProductDetail = combo.Product != null ? Util.BindCombos(combo.Product) : new SchemaProduct());
                        if (promoOffer != null)
                            promoOffer.For(promotion => promotion.ProductDetail = promotion.IsOffer == true ? promotion.Product : Util.BindCombos(promotion.Product));

                        Device.BeginInvokeOnMainThread(() => { LoadDataView(promoOffer, combosOffer, cuponesOffer); });
                    }
                });
            }
        }
        /// <summary>
        /// Last measured item height, truncated to int (180.7 is stored as 180). Both lists share
        /// it, and every new item template starts from it.
        /// </summary>
        private int lastHeightCall = 0;

        /// <summary>
        /// Shows the combos area when either combos or promotions exist, and shows the coupon-code
        /// row only when coupons exist. Both containers are then cleared and given new
        /// CollectionViews, which drops any earlier list, including the ones bound in
        /// InitializeComponent. Every item template subscribes to Temp_SizeChanged so that measured
        /// heights flow back into the layout.
        /// </summary>
        private void LoadDataView(List<SchemaProduct> promoOffer, List<SchemaCombo> combosOffer, List<SchemaCuponWallet> cuponesOffer)
        {
            var promoVisible = promoOffer != null && promoOffer.Count > 0;
            var combosVisible = combosOffer != null && combosOffer.Count > 0;
            var cuponesVisible = cuponesOffer != null && cuponesOffer.Count > 0;
            
            if (promoVisible || combosVisible)
            {
                stackMain.IsVisible = true;
                scrollCombos.IsVisible = true;
                lblCombos.IsVisible = true;
                // With offers present, the discounts tab aligns to the start and is kept at least
                // 220 wide. Without offers it is centred instead.
                stackDescuentos.HorizontalOptions = LayoutOptions.Start;
                stackDescuentos.MinimumWidthRequest = 220;
                scrollDescuentos.MinimumWidthRequest = 220;
            }
            else
            {
                scrollCombos.IsVisible = false;
                lblCombos.IsVisible = false;
                stackDescuentos.HorizontalOptions = LayoutOptions.Center;
            }

            if (cuponesVisible) gridCodeVal.IsVisible = true;
            else gridCodeVal.IsVisible = false;

            scrollCombos.Children.Clear();
            scrollDescuentos.Children.Clear();
            
            scrollCombos.Children.Add(new CollectionView
            {
                ItemsSource = combosOffer,
                SelectionMode = SelectionMode.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(() => 
                {
                    var temp = Util.BindItemTemplate(new ProductItemTemplate { BindingContext = BindableObjectHelper.CreateKeyValuePairs("ProductOrComboOffer", this) });
                    temp.SetValue(Util.HeightForItemTemplatePropertyKey, lastHeightCall);
                    temp.SizeChanged += Temp_SizeChanged;
                    
                    // Each time a combos item template is created while FlagLocal is false, a
                    // DoNotOpenPage message is sent.
                    if (_carrito.FlagLocal == false)
                    {
                        MessagingCenter.Send(this, Constants.MessageEvents.Scan.DoNotOpenPage);
                    }

                    return temp;
                })
            });
            scrollDescuentos.Children.Add(new CollectionView
            {
                ItemsSource = promoOffer,
                SelectionMode = SelectionMode.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(() => 
                {
                    var temp = Util.BindItemTemplate(new ProductItemTemplate { BindingContext = BindableObjectHelper.CreateKeyValuePairs("ProductOrComboOffer", this) });
                    temp.SetValue(Util.HeightForItemTemplatePropertyKey, lastHeightCall);
                    temp.SizeChanged += Temp_SizeChanged;

                    return temp;
                })
            });
        }

        /// <summary>
        /// Resizes a list once one of its items has been measured. It walks up from the item
        /// through its ContentView, StackLayout and CollectionView to an outer StackLayout, and
        /// stops if any link is missing. It also stops if the height equals the last one stored.
        /// The new height then sets the list height, the container width and the grid spacing, and
        /// it is written into each item's CariteriProducto.dimensionhvalor.
        /// </summary>
        private void Temp_SizeChanged(object sender, EventArgs e)
        {
            if (!(sender is View view))
                return;

            if (view.Parent == null || !(view.Parent is ContentView contentView) || contentView.Parent == null)
                return;

            var vLayout = contentView.Parent as StackLayout;
            var lst = vLayout.Parent as CollectionView;
            var hLayout = lst.Parent as StackLayout;

            if (hLayout == null)
                return;

            if (lastHeightCall == contentView.Height)
                return;

            lastHeightCall = (int)contentView.Height;

            // Finds the sibling section that holds this same list, meaning a StackLayout whose
            // second child is a CollectionView with the same ItemsSource. Its first child must be
            // a Label, whose height feeds the template size calculation.
            var lstdes = hLayout.Children.FirstOrDefault(_ => _ is StackLayout s && s.Children.Count > 1 && s.Children[1] is CollectionView c && c.ItemsSource == lst.ItemsSource) as StackLayout;
            var lblDes = lstdes?.Children[0] as Label;
            if (lblDes == null)
                return;
            var baseViewInfo = Util.ObtenerNombreImagenBaseView(hLayout);
            var sizeTemplate = Util.GetHorizontalLayoutTemplateSizeByView(baseViewInfo, lblDes.Height);
            var defaultHeightSettings = Util.GetDefaultHorizontalItemTemplateSettings(baseViewInfo);
            var height = Util.HorizontalCollectionViewItemHeigh(baseViewInfo, lastHeightCall);
            
            // Without a size template for this view, the list keeps its current height, width and
            // item layout. Item heights are still updated below.
            if (sizeTemplate != null)
            {
                lst.HeightRequest = sizeTemplate.ContainerHeight;
                // The container width is the default item width plus a fixed 45.
                hLayout.WidthRequest = defaultHeightSettings.WidthSetting + 45;
                lst.ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Horizontal)
                {
                    ItemSpacing = defaultHeightSettings.ItemSpacingSetting,
                    HorizontalItemSpacing = defaultHeightSettings.HorizontalItemSpacingSetting,
                    VerticalItemSpacing = defaultHeightSettings.VerticalItemSpacingSetting,
                };
            }

            if(lst == null || lst.ItemsSource == null)
            {
                return;
            }

            foreach(var item in lst.ItemsSource)
            {
                if(item is SchemaProduct product)
                {
                    product.ProductDetail.CariteriProducto.dimensionhvalor = (int)height;
                }

                if(item is SchemaCombo combo)
                {
                    combo.ProductDetail.CariteriProducto.dimensionhvalor = (int)height;
                }
            }
        }

        /// <summary>
        /// Returns the iOS value on iOS and the Android value on Android. Any other platform gets a
        /// zero thickness.
        /// </summary>
        private static Thickness OnPlatformThickness(Thickness iOS, Thickness android)
        {
            if (Device.RuntimePlatform == Device.iOS)
                return iOS;

            if (Device.RuntimePlatform == Device.Android)
                return android;

            return new Thickness(0);
        }

        /// <summary>
        /// Builds the whole page in code. There is a no-connection view with a retry button, which
        /// is placed in row 0 with a negative top margin so it overlaps the image. The main grid
        /// holds the header with back icon, title, Combos/Descuentos tabs and the hidden
        /// coupon-code row, then the combos list and the hidden discounts list, then the cart
        /// button. The tab commands bind to this page through the Promotions field, which must be
        /// set first. The Combos and Cupones bindings resolve against the page's BindingContext
        /// until LoadDataView replaces these lists.
        /// </summary>
        private void InitializeComponent()
        {
            Promotions = this;

            Padding = OnPlatformThickness(new Thickness(0, 0, 0, 0), new Thickness(0, -40, 0, 0));
            Effects.Add(new PaddingEffects());

            var swipeGesture = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            swipeGesture.Swiped += SwipeGestureRecognizer_Swiped;

            var rootLayout = new StackLayout
            {
                Padding = OnPlatformThickness(new Thickness(0, 15, 0, 0), new Thickness(0, 12, 0, 0))
            };
            rootLayout.GestureRecognizers.Add(swipeGesture);

            var noInternetGrid = new Grid();
            noInternetGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            noInternetGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            noInternetGrid.Children.Add(new Image { Source = "SIN_CONEXION.png" });

            btnTryConnection = new Button
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, -70, 0, 0),
                Text = "Volver a intentar",
                TextColor = Color.Black,
                BackgroundColor = (Color)Application.Current.Resources["BackgroundGrayVelnobex"],
                BorderColor = Color.Black,
                BorderWidth = 2,
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                CornerRadius = 15,
                Padding = new Thickness(1)
            };
            Grid.SetRow(btnTryConnection, 0);
            btnTryConnection.Clicked += btnTryConnection_Clicked;
            noInternetGrid.Children.Add(btnTryConnection);

            stackNoInternet = new ScrollView
            {
                IsVisible = false,
                Content = noInternetGrid
            };
            rootLayout.Children.Add(stackNoInternet);

            stackMain = new Grid
            {
                RowSpacing = 10,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            stackMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            stackMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            stackMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var headerLayout = new StackLayout
            {
                Margin = OnPlatformThickness(new Thickness(20, 20, 20, 0), new Thickness(20, 40, 20, 0))
            };

            var backTap = new TapGestureRecognizer();
            backTap.Tapped += TapGestureRecognizer_Tapped;
            var backLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(-15, 0, 0, 0),
                Padding = new Thickness(10)
            };
            backLayout.GestureRecognizers.Add(backTap);

            var backIconTap = new TapGestureRecognizer();
            backIconTap.Tapped += TapGestureRecognizer_Tapped;
            var backIcon = new SvgCachedImage
            {
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Velnobex.Svg.svg_leff.svg"),
                HeightRequest = 15,
                WidthRequest = 15,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            backIcon.GestureRecognizers.Add(backIconTap);
            backLayout.Children.Add(backIcon);
            headerLayout.Children.Add(backLayout);

            var titleLabel = new Label
            {
                Text = "Promociones",
                TextColor = (Color)Application.Current.Resources["NavyBlueVelnobex"],
                FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                Style = (Style)Application.Current.Resources["Label-Palanquin-Bold"]
            };
            headerLayout.Children.Add(titleLabel);

            var tabsGrid = new Grid();
            tabsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            tabsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            stackCombos = new StackLayout
            {
                BackgroundColor = (Color)Application.Current.Resources["GreenVelnobex"]
            };
            stackCombos.SetValue(XamEffects.TouchEffect.ColorProperty, Color.White);
            stackCombos.SetBinding(XamEffects.Commands.TapProperty, new Binding("CombosCommand", source: Promotions));

            lblCombos = new Label
            {
                Text = "Combos",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.White,
                Style = (Style)Application.Current.Resources["Label-Palanquin-Bold"],
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            stackCombos.Children.Add(lblCombos);
            tabsGrid.Children.Add(stackCombos);

            stackDescuentos = new StackLayout();
            Grid.SetColumn(stackDescuentos, 1);
            stackDescuentos.SetValue(XamEffects.TouchEffect.ColorProperty, Color.White);
            stackDescuentos.SetBinding(XamEffects.Commands.TapProperty, new Binding("DescuentosCommand", source: Promotions));

            lblDescuentos = new Label
            {
                Text = "Descuentos",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = (Style)Application.Current.Resources["Label-Palanquin-Bold"],
                TextColor = Color.Black
            };
            stackDescuentos.Children.Add(lblDescuentos);
            tabsGrid.Children.Add(stackDescuentos);

            var tabsFrame = new Frame
            {
                CornerRadius = 20,
                Padding = new Thickness(-1),
                HeightRequest = 40,
                HasShadow = false,
                BorderColor = (Color)Application.Current.Resources["GreenVelnobex"],
                IsClippedToBounds = true,
                Margin = OnPlatformThickness(new Thickness(20, 20, 20, 0), new Thickness(20, 0, 20, 0)),
                Content = tabsGrid
            };
            headerLayout.Children.Add(tabsFrame);

            gridCodeVal = new Grid
            {
                ColumnSpacing = 10,
                IsVisible = false,
                Margin = new Thickness(0, 16, 0, 0)
            };
            gridCodeVal.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(190) });
            gridCodeVal.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gridCodeVal.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            gridCodeVal.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            entryCodeCupon = new EnhancedEntry
            {
                Placeholder = "Escribe tu código",
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Entry)),
                CornerRadius = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 40
            };
            entryCodeCupon.SetValue(EnhancedEntry.BackgroundColorProperty, Color.FromRgb(244, 244, 244));
            gridCodeVal.Children.Add(entryCodeCupon);

            BtnValidar = new Button
            {
                Text = "Validar",
                TextTransform = TextTransform.None,
                BackgroundColor = (Color)Application.Current.Resources["GreenVelnobex"],
                CornerRadius = 10,
                HeightRequest = 15,
                Padding = new Thickness(2),
                TextColor = Color.White,
                Style = (Style)Application.Current.Resources["Button-Palanquin-Bold"]
            };
            Grid.SetColumn(BtnValidar, 1);
            BtnValidar.Clicked += BtnValidar_Clicked;
            gridCodeVal.Children.Add(BtnValidar);

            headerLayout.Children.Add(gridCodeVal);
            stackMain.Children.Add(headerLayout);

            var combosList = new ListView
            {
                SelectionMode = ListViewSelectionMode.None,
                HasUnevenRows = true,
                Margin = new Thickness(0),
                SeparatorVisibility = SeparatorVisibility.None
            };
            combosList.SetBinding(ListView.ItemsSourceProperty, "Combos");

            scrollCombos = new StackLayout
            {
                IsVisible = true,
                Margin = new Thickness(0, 0, 0, 0)
            };
            Grid.SetRow(scrollCombos, 1);
            scrollCombos.Children.Add(combosList);
            stackMain.Children.Add(scrollCombos);

            var cuponesList = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            cuponesList.SetBinding(CollectionView.ItemsSourceProperty, "Cupones");

            scrollDescuentos = new StackLayout
            {
                IsVisible = false,
                Margin = new Thickness(0, 0, 0, 10),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(scrollDescuentos, 1);
            scrollDescuentos.Children.Add(cuponesList);
            stackMain.Children.Add(scrollDescuentos);

            var carritoButton = new CarritoButton();
            Grid.SetRow(carritoButton, 2);
            stackMain.Children.Add(carritoButton);

            rootLayout.Children.Add(stackMain);

            Content = new Frame
            {
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = rootLayout
            };
        }
    }
}
