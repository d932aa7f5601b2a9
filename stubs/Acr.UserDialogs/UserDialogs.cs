// Stands in for Acr.UserDialogs: each dialog waits in UserDialogs.Open until the device host's user answers it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
    }

    public class AlertConfig
    {
        public static string DefaultOkText { get; set; } = "Ok";

        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = DefaultOkText;
        /// <summary>
        /// This stub stores AndroidStyleId but never reads it. In Acr.UserDialogs it picks the
        /// Android theme the alert is drawn with.
        /// </summary>
        public int? AndroidStyleId { get; set; }
    }

    public class ConfirmConfig
    {
        public static string DefaultOkText { get; set; } = "Ok";
        public static string DefaultCancelText { get; set; } = "Cancel";

        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = DefaultOkText;
        public string CancelText { get; set; } = DefaultCancelText;
    }

    public enum DialogKind { Alert, Confirm, ActionSheet }

    /// <summary>An open dialog as the phone shows it; Answer closes it with one of its buttons.</summary>
    public class Dialog
    {
        private readonly Action<string> _onAnswer;

        internal Dialog(DialogKind kind, string title, string message, IEnumerable<string> buttons, Action<string> onAnswer)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => b != null).ToList();
            _onAnswer = onAnswer;
        }

        public DialogKind Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }

        /// <summary>False when the dialog has no such button (case is ignored) or is already closed.</summary>
        public bool Answer(string button)
        {
            var chosen = Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase));
            if (chosen == null || !UserDialogs.Close(this))
                return false;
            _onAnswer(chosen);
            return true;
        }
    }

    public class UserDialogs : IUserDialogs
    {
        /// <summary>
        /// In this stub, Instance works at once. Acr.UserDialogs on Android needs Init with an
        /// activity before its dialogs can show.
        /// </summary>
        public static IUserDialogs Instance { get; set; } = new UserDialogs();

        /// <summary>Dialogs on screen, oldest first; the last one is on top.</summary>
        public static ObservableCollection<Dialog> Open { get; } = new ObservableCollection<Dialog>();

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            var dialog = Show(DialogKind.Alert, title, message, new[] { okText ?? AlertConfig.DefaultOkText }, _ => { });
            return new Closer(dialog);
        }

        public Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null)
        {
            return Ask(DialogKind.Alert, config.Title, config.Message, new[] { config.OkText }, cancelToken, _ => true);
        }

        public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            return Ask(DialogKind.Confirm, config.Title, config.Message, new[] { config.OkText, config.CancelText }, cancelToken, b => b == config.OkText);
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var all = (buttons ?? Array.Empty<string>()).Append(destructive).Append(cancel);
            return Ask(DialogKind.ActionSheet, title, null, all, cancelToken, b => b);
        }

        private static Task<T> Ask<T>(DialogKind kind, string title, string message, IEnumerable<string> buttons, CancellationToken? cancelToken, Func<string, T> result)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            var dialog = Show(kind, title, message, buttons, b => tcs.TrySetResult(result(b)));
            if (cancelToken is CancellationToken token)
            {
                var registration = token.Register(() =>
                {
                    Close(dialog);
                    tcs.TrySetCanceled(token);
                });
                tcs.Task.ContinueWith(_ => registration.Dispose(), TaskScheduler.Default);
            }
            return tcs.Task;
        }

        private static Dialog Show(DialogKind kind, string title, string message, IEnumerable<string> buttons, Action<string> onAnswer)
        {
            var dialog = new Dialog(kind, title, message, buttons, onAnswer);
            lock (Open)
                Open.Add(dialog);
            return dialog;
        }

        internal static bool Close(Dialog dialog)
        {
            lock (Open)
                return Open.Remove(dialog);
        }

        private sealed class Closer : IDisposable
        {
            private readonly Dialog _dialog;

            public Closer(Dialog dialog) => _dialog = dialog;

            public void Dispose() => Close(_dialog);
        }
    }
}
