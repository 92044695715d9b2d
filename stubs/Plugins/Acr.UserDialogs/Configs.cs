// Stand-in for Acr.UserDialogs 7.x (not the real package): the dialog configuration classes.
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs
{
    public enum MaskType { None, Clear, Black, Gradient }

    public enum InputType { Default, Email, Name, Number, DecimalNumber, Password, NumericPassword, Phone, Url }

    public enum ToastPosition { Top, Bottom }

    public class AlertConfig
    {
        public static string DefaultOkText { get; set; } = "Ok";

        public string OkText { get; set; } = DefaultOkText;
        public string Title { get; set; }
        public string Message { get; set; }
        public Action OnAction { get; set; }

        public AlertConfig SetOkText(string text) { OkText = text; return this; }
        public AlertConfig SetTitle(string title) { Title = title; return this; }
        public AlertConfig SetMessage(string message) { Message = message; return this; }
        public AlertConfig SetAction(Action action) { OnAction = action; return this; }
    }

    public class ConfirmConfig
    {
        public static string DefaultYes { get; set; } = "Yes";
        public static string DefaultNo { get; set; } = "No";
        public static string DefaultOkText { get; set; } = "Ok";
        public static string DefaultCancelText { get; set; } = "Cancel";

        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = DefaultOkText;
        public string CancelText { get; set; } = DefaultCancelText;
        public Action<bool> OnAction { get; set; }

        public ConfirmConfig UseYesNo() { OkText = DefaultYes; CancelText = DefaultNo; return this; }
        public ConfirmConfig SetTitle(string title) { Title = title; return this; }
        public ConfirmConfig SetMessage(string message) { Message = message; return this; }
        public ConfirmConfig SetOkText(string text) { OkText = text; return this; }
        public ConfirmConfig SetCancelText(string text) { CancelText = text; return this; }
        public ConfirmConfig SetAction(Action<bool> action) { OnAction = action; return this; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
        public string Value => Text;
    }

    public class PromptConfig
    {
        public static string DefaultOkText { get; set; } = "Ok";
        public static string DefaultCancelText { get; set; } = "Cancel";

        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = DefaultOkText;
        public string CancelText { get; set; } = DefaultCancelText;
        public bool IsCancellable { get; set; } = true;
        public string Placeholder { get; set; }
        public string Text { get; set; }
        public int? MaxLength { get; set; }
        public InputType InputType { get; set; } = InputType.Default;
        public Action<PromptResult> OnAction { get; set; }

        public PromptConfig SetTitle(string title) { Title = title; return this; }
        public PromptConfig SetMessage(string message) { Message = message; return this; }
        public PromptConfig SetOkText(string text) { OkText = text; return this; }
        public PromptConfig SetCancelText(string text) { IsCancellable = text != null; CancelText = text; return this; }
        public PromptConfig SetPlaceholder(string placeholder) { Placeholder = placeholder; return this; }
        public PromptConfig SetText(string text) { Text = text; return this; }
        public PromptConfig SetMaxLength(int maxLength) { MaxLength = maxLength; return this; }
        public PromptConfig SetInputMode(InputType inputType) { InputType = inputType; return this; }
        public PromptConfig SetAction(Action<PromptResult> action) { OnAction = action; return this; }
    }

    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null, string icon = null)
        {
            Text = text;
            Action = action;
            ItemIcon = icon;
        }

        public string Text { get; set; }
        public Action Action { get; set; }
        public string ItemIcon { get; set; }
    }

    public class ActionSheetConfig
    {
        public static bool DefaultUseBottomSheet { get; set; }

        public string Title { get; set; }
        public string Message { get; set; }
        public ActionSheetOption Cancel { get; set; }
        public ActionSheetOption Destructive { get; set; }
        public IList<ActionSheetOption> Options { get; set; } = new List<ActionSheetOption>();
        public bool UseBottomSheet { get; set; } = DefaultUseBottomSheet;
        public string ItemIcon { get; set; }

        public ActionSheetConfig SetTitle(string title) { Title = title; return this; }
        public ActionSheetConfig SetMessage(string message) { Message = message; return this; }
        public ActionSheetConfig SetUseBottomSheet(bool useBottomSheet) { UseBottomSheet = useBottomSheet; return this; }

        public ActionSheetConfig SetCancel(string text = null, Action action = null, string icon = null)
        {
            Cancel = new ActionSheetOption(text ?? "Cancel", action, icon);
            return this;
        }

        public ActionSheetConfig SetDestructive(string text = null, Action action = null, string icon = null)
        {
            Destructive = new ActionSheetOption(text ?? "Remove", action, icon);
            return this;
        }

        public ActionSheetConfig Add(string text, Action action = null, string icon = null)
        {
            Options.Add(new ActionSheetOption(text, action, icon));
            return this;
        }
    }

    public class ToastConfig
    {
        public static TimeSpan DefaultDuration { get; set; } = TimeSpan.FromSeconds(2.5);

        public ToastConfig(string message) => Message = message;

        public string Message { get; set; }
        public TimeSpan Duration { get; set; } = DefaultDuration;
        public ToastPosition Position { get; set; } = ToastPosition.Bottom;
        public string Icon { get; set; }
        public Action Action { get; set; }

        public ToastConfig SetDuration(TimeSpan duration) { Duration = duration; return this; }
        public ToastConfig SetDuration(int millis) { Duration = TimeSpan.FromMilliseconds(millis); return this; }
        public ToastConfig SetPosition(ToastPosition position) { Position = position; return this; }
        public ToastConfig SetIcon(string icon) { Icon = icon; return this; }
    }
}
