/*
 * Attached property that, when set to true on a ListView, keeps the view's HeightRequest equal to
 * its item count times its fixed RowHeight. Turning it on hooks the view's PropertyChanged and,
 * through Resubscribe, the CollectionChanged event of an observable ItemsSource. Turning it off
 * removes both. Each view's collection handler is kept in a ConditionalWeakTable, so it can be
 * detached when the source is replaced without the table keeping the view alive.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Velnobex.Behaviors
{
    public static class ListViewBehavior
    {
        public static readonly BindableProperty DynamicHeightEnabledProperty =
            BindableProperty.CreateAttached("DynamicHeightEnabled", typeof(bool), typeof(ListViewBehavior), false, propertyChanged: OnDynamicHeightEnabledChanged);

        private sealed class Subscription
        {
            public INotifyCollectionChanged Source;
            public NotifyCollectionChangedEventHandler Handler;
        }

        private static readonly ConditionalWeakTable<ListView, Subscription> Subscriptions = new ConditionalWeakTable<ListView, Subscription>();

        private static void Resubscribe(ListView listView, bool enabled)
        {
            // Detaches from the previous source before attaching, so a replaced ItemsSource stops
            // driving the height and one list never carries two collection handlers.
            if (Subscriptions.TryGetValue(listView, out var old))
            {
                old.Source.CollectionChanged -= old.Handler;
                Subscriptions.Remove(listView);
            }
            // A source that is not observable, such as an array, still sets the height once, but
            // later changes to it are not followed.
            if (enabled && listView.ItemsSource is INotifyCollectionChanged source)
            {
                var sub = new Subscription { Source = source, Handler = (s, args) => UpdateHeight(listView) };
                source.CollectionChanged += sub.Handler;
                Subscriptions.Add(listView, sub);
            }
        }

        public static bool GetDynamicHeightEnabled(BindableObject view) => (bool)view.GetValue(DynamicHeightEnabledProperty);

        public static void SetDynamicHeightEnabled(BindableObject view, bool value) => view.SetValue(DynamicHeightEnabledProperty, value);

        static void OnDynamicHeightEnabledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // On anything other than a ListView the value is stored but has no effect.
            if (!(bindable is ListView listView))
                return;
            if ((bool)newValue)
            {
                listView.PropertyChanged += ListView_PropertyChanged;
                Resubscribe(listView, true);
                UpdateHeight(listView);
            }
            else
            {
                listView.PropertyChanged -= ListView_PropertyChanged;
                Resubscribe(listView, false);
            }
        }

        static void ListView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ListView.ItemsSourceProperty.PropertyName)
                Resubscribe((ListView)sender, true);
            if (e.PropertyName == ListView.ItemsSourceProperty.PropertyName || e.PropertyName == ListView.RowHeightProperty.PropertyName)
                UpdateHeight((ListView)sender);
        }

        // El alto de la lista sigue a sus renglones cuando tienen alto fijo
        static void UpdateHeight(ListView listView)
        {
            // Without a positive fixed RowHeight or a source, HeightRequest keeps its previous
            // value.
            if (listView.RowHeight <= 0 || listView.ItemsSource == null)
                return;
            // Counts by enumerating the whole source each time. For example, 7 items with
            // RowHeight 44 give 308.
            listView.HeightRequest = listView.ItemsSource.Cast<object>().Count() * listView.RowHeight;
        }
    }
}
