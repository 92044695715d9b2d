/*
 * Extends ListView with two bindable commands that the appearing and disappearing events forward
 * each item to, plus helpers that scroll to the first or last item or drop the items.
 */
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Velnobex.Controls
{
    public class ExtendedListView : ListView
    {
        public static readonly BindableProperty ItemAppearingCommandProperty =
            BindableProperty.Create(nameof(ItemAppearingCommand), typeof(ICommand), typeof(ExtendedListView), default(ICommand));

        public static readonly BindableProperty ItemDisappearingCommandProperty =
            BindableProperty.Create(nameof(ItemDisappearingCommand), typeof(ICommand), typeof(ExtendedListView), default(ICommand));

        public ICommand ItemAppearingCommand
        {
            get => (ICommand)GetValue(ItemAppearingCommandProperty);
            set => SetValue(ItemAppearingCommandProperty, value);
        }

        public ICommand ItemDisappearingCommand
        {
            get => (ICommand)GetValue(ItemDisappearingCommandProperty);
            set => SetValue(ItemDisappearingCommandProperty, value);
        }

        public ExtendedListView()
        {
            // When no command is bound, the ?. turns the event into a no-op; the command receives
            // the item itself, not its index.
            ItemAppearing += (sender, e) => ItemAppearingCommand?.Execute(e.Item);
            ItemDisappearing += (sender, e) => ItemDisappearingCommand?.Execute(e.Item);
        }

        // Lleva la lista al primer elemento
        public void ScrollToTop()
        {
            // A null or empty source, or a first item that is null, skips the scroll; the scroll
            // is not animated.
            var first = ItemsSource?.Cast<object>().FirstOrDefault();
            if (first != null)
                ScrollTo(first, ScrollToPosition.Start, false);
        }

        // Suelta los elementos de la lista al cerrar la página
        public void OnDestroy()
        {
            ItemsSource = null;
        }

        // Lleva la lista al último mensaje
        public void ScrollToLast()
        {
            // LastOrDefault enumerates to the end of a source that is not a list; a null or empty
            // source, or a null last item, skips the scroll.
            var last = ItemsSource?.Cast<object>().LastOrDefault();
            if (last != null)
                ScrollTo(last, ScrollToPosition.End, false);
        }
    }
}
