/*
 * Popup page that lists items in a ListView inside a white frame, reports the chosen item to a
 * callback and then closes itself.
 */
using System;
using System.Collections;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using XamEffects;

namespace Velnobex.Controls
{
    public class DialogList : PopupPage
    {
        public DialogList(DataTemplate dataTemplate, ICollection itemSource, Action<SelectedItemChangedEventArgs> itemSelected)
        {
            // Thickness(20,50) gives 20 units of horizontal and 50 units of vertical margin around
            // the list.
            var  frame = new Frame()
            {
                Content = new ListView()
                {
                    ItemTemplate = dataTemplate,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    ItemsSource = itemSource
                },
                Background = Brush.White,
                Margin = new Thickness(20,50),
                
            };

            Content = frame;
            var list = (ListView)((Frame)Content).Content;
            // On selection the callback runs first, and then the popup is removed with animation.
            // Any exception thrown by the removal call is discarded, so the selection still
            // reaches the caller.
            list.ItemSelected += (o, e) =>
            {
                itemSelected?.Invoke(e);
                try
                {
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this,true);
                }
                catch
                {

                }
            };
        }
    }
}
