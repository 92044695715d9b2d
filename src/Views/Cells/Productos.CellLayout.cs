/*
 * Builds the Productos list cell's view in code and wires its gestures and skeleton placeholders.
 * Each content block sits in a SkeletonFrame that shows a faded gray placeholder while the item's
 * IsBusy is true. Taps on the card and the Agregar button run this cell's AddProductCommand with
 * the bound item.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Skeleton;
using Xamarin.Forms.Skeleton.Animations;
using SkeletonView = Xamarin.Forms.Skeleton.Skeleton;

namespace Velnobex.Views.Cells
{
    public partial class Productos : ViewCell
    {
        private Frame frameProducto;
        private Grid stackProducto;
        private Button btnAdd;
        private Frame frmImgProduct;
        private Image imgProduct;


        private void InitializeComponent()
        {
            frameProducto = new Frame
            {
                MinimumHeightRequest = 100,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 5f,
                Margin = new Thickness(5, 3, 5, 3),
                Padding = new Thickness(4),
                HasShadow = false,
                BorderColor = (Color)Resource("GrayVelnobex"),
                IsClippedToBounds = true
            };
            frameProducto.GestureRecognizers.Add(AddProductTap());

            var content = new Grid
            {
                RowSpacing = 0,
                Margin = new Thickness(10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            content.GestureRecognizers.Add(AddProductTap());
            content.GestureRecognizers.Add(RightSwipe());

            stackProducto = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(stackProducto, 0);
            Grid.SetRowSpan(stackProducto, 3);
            Grid.SetColumn(stackProducto, 0);
            for (int row = 0; row < 4; row++)
            {
                stackProducto.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            stackProducto.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            stackProducto.GestureRecognizers.Add(AddProductTap());
            stackProducto.GestureRecognizers.Add(RightSwipe());

            // Name
            var nameFrame = SkeletonFrame(new Thickness(5, 5, 0, 0));
            var nameLabel = new Label
            {
                MaxLines = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0, -7, 0, 0),
                FontSize = 13,
                TextColor = (Color)Resource("NavyBlueVelnobex"),
                Style = (Style)Resource("Label-Palanquin-Bold"),
                VerticalTextAlignment = TextAlignment.Start
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("nombre", BindingMode.TwoWay));
            nameFrame.Content = nameLabel;
            stackProducto.Children.Add(nameFrame);

            // Description
            var descriptionFrame = SkeletonFrame(new Thickness(5, 5, 0, 0));
            Grid.SetRow(descriptionFrame, 1);
            var descriptionLabel = new Label
            {
                FontSize = 11,
                MaxLines = 5,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center,
                Opacity = 0.5,
                TextColor = (Color)Resource("NavyBlueVelnobex"),
                Style = (Style)Resource("Label-Palanquin-Regular")
            };
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("descripcion", BindingMode.TwoWay));
            descriptionFrame.Content = descriptionLabel;
            stackProducto.Children.Add(descriptionFrame);

            // Price
            var priceFrame = SkeletonFrame(new Thickness(5, 0, 5, 0));
            priceFrame.HorizontalOptions = LayoutOptions.Start;
            Grid.SetRow(priceFrame, 2);
            var priceLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 16,
                TextColor = (Color)Resource("NavyBlueVelnobex"),
                Style = (Style)Resource("Label-Palanquin-Bold")
            };
            priceLabel.SetBinding(Label.TextProperty, new Binding("precio", BindingMode.TwoWay, stringFormat: "{0:C}"));
            priceLabel.SetBinding(VisualElement.IsVisibleProperty, "VisibleSK");
            priceFrame.Content = priceLabel;
            stackProducto.Children.Add(priceFrame);

            // Add button and stock note
            var actionFrame = SkeletonFrame(new Thickness(5, 1, 0, 3));
            Grid.SetRow(actionFrame, 3);
            actionFrame.WidthRequest = 150;
            actionFrame.HeightRequest = 30;
            actionFrame.HorizontalOptions = LayoutOptions.Start;

            var actionStack = new StackLayout();

            btnAdd = new Button
            {
                Text = "Agregar",
                Margin = new Thickness(0, 0, 0, 4),
                WidthRequest = 80,
                Padding = new Thickness(0),
                FontSize = 11,
                Style = (Style)Resource("Label-Palanquin-Bold"),
                TextColor = Color.White,
                BackgroundColor = (Color)Resource("GreenVelnobex"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                CornerRadius = Device.RuntimePlatform == Device.iOS ? 13 : Device.RuntimePlatform == Device.Android ? 18 : 0,
                HeightRequest = Device.RuntimePlatform == Device.iOS ? 25 : Device.RuntimePlatform == Device.Android ? 30 : 0
            };
            Grid.SetRow(btnAdd, 1);
            btnAdd.SetBinding(VisualElement.IsVisibleProperty, "action");
            btnAdd.SetBinding(VisualElement.OpacityProperty, "ColorAvailable");
            btnAdd.SetBinding(Button.CommandProperty, new Binding("AddProductCommand", source: this));
            btnAdd.SetBinding(Button.CommandParameterProperty, ".");
            actionStack.Children.Add(btnAdd);

            var stockLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.End,
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                TextColor = (Color)Resource("SkyBlueVelnobex"),
                Style = (Style)Resource("Label-Palanquin-Bold")
            };
            stockLabel.SetBinding(Label.TextProperty, "textLabel");
            stockLabel.SetBinding(VisualElement.IsVisibleProperty, "sinExistencias");
            actionStack.Children.Add(stockLabel);

            actionFrame.Content = actionStack;
            stackProducto.Children.Add(actionFrame);

            content.Children.Add(stackProducto);

            // Photo
            frmImgProduct = SkeletonFrame(new Thickness(0, 0, 0, 0));
            frmImgProduct.HeightRequest = 110;
            frmImgProduct.WidthRequest = 110;
            frmImgProduct.MinimumHeightRequest = 100;
            frmImgProduct.MinimumWidthRequest = 100;
            Grid.SetColumn(frmImgProduct, 1);
            frmImgProduct.VerticalOptions = LayoutOptions.CenterAndExpand;
            Grid.SetRow(frmImgProduct, 0);
            Grid.SetRowSpan(frmImgProduct, 3);
            frmImgProduct.IsVisible = true;

            imgProduct = new Image
            {
                MinimumHeightRequest = 100,
                MinimumWidthRequest = 100,
                HeightRequest = 100,
                WidthRequest = 100,
                Aspect = Aspect.AspectFill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            imgProduct.SetBinding(Image.SourceProperty, new Binding("foto", BindingMode.TwoWay));
            frmImgProduct.Content = imgProduct;
            content.Children.Add(frmImgProduct);

            frameProducto.Content = content;
            View = frameProducto;
        }

        private static object Resource(string key)
        {
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// IsParent marks the frame as a skeleton container, and IsBusy is bound so each frame
        /// follows its item's busy state.
        /// </summary>
        private static Frame SkeletonFrame(Thickness padding)
        {
            var frame = new Frame
            {
                Padding = padding,
                CornerRadius = 10f,
                HasShadow = false,
                IsClippedToBounds = true
            };
            frame.SetValue(SkeletonView.IsParentProperty, true);
            frame.SetBinding(SkeletonView.IsBusyProperty, "IsBusy");
            frame.SetValue(SkeletonView.BackgroundColorProperty, (Color)Resource("GrayLightVelnobex"));
            frame.SetValue(SkeletonView.AnimationProperty, FadeAnimation());
            return frame;
        }

        private static BaseAnimation FadeAnimation()
        {
            var extension = new DefaultAnimationExtension { Source = AnimationTypes.Fade };
            return ((IMarkupExtension<BaseAnimation>)extension).ProvideValue(null);
        }

        private TapGestureRecognizer AddProductTap()
        {
            var tap = new TapGestureRecognizer();
            // The command comes from the cell itself (source: this), while the parameter "." is
            // the row's item.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("AddProductCommand", source: this));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            return tap;
        }

        private SwipeGestureRecognizer RightSwipe()
        {
            // Each call makes a new recognizer, since content and stackProducto each add their
            // own.
            var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            swipe.Swiped += SwipeGestureRecognizer_Swiped;
            return swipe;
        }
    }
}
