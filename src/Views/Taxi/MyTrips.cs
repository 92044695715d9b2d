/*
 * Shows the user's taxi trips in a popup, split into segment tabs, and follows one ongoing trip
 * live. The constructor adds a skeleton placeholder and calls LoadData. LoadData fetches all trips
 * and puts the count of trips with a PathLogId on the "En curso" tab. If that count is above zero
 * it switches to that tab through MenuTabSelected; otherwise it fills the list. MenuTabSelected
 * marks the chosen tab, then either reloads everything for the all-tab or fetches that tab's
 * trips. When one of those trips has a PathLogId, it opens a SignalR hub connection that writes
 * client positions into that trip.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Velnobex.ApisConnection;
using Velnobex.ApisConnection.DataServices.Taxi;
using Velnobex.ApisConnection.Responses.Taxi;
using Velnobex.Helpers;
using Velnobex.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Taxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyTrips : PopupPage
    {
        public MyTrips()
        {
            InitializeComponent();

            DisplayLoading();

            NavigationPage.SetHasNavigationBar(this, false);

            LoadData();
        }

        /// <summary>
        /// TypeSegment defaults to 1, so the full list is shown when no trip is ongoing.
        /// MenuTabSelected passes its tab's trip count instead, so a tab with 0 trips reaches the
        /// NoData branch rather than an empty list.
        /// </summary>
        async void LoadData(int TypeSegment = 1)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                NoInternet.IsVisible = false;
                ContentMain.IsVisible = true;

                var segment = this.segment.Labels.ToList().Find(x => x.Name == "En curso");

                var list = await new ServiceTaxi().GetTrips();
                // A trip counts as ongoing when PathLogId is set; for example, 3 trips with two
                // PathLogIds give the badge 2 and switch to that tab.
                var listcontinue = list.FindAll(p => p.PathLogId != null);

                if (listcontinue.Count > 0)
                {
                    segment.Number = listcontinue.Count;

                    // Selecting the tab hands control to MenuTabSelected, which fetches that tab's
                    // trips and starts tracking.
                    MenuTabSelected(segment);
                }
                else
                {
                    segment.Number = 0;

                    if (TypeSegment != 0)
                    {
                        Listview(list);
                    }
                    else
                    {
                        NoData.IsVisible = true;
                        ListTrips.IsVisible = false;
                    }
                }
            }
            else
            {
                NoInternet.IsVisible = true;
                ContentMain.IsVisible = false;
            }

            // Reached on every path, including no internet, so the loading indicator never stays
            // up.
            loading.IsVisible = false;
        }

        /// <summary>
        /// Each call adds another skeleton item; MenuTabSelected clears LoadingStack once the
        /// network is confirmed.
        /// </summary>
        void DisplayLoading() => LoadingStack.Children.Add(new Template.Skeleton.ItemDriverHistory());

        void Back(object s, EventArgs e) => Navigation.PopPopupAsync(true);

        private void TryConnection_Clicked(object sender, EventArgs e) => Navigation.PopPopupAsync(true);

        /// <summary>
        /// The loop body runs once: it waits 100 ms on a background thread and then posts the list
        /// binding to the main thread. A list that is not IEnumerable leaves ItemsSource null.
        /// </summary>
        async void Listview(object list)
        {
            ListTrips.HasUnevenRows = true;

            await Task.Run(async () =>
            {
                while (true)
                {
                    Thread.Sleep(100);

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        ListTrips.SetBinding(Xamarin.Forms.ListView.ItemsSourceProperty, "ItemsSource");

                        ListTrips.ItemsSource = list as System.Collections.IEnumerable;

                        ScrolltMyTrips.IsVisible = true;
                    });

                    break;
                }
            });
        }

        private void OptionSegmentSelect(object sender, EventArgs e)
        {
            var e1 = e as SegmentValueModel;

            // aplied is true while MenuTabSelected runs, so the change raised by reassigning
            // segment.Labels does not start a second selection.
            if (e1.OptionSelected != null && !aplied)
                MenuTabSelected(e1.OptionSelected);
        }

        bool aplied;

        HubConnection hubConnection;

        async void MenuTabSelected(Models.TabOption option)
        {
            var selectedOption = option;
            var list = segment.Labels.ToList();
            // Used to scroll the bar to the chosen tab; later reused as the index of the tracked
            // trip.
            var itemindex = list.FindIndex(x => x.EqualsId(selectedOption.Id));

            aplied = true;

            foreach (var item in list)
            {
                item.IsSelected = false;
            }

            selectedOption.IsSelected = true;

            // Reassigning the whole list pushes the IsSelected changes to the segment control.
            segment.Labels = list;

            segment.ScrollToIndex(itemindex);

            // The all-tab goes straight to LoadData unless the no-internet view is showing; every
            // other case checks connectivity first.
            if (selectedOption.IsAll && !NoInternet.IsVisible)
                LoadData();
            else
            {
                DisplayLoading();

                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    NoInternet.IsVisible = false;
                    ContentMain.IsVisible = true;

                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        LoadingStack.Children.Clear();

                        if (selectedOption.IsAll)
                            LoadData();
                        else
                        {
                            var trips = await new ServiceTaxi().GetTrips(selectedOption.Id);

                            // Only the first trip of this tab with a PathLogId is tracked.
                            itemindex = trips.FindIndex(x => x.PathLogId != null);

                            if (itemindex >= 0)
                            {
                                Listview(trips);

                                var driverlocation = await Geolocation.GetLocationAsync(
                                    new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10))
                                );

                                // Disposing the previous connection keeps a single hub
                                // subscription when tabs are switched repeatedly.
                                if (hubConnection != null)
                                    await hubConnection.DisposeAsync();

                                hubConnection = new HubConnectionBuilder().WithUrl($"{GlobalSetting.Domain_hub}/tracker")
                                    .Build();

                                // The event name is "clients" plus the PathLogId, so only this
                                // trip's positions arrive; each one replaces the trip's stored
                                // ClientPosition.
                                hubConnection.On<ClientPositionResponse>("clients" + trips[itemindex].PathLogId, async (ClientPositionResponse response) =>
                                    {
                                        trips[itemindex].ClientPosition = response;
                                    });

                                await hubConnection.StartAsync();

                                // The location request above waits up to 10 seconds at best
                                // accuracy. ConnectClient is sent only when a location was
                                // obtained, with the driver's Id and those coordinates.
                                if (driverlocation != null)
                                    await hubConnection.SendAsync("ConnectClient", trips[itemindex].Driver.Id, driverlocation.Latitude, driverlocation.Longitude);
                            }
                            else
                                LoadData(trips.Count);
                        }
                    }
                }
                else
                {
                    NoInternet.IsVisible = true;
                    ContentMain.IsVisible = false;
                }
            }
            aplied = false;
        }

        /// <summary>
        /// Page resources take precedence over application resources for the same key.
        /// </summary>
        object FindResource(string key) =>
            Resources != null && Resources.TryGetValue(key, out var value) ? value : Application.Current.Resources[key];

        /// <summary>
        /// Each access builds a new template: a name label over a 1-unit line, with spacing -8
        /// pulling the line up under the label.
        /// </summary>
        DataTemplate SegmentItemTemplate => new DataTemplate(() =>
        {
            var label = new Label
            {
                Margin = new Thickness(20, 10),
                Style = (Style)FindResource("Label-Palanquin-Bold"),
                TextColor = (Color)FindResource("BlueText"),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            label.SetBinding(Label.TextProperty, "Name");

            // Selected items get a bold navy label; the line is navy by default and turns gray
            // through the trigger below when the item is not selected.
            var selectedLabel = new DataTrigger(typeof(Label)) { Binding = new Binding("IsSelected"), Value = "True" };
            selectedLabel.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            selectedLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindResource("NavyBlueVelnobex") });
            label.Triggers.Add(selectedLabel);

            var line = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = (Color)FindResource("NavyBlueVelnobex"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var unselectedLine = new DataTrigger(typeof(BoxView)) { Binding = new Binding("IsSelected"), Value = "False" };
            unselectedLine.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource("GrayVelnobex") });
            line.Triggers.Add(unselectedLine);

            var itemStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = -8
            };
            itemStack.Children.Add(label);
            itemStack.Children.Add(line);

            return itemStack;
        });
    }
}
