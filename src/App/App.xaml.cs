using System;
using System.Windows;
using System.Windows.Threading;
using PackageAssistant.DI;
using System.IO;
using System.Diagnostics;
using Plugin.Localization;
using PackageAssistant.UI.Windows;
using PackageAssistant.ViewModels.Controls.Information;
using PackageAssistant.Api.Models;
using PackageAssistant.Data.Enums;
using System.Text;
using SharpAdbClient;
using Application = System.Windows.Application;

namespace App;

public partial class PackageAssistantApp : Application
{
    public PackageAssistantApp()
    {
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;

        DispatcherUnhandledException += App_DispatcherUnhandledException;

        Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;

        DISetup disetup = new();

        ServiceLocator.Container = disetup.CreateContainer();

        string localization = string.IsNullOrEmpty(AppSettings.Settings.Localization) ? "en-US" : AppSettings.Settings.Localization;
        LoadLocalization(localization);
    }

    protected override async void OnStartup(StartupEventArgs e)
    {
        try
        {
            base.OnStartup(e);

            if(RestartState.ace())
            {
                RestartState.acf();
                AppDomain.CurrentDomain.ProcessExit -= CurrentDomain_ProcessExit;
                Shutdown();
                return;
            }

            if(ServiceLocator.DeviceManager.StartAdbServerIfItNeed() is StartServerResult.FailedToStart)
            {
                await ServiceLocator.UIManager.ShowInformationBox(new()
                {
                    Title = Plugin.Localization.CrossLocalization.Current.Dynamic.Error,
                    Message = Plugin.Localization.CrossLocalization.Current.Dynamic.CantStartAdbServer
                });
                return;
            }

            ServiceLocator.LoggingManager.WriteLogLocal("Application starting...");

            TokenResponse? tokenResponse = await ServiceLocator.LocalDriveManager.ReadTokenResponseAsync();
            if(tokenResponse is not null)
            {
                await ServiceLocator.CloudStorageManager.HandleSuccessfulLoginAsync(tokenResponse);
            }

            bool userIsAuthenticated = ServiceLocator.CloudStorageManager.UserIsAuthenticated;
            ServiceLocator.MainApplicationViewModel.GoToPage(userIsAuthenticated ? ApplicationPage.NoDevices : ApplicationPage.Login);

            Current.MainWindow = new MainWindow();
            Current.MainWindow.Show();

            ServiceLocator.UpdateManager.ClientUpdateAvailable += ClientUpdateAvailableAsync;
            ServiceLocator.UpdateManager.StartCheckUpdateTimer();

            if(userIsAuthenticated)
            {
                await ServiceLocator.MainApplicationViewModel.LoginAsync();
            }
        }
        catch(Exception ex)
        {
            ServiceLocator.UIManager.ShowMessageBox(ex.Message);
            ServiceLocator.LoggingManager.WriteLocal(new ExceptionDetails(ex, null, nameof(OnStartup)), true, 12);
        }
    }

    private async void ClientUpdateAvailableAsync(object? sender, ClientUpdateEventArgs e)
    {
        YesOrNoControlViewModel result = await ConfirmationDialogs.ConfirmUpdateAvailable(e.ClientUpdate.Version);
        if(result.YesButtonWasClicked)
        {
            ServiceLocator.UpdateManager.InstallApplicationUpdate();
        }

        if(result.YesButtonWasClicked || e.ClientUpdate.Forced)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Application.Current.Shutdown();
                Environment.Exit(0);
            });
        }
    }

    private void CurrentDomain_ProcessExit(object? sender, EventArgs e)
    {
        ServiceLocator.LocalDriveManager.ClearAllTempFolders();
        ServiceLocator.CloudStorageManager.Dispose();
        try
        {
            foreach(Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(AppPaths.AdbPath)))
            {
                process.Kill();
            }
        }
        catch
        {
        }
    }

    internal static event EventHandler? ChangeLocalization;

    internal void LoadLocalization(string localization)
    {
        string localizationResourceContent;
        using(StreamReader sr = new(AppPaths.LocalizationCsvPath, Encoding.UTF8))
        {
            localizationResourceContent = sr.ReadToEnd();
            localizationResourceContent = localizationResourceContent.Replace("\r\n\r\n", "\r\n");
        }

        CrossLocalization.Current.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(localization);
        CrossLocalization.Current.LoadLanguagesFromString(localizationResourceContent);
    }

    internal static void NotifyLocalizationChanged() => ChangeLocalization?.Invoke(null, EventArgs.Empty);

    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        ExceptionDetails exception = new(e.ExceptionObject is Exception finalException ? finalException : new("Exception object was not provided"),
            new System.Collections.Generic.Dictionary<string, object>()
            {
                { "IsTerminating", e.IsTerminating }
            }, "CurrentDomain_UnhandledException");

        ServiceLocator.LoggingManager.WriteLocal(exception, true, 15);
    }

    private void Current_DispatcherUnhandledException(object? sender, DispatcherUnhandledExceptionEventArgs e) => ServiceLocator.LoggingManager.WriteLocal(new ExceptionDetails(e.Exception, null, nameof(Current_DispatcherUnhandledException)), true, 15);

    private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) => ServiceLocator.LoggingManager.WriteLocal(new ExceptionDetails(e.Exception, null, nameof(App_DispatcherUnhandledException)), true, 15);
}
