/*
 * Builds a bottom-sheet popup in code that lists the current customer's saved payment cards.
 * InitializeComponent assembles the panels and keeps the ones whose visibility changes later in
 * fields. When the page appears, OnAppearing checks connectivity and either shows the
 * no-connection panel with an error toast or calls ChecarTarjetas. ChecarTarjetas fetches the
 * cards through OpenPayService, stores them in CreditCards, and switches between the empty message
 * and the card list.
 */
using Lottie.Forms;
using Plugin.Media;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Velnobex.Helpers;
using Velnobex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentMethods : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// These are fields so that OnAppearing and ChecarTarjetas can toggle their visibility
        /// after construction.
        /// </summary>
        ScrollView stackNoInternet;
        Button btnTryConnection;
        StackLayout stackMain;
        StackLayout stackEmptyCards;
        StackLayout stackMain2;
        StackLayout stackCardList;
        ListView listCards;
        Label lblAddNewCard;


        /// <summary>
        /// Casts an application-wide resource; it throws if the key is absent or holds another
        /// type.
        /// </summary>
        static Color ResourceColor(string key)
        {
            return (Color)Application.Current.Resources[key];
        }

        static Style ResourceStyle(string key)
        {
            return (Style)Application.Current.Resources[key];
        }

        /// <summary>
        /// The retry button shares row 0 with the no-connection image, and its negative top margin
        /// pulls it up over the image; the list's ItemsSource binds to the name "CreditCards".
        /// </summary>
        void InitializeComponent()
        {
            CloseWhenBackgroundIsClicked = true;
            Padding = new Thickness(0, 40, 0, 0);
            Effects.Add(new Velnobex.Effects.PaddingEffects());

            var pancake = new Xamarin.Forms.PancakeView.PancakeView
            {
                CornerRadius = new CornerRadius(40, 40, 0, 0),
                HeightRequest = 80,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ResourceColor("BackgroundGrayVelnobex")
            };

            var stackRoot = new StackLayout { Padding = new Thickness(25, 0, 25, 0) };
            var swipeRight = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            swipeRight.Swiped += SwipeGestureRecognizer_Swiped_1;
            stackRoot.GestureRecognizers.Add(swipeRight);

            var stackHeader = new StackLayout();
            var swipeDown = new SwipeGestureRecognizer { Direction = SwipeDirection.Down };
            swipeDown.Swiped += SwipeGestureRecognizer_Swiped;
            stackHeader.GestureRecognizers.Add(swipeDown);
            stackHeader.Children.Add(new BoxView
            {
                BackgroundColor = ResourceColor("SkyBlueVelnobex"),
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 3,
                WidthRequest = 150,
                Margin = new Thickness(0, 10, 0, 0)
            });
            stackHeader.Children.Add(new Label
            {
                Text = "Métodos de pago",
                FontSize = 24,
                Margin = new Thickness(0, 25, 0, 0),
                TextColor = ResourceColor("NavyBlueVelnobex"),
                Style = ResourceStyle("Label-Palanquin-Bold")
            });
            stackHeader.Children.Add(new BoxView
            {
                BackgroundColor = Color.FromHex("#909090"),
                Opacity = 0.2,
                HeightRequest = 1
            });
            stackRoot.Children.Add(stackHeader);

            stackNoInternet = new ScrollView { IsVisible = false };
            var gridNoInternet = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            gridNoInternet.Children.Add(new Image { Source = "SIN_CONEXION.png" });
            btnTryConnection = new Button
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, -70, 0, 0),
                Text = "Volver a intentar",
                TextColor = Color.Black,
                BackgroundColor = ResourceColor("BackgroundGrayVelnobex"),
                BorderColor = Color.Black,
                BorderWidth = 2,
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                CornerRadius = 15,
                Padding = new Thickness(1)
            };
            Grid.SetRow(btnTryConnection, 0);
            btnTryConnection.Clicked += btnTryConnection_Clicked;
            gridNoInternet.Children.Add(btnTryConnection);
            stackNoInternet.Content = gridNoInternet;
            stackRoot.Children.Add(stackNoInternet);

            stackMain = new StackLayout { IsVisible = true };
            stackEmptyCards = new StackLayout { HeightRequest = 520 };
            stackEmptyCards.Children.Add(new Label
            {
                Text = "El pago con tarjeta estará",
                Margin = new Thickness(0, 150, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                Style = ResourceStyle("Label-Palanquin-Bold"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = ResourceColor("GrayOxfordVelnobex"),
                FontSize = 20,
                Opacity = 0.3
            });
            stackEmptyCards.Children.Add(new Label
            {
                Text = "disponible próximamente.",
                Margin = new Thickness(0, -14, 0, 0),
                Style = ResourceStyle("Label-Palanquin-Bold"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = ResourceColor("GrayOxfordVelnobex"),
                FontSize = 20,
                Opacity = 0.3
            });
            stackMain.Children.Add(stackEmptyCards);
            stackRoot.Children.Add(stackMain);

            stackMain2 = new StackLayout { IsVisible = false };
            var stackNoCards = new StackLayout { HeightRequest = 520 };
            stackNoCards.Children.Add(new Label
            {
                Text = "Aún no tienes tarjetas guardadas.",
                Margin = new Thickness(0, 150, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                Style = ResourceStyle("Label-Palanquin-Bold"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = ResourceColor("GrayOxfordVelnobex"),
                FontSize = 20,
                Opacity = 0.3
            });
            stackNoCards.Children.Add(new Label
            {
                Text = "Agrega una para verla aquí.",
                Margin = new Thickness(0, -14, 0, 0),
                Style = ResourceStyle("Label-Palanquin-Bold"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = ResourceColor("GrayOxfordVelnobex"),
                FontSize = 20,
                Opacity = 0.3
            });
            var btnAddCard = new Button
            {
                Text = "Agregar tarjeta",
                Style = ResourceStyle("Short-Button-Velnobex"),
                TextColor = Color.White,
                HeightRequest = 35,
                Padding = new Thickness(-1),
                CornerRadius = 20,
                Margin = new Thickness(0)
            };
            btnAddCard.Clicked += AddTap_Tapped;
            stackNoCards.Children.Add(btnAddCard);
            stackMain2.Children.Add(stackNoCards);

            stackCardList = new StackLayout { IsVisible = false };
            listCards = new ListView
            {
                HasUnevenRows = true,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                BackgroundColor = Color.Transparent,
                SeparatorVisibility = SeparatorVisibility.None
            };
            listCards.ItemSelected += listCards_ItemSelected;
            listCards.SetBinding(ListView.ItemsSourceProperty, new Binding("CreditCards", BindingMode.TwoWay));
            stackCardList.Children.Add(listCards);
            stackMain2.Children.Add(stackCardList);

            lblAddNewCard = new Label
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Agregar método de pago",
                TextColor = Color.FromHex("#9BB9D3"),
                Style = ResourceStyle("Label-Palanquin-Regular"),
                TextDecorations = TextDecorations.Underline,
                FontSize = 15,
                Margin = new Thickness(0, 0, 0, 50)
            };
            stackMain2.Children.Add(lblAddNewCard);
            stackRoot.Children.Add(stackMain2);

            pancake.Content = stackRoot;
            Content = pancake;
        }



        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Both panels come from the same network check, so their visibility is opposite for a
            // given state.
            stackNoInternet.IsVisible = Connectivity.NetworkAccess != NetworkAccess.Internet;
            stackMain.IsVisible = Connectivity.NetworkAccess == NetworkAccess.Internet;
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                technicalIssueMaintenance();

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                ChecarTarjetas();
            }
        }

        List<OpenPay.Entities.Card> cards;
        /// <summary>
        /// The setter raises PropertyChanged so the binding on "CreditCards" picks up each newly
        /// assigned list.
        /// </summary>
        public List<OpenPay.Entities.Card> CreditCards
        {
            get { return cards; }
            set { cards = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// It is async void, so its callers never await it and every exception has to be handled
        /// here. A null or empty result is replaced by a new empty list and shows the empty-cards
        /// message.
        /// </summary>
        async void ChecarTarjetas()
        {
            try
            {
                CreditCards = await OpenPayService.GetCards(App.CurrentCustomer.Id);

                if (CreditCards == null)
                {
                    CreditCards = new List<OpenPay.Entities.Card>();
                    stackEmptyCards.IsVisible = true;
                    stackCardList.IsVisible = false;
                }
                else
                {
                    if (CreditCards.Count <= 0)
                    {
                        CreditCards = new List<OpenPay.Entities.Card>();
                        stackEmptyCards.IsVisible = true;
                        stackCardList.IsVisible = false;
                    }
                    else
                    {
                        stackEmptyCards.IsVisible = false;
                        stackCardList.IsVisible = true;
                    }
                }
                
            }
            catch (System.Net.WebException webException)
            {
                WebException(webException);
            }
            catch (Newtonsoft.Json.JsonSerializationException serializationException)
            {
                technicalIssueMaintenance();
            }
            catch (Exception universal)
            {
                technicalIssueMaintenance();
            }
        }

        private void WebException(System.Net.WebException webException)
        {
            // Name-resolution and receive failures get a five-second no-connection toast; any
            // other status falls through to the generic error toast.
            switch (webException.Status)
            {
                case System.Net.WebExceptionStatus.NameResolutionFailure:
                case System.Net.WebExceptionStatus.ReceiveFailure:
                    Acr.UserDialogs.UserDialogs.Instance.Toast("No tenemos conexión a internet.", TimeSpan.FromSeconds(5));
                    break;
                case System.Net.WebExceptionStatus.ConnectionClosed:
                case System.Net.WebExceptionStatus.ConnectFailure:
                case System.Net.WebExceptionStatus.UnknownError:
                case System.Net.WebExceptionStatus.RequestCanceled:
                case System.Net.WebExceptionStatus.Timeout:
                default:
                    technicalIssueMaintenance();
                    break;
            }
        }

        private void technicalIssueMaintenance()
        {
            Acr.UserDialogs.UserDialogs.Instance.Toast("Hubo un error, favor de intentarlo nuevamente.");
        }



        /// <summary>
        /// Uses the IScreenshotService implementation registered with DependencyService to capture
        /// the screen.
        /// </summary>
        ImageSource ScreenShotService()
        {
            var screenshot = DependencyService.Get<IScreenshotService>().Capture();
            return screenshot;
        }


    }
}
