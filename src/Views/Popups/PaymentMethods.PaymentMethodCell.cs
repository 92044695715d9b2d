/*
 * Builds the list cell for one saved card. The cell is a SwipeView whose row shows a read-only
 * radio bound to "Selected", the card image, its type, "Tarjeta {NumberCard}" and a swipe hint
 * image. Swiping left reveals a red "Eliminar" panel on the right. Both the panel tap and the row
 * tap run commands found on the page itself, DeleteCommand and TapCommand, and pass the cell's
 * card item. Selecting and deleting are therefore handled by the page, not by the item. Every
 * color and style comes from GetResource, and the direct casts require each key to hold a value of
 * the expected type.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    public partial class PaymentMethods : PopupPage
    {
        /// <summary>
        /// GetResource checks the page dictionary first. If the page lacks the key, it reads the
        /// application dictionary by indexer and does not return null.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private ViewCell CreatePaymentMethodCell()
        {
            var deleteTap = new TapGestureRecognizer();
            // `source: this` makes the page the command's owner. The parameter binding "."
            // resolves against the cell's binding context, which is the card item being shown.
            deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DeleteCommand", source: this));
            deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            var deleteLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            deleteLayout.Children.Add(new Image
            {
                Source = "deleteW.png",
                HeightRequest = 30,
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            });
            deleteLayout.Children.Add(new Label
            {
                Text = "Eliminar",
                TextColor = Color.White,
                MaxLines = 1,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 12
            });

            // The frame takes its background and border from the resource keys and gets a shadow
            // only on Android.
            var deleteFrame = new Frame
            {
                BackgroundColor = (Color)GetResource("RedVelnobex"),
                Padding = new Thickness(5),
                WidthRequest = 60,
                BorderColor = (Color)GetResource("GrayVelnobex"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HasShadow = Device.RuntimePlatform == Device.Android,
                Content = deleteLayout
            };
            // The tap is attached to the frame inside the SwipeItemView, so DeleteCommand runs
            // when the revealed panel is tapped, not when the swipe itself happens.
            deleteFrame.GestureRecognizers.Add(deleteTap);

            var deleteItem = new SwipeItemView
            {
                Content = deleteFrame
            };
            var rightItems = new SwipeItems();
            // Because the item is added to RightItems, it is revealed from the right edge by
            // swiping left.
            rightItems.Add(deleteItem);

            var selectTap = new TapGestureRecognizer();
            // Row selection follows the same pattern as deletion: the command is on the page and
            // the parameter is the card item.
            selectTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("TapCommand", source: this));
            selectTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            var rowLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            // The gesture is on the whole horizontal row, which holds both the radio and the card
            // frame.
            rowLayout.GestureRecognizers.Add(selectTap);

            // With IsEnabled false, the user cannot toggle the radio directly. Its checked state
            // changes only through the "Selected" binding.
            var selectedRadio = new RadioButton
            {
                IsEnabled = false,
                TextColor = (Color)GetResource("GreenVelnobex"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            selectedRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("Selected"));
            selectedRadio.SetBinding(Button.CommandParameterProperty, new Binding("."));
            rowLayout.Children.Add(selectedRadio);

            var cardFrame = new Frame
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(0, 0, 0, 0),
                HasShadow = false,
                BorderColor = (Color)GetResource("GrayVelnobex")
            };

            var cardLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(15, 15, 15, 15),
                Spacing = 25
            };

            var cardImage = new Image
            {
                HeightRequest = 25,
                WidthRequest = 25
            };
            cardImage.SetBinding(Image.SourceProperty, new Binding("CardImage"));
            cardLayout.Children.Add(cardImage);

            // The negative spacing tightens the card type and number lines into one block.
            var textLayout = new StackLayout
            {
                Spacing = -2
            };

            var typeLabel = new Label();
            typeLabel.SetBinding(Label.TextProperty, new Binding("TypeCard"));
            typeLabel.Style = (Style)GetResource("Label-Palanquin-Bold");
            typeLabel.FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label));
            typeLabel.TextColor = (Color)GetResource("NavyBlueVelnobex");
            textLayout.Children.Add(typeLabel);

            var numberLabel = new Label();
            // For example, a NumberCard of "1234" is shown as "Tarjeta 1234".
            numberLabel.SetBinding(Label.TextProperty, new Binding("NumberCard", stringFormat: "Tarjeta {0}"));
            numberLabel.Style = (Style)GetResource("Label-Palanquin-Regular");
            numberLabel.FontSize = 10;
            numberLabel.TextColor = (Color)GetResource("SkyBlueVelnobex");
            textLayout.Children.Add(numberLabel);

            cardLayout.Children.Add(textLayout);
            // EndAndExpand pushes the swipe hint image to the right end of the card row.
            cardLayout.Children.Add(new Image
            {
                Source = "swippe.png",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });

            cardFrame.Content = cardLayout;
            rowLayout.Children.Add(cardFrame);

            var swipeView = new SwipeView
            {
                BackgroundColor = Color.Transparent,
                RightItems = rightItems,
                Content = rowLayout
            };

            // The SwipeView is wrapped in a ViewCell so the result can be used as a list cell.
            return new ViewCell
            {
                View = swipeView
            };
        }
    }
}
