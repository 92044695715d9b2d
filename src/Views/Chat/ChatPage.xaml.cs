/*
 * Code-behind for a chat screen. The constructor builds a ChatVM over the chat and the ChatList
 * control, hides the back button and recolors the navigation bar. While the page is visible, each
 * "mensaje" message makes the view model download messages for this chat. Tapping the scroll
 * indicator moves queued delayed messages into the list. Taps and gestures either drop keyboard
 * focus or remove the page.
 */
using Acr.UserDialogs;
using Velnobex.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velnobex.Views.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatPage : ContentPage
    {
            private bool KeyboardAppears;

            private ViewCellChat chat;

            public ChatPage(ViewCellChat chat, bool fromPush = false)
            {
                this.chat = chat;
                InitializeComponent();

                BindingContext = new ChatVM(chat, ChatList, fromPush);
                NavigationPage.SetHasBackButton(this, false);
                ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = (Xamarin.Forms.Color)Application.Current.Resources["GreySkyVelnobex"];
                RenderView();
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
                        // The queue is drained and the indicator state reset together on the main
                        // thread.
                        Device.BeginInvokeOnMainThread (() =>
                        {
                            while (vm.DelayedMessages.Count > 0)
                            {
                                // Each dequeued item goes to index 0, so the order flips: a queue
                                // of A then B leaves B before A at the top of Messages.
                                vm.Messages.Insert (0, vm.DelayedMessages.Dequeue ());
                            }

                            vm.ShowScrollTap = false;
                            vm.LastMessageVisible = true;
                            vm.PendingMessageCount = 0;
                            // Messages are already flushed at this point, so the scroll reaches
                            // the real end of the list.
                            ChatList?.ScrollToLast();
                        });
                    }
                }
            }

            public void OnListTapped(object sender, ItemTappedEventArgs e)
            {
                UnFocusEntry();
            }

            private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
            {
                CloseWindow();
            }

            private async void CloseWindow()
            {                
                Navigation.RemovePage(this);
            }

            protected override void OnAppearing()
            {
                App.Vista = "Chat";
                // The message payload is ignored, and any exception from the download is
                // swallowed.
                MessagingCenter.Subscribe<string>(this, "mensaje", (mensaje) =>
                {
                    try
                    {
                        if (BindingContext != null)
                        {
                            var vm = (BindingContext as ChatVM);
                            vm.DownloadMessages(chat);
                        }
                    }
                    catch
                    {
                    }
                });
                base.OnAppearing();
            }

            protected override void OnDisappearing()
            {
                // Pairs with the subscription in OnAppearing, so no handler stays registered while
                // the page is hidden.
                MessagingCenter.Unsubscribe<string>(this, "mensaje");
                base.OnDisappearing();
            }

            public void UnFocusEntry()
            {
                chatTextInput?.Unfocus();
            }

            private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
            {
                // Only a rightward swipe closes the page.
                if(e.Direction == SwipeDirection.Right)
                {
                    CloseWindow();
                }
            }

            private void chatTextInput_Focused(object sender, FocusEventArgs e)
            {
                // Scrolls to the newest message whenever the text box gains focus.
                ChatList.ScrollToLast();
            }
        }
}
