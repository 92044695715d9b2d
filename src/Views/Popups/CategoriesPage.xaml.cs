/*
 * Builds the popup's whole layout in code, binding the list and no-data label by property name.
 */
using Rg.Plugins.Popup.Pages;
using Velnobex.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Velnobex.Views.Popups
{
    public partial class CategoriesPage : PopupPage
    {
        private void InitializeComponent() {
            var resources = Application.Current.Resources;

            Padding = Device.RuntimePlatform == Device.iOS
                ? new Thickness(0, -40, 0, 20)
                : Device.RuntimePlatform == Device.Android
                    ? new Thickness(0, 0, 0, 20)
                    : new Thickness();

            var header = new Xamarin.Forms.PancakeView.PancakeView
            {
                CornerRadius = new CornerRadius(0, 0, 30, 30),
                HeightRequest = 80,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)resources["GreySkyVelnobex"]
            };

            var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            swipe.Swiped += SwipeGestureRecognizer_Swiped_1;
            header.GestureRecognizers.Add(swipe);

            var content = new StackLayout
            {
                Margin = new Thickness(5, 25, 5, 0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            lblCateforia = new Label
            {
                TextColor = (Color)resources["NavyBlueVelnobex"],
                FontSize = 24,
                Style = (Style)resources["Label-Palanquin-Bold"],
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            };
            content.Children.Add(lblCateforia);

            content.Children.Add(new BoxView
            {
                BackgroundColor = (Color)resources["SkyBlueVelnobex"],
                HeightRequest = 1
            });

            lstSuc = new ListView
            {
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            lstSuc.SetBinding(ListView.ItemsSourceProperty, "Sucursales");
            lstSuc.SetBinding(VisualElement.IsVisibleProperty, "ExistSucursales");

            var templateLoader = new SucursalItemTemplate { root = this };
            var itemTemplate = new DataTemplate(templateLoader.LoadDataTemplate);
            templateLoader.parentValues = new object[] { itemTemplate, lstSuc, content, header, this };
            lstSuc.ItemTemplate = itemTemplate;

            lstSuc.SeparatorVisibility = Device.RuntimePlatform == Device.iOS
                ? SeparatorVisibility.None
                : SeparatorVisibility.Default;
            lstSuc.BackgroundColor = Device.RuntimePlatform == Device.iOS
                ? (Color)resources["GreySkyVelnobex"]
                : Color.Default;
            content.Children.Add(lstSuc);

            var noDataLabel = new Label
            {
                Text = "No se encontrarón datos",
                Style = (Style)resources["Label-Palanquin-Regular"],
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = (Color)resources["BlueText"]
            };
            noDataLabel.SetBinding(VisualElement.IsVisibleProperty, "MessageDataNoFound");
            content.Children.Add(noDataLabel);

            content.Children.Add(new CarritoButton());

            var footer = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            footer.Children.Add(new BoxView
            {
                BackgroundColor = (Color)resources["SkyBlueVelnobex"],
                HeightRequest = 3,
                WidthRequest = 180,
                Margin = new Thickness(0, 25, 0, 10),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End
            });
            content.Children.Add(footer);

            header.Content = content;
            Content = header;

            @this = this;
        }
    }
}
