/*
 * Builds the verification-code popup in code. It holds a back button, text that shows the phone
 * number through noTel, six one-digit entries, a timer label, resend and WhatsApp buttons, a
 * hidden WhatsApp notice and a help link. The six entries are kept in fields: ValidateDigits and
 * SetCode read them in order to form the code, and DeleteDigits clears them. Styles and colors are
 * read only from application resources with direct casts. Those resources must therefore be loaded
 * before the page is built, or the lookup or cast throws.
 */
using Acr.UserDialogs;
using System;
using System.Net.Http;
using System.Threading;
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Velnobex.Controls;
using Velnobex.Models;
using XamEffects;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Popups.Phone
{
	public partial class CodeSendV2 : PopupPage
	{
		#region "VARIABLES"
		/// <summary>
		/// DeleteDigits resets this field to null.
		/// </summary>
		private Entry entryDigit;
		private CancellationTokenSource cancelTimer;

		/// <summary>
		/// Holds the page itself and serves as the binding source for BackCommand on the back
		/// button.
		/// </summary>
		private CodeSendV2 code;
		private Label noTel;
		private CustomEntryCode entryDigit1;
		private CustomEntryCode entryDigit2;
		private CustomEntryCode entryDigit3;
		private CustomEntryCode entryDigit4;
		private CustomEntryCode entryDigit5;
		private CustomEntryCode entryDigit6;
		private Label timer;
		private Button getCode;
		private Button sendWA;
		private StackLayout stackMsjWA;
		#endregion

		#region "INITIALIZE"
		public CodeSendV2 ()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// Every field must be assigned before the layout that uses it. For example, noTel and
		/// timer are created before the stacks that contain them. Top padding is -45 on iOS and -30
		/// on Android. On other platforms OnPlatformValue returns a zero Thickness. Each digit
		/// entry is created with its own focus and text handlers and then placed in a 40x40 frame.
		/// </summary>
		private void InitializeComponent()
		{
			code = this;
			Padding = OnPlatformValue(new Thickness(0, -45, 0, 0), new Thickness(0, -30, 0, 0));

			var backButton = new StackLayout
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				HeightRequest = 40,
				WidthRequest = 40,
				Margin = OnPlatformValue(new Thickness(0, 20, 0, 0), new Thickness(0, 20, 0, 0))
			};
			backButton.SetValue(TouchEffect.ColorProperty, Color.White);
			backButton.SetBinding(Commands.TapProperty, new Binding("BackCommand", source: code));
			backButton.Children.Add(new SvgCachedImage
			{
				Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Velnobex.Svg.svg_leff.svg"),
				Margin = new Thickness(0, 11, 0, 8),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				HeightRequest = 15,
				WidthRequest = 15
			});

			var titleLabel = new Label
			{
				Text = "Código enviado",
				TextColor = Color.Black,
				Margin = new Thickness(0, 30, 0, 0),
				Style = GetStyle("Label-Palanquin-Bold"),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label))
			};

			var sentLabel = new Label
			{
				Text = "Te enviamos un código de verificación",
				TextColor = Color.Black,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Style = GetStyle("Label-Palanquin-Regular")
			};

			noTel = new Label
			{
				Text = "NA",
				TextColor = Color.Black,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Style = GetStyle("Label-Palanquin-Regular")
			};

			var numberStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Margin = new Thickness(0, -10, 0, 0),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children =
				{
					new Label
					{
						Text = "de 6 dígitos al número",
						TextColor = Color.Black,
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						Style = GetStyle("Label-Palanquin-Regular")
					},
					noTel
				}
			};

			var writeLabel = new Label
			{
				Text = "Escríbelo a continuación",
				Margin = new Thickness(0, 20, 0, 0),
				TextColor = Color.Black,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Style = GetStyle("Label-Palanquin-Regular")
			};

			entryDigit1 = CreateDigitEntry(entryDigit1_Focused, entryDigit1_Unfocused, entryDigit1_TextChanged);
			entryDigit2 = CreateDigitEntry(entryDigit2_Focused, entryDigit2_Unfocused, entryDigit2_TextChanged);
			entryDigit3 = CreateDigitEntry(entryDigit3_Focused, entryDigit3_Unfocused, entryDigit3_TextChanged);
			entryDigit4 = CreateDigitEntry(entryDigit4_Focused, entryDigit4_Unfocused, entryDigit4_TextChanged);
			entryDigit5 = CreateDigitEntry(entryDigit5_Focused, entryDigit5_Unfocused, entryDigit5_TextChanged);
			entryDigit6 = CreateDigitEntry(entryDigit6_Focused, entryDigit6_Unfocused, entryDigit6_TextChanged);

			var digitsStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 15,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children =
				{
					CreateDigitFrame(entryDigit1),
					CreateDigitFrame(entryDigit2),
					CreateDigitFrame(entryDigit3),
					CreateDigitFrame(entryDigit4),
					CreateDigitFrame(entryDigit5),
					CreateDigitFrame(entryDigit6)
				}
			};

			timer = new Label
			{
				Text = "",
				TextColor = GetColor("GreenVelnobex"),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Style = GetStyle("Label-Palanquin-Bold")
			};

			var notReceivedStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Margin = new Thickness(0, 20, 0, 0),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children =
				{
					new Label
					{
						Text = "¿No recibiste un código?",
						TextColor = GetColor("SkyBlueVelnobex"),
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						Style = GetStyle("Label-Palanquin-Regular")
					},
					timer
				}
			};

			getCode = new Button
			{
				Text = "Reenviar código",
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(0, 30, 0, 0),
				HeightRequest = 50,
				TextTransform = TextTransform.None,
				Style = GetStyle("Short-Button-Velnobex-DisabledGray"),
				CornerRadius = OnPlatformValue(25, 30)
			};

			var orLabel = new Label
			{
				Text = "o",
				TextColor = GetColor("SkyBlueVelnobex"),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Style = GetStyle("Label-Palanquin-Regular")
			};

			sendWA = new Button
			{
				Text = "Enviar por WhatsApp",
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(0, 10, 0, 0),
				HeightRequest = 50,
				WidthRequest = 200,
				TextTransform = TextTransform.None,
				Style = GetStyle("Short-Button-Velnobex-Line-Disabled"),
				CornerRadius = OnPlatformValue(25, 30)
			};

			stackMsjWA = new StackLayout
			{
				Margin = new Thickness(0, 10, 0, 0),
				IsVisible = false,
				Children =
				{
					new Label
					{
						Text = "Enviamos el código de verificación por ",
						TextColor = GetColor("SkyBlueVelnobex"),
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						Style = GetStyle("Label-Palanquin-Regular")
					},
					new Label
					{
						Text = "WhatsApp",
						Margin = new Thickness(0, -12, 0, 0),
						TextColor = GetColor("SkyBlueVelnobex"),
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						Style = GetStyle("Label-Palanquin-Regular")
					},
					new Label
					{
						Text = "Por favor revisa tus mensajes",
						TextColor = GetColor("SkyBlueVelnobex"),
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						Style = GetStyle("Label-Palanquin-Regular")
					}
				}
			};

			var whatsAppSpan = new Span
			{
				Text = "WhatsApp",
				TextDecorations = TextDecorations.Underline,
				TextColor = GetColor("GreenVelnobex"),
				FontSize = 13,
				FontAttributes = FontAttributes.Bold
			};
			var whatsAppTap = new TapGestureRecognizer();
			whatsAppTap.Tapped += GoToWhatsApp_Tapped;
			whatsAppSpan.GestureRecognizers.Add(whatsAppTap);

			var helpText = new FormattedString();
			helpText.Spans.Add(new Span
			{
				Text = "Si tienes algun problema con tu cuenta,\ncontáctanos por ",
				TextColor = GetColor("SkyBlueVelnobex"),
				FontSize = 13
			});
			helpText.Spans.Add(whatsAppSpan);

			var helpLabel = new Label
			{
				Style = GetStyle("Label-Palanquin-Regular"),
				FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
				VerticalOptions = LayoutOptions.EndAndExpand,
				Margin = new Thickness(0, 30, 0, 0),
				HorizontalTextAlignment = TextAlignment.Center,
				FormattedText = helpText
			};

			var mainStack = new StackLayout
			{
				Children =
				{
					backButton,
					titleLabel,
					sentLabel,
					numberStack,
					writeLabel,
					digitsStack,
					notReceivedStack,
					getCode,
					orLabel,
					sendWA,
					stackMsjWA,
					helpLabel
				}
			};

			var rootFrame = new Frame
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White,
				Content = new ScrollView
				{
					VerticalScrollBarVisibility = ScrollBarVisibility.Never,
					Content = mainStack
				}
			};
			var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
			swipe.Swiped += SwipeGestureRecognizer_Swiped;
			rootFrame.GestureRecognizers.Add(swipe);

			Content = rootFrame;
		}

		#endregion

		#region "ACTIONS"

		/// <summary>
		/// Returns a new Entry that copies the focused digit's text, not the focused control
		/// itself. Editing the result does not change any field. If no digit has focus, it returns
		/// null.
		/// </summary>
		private Entry CurrentEntry()
		{
			if (entryDigit1.IsFocused) return GetEntry(entryDigit1);
			if (entryDigit2.IsFocused) return GetEntry(entryDigit2);
			if (entryDigit3.IsFocused) return GetEntry(entryDigit3);
			if (entryDigit4.IsFocused) return GetEntry(entryDigit4);
			if (entryDigit5.IsFocused) return GetEntry(entryDigit5);
			if (entryDigit6.IsFocused) return GetEntry(entryDigit6);
			return null;
		}


















		#endregion

		#region "VALIDATION"
		/// <summary>
		/// Each of the six entries must hold some text. A single space counts as filled, because
		/// only null and "" are rejected.
		/// </summary>
		private bool ValidateDigits()
		{
            if (entryDigit1.Text == null || entryDigit1.Text == "")
			{
				return false;
			}

			if (entryDigit2.Text == null || entryDigit2.Text == "")
			{
				return false;
			}

			if (entryDigit3.Text == null || entryDigit3.Text == "")
			{
				return false;
			}

			if (entryDigit4.Text == null || entryDigit4.Text == "")
			{
				return false;
			}

            if (entryDigit5.Text == null || entryDigit5.Text == "")
            {
                return false;
            }

            if (entryDigit6.Text == null || entryDigit6.Text == "")
			{
				return false;
			}

			

			return true;
		}
		#endregion

		#region "METHODS"
        /// <summary>
        /// Setting Text to "" raises TextChanged on each entry that was not already empty. The
        /// per-digit handlers therefore run while the fields are cleared.
        /// </summary>
        private void DeleteDigits()
        {
            entryDigit1.Text = "";
            entryDigit2.Text = "";
            entryDigit3.Text = "";
            entryDigit4.Text = "";
            entryDigit5.Text = "";
            entryDigit6.Text = "";
            entryDigit = null;
        }

		/// <summary>
		/// Returns "" when any digit is empty. Otherwise it joins the digits from first to last.
		/// For example, "1","2","3","4","5","6" becomes "123456".
		/// </summary>
		private string SetCode()
		{
			if (!ValidateDigits()) return "";

			string Digits = "";
			Digits += entryDigit1.Text ?? "";
			Digits += entryDigit2.Text ?? "";
			Digits += entryDigit3.Text ?? "";
			Digits += entryDigit4.Text ?? "";
            Digits += entryDigit5.Text ?? "";
            Digits += entryDigit6.Text ?? "";

			return Digits;
		}

		private Entry GetEntry(CustomEntryCode entry)
		{
			var e = new Entry
			{
				Text = entry.Text
			};
			
			return e;
		}

	

        private void UnfocusDigits()
        {
            entryDigit1.Unfocus();
            entryDigit2.Unfocus();
            entryDigit3.Unfocus();
            entryDigit4.Unfocus();
            entryDigit5.Unfocus();
            entryDigit6.Unfocus();
        }

		/// <summary>
		/// The handlers are attached once, when the entry is created. The numeric keyboard is a
		/// soft-keyboard hint and does not restrict the text.
		/// </summary>
		private CustomEntryCode CreateDigitEntry(EventHandler<FocusEventArgs> focused, EventHandler<FocusEventArgs> unfocused, EventHandler<TextChangedEventArgs> textChanged)
		{
			var entry = new CustomEntryCode
			{
				Keyboard = Keyboard.Numeric,
				TextColor = Color.Black,
				FontSize = 16,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			entry.Focused += focused;
			entry.Unfocused += unfocused;
			entry.TextChanged += textChanged;

			return entry;
		}

		private Frame CreateDigitFrame(CustomEntryCode entry)
		{
			return new Frame
			{
				WidthRequest = 40,
				HeightRequest = 40,
				HasShadow = false,
				CornerRadius = 5,
				Padding = new Thickness(0),
				BorderColor = GetColor("SkyBlueVelnobex"),
				Content = entry
			};
		}

		/// <summary>
		/// Unlike the other popups, this does not check the page's own resources, only the
		/// application dictionary.
		/// </summary>
		private static Style GetStyle(string key)
		{
			return (Style)Application.Current.Resources[key];
		}

		private static Color GetColor(string key)
		{
			return (Color)Application.Current.Resources[key];
		}

		/// <summary>
		/// Returns the iOS value on iOS and the Android value on Android. Any other platform gets
		/// default(T), so a corner radius becomes 0 and a Thickness becomes zero.
		/// </summary>
		private static T OnPlatformValue<T>(T iOS, T android)
		{
			switch (Device.RuntimePlatform)
			{
				case Device.iOS:
					return iOS;
				case Device.Android:
					return android;
				default:
					return default(T);
			}
		}
		#endregion
	}
}
