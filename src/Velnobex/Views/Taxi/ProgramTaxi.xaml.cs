/*
 * Runs a popup page where the user picks a day and an hour for a scheduled taxi pickup, with a
 * view-model it creates itself. The constructor subscribes page handlers to the view-model's
 * events and builds the hour and day list rows in code. Each row's tap sends the row item to a
 * command bound on the page. Picking an hour clears every hour's highlight, then accepts the slot
 * only if it is at least one hour ahead and writes the pickup time onto the selected day.
 * Activation and hiding do nothing unless the view-model's ShowMap flag is set.
 */
using System;
using Velnobex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;
using Velnobex.ViewModels.Taxi;
using Synchro;
using MapsApiPlace.Services;

namespace Velnobex.Views.Taxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramTaxi : Rg.Plugins.Popup.Pages.PopupPage
    {
        #region Fields
        /// <summary>
        /// Created with the page; it serves as both the binding context and the source of every
        /// event handled here.
        /// </summary>
        ProgramTaxiViewModel vm = new ProgramTaxiViewModel();
        #endregion

        #region Constructors

        public ProgramTaxi()
        {
            InitializeComponent();
            BindingContext = vm;
            vm.Message += OnMessage;
            vm.Active += OnActive;
            vm.Hide += OnHide;
            vm.MessageAll += OnMessageAll;
            vm.HourCommand += (sender, hour) => OnSelectedHour(hour);

            listHours.ItemTemplate = new DataTemplate(() =>
            {
                StackLayout content = new StackLayout();
                Label label = new Label
                {
                    Style = (Style)Application.Current.Resources["Label-Palanquin-Regular"]
                };
                label.TextColor = Color.Black;
                // Enabled state, opacity and background come from each hour item, so the
                // view-model can grey out or highlight a slot without rebuilding the list.
                content.SetBinding(IsEnabledProperty, new Binding("EnabledHour"));
                content.SetBinding(OpacityProperty, new Binding("OpacityHour"));
                content.SetBinding(BackgroundColorProperty, new Binding("BackgroundColorHour"));
                label.SetBinding(Label.TextProperty, new Binding("hourText"));
                TapGestureRecognizer DoubleTapGesture = new TapGestureRecognizer();
                // The command binding uses the page as its source rather than the row item, while
                // the "." binding below passes the row item itself as the parameter.
                DoubleTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("HourCommand", source: this));
                DoubleTapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                content.GestureRecognizers.Add(DoubleTapGesture);
                content.Children.Add(label);
                var viewCell = new ViewCell
                {
                    View = content
                };
                // Gives each generated cell its own name scope instead of sharing one across rows
                // built from this template.
                NameScope.SetNameScope(viewCell, new NameScope());
                return viewCell;
            });

            listDays.ItemTemplate = new DataTemplate(() =>
            {
                StackLayout content = new StackLayout();
                Label label = new Label
                {
                    Style = (Style)Application.Current.Resources["Label-Palanquin-Regular"]
                };
                label.TextColor = Color.Black;
                // Day rows bind only background and text, so they stay enabled and fully opaque.
                content.SetBinding(BackgroundColorProperty, new Binding("BackgroundColorDay"));
                label.SetBinding(Label.TextProperty, new Binding("dayText"));
                TapGestureRecognizer DoubleTapGesture = new TapGestureRecognizer();
                DoubleTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DayCommand", source: this));
                DoubleTapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                content.GestureRecognizers.Add(DoubleTapGesture);
                content.Children.Add(label);
                var viewCell = new ViewCell
                {
                    View = content
                };
                NameScope.SetNameScope(viewCell, new NameScope());
                return viewCell;
            });
        }
        #endregion

        #region Events Page


        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        protected override bool OnBackButtonPressed()
        {
            vm.HidedMenu();
            // Returning true marks the back press as handled, so the popup is hidden through the
            // view-model instead of the default back behaviour.
            return true;
        }
        #endregion

        #region Events Actions

        private void Program_Clicked(object sender, EventArgs e)
        {
            
        }

        void OnSelectedHour(ProgramTaxiViewModel.Hour hour)
        {
            // Clearing every hour first means at most one hour stays selected, and none stays
            // selected if the new choice is rejected.
            foreach (var h in vm.Hours)
            {
                h.BackgroundColorHour = Color.White;
                h.isSelected = false;
            }
            var programDate = DateTime.Parse(vm.Day_Selected.day);
            // Keeps the parsed day's date and takes the hours, minutes and seconds from the tapped
            // slot; an unparsable day string makes DateTime.Parse throw.
            programDate = new DateTime(programDate.Year, programDate.Month, programDate.Day, hour.hour.Hours, hour.hour.Minutes, hour.hour.Seconds);
            var CurrentDate = DateTime.Now;
            var restDate = programDate - CurrentDate;
            // Example: at 14:30, a 15:15 slot on the same day gives 0.75 hours and is rejected,
            // while 15:30 gives exactly 1.0 and is accepted.
            if(restDate.TotalHours < 1)
            {
                Global.ShowToastError(Language.app.T0005("0098"));
            } else
            {
                hour.isSelected = true;
                hour.BackgroundColorHour = Color.FromRgb(0, 150, 115);
                // The pickup time is the day text, a space, then the hour's display text.
                vm.Day_Selected.pickUpTime = vm.Day_Selected.day + " " + hour.hourText;
                vm.Day_Selected.isSelected = true;
                vm.Day_Selected.BackgroundColorDay = Color.FromRgb(0, 150, 115);
            }
        }

        #endregion

        #region Methods

        void OnActive(string parameters)
        {
            if(vm.ShowMap)
            {
                vm.Configuration(parameters);
                Device.BeginInvokeOnMainThread(() => {
                    // Margins are set on the main thread so the calendar and main grid start below
                    // Global.HeightCutSafe.
                    expanderCalendar.Margin = new Thickness(0, Global.HeightCutSafe, 0, 0);
                    gridMain.Margin = new Thickness(0, Global.HeightCutSafe, 0, 0);
                });
                // The main content shows only when IsValidTg returns true; otherwise the
                // NoInternet view shows instead.
                ContentMain.IsVisible = vm.IsValidTg();
                NoInternet.IsVisible = !ContentMain.IsVisible;
            }
        }

        void OnHide(bool isHide = false)
        {
            if (vm.ShowMap)
            {
                vm.Hidden(isHide);
            }
        }

        void OnMessageAll(Jobs.TicketInfo TT)
        {
            
        }

        void OnMessage(Jobs.TicketInfo TT)
        {
            
        }
        #endregion
    }
}
