/*
 * Builds a cash-payment popup in code: a title, a description, a two-row by three-column grid of
 * bill tiles, a free-text amount entry, an accept button and a cancel link. InitializeComponent
 * sets monto to the page and creates the grid before any CreateBillFrame call, because each call
 * depends on both. Each tile's tap command binds by property name to the page itself. Its
 * parameter and the entry frame's opacity bind to the binding context. Colors and styles come from
 * application resources through GetResource.
 */
using LeoJHarris.FormsPlugin.Abstractions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups
{
    public partial class PopUpAddEfectivo : PopupPage
    {
        private PopUpAddEfectivo monto;
        private Grid gridBilletes;
        private Frame frame20;
        private Label lbl20;
        private Frame frame50;
        private Label lbl50;
        private Frame frame100;
        private Label lbl100;
        private Frame frame200;
        private Label lbl200;
        private Frame frame500;
        private Label lbl500;
        private Frame frame1000;
        private Label lbl1000;
        private EnhancedEntry entryMonto;
        private Button btnAceptar;

        private void InitializeComponent()
        {
            monto = this;

            var titleLabel = new Label
            {
                Text = "¿Con que nos vas a pagar?",
                TextColor = GetResource<Color>("GreenVelnobex"),
                Style = GetResource<Style>("Label-Palanquin-Bold"),
                FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            var descriptionLabel = new Label
            {
                Margin = new Thickness(10, 0, 10, 0),
                LineHeight = 0.7,
                Text = "Selecciona el billete o ingresa el monto con el que pagarás al repartidor.",
                TextColor = GetResource<Color>("NavyBlueVelnobex"),
                FontSize = 15,
                Style = GetResource<Style>("Label-Palanquin-Regular")
            };

            gridBilletes = new Grid
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 20, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = 35 },
                    new RowDefinition { Height = 35 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 90 },
                    new ColumnDefinition { Width = 90 },
                    new ColumnDefinition { Width = 90 }
                }
            };

            frame20 = CreateBillFrame(0, 0, "$20.00", "VeinteCommand", out lbl20);
            frame50 = CreateBillFrame(1, 0, "$50.00", "CincuentaCommand", out lbl50);
            frame100 = CreateBillFrame(2, 0, "$100.00", "CienCommand", out lbl100);
            frame200 = CreateBillFrame(0, 1, "$200.00", "DoscientosCommand", out lbl200);
            frame500 = CreateBillFrame(1, 1, "$500.00", "QuinientosCommand", out lbl500);
            frame1000 = CreateBillFrame(2, 1, "$1000.00", "MilCommand", out lbl1000);

            entryMonto = new EnhancedEntry
            {
                HeightRequest = 36.5,
                Placeholder = "Ej. 2 billetes de $100 y uno de $50",
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(EnhancedEntry)),
                MaxLength = 50,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Style = GetResource<Style>("Entry-Palanquin-Regular")
            };
            entryMonto.TextChanged += entryMonto_TextChanged;

            var entryFrame = new Frame
            {
                BorderColor = GetResource<Color>("GrayVelnobex"),
                Padding = 5,
                Margin = new Thickness(10, 10, 10, 0),
                CornerRadius = 5,
                HasShadow = false,
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 15,
                    Margin = new Thickness(15, 2, 15, 2),
                    Children = { entryMonto }
                }
            };
            entryFrame.SetBinding(VisualElement.OpacityProperty, "OpacityEntryCVV");

            btnAceptar = new Button
            {
                Text = "ACEPTAR",
                BackgroundColor = GetResource<Color>("GreenVelnobex"),
                Style = GetResource<Style>("Button-Palanquin-Bold"),
                HeightRequest = 40,
                Padding = new Thickness(-1),
                TextColor = Color.White,
                CornerRadius = 15,
                Margin = new Thickness(20),
                VerticalOptions = LayoutOptions.End
            };
            btnAceptar.Clicked += btnAceptar_Clicked;

            var cancelTap = new TapGestureRecognizer();
            cancelTap.Tapped += TapGestureRecognizer_Tapped;

            var cancelLabel = new Label
            {
                Text = "Cancelar",
                TextDecorations = TextDecorations.Underline,
                TextColor = GetResource<Color>("SkyBlueVelnobex"),
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                Margin = new Thickness(0, -10, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            cancelLabel.GestureRecognizers.Add(cancelTap);

            Content = new Frame
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(5, 15, 5, 15),
                CornerRadius = 15,
                WidthRequest = 350,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HasShadow = false,
                Content = new StackLayout
                {
                    Children =
                    {
                        titleLabel,
                        descriptionLabel,
                        gridBilletes,
                        entryFrame,
                        btnAceptar,
                        cancelLabel
                    }
                }
            };
        }

        private Frame CreateBillFrame(int column, int row, string text, string commandPath, out Label label)
        {
            label = new Label
            {
                Text = text,
                TextColor = GetResource<Color>("SkyBlueVelnobex"),
                Style = GetResource<Style>("Label-Palanquin-Bold"),
                FontSize = 11
            };

            var tap = new TapGestureRecognizer();
            // The command path is resolved on the page, not on the binding context, so a
            // misspelled path leaves the tile without a command.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: monto));
            // Binding "." passes the tile's inherited binding context as the command parameter.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            var frame = new Frame
            {
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 70,
                CornerRadius = 5,
                BackgroundColor = Color.White,
                BorderColor = GetResource<Color>("SkyBlueVelnobex"),
                Padding = 5,
                HasShadow = Device.RuntimePlatform == Device.Android,
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.Center,
                    Children = { label }
                }
            };
            frame.GestureRecognizers.Add(tap);

            // Column comes first, so "$200.00" at (0, 1) lands in the second row's first cell.
            Grid.SetColumn(frame, column);
            Grid.SetRow(frame, row);
            gridBilletes.Children.Add(frame);
            return frame;
        }

        private static T GetResource<T>(string key)
        {
            // A stored value that is not a T fails this cast and throws.
            return (T)Application.Current.Resources[key];
        }
    }
}
