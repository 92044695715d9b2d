/*
 * A popup chat page that passes the chat cell, its list control and the push flag to a ChatVM set
 * as binding context, then answers user gestures and app messages. While shown, it listens for
 * "mensaje" messages and has the view model download messages for the stored chat, and it stops
 * listening when hidden. Tapping the scroll prompt moves queued messages into the list and scrolls
 * to the end, while the tap handler or a right swipe removes the popup.
 */
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;
using System;
using Velnobex.Controls;
using Velnobex.Effects;
using Velnobex.Helpers;
using Velnobex.Services;
using Velnobex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Chat : PopUpRender
    {
        /// <summary>
        /// Kept so each "mensaje" refresh can pass the same chat back to the view model.
        /// </summary>
        private ViewCellChat chat;
        public Chat(ViewCellChat chat, bool fromPush = false)
        {
            this.chat = chat;
            InitializeComponent();
            // The keyboard offset is turned on only on iOS.
            if (Device.RuntimePlatform == "iOS")
            {
                this.HasKeyboardOffset = true;
            }
            else
            {
                this.HasKeyboardOffset = false;
            }

            // ChatList is assigned by InitializeComponent, so the view model must be built after
            // that call.
            BindingContext = new ChatVM(chat, ChatList, fromPush);
            NavigationPage.SetHasBackButton(this, false);

            ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = (Color)Application.Current.Resources["GreySkyVelnobex"];
            RenderView();

            // Background taps do not close the popup; only the tap handler or a right swipe does.
            this.CloseWhenBackgroundIsClicked = false;
         
        }
       
        // en iOS ajusta el alto de la caja de texto
        void RenderView()
        {
            if (Device.RuntimePlatform == Device.iOS)
                chatTextInput.HeightRequest = 40;
        }

        public void ScrollTap(object sender, EventArgs e)
        {
            lock (new object())
            {
                if (BindingContext != null)
                {
                    var vm = BindingContext as ChatVM;
                    Device.BeginInvokeOnMainThread(() => {
                        while (vm.DelayedMessages.Count > 0)
                        {
                            // Each dequeued message goes to index 0, so a queue holding A then B
                            // leaves B ahead of A at the head of the list.
                            vm.Messages.Insert(0,
                                vm.DelayedMessages.Dequeue());
                        }
                        vm.ShowScrollTap = false;
                        vm.LastMessageVisible = true;
                        vm.PendingMessageCount = 0;
                        this.ChatList?.ScrollToLast();
                    });
                }
            }
        }

        public void OnListTapped(object sender, ItemTappedEventArgs e)
        {
            this.UnFocusEntry();
        }

        #region -- Eventos --


        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            CloseWindow();
        }

        private async void CloseWindow()
        {
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

    

        #endregion

        protected override void OnAppearing()
        {
            App.Vista = "Chat";

            // The payload is ignored, so any "mensaje" message triggers a download, and any
            // exception it throws is swallowed.
            MessagingCenter.Subscribe<string>(this, "mensaje", (mensaje) =>
            {
                try
                {
                    if (this.BindingContext != null)
                    {
                        (this.BindingContext as ChatVM).DownloadMessages(chat);
                    }
                }
                catch { }
            });

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Pairs with the subscription in OnAppearing, so the handler does not run while hidden
            // or get added twice on reappearing.
            MessagingCenter.Unsubscribe<string>(this, "mensaje");
            base.OnDisappearing();
        }
        public void UnFocusEntry()
        {
            chatTextInput?.Unfocus();
        }

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // Swipes in other directions do nothing.
            if(e.Direction == SwipeDirection.Right)
                CloseWindow();
        }
    }
}
