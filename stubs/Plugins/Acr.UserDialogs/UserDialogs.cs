// Stand-in for Acr.UserDialogs 7.x (not the real package): UserDialogs.Instance; every dialog goes through the Xamarin.Forms stand-in's dialog recorder.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.StandIn;

namespace Acr.UserDialogs
{
    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        int PercentComplete { get; set; }
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        IDisposable Alert(AlertConfig config);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null);
        IDisposable ActionSheet(ActionSheetConfig config);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        IDisposable Confirm(ConfirmConfig config);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);
        IDisposable Prompt(PromptConfig config);
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null);
        Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null);
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
        IDisposable Toast(string title, TimeSpan? dismissTimer = null);
        IDisposable Toast(ToastConfig cfg);
    }

    public static class UserDialogs
    {
        static IUserDialogs instance;

        public static IUserDialogs Instance
        {
            get => instance ??= new UserDialogsImpl();
            set => instance = value;
        }
    }

    sealed class UserDialogsImpl : IUserDialogs
    {
        IProgressDialog loading;

        /// <summary>
        /// Dispose does nothing in this stub, while the handle Acr.UserDialogs returns closes the
        /// open dialog when disposed.
        /// </summary>
        sealed class Nothing : IDisposable { public void Dispose() { } }

        static void Later(Action action)
        {
            if (action != null) UiLoop.Post(action);
        }

        static void Cancelled(CancellationToken? token) => token?.ThrowIfCancellationRequested();

        public IDisposable Alert(string message, string title = null, string okText = null) =>
            Alert(new AlertConfig { Message = message, Title = title, OkText = okText ?? AlertConfig.DefaultOkText });

        public IDisposable Alert(AlertConfig config)
        {
            Dialogs.Answer("alert", config.Title, config.Message, config.OkText);
            Later(config.OnAction);
            return new Nothing();
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null) =>
            AlertAsync(new AlertConfig { Message = message, Title = title, OkText = okText ?? AlertConfig.DefaultOkText }, cancelToken);

        public Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null)
        {
            Cancelled(cancelToken);
            Dialogs.Answer("alert", config.Title, config.Message, config.OkText);
            return Task.CompletedTask;
        }

        static ActionSheetOption Choose(ActionSheetConfig config)
        {
            var all = config.Options.Concat(new[] { config.Destructive, config.Cancel }).Where(o => o != null).ToList();
            var answer = Dialogs.Answer("actionsheet", config.Title, config.Message, all.Select(o => o.Text).ToArray());
            return all.FirstOrDefault(o => o.Text == answer);
        }

        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            Later(Choose(config)?.Action);
            return new Nothing();
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            Cancelled(cancelToken);
            var config = new ActionSheetConfig { Title = title };
            foreach (var b in buttons ?? new string[0]) config.Add(b);
            if (destructive != null) config.SetDestructive(destructive);
            if (cancel != null) config.SetCancel(cancel);
            return Task.FromResult(Choose(config)?.Text);
        }

        static bool AskConfirm(ConfirmConfig config) =>
            Dialogs.Answer("confirm", config.Title, config.Message, config.OkText, config.CancelText) == config.OkText;

        public IDisposable Confirm(ConfirmConfig config)
        {
            var ok = AskConfirm(config);
            if (config.OnAction != null) Later(() => config.OnAction(ok));
            return new Nothing();
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null) =>
            ConfirmAsync(new ConfirmConfig
            {
                Message = message,
                Title = title,
                OkText = okText ?? ConfirmConfig.DefaultOkText,
                CancelText = cancelText ?? ConfirmConfig.DefaultCancelText
            }, cancelToken);

        public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            Cancelled(cancelToken);
            return Task.FromResult(AskConfirm(config));
        }

        /// <summary>
        /// Placeholder and InputType are not used in this stub; Acr.UserDialogs shows the
        /// placeholder in the text box and picks the keyboard from InputType.
        /// </summary>
        static PromptResult AskPrompt(PromptConfig config)
        {
            var buttons = config.IsCancellable ? new[] { config.OkText, config.CancelText } : new[] { config.OkText };
            var text = Dialogs.Answer("prompt", config.Title, config.Message, buttons);
            if (text == null || (config.IsCancellable && text == config.CancelText)) return new PromptResult(false, null);
            if (text == config.OkText) text = config.Text ?? string.Empty;
            if (config.MaxLength.HasValue && text.Length > config.MaxLength.Value) text = text.Substring(0, config.MaxLength.Value);
            return new PromptResult(true, text);
        }

        public IDisposable Prompt(PromptConfig config)
        {
            var result = AskPrompt(config);
            if (config.OnAction != null) Later(() => config.OnAction(result));
            return new Nothing();
        }

        public Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null) =>
            PromptAsync(new PromptConfig
            {
                Message = message,
                Title = title,
                OkText = okText ?? PromptConfig.DefaultOkText,
                CancelText = cancelText ?? PromptConfig.DefaultCancelText,
                Placeholder = placeholder,
                InputType = inputType
            }, cancelToken);

        public Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
        {
            Cancelled(cancelToken);
            return Task.FromResult(AskPrompt(config));
        }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            loading?.Dispose();
            loading = Loading(title, null, null, true, maskType);
        }

        public void HideLoading()
        {
            loading?.Dispose();
            loading = null;
        }

        /// <summary>
        /// onCancel, cancelText and maskType are ignored in this stub, so no cancel button ever
        /// calls onCancel; Acr.UserDialogs shows such a button when onCancel is given.
        /// </summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var dialog = new ProgressDialog { Title = title };
            if (show) dialog.Show();
            return dialog;
        }

        public IDisposable Toast(string title, TimeSpan? dismissTimer = null) =>
            Toast(new ToastConfig(title) { Duration = dismissTimer ?? ToastConfig.DefaultDuration });

        /// <summary>
        /// Duration is ignored in this stub and the toast is only recorded; Acr.UserDialogs hides
        /// the toast once its Duration has passed.
        /// </summary>
        public IDisposable Toast(ToastConfig cfg)
        {
            Dialogs.Record("toast", null, cfg.Message);
            return new Nothing();
        }
    }

    sealed class ProgressDialog : IProgressDialog
    {
        string title;

        public string Title
        {
            get => title;
            set { title = value; if (IsShowing) StandIn.Loading.Title = value; }
        }

        public int PercentComplete { get; set; }
        public bool IsShowing { get; private set; }

        public void Show()
        {
            if (!IsShowing) Dialogs.Record("loading", title, null);
            IsShowing = true;
            StandIn.Loading.IsShown = true;
            StandIn.Loading.Title = title;
        }

        public void Hide()
        {
            if (!IsShowing) return;
            IsShowing = false;
            StandIn.Loading.IsShown = false;
            StandIn.Loading.Title = null;
        }

        public void Dispose() => Hide();
    }
}

namespace Acr.UserDialogs.StandIn
{
    // Stand-in only: what the loading overlay shows now.
    public static class Loading
    {
        public static bool IsShown { get; set; }
        public static string Title { get; set; }
    }
}
