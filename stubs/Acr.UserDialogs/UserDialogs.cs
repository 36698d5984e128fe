// Stand-in for Acr.UserDialogs, which no registry here serves: the dialogs and toasts the app shows,
// printed on the console as the phone would show them. A confirm waits for the user's answer,
// which the phone's host hands in through Respond (typed as "ok" or "cancel").
using System;
using System.Drawing;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public class AlertConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; }

        public string CancelText { get; set; }
    }

    public enum ToastPosition
    {
        Top,
        Bottom
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public TimeSpan Duration { get; set; }

        public Color BackgroundColor { get; set; }

        public Color MessageTextColor { get; set; }

        public ToastPosition Position { get; set; }
    }

    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null);

        Task<bool> ConfirmAsync(ConfirmConfig config);

        IDisposable Toast(ToastConfig config);
    }

    public class UserDialogs : IUserDialogs
    {
        private readonly object sync = new object();
        private TaskCompletionSource<bool> pendingConfirm;

        public static IUserDialogs Instance { get; private set; } = new UserDialogs();

        public static void Init(object activity)
        {
            Instance = new UserDialogs();
        }

        /// <summary>
        /// The user's tap on the open confirm: true for its OK button, false for cancel. Returns
        /// false when no confirm is open.
        /// </summary>
        public static bool Respond(bool isOk)
        {
            var dialogs = (UserDialogs)Instance;
            TaskCompletionSource<bool> confirm;
            lock (dialogs.sync)
            {
                confirm = dialogs.pendingConfirm;
                dialogs.pendingConfirm = null;
            }
            return confirm != null && confirm.TrySetResult(isOk);
        }

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            Console.WriteLine($"[alert] {title}: {message} [{okText ?? "OK"}]");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Shows the dialog and completes with the user's answer; a new confirm replaces an open
        /// one, which then counts as cancelled.
        /// </summary>
        public async Task<bool> ConfirmAsync(ConfirmConfig config)
        {
            var confirm = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            TaskCompletionSource<bool> replaced;
            lock (sync)
            {
                replaced = pendingConfirm;
                pendingConfirm = confirm;
            }
            replaced?.TrySetResult(false);

            Console.WriteLine($"[confirm] {config.Title}: {config.Message} [ok: {config.OkText} | cancel: {config.CancelText}]");
            return await confirm.Task;
        }

        public IDisposable Toast(ToastConfig config)
        {
            Console.WriteLine($"[toast] {config.Message}");
            return new ToastHandle();
        }

        private sealed class ToastHandle : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
