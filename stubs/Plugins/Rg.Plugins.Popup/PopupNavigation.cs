// Stand-in for Rg.Plugins.Popup 2.x (not the real package): the popup stack (PopupNavigation.Instance), its obsolete static shims and the INavigation extensions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static IPopupNavigation instance;

        public static IPopupNavigation Instance
        {
            get => instance ??= new PopupNavigationImpl();
            set => instance = value;
        }

        [Obsolete("Use PopupNavigation.Instance.PopupStack")]
        public static IReadOnlyList<PopupPage> PopupStack => Instance.PopupStack;

        [Obsolete("Use PopupNavigation.Instance.PushAsync")]
        public static Task PushAsync(PopupPage page, bool animate = true) => Instance.PushAsync(page, animate);

        [Obsolete("Use PopupNavigation.Instance.PopAllAsync")]
        public static Task PopAllAsync(bool animate = true) => Instance.PopAllAsync(animate);
    }

    // Runs on the caller's thread; every call is done when it returns. Misuse throws as the real one does
    // (pushing a page twice, popping an empty stack, removing a page that is not on it).
    sealed class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();
        readonly object gate = new object();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (gate) return stack.ToList().AsReadOnly(); }
        }

        /// <summary>
        /// The animate argument is ignored here and the page's Animation is never called, unlike
        /// Rg.Plugins.Popup, which awaits the appearing animation when animate and
        /// IsAnimationEnabled are both true.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            lock (gate)
            {
                if (stack.Contains(page))
                    throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                stack.Add(page);
            }
            page.Parent = Application.Current?.MainPage;
            page.SendAppearing();
            page.RunAppearingAnimation();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage top;
            lock (gate)
            {
                if (stack.Count == 0) throw new IndexOutOfRangeException("No Page in PopupStack");
                top = stack[stack.Count - 1];
            }
            return RemovePageAsync(top, animate);
        }

        public Task PopAllAsync(bool animate = true)
        {
            List<PopupPage> pages;
            lock (gate)
            {
                if (stack.Count == 0) throw new IndexOutOfRangeException("No Page in PopupStack");
                pages = stack.ToList();
            }
            foreach (var page in pages)
            {
                bool still;
                lock (gate) still = stack.Contains(page);
                if (still) Remove(page);
            }
            return Task.CompletedTask;
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            lock (gate)
            {
                if (!stack.Contains(page))
                    throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            }
            Remove(page);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Calls the disappearing hooks back to back without awaiting the page's Animation, where
        /// the package runs Animation.Disappearing between OnDisappearingAnimationBegin and
        /// OnDisappearingAnimationEnd when animation is on.
        /// </summary>
        void Remove(PopupPage page)
        {
            page.RunDisappearingAnimation();
            page.SendDisappearing();
            lock (gate) stack.Remove(page);
            page.Parent = null;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true) => PopupNavigation.Instance.PushAsync(page, animate);
        public static Task PopPopupAsync(this INavigation sender, bool animate = true) => PopupNavigation.Instance.PopAsync(animate);
        public static Task PopAllPopupAsync(this INavigation sender, bool animate = true) => PopupNavigation.Instance.PopAllAsync(animate);
        public static Task RemovePopupPageAsync(this INavigation sender, PopupPage page, bool animate = true) => PopupNavigation.Instance.RemovePageAsync(page, animate);
    }
}

namespace Rg.Plugins.Popup
{
    // What the Android platform does with the hardware back button while popups are shown.
    public static class Popup
    {
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var stack = PopupNavigation.Instance.PopupStack;
            if (stack.Count > 0)
            {
                var top = stack[stack.Count - 1];
                if (!top.SendBackButtonPressed() && PopupNavigation.Instance.PopupStack.Contains(top))
                    PopupNavigation.Instance.RemovePageAsync(top);
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }
    }
}
