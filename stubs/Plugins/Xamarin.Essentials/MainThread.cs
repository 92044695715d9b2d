// Stand-in for Xamarin.Essentials 1.6 (not the real package): MainThread posts to the stand-in UI loop of Xamarin.Forms.
using System;
using System.Threading.Tasks;
using Xamarin.Forms.StandIn;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static bool IsMainThread => UiLoop.IsOnLoop;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread) action();
            else UiLoop.Post(action);
        }

        public static Task InvokeOnMainThreadAsync(Action action) => UiLoop.RunAsync(action);
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func) => UiLoop.RunAsync(func);
        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => UiLoop.RunAsync(funcTask);
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) => UiLoop.RunAsync(funcTask);
    }
}
