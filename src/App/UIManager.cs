/*
 * Opens every modal dialog and message box in the WPF app through the dispatcher of
 * Application.Current, so callers on any thread can request a dialog. Each dialog method creates a
 * fresh control instance, passes it the given view model, and hands back a task that completes
 * when that control's ShowDialog call has finished. The dialog methods share no state, because
 * every call builds its own TaskCompletionSource and its own control, so several dialogs can be
 * requested independently. ShowMessageBox is the exception: it blocks the calling thread until the
 * box closes and returns a task that has already completed.
 */
using PackageAssistant.DI.Interfaces;
using PackageAssistant.UI.Controls.Dialogs;
using PackageAssistant.UI.Controls.Information;
using PackageAssistant.ViewModels.Controls.Dialogs;
using PackageAssistant.ViewModels.Controls.Information;
using System.Threading.Tasks;
using System.Windows;
using Apk = PackageAssistant.ViewModels.Controls.Apk;

namespace App
{
    /// <summary>
    /// Implements IUIManager. Most methods repeat one pattern: a per-call TaskCompletionSource, a
    /// dispatched async lambda that awaits the control's ShowDialog, and a finally block that
    /// completes the source.
    /// </summary>
    public class UIManager : IUIManager
    {
        /// <summary>
        /// Defaults viewModel to null and forwards it unchanged. Any handling of a missing model
        /// happens inside ShowDialog, not here.
        /// </summary>
        public Task ShowArchitecturesWindow(ArchitecturesDialogViewModel viewModel = null)
        {
            // This source is local to the call, so SetResult runs exactly once on it. Two
            // overlapping calls never share or double-complete a source.
            var awaitedTask = new TaskCompletionSource<bool>();

            // Dispatcher.Invoke runs the lambda on the UI thread but returns when the lambda
            // reaches its first await that does not complete at once. The returned task, not
            // Invoke, signals that the dialog is done.
            Application.Current
                .Dispatcher.Invoke(async () =>
                {
                    // The try/finally exists so the returned task still completes if ShowDialog
                    // throws. Otherwise a caller awaiting it would wait forever.
                    try
                    {
                        await new ArchitecturesDialogUserControl().ShowDialog(viewModel);
                    }
                    finally
                    {
                        // The result is always true and carries no answer from the dialog. Callers
                        // that need the user's choice must read it from the view model they passed
                        // in.
                        awaitedTask.SetResult(true);
                    }
                });

            // This task completes successfully both when ShowDialog finishes and when it throws.
            // The exception is not carried into this task.
            return awaitedTask.Task;
        }

        /// <summary>
        /// Same dispatch-and-await pattern as ShowArchitecturesWindow, using
        /// TotalStatsDialogUserControl.
        /// </summary>
        public Task ShowTotalStatsWindow(TotalStatsViewModel viewModel = null)
        {
            var awaitedTask = new TaskCompletionSource<bool>();

            Application.Current
                .Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        await new TotalStatsDialogUserControl().ShowDialog(viewModel);
                    }
                    finally
                    {
                        awaitedTask.SetResult(true);
                    }
                });

            return awaitedTask.Task;
        }

        /// <summary>
        /// Same pattern, showing GeoActivityStatsDialogUserControl with the optional view model.
        /// </summary>
        public Task ShowGeoActivityStatsWindow(GeoActivityStatsViewModel viewModel = null)
        {
            var awaitedTask = new TaskCompletionSource<bool>();

            Application.Current
                .Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        await new GeoActivityStatsDialogUserControl().ShowDialog(viewModel);
                    }
                    finally
                    {
                        awaitedTask.SetResult(true);
                    }
                });

            return awaitedTask.Task;
        }

        /// <summary>
        /// Same pattern, showing GeoActivityQrDialogUserControl with the optional view model.
        /// </summary>
        public Task ShowGeoActivityQrWindow(GeoActivityQrViewModel viewModel = null)
        {
            var awaitedTask = new TaskCompletionSource<bool>();

            Application.Current
                .Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        await new GeoActivityQrDialogUserControl().ShowDialog(viewModel);
                    }
                    finally
                    {
                        awaitedTask.SetResult(true);
                    }
                });

            return awaitedTask.Task;
        }

        /// <summary>
        /// Same pattern, showing SettingsDialogUserControl. Awaiting the result only means the
        /// dialog call finished, not that settings were saved.
        /// </summary>
        public Task ShowSettingsWindow(SettingsDialogViewModel viewModel = null)
        {
            var awaitedTask = new TaskCompletionSource<bool>();

            Application.Current
                .Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        await new SettingsDialogUserControl().ShowDialog(viewModel);
                    }
                    finally
                    {
                        awaitedTask.SetResult(true);
                    }
                });

            return awaitedTask.Task;
        }

        /// <summary>
        /// Same pattern, showing UserDialogUserControl with the optional view model.
        /// </summary>
        public Task ShowUserWindow(UserDialogViewModel viewModel = null)
        {
            var awaitedTask = new TaskCompletionSource<bool>();

            Application.Current
                .Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        await new UserDialogUserControl().ShowDialog(viewModel);
                    }
                    finally
                    {
                        awaitedTask.SetResult(true);
                    }
                });

            return awaitedTask.Task;
        }

        /// <summary>
        /// Unlike most methods here, viewModel has no default, so callers must supply one. The
        /// pattern is otherwise identical.
        /// </summary>
        public Task ShowInformationBox(InformationBoxViewModel viewModel)
        {
            var awaitedTask = new TaskCompletionSource<bool>();

            Application.Current
                .Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        await new InformationBox().ShowDialog(viewModel);
                    }
                    finally
                    {
                        awaitedTask.SetResult(true);
                    }
                });

            return awaitedTask.Task;
        }

        /// <summary>
        /// Requires a view model like ShowInformationBox, and shows a new TextInformationBox each
        /// call.
        /// </summary>
        public Task ShowTextInformationBox(TextInformationBoxViewModel viewModel)
        {
            var awaitedTask = new TaskCompletionSource<bool>();

            Application.Current
                .Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        await new TextInformationBox().ShowDialog(viewModel);
                    }
                    finally
                    {
                        awaitedTask.SetResult(true);
                    }
                });

            return awaitedTask.Task;
        }

        /// <summary>
        /// Same pattern, showing PAInformationUserControl with the optional view model.
        /// </summary>
        public Task ShowPAInformationWindow(PAInformationViewModel viewModel = null)
        {
            var awaitedTask = new TaskCompletionSource<bool>();

            Application.Current
                .Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        await new PAInformationUserControl().ShowDialog(viewModel);
                    }
                    finally
                    {
                        awaitedTask.SetResult(true);
                    }
                });

            return awaitedTask.Task;
        }

        /// <summary>
        /// The parameter type is the Apk alias declared in the usings, and the value is forwarded
        /// as is to ApkInformationUserControl.
        /// </summary>
        public Task ShowApkInformationWindow(Apk viewModel = null)
        {
            var awaitedTask = new TaskCompletionSource<bool>();

            Application.Current
                .Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        await new ApkInformationUserControl().ShowDialog(viewModel);
                    }
                    finally
                    {
                        awaitedTask.SetResult(true);
                    }
                });

            return awaitedTask.Task;
        }

        /// <summary>
        /// The completed task holds only true, so the yes or no answer has to be read from the
        /// YesOrNoControlViewModel after awaiting.
        /// </summary>
        public Task ShowYesOrNoInformationWindow(YesOrNoControlViewModel viewModel = null)
        {
            var awaitedTask = new TaskCompletionSource<bool>();

            Application.Current
                .Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        await new YesOrNoControl().ShowDialog(viewModel);
                    }
                    finally
                    {
                        awaitedTask.SetResult(true);
                    }
                });

            return awaitedTask.Task;
        }

        /// <summary>
        /// Same pattern, showing ErrorDialogControl with the optional view model.
        /// </summary>
        public Task ShowErrorDialogInformationWindow(ErrorDialogControlViewModel viewModel = null)
        {
            var awaitedTask = new TaskCompletionSource<bool>();

            Application.Current
                .Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        await new ErrorDialogControl().ShowDialog(viewModel);
                    }
                    finally
                    {
                        awaitedTask.SetResult(true);
                    }
                });

            return awaitedTask.Task;
        }

        /// <summary>
        /// Same pattern, showing EarnMoneyUserControl with the optional view model.
        /// </summary>
        public Task ShowEarnMoneyInformationWindow(EarnMoneyViewModel viewModel = null)
        {
            var awaitedTask = new TaskCompletionSource<bool>();

            Application.Current
                .Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        await new EarnMoneyUserControl().ShowDialog(viewModel);
                    }
                    finally
                    {
                        awaitedTask.SetResult(true);
                    }
                });

            return awaitedTask.Task;
        }

        /// <summary>
        /// Same pattern, showing SupportDialogUserControl with the optional view model.
        /// </summary>
        public Task ShowSupportWindow(SupportDialogViewModel viewModel = null)
        {
            var awaitedTask = new TaskCompletionSource<bool>();

            Application.Current
                .Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        await new SupportDialogUserControl().ShowDialog(viewModel);
                    }
                    finally
                    {
                        awaitedTask.SetResult(true);
                    }
                });

            return awaitedTask.Task;
        }

        /// <summary>
        /// viewModel is required here. A fresh ImeiIsRequiredControl is shown per call.
        /// </summary>
        public Task ShowImeiIsRequiredWindow(ImeiIsRequiredViewModel viewModel)
        {
            var awaitedTask = new TaskCompletionSource<bool>();

            Application.Current
                .Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        await new ImeiIsRequiredControl().ShowDialog(viewModel);
                    }
                    finally
                    {
                        awaitedTask.SetResult(true);
                    }
                });

            return awaitedTask.Task;
        }

        /// <summary>
        /// viewModel is required here. A fresh PhoneNumbersControl is shown per call.
        /// </summary>
        public Task ShowPhoneNumbersWindow(PhoneNumbersViewModel viewModel)
        {
            var awaitedTask = new TaskCompletionSource<bool>();

            Application.Current
                .Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        await new PhoneNumbersControl().ShowDialog(viewModel);
                    }
                    finally
                    {
                        awaitedTask.SetResult(true);
                    }
                });

            return awaitedTask.Task;
        }

        /// <summary>
        /// Takes no parameters and builds a new MinuteOfSilenceViewModel every time, so no state
        /// carries over between showings.
        /// </summary>
        public Task ShowMinuteOfSilenceInfoBoxAsync()
        {
            var awaitedTask = new TaskCompletionSource<bool>();

            Application.Current
                .Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        await new MinuteOfSilenceControl().ShowDialog(new MinuteOfSilenceViewModel());
                    }
                    finally
                    {
                        awaitedTask.SetResult(true);
                    }
                });

            return awaitedTask.Task;
        }

        /// <summary>
        /// Synchronous, unlike the dialog methods: MessageBox.Show blocks until the user closes the
        /// box, and Dispatcher.Invoke blocks the caller until then.
        /// </summary>
        public Task ShowMessageBox(string message)
        {
            Application.Current
                .Dispatcher.Invoke(() => System.Windows.MessageBox.Show(message));

            // The message box has already closed by this point, so a finished task is returned.
            // Awaiting it never waits.
            return Task.CompletedTask;
        }
    }
}
