/*
 * Backs the main menu. Every handler first closes any open popups in the main window, then hands
 * off to an application-wide service to open a window, synchronize, log out or export log files.
 * Closing popups goes through the main window's data context, which is cast to
 * IPopupClickawayProvider. The constructor wraps the handlers in MvvmCommand objects that the view
 * binds to.
 */
using MVVMBase.Commands;
using System;
using System.IO;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Windows.Forms;
using App;

namespace PackageAssistant.ViewModels.Controls
{
    public class MainMenuControlViewModel : PackageAssistantBaseViewModel
    {
        /// <summary>
        /// Runs the main window's click-away command with this view model as the parameter, which
        /// is how each menu action dismisses open popups before it runs.
        /// </summary>
        private void CloseAllPopupsInMainWindow()
        {
            (System.Windows.Application.Current.MainWindow.DataContext as IPopupClickawayProvider).PopupClickawayCommand.Execute(this);
        }

        public MainMenuControlViewModel()
        {
            OpenSettingsWindowCommand = new MvvmCommand(OpenSettingsWindow);
            OpenArchitecturesWindowCommand = new MvvmCommand(OpenArchitecturesWindow);
            OpenUserWindowCommand = new MvvmCommand(OpenUserWindow);
            LogoutCommand = new MvvmCommand(Logout);
            SynchronizationCommand = new MvvmCommand(Synchronization);
            GetLogsCommand = new MvvmCommand(GetLogs);
            OpenTotalStatsCommand = new MvvmCommand(OpenTotalStats);
            OpenGeoActivityStatsCommand = new MvvmCommand(OpenGeoActivityStats);
            OpenGeoActivityQrWindowCommand = new MvvmCommand(OpenGeoActivityQrWindow);
        }

        public ICommand OpenSettingsWindowCommand { get; set; }
        public ICommand OpenUserWindowCommand { get; set; }
        public ICommand OpenArchitecturesWindowCommand { get; set; }
        public ICommand SynchronizationCommand { get; set; }
        public ICommand GetLogsCommand { get; set; }
        public ICommand OpenTotalStatsCommand { get; set; }
        public ICommand OpenGeoActivityStatsCommand { get; set; }
        public ICommand OpenGeoActivityQrWindowCommand { get; set; }
        public ICommand LogoutCommand { get; set; }
        public ICommand CloseCommand { get; set; }

        public async Task OpenSettingsWindow(object executeParam)
        {
            CloseAllPopupsInMainWindow();
            await DI.ServiceLocator.UIManager.ShowSettingsWindow(null);
        }

        public async Task OpenUserWindow(object executeParam)
        {
            CloseAllPopupsInMainWindow();
            await DI.ServiceLocator.UIManager.ShowUserWindow(null);
        }

        public async Task OpenArchitecturesWindow(object executeParam)
        {
            CloseAllPopupsInMainWindow();
            await DI.ServiceLocator.UIManager.ShowArchitecturesWindow(null);
        }

        public async Task Synchronization(object executeParam)
        {
            CloseAllPopupsInMainWindow();
            // The update check timer is started before the login call is awaited.
            DI.ServiceLocator.UpdateManager.StartCheckUpdateTimer();
            await DI.ServiceLocator.MainApplicationViewModel.LoginAsync(false, false);
        }

        public async Task OpenTotalStats(object executeParam)
        {
            CloseAllPopupsInMainWindow();
            await DI.ServiceLocator.UIManager.ShowTotalStatsWindow(null);
        }

        public async Task OpenGeoActivityStats(object executeParam)
        {
            CloseAllPopupsInMainWindow();
            await DI.ServiceLocator.UIManager.ShowGeoActivityStatsWindow(null);
        }

        public async Task OpenGeoActivityQrWindow(object executeParam)
        {
            CloseAllPopupsInMainWindow();
            await DI.ServiceLocator.UIManager.ShowGeoActivityQrWindow(null);
        }

        /// <summary>
        /// Copies every log file path returned by the logging manager into a folder the user picks,
        /// keeping each file name and overwriting existing files. If the dialog is cancelled or
        /// returns an empty path, nothing is copied.
        /// </summary>
        public void GetLogs(object executeParam)
        {
            CloseAllPopupsInMainWindow();
            var logFilesPath = DI.ServiceLocator.LoggingManager.GetAllLogsFilesPath();
            using FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(folderBrowserDialog.SelectedPath))
                foreach (var file in logFilesPath)
                {
                    // Failures are swallowed per file, so a file that cannot be copied does not
                    // stop the remaining files.
                    try
                    {
                        File.Copy(file, Path.Combine(folderBrowserDialog.SelectedPath, Path.GetFileName(file)), overwrite: true);
                    }
                    catch (Exception) { }
                }
        }

        /// <summary>
        /// Popups are closed before the logout is awaited, matching the other menu actions.
        /// </summary>
        public async Task Logout(object executeParam)
        {
            CloseAllPopupsInMainWindow();
            await DI.ServiceLocator.MainApplicationViewModel.LogoutAsync();
        }
    }
}
