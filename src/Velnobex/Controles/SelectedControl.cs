/*
 * A horizontal, scrollable strip of text tabs built from a list of strings. Setting Children
 * rebuilds one tappable tab per entry and then makes sure a valid item is selected. Tapping a tab
 * writes its text into ItemSelected. The bindable-property callback then raises
 * SelectedItemChanged and runs SelectedItemChangedCommand, while OnPropertyChanged restyles the
 * chosen tab and scrolls to it. _mainContentLayout keeps the tabs in the same index order as
 * Children, which is how a selected string is mapped back to its tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Velnobex.Controls
{

    public class SelectedControl : ContentView
    {
        public delegate void SelectedItemChangedEventHandler(object sender, SelectedItemChangedEventArgs e); //Event handler
        /// <summary>
        /// The propertyChanged callback runs only when the stored value actually changes, so
        /// re-selecting the same tab notifies nobody.
        /// </summary>
        public static readonly BindableProperty ItemSelectedProperty =
           BindableProperty.Create("ItemSelected", typeof(string), typeof(SelectedControl), null, propertyChanged: (bindable, oldValue, newValue) =>
           {
               OnItemSelectedChanged(bindable, oldValue, newValue);
           }, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// List equality here is by reference. Adding to or removing from the same list instance
        /// therefore does not rebuild the tabs; a new list has to be assigned.
        /// </summary>
        public static readonly BindableProperty ChildrenProperty =
          BindableProperty.Create("Children", typeof(List<string>), typeof(SelectedControl), null, BindingMode.OneWay);

        /// <summary>
        /// Applied to labels when they are created and when a tab is deselected. Existing
        /// unselected labels are not recoloured when this changes.
        /// </summary>
        public static readonly BindableProperty TextColorProperty =
          BindableProperty.Create("TextColor", typeof(Color), typeof(SelectedControl), Color.Gray, BindingMode.OneWay);

        /// <summary>
        /// Background for the selected tab's frame. A deselected frame is reset to white, not to a
        /// bound colour.
        /// </summary>
        public static readonly BindableProperty SelectedContainerColorProperty =
          BindableProperty.Create("SelectedContainerColor", typeof(Color), typeof(SelectedControl), Color.Gray, BindingMode.OneWay);

        public static readonly BindableProperty SelectedTextColorProperty =
          BindableProperty.Create("SelectedTextColor", typeof(Color), typeof(SelectedControl), Color.White, BindingMode.OneWay);

        /// <summary>
        /// When true, each selection scrolls the strip so the chosen tab can be seen.
        /// </summary>
        public static readonly BindableProperty AutoScrollProperty =
         BindableProperty.Create("AutoScroll", typeof(bool), typeof(SelectedControl), true, BindingMode.OneWay);

        /// <summary>
        /// The callback only raises a change notification. Running the command on selection is done
        /// by OnItemSelectedChanged.
        /// </summary>
        public static readonly BindableProperty SelectedItemChangedCommandProperty =
          BindableProperty.Create("SelectedItemChangedCommand", typeof(Command<string>), typeof(SelectedControl), null, BindingMode.TwoWay, propertyChanged: SelectedItemChangedCommandPropertyChanged);

        /// <summary>
        /// Holds one StackLayout per Children entry, at the same index. Index lookups in
        /// OnPropertyChanged depend on this order.
        /// </summary>
        StackLayout _mainContentLayout;


        /// <summary>
        /// The tab currently highlighted, remembered so its colours can be reset when another tab
        /// is chosen.
        /// </summary>
        StackLayout _lastElementSelected;

        /// <summary>
        /// The horizontal scroll view that hosts _mainContentLayout and is the target of the
        /// auto-scroll calls.
        /// </summary>
        ScrollViewWithNotBar _mainLayout;
        static void SelectedItemChangedCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Ignores change notifications from any bindable object that is not this control type.
            if (!(bindable is SelectedControl control))
            {
                return;
            }
            control.SelectedItemChangedCommandChanged();
        }
        void SelectedItemChangedCommandChanged()
        {
            OnPropertyChanged(nameof(SelectedItemChangedCommand));
        }
        public Command<string> SelectedItemChangedCommand

        {
            get => (Command<string>)GetValue(SelectedItemChangedCommandProperty);

            set
            {
                if (Equals(SelectedItemChangedCommand, value))
                {
                    return;
                }
                SetValue(SelectedItemChangedCommandProperty, value);
                OnPropertyChanged(nameof(SelectedItemChangedCommand));
            }
        }

        //event
        public event SelectedItemChangedEventHandler SelectedItemChanged;

        public string ItemSelected
        {
            get => (string)GetValue(ItemSelectedProperty);

            set
            {
                // An ordinal comparison, so text differing only by case or culture still counts as
                // a new selection.
                if (string.Equals(ItemSelected, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetValue(ItemSelectedProperty, value);
                OnPropertyChanged(nameof(ItemSelected));
            }
        }

        static void OnItemSelectedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Sender is the control itself. The event and the command both receive the new string,
            // which can be null.
            var control = bindable as SelectedControl;
            control.SelectedItemChanged?.Invoke(control, new SelectedItemChangedEventArgs(newValue));
            control.SelectedItemChangedCommand?.Execute(newValue);
        }

        public List<string> Children

        {
            get => (List<string>)GetValue(ChildrenProperty);

            set
            {
                if (Equals(Children, value))
                {
                    return;
                }
                SetValue(ChildrenProperty, value);
                OnPropertyChanged(nameof(Children));
            }
        }


        public Color TextColor

        {
            get => (Color)GetValue(TextColorProperty);

            set
            {
                if (TextColor == value)
                {
                    return;
                }
                SetValue(TextColorProperty, value);
                OnPropertyChanged(nameof(TextColor));
            }
        }

        public Color SelectedTextColor

        {
            get => (Color)GetValue(SelectedTextColorProperty);

            set
            {
                if (SelectedTextColor == value)
                {
                    return;
                }
                SetValue(SelectedTextColorProperty, value);
                OnPropertyChanged(nameof(SelectedTextColor));
            }
        }

        public Color SelectedContainerColor

        {
            get => (Color)GetValue(SelectedContainerColorProperty);

            set
            {
                if (SelectedContainerColor == value)
                {
                    return;
                }
                SetValue(SelectedContainerColorProperty, value);
                OnPropertyChanged(nameof(SelectedContainerColor));
            }
        }

        public bool AutoScroll

        {
            get => (bool)GetValue(AutoScrollProperty);

            set
            {
                if (AutoScroll == value)
                {
                    return;
                }
                SetValue(AutoScrollProperty, value);
                OnPropertyChanged(nameof(AutoScroll));
            }
        }

        /// <summary>
        /// Rebuilds all tabs from Children. Each tab is a Label inside a rounded Frame inside a
        /// StackLayout whose ClassId is the item text. The scroll view is then rewrapped and
        /// assigned as Content.
        /// </summary>
        void LoadChildrens()
        {
            _mainContentLayout.Children.Clear();

            foreach (string item in Children)
            {
                var lblContent = new Label { Text = item};
                lblContent.TextColor = TextColor;
                lblContent.FontSize = 12.0f;
                // The style key must exist in Application.Current.Resources.
                lblContent.Style = (Style)Application.Current.Resources["Label-Palanquin-Bold"];
                lblContent.Margin = new Thickness(10, 0);
                lblContent.HorizontalOptions = LayoutOptions.CenterAndExpand;
                var frameContainer = new Frame
                {
                    Content = lblContent,
                    Padding = new Thickness(2),
                    CornerRadius = 12f,
                    HasShadow = false
                };
                var sl = new StackLayout
                {
                    Spacing = 5,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                sl.Children.Add(frameContainer);
                // ClassId carries the text back on tap. With duplicates, for example Children A,
                // B, A, tapping the third tab sets "A", and IndexOf then highlights the first tab.
                sl.ClassId = item;
                _mainContentLayout.Children.Add(sl);
                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += delegate(object s, EventArgs e) {
                    // The sender is the StackLayout the gesture was added to, so its ClassId is
                    // the tapped item's text.
                    ItemSelected = ((StackLayout)s).ClassId;
                };
                sl.GestureRecognizers.Add(tapGesture);
            }
            _mainLayout.Content = _mainContentLayout;
            var layoutImageActions = new StackLayout
            {
                Spacing = 0,
            };
            layoutImageActions.Children.Add(_mainLayout);
            Content = layoutImageActions;
        }

        /// <summary>
        /// Restores the previous tab to white with TextColor, applies the selected colours to the
        /// new tab, and records it.
        /// </summary>
        void SelectElement(StackLayout itemSelected)
        {
            if (_lastElementSelected != null)
            {

                // First throws if no Frame is found. Every tab built by LoadChildrens holds its
                // Frame as the first child.
                var lastFrame = _lastElementSelected.Children.First(p => p is Frame);
                if (lastFrame is object)
                {
                    (lastFrame as Frame).BackgroundColor = Color.White;
                    ((Label)(lastFrame as Frame).Content).TextColor = TextColor;
                }
            }
            var frameChildComponent = itemSelected.Children.First(p => p is Frame);
            if (frameChildComponent is object)
            {
                (frameChildComponent as Frame).BackgroundColor = SelectedContainerColor;
                ((Label)(frameChildComponent as Frame).Content).TextColor = SelectedTextColor;
            }

            _lastElementSelected = itemSelected;
            if (AutoScroll)
            {
                var textActual = ((Label)(frameChildComponent as Frame).Content).Text;
                // The first and last tabs cannot be centred, so they are only brought into view. A
                // middle tab, such as B in A, B, C, is centred. The scroll is started and not
                // awaited.
                if (textActual == Children.First() || textActual == Children.Last())
                {
                    _mainLayout.ScrollToAsync(_lastElementSelected, ScrollToPosition.MakeVisible, true);
                }
                else
                {
                    _mainLayout.ScrollToAsync(_lastElementSelected, ScrollToPosition.Center, true);
                }
            }

        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == ItemSelectedProperty.PropertyName)
            {
                if (Children != null && Children.Count > 0)
                {
                    // An item that is not in Children gives an index of -1 and leaves the
                    // highlight unchanged.
                    var index = Children.IndexOf(ItemSelected);
                    if (index >= 0)
                    {
                        SelectElement(_mainContentLayout.Children[index] as StackLayout);
                    }
                }
            }
            else if (propertyName == ChildrenProperty.PropertyName)
            {
                if (Children != null)
                {
                    // The rebuild discards the old tab views, so the highlight has to be reapplied
                    // afterwards by one of the branches below.
                    LoadChildrens();

                    if (string.IsNullOrEmpty(ItemSelected))
                    {
                        ItemSelected = Children.FirstOrDefault();
                    }
                    else if (Children.IndexOf(ItemSelected) < 0)
                    {
                        // For example, if "B" was selected and the new list is A, C, the selection
                        // moves to "A". Setting the value goes back through the ItemSelected
                        // branch, which highlights the tab.
                        ItemSelected = Children.FirstOrDefault();
                    }
                    else
                    {
                        // The selection is still valid, so ItemSelected does not change and no
                        // notification fires. The new tab is highlighted directly instead.
                        SelectElement(_mainContentLayout.Children[Children.IndexOf(ItemSelected)] as StackLayout);
                    }
                }
                
            }
        }

        // Muestra u oculta el indicador de mensajes nuevos en la opción "Mensajes"
        public void UpdateIconChat(bool newMessages)
        {
            // Looks up the tab by its ClassId, which is the item text.
            var chatItem = _mainContentLayout.Children.FirstOrDefault(item => item.ClassId == "Mensajes") as StackLayout;
            if (chatItem == null)
                return;
            // The red dot is created once and afterwards only has its visibility toggled.
            // Rebuilding the tabs removes it.
            var indicator = chatItem.Children.FirstOrDefault(item => item is BoxView);
            if (indicator == null)
            {
                indicator = new BoxView { Color = Color.Red, WidthRequest = 8, HeightRequest = 8, HorizontalOptions = LayoutOptions.Center };
                chatItem.Children.Add(indicator);
            }
            indicator.IsVisible = newMessages;
        }

        /// <summary>
        /// Only the inner layouts are created here. Content stays empty until Children is assigned
        /// and LoadChildrens runs.
        /// </summary>
        public SelectedControl()
        {
            _mainContentLayout = new StackLayout
            {
                Spacing = 15,
                Padding = new Thickness(0,5,0,5),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.FromHex("#F2F2F2")

            };

            _mainLayout = new ScrollViewWithNotBar
            {
                Padding = 0,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalOptions = LayoutOptions.Start,
                Orientation = ScrollOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand

            };
        }

    }
}
