/*
 * Builds, in code, the item template for a popup page's list of favors. Each item is a rounded
 * frame holding a two-column grid. The 30-unit first column stacks an icon label and an image in
 * the same cell, and their visibility is bound to VisibleIcon and VisibleImage. The star-width
 * second column shows the name. Items bind to foto, nombre, VisibleIcon and VisibleImage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Velnobex.Views;
using Xamarin.Essentials;
using Xamarin.Forms.Skeleton;
using Newtonsoft.Json;
using Acr.UserDialogs;
using Velnobex.Views.Popups;
using Rg.Plugins.Popup.Services;
using Velnobex.ViewModels;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json.Linq;

namespace Velnobex.Views.Favors
{
    public partial class DetailsFavor : Rg.Plugins.Popup.Pages.PopupPage
    {

        public DetailsFavor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The factory lambda runs once for each item the template creates, so every item gets its
        /// own frame, grid and resource lookup.
        /// </summary>
        private DataTemplate CreateFavorItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // Android gets a shadow with the default border; iOS gets a gray border with no
                // shadow.
                var frame = new Frame
                {
                    Padding = new Thickness(10, 0, 0, 0),
                    Margin = new Thickness(5),
                    CornerRadius = 10,
                    HeightRequest = 40,
                    HasShadow = Device.RuntimePlatform == Device.Android,
                    BorderColor = Device.RuntimePlatform == Device.iOS ? Color.Gray : Color.Default
                };

                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // Page resources are searched first, then application resources; if neither has
                // the key, icon stays null and the label shows no text.
                object icon;
                if (!Resources.TryGetValue("pictureOutline", out icon))
                    Application.Current.Resources.TryGetValue("pictureOutline", out icon);

                // Text is a glyph from the fontelloFavores font family, taken from the
                // pictureOutline resource.
                var lblIcon = new Label
                {
                    Text = icon as string,
                    FontFamily = "fontelloFavores",
                    TextColor = Color.Gray,
                    FontSize = 25,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                lblIcon.SetBinding(VisualElement.IsVisibleProperty, "VisibleIcon");
                Grid.SetColumn(lblIcon, 0);
                grid.Children.Add(lblIcon);

                // Sits in the same column as the icon, so the two overlap; which one shows depends
                // on the bound visibility flags.
                var imageSelected = new Image
                {
                    StyleId = "imageSelected",
                    HeightRequest = 30,
                    WidthRequest = 30,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                imageSelected.SetBinding(Image.SourceProperty, "foto");
                imageSelected.SetBinding(VisualElement.IsVisibleProperty, "VisibleImage");
                Grid.SetColumn(imageSelected, 0);
                grid.Children.Add(imageSelected);

                // Tail truncation keeps long names on one line within the star column.
                var lblNombre = new Label
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Padding = new Thickness(5),
                    FontSize = 12,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                lblNombre.SetBinding(Label.TextProperty, "nombre");
                Grid.SetColumn(lblNombre, 1);
                grid.Children.Add(lblNombre);

                frame.Content = grid;
                return frame;
            });
        }
    }
}
