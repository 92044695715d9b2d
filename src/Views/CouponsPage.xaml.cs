/*
 * Lets the user type or scan a coupon code, redeem it through InformacionController.RedeemCupon,
 * and add the resulting combo or discount to a locally stored cart before opening ShoppingCarV2.
 * The camera view _scanView and the icon swap visibility, and a missing network swaps stackMain
 * for stackNoInternet. IsScanning lets a scan result fill entryCode once; GetPromo clears it after
 * a redeem attempt, so the next scan is accepted. IsFlashOn records the flashlight state so
 * OnDisappearing can switch the light off.
 */
using Lottie.Forms;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Velnobex.Clases;
using Velnobex.DAO;
using Velnobex.Models;
using Velnobex.Views.Popups;
using ZXing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Velnobex.Controller;
using LeoJHarris.FormsPlugin.Abstractions;
using System.CodeDom.Compiler;
using ZXing.Net.Mobile.Forms;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;

namespace Velnobex.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CouponsPage : PopupPage {
        /// <summary>
        /// Read by OnDisappearing to decide whether the light must be switched off when the page
        /// leaves.
        /// </summary>
        private bool IsFlashOn = false;
        /// <summary>
        /// Built once in the constructor and given the scale animation below.
        /// </summary>
        HistoricalPromotionsPage histoyPage;
        /// <summary>
        /// Set true by the first scan result so later frames do not overwrite entryCode; GetPromo
        /// resets it on success, failure and exception.
        /// </summary>
        private bool IsScanning;

        public CouponsPage() {
            InitializeComponent();

            histoyPage = new HistoricalPromotionsPage();

            // Enters and leaves from the bottom, scaling by 1.2 over 1000 ms with spring easing,
            // without animating the background.
            var scaleAnimation = new ScaleAnimation {
                PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
                PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
                ScaleIn = 1.2,
                ScaleOut = 1.2,
                DurationIn = 1000,
                DurationOut = 1000,
                EasingIn = Easing.SpringIn,
                EasingOut = Easing.SpringOut,
                HasBackgroundAnimation = false
            };

            histoyPage.Animation = scaleAnimation;
        }

        private void FlashLight_Tapped(object sender, EventArgs e) {
            var img = sender as Image;
            FlashLight(img);
        }

        /// <summary>
        /// The flag flips before the await, and the icon changes only after it completes. If the
        /// platform lacks a flashlight or permission is denied, the exception is swallowed and the
        /// icon keeps its previous image.
        /// </summary>
        private async void FlashLight(Image img) {
            try {
                if (IsFlashOn) {
                    IsFlashOn = false;
                    await Flashlight.TurnOffAsync();
                    img.Source = "ic_light_off";
                } else {
                    IsFlashOn = true;
                    await Flashlight.TurnOnAsync();
                    img.Source = "ic_light_on";
                }
            } catch (FeatureNotSupportedException) {
            } catch (PermissionException) {
            } catch (Exception) {
            }
        }

        /// <summary>
        /// The turn-off call is not awaited. Scanning is stopped here and turned back on in
        /// OnAppearing, so the camera runs only while the page is shown.
        /// </summary>
        protected override void OnDisappearing() {
            if (IsFlashOn) {
                Flashlight.TurnOffAsync();
            }
            _scanView.IsScanning = false;
            base.OnDisappearing();
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e) {
            ExitOrDesactivate();
        }

        /// <summary>
        /// Closing happens in two steps: if the scanner is open, the first call only hides it and
        /// shows the icon again, and a second call removes the popup.
        /// </summary>
        private async void ExitOrDesactivate() {
            if (_scanView.IsVisible == true) {
                icon.IsVisible = true;
                _scanView.IsVisible = false;
            } else {
                await PopupNavigation.Instance.RemovePageAsync(this, true);
            }
        }

        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e) {
        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e) {

            // The scanner opens only with network access, since a scanned code must be redeemed
            // online.
            if (Connectivity.NetworkAccess == NetworkAccess.None) {
                stackMain.IsVisible = false;
                stackNoInternet.IsVisible = true;
            } else {
                icon.IsVisible = false;
                _scanView.IsVisible = true;
            }
        }

        private void _scanView_OnScanResult(Result result) {
            // The scan callback may arrive off the UI thread, so the flag check and the entry
            // update run on the main thread.
            Device.BeginInvokeOnMainThread(() => {
                if (IsScanning == false) {
                    IsScanning = true;
                    Vibration.Vibrate(TimeSpan.FromMilliseconds(100));
                    // The scanned text only fills the entry; redeeming still waits for the
                    // activate button.
                    entryCode.Text = result.Text;
                }
            });
        }

        protected override void OnAppearing() {
            _scanView.IsScanning = true;
            base.OnAppearing();
        }

        private async void ActivateCode_Clicked(object sender, EventArgs e) {

            if (Connectivity.NetworkAccess == NetworkAccess.None) {
                stackMain.IsVisible = false;
                stackNoInternet.IsVisible = true;
                return;
            }

            // An empty entry shows an error alert instead of calling the server; otherwise the
            // trimmed text goes to GetPromo.
            if (string.IsNullOrEmpty(entryCode.Text)) {
                var page = new AlertDialog("Ingrese un código válido", Popups.Type.Error);
                await PopupNavigation.Instance.PushAsync(page);
                return;
            }
            GetPromo(entryCode.Text.Trim());
        }

        async void GetPromo(String code) {
            // The loader is pushed before the request and removed at the end on every path,
            // because the catch does not rethrow.
            var loader = Methods.Loader();
            try {
                await PopupNavigation.Instance.PushAsync(loader);
                Transaction<Object> transaction = await InformacionController.RedeemCupon(code);
                if (transaction.IsSuccess()) {
                    // The outer Result holds another Transaction. Round-tripping it through JSON
                    // turns the untyped object into Transaction<Object>. A null inner Result means
                    // the coupon was refused, and its Log is shown.
                    Transaction<Object> transaction1 = JsonConvert.DeserializeObject<Transaction<Object>>(JsonConvert.SerializeObject(transaction.Result));
                    if (transaction1.Result == null) {
                        await PopupNavigation.Instance.PushAsync(new AlertDialog(transaction1.Log, Popups.Type.Error));
                    } else {
                        // TipoPromo 2 is handled as a combo and 1 as a discount; any other value
                        // shows nothing and only closes the loader. Each branch again round-trips
                        // Result through JSON to get the typed model and rejects an empty
                        // Productos list.
                        switch (transaction1.TipoPromo) {
                            case 2:
                                Combo combo = JsonConvert.DeserializeObject<Combo>(JsonConvert.SerializeObject(transaction1.Result));
                                if (combo.Productos.Count > 0) {
                                    AddProducts(combo);
                                } else {
                                    await PopupNavigation.Instance.PushAsync(new AlertDialog("El combo no contiene productos", Popups.Type.Error));
                                }
                                break;

                            case 1:
                                Descuento descuento = JsonConvert.DeserializeObject<Descuento>(JsonConvert.SerializeObject(transaction1.Result));
                                if (descuento.Productos.Count > 0) {
                                    AddDescuento(descuento);
                                } else {
                                    await PopupNavigation.Instance.PushAsync(new AlertDialog("El descuento no contiene productos", Popups.Type.Error));
                                }
                                break;

                            default:
                                break;
                        }
                    }
                } else {
                    await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema con el servidor", Popups.Type.Error));
                }
                IsScanning = false;
            } catch (Exception e) {
                IsScanning = false;
                await PopupNavigation.Instance.PushAsync(new AlertDialog("Ocurrió un problema con el servidor", Popups.Type.Error));
            }
            await PopupNavigation.Instance.RemovePageAsync(loader);
        }

        /// <summary>
        /// Looks up the cart entry by the promotion ID. A new promotion is inserted. An existing
        /// one gets Cantidad raised by one unless stock is set and already reached. For example,
        /// with stock 3 and Cantidad 3 an alert is shown and the page stays open; with Cantidad 2
        /// the entry is updated to 3. Afterwards this popup is removed and the cart page opens.
        /// </summary>
        async Task AddDescuento(Descuento descuento) {
            DescuentoShoppingCar descuentoShoppingCar = DescuentoShoppingCarDAO.Instance.Collection.FindOne(x => x.ID == descuento.ID);

            if (descuentoShoppingCar == null) {
                DescuentoShoppingCarDAO.Instance.Collection.Insert(new DescuentoShoppingCar(descuento));
            } else {
                if (descuentoShoppingCar.stock != null && descuentoShoppingCar.Cantidad == descuentoShoppingCar.stock) {
                    PopupNavigation.Instance.PushAsync(new AlertDialog("Por el momento ya no hay más existencias de este producto en la tienda.", Popups.Type.Success));
                    return;
                }
                descuentoShoppingCar.Cantidad += 1;
                DescuentoShoppingCarDAO.Instance.Collection.Update(descuentoShoppingCar);
            }
            PopupNavigation.Instance.RemovePageAsync(this);
            await PopupNavigation.Instance.PushAsync(new ShoppingCarV2());
        }

        /// <summary>
        /// Same insert-or-increment rule as AddDescuento for combos, but PopAllAsync clears every
        /// popup, including the loader, before the cart opens.
        /// </summary>
        async void AddProducts(Combo combo) {

            ComboShoppingCar comboShoppingCar = ComboShoppingCarDAO.Instance.Collection.FindOne(x => x.ID == combo.ID);

            if (comboShoppingCar == null) {
                ComboShoppingCarDAO.Instance.Collection.Insert(new ComboShoppingCar(combo));
            } else {
                if (comboShoppingCar.stock != null && comboShoppingCar.Cantidad == comboShoppingCar.stock) {
                    PopupNavigation.Instance.PushAsync(new AlertDialog("Por el momento ya no hay más existencias de este producto en la tienda.", Popups.Type.Success));
                    return;
                }
                comboShoppingCar.Cantidad += 1;
                ComboShoppingCarDAO.Instance.Collection.Update(comboShoppingCar);
            }
            PopupNavigation.Instance.PopAllAsync();
            await PopupNavigation.Instance.PushAsync(new ShoppingCarV2());
        }

        protected override bool OnBackButtonPressed() {
            // The hardware back button goes through the same two-step close as the tap handler.
            ExitOrDesactivate();
            return !base.OnBackButtonPressed();
        }

        private void SwipeGestureRecognizer_Swiped_1(object sender, SwipedEventArgs e) {
            switch (e.Direction) {
                case SwipeDirection.Right:
                    // A right swipe closes the popup only on iOS; on other platforms it does
                    // nothing.
                    if(Device.RuntimePlatform == "iOS") {

                        PopupNavigation.Instance.RemovePageAsync(this);
                    }
                    break;
            }
        }

        private async void btnTryConnection_Clicked(object sender, EventArgs e) {
            // Retry restores the main panel once the network is back; otherwise it briefly shows
            // the loader and keeps the offline panel visible.
            if (Connectivity.NetworkAccess != NetworkAccess.None) {
                stackMain.IsVisible = true;
                stackNoInternet.IsVisible = false;
            } else {
                var loader = Methods.Loader();
                await PopupNavigation.Instance.PushAsync(loader);
                stackMain.IsVisible = false;
                stackNoInternet.IsVisible = true;
                PopupNavigation.Instance.RemovePageAsync(loader);
            }
        }
    }
}
