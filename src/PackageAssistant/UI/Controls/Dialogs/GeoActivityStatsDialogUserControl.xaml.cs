/*
 * Hosts a WebView2 dialog that shows the Endpoints.DashboardGeoActivity page. The constructor
 * loads the XAML and starts WebView initialization without waiting for it. InjectJS fetches a
 * script from cloud storage and runs it in the page after a navigation completes, logging any
 * failure locally.
 */
using PackageAssistant.DI;
using PackageAssistant.UI.Base;

using App;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Web.WebView2.Core;

namespace PackageAssistant.UI.Controls.Dialogs
{
    public partial class GeoActivityStatsDialogUserControl : BaseDialogUserControl
    {
        public GeoActivityStatsDialogUserControl()
        {
            InitializeComponent();

            // Runs without being awaited, so the constructor returns before the browser is ready
            // and the page loads later.
            InitializeWebViewAsync();
        }

        private async void InitializeWebViewAsync()
        {
            string webView2DataFolder = AppPaths.WebViewUserDataFolder;

            // The user-data folder is created before the WebView2 environment is built on it.
            ServiceLocator.LocalDriveManager.EnsureFolderExists(webView2DataFolder);

            // Create environment with data folder
            CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, webView2DataFolder, null);

            // This must finish before Source is set: setting Source first would initialize the
            // control with a default environment and ignore env.
            await webView.EnsureCoreWebView2Async(env);

            webView.Source = new Uri(Endpoints.DashboardGeoActivity);
        }

        /// <summary>
        /// Its signature matches the WebView2 NavigationCompleted event. Nothing stops it from
        /// running again, so the script is fetched and executed after each completed navigation.
        /// </summary>
        private async void InjectJS(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Starts empty so the error log still has a value if the fetch itself throws.
            string script = string.Empty;
            try
            {
                script = await ServiceLocator.CloudStorageManager.GetChatScriptAsync();
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception ex)
            {
                // Errors from fetching or running the script are logged with the script text and
                // not rethrown, so a failed injection leaves the page displayed.
                ServiceLocator.LoggingManager.WriteLocal(new ExceptionDetails(ex, new Dictionary<string, object>()
                                                                    {
                                                                        { "Error with javascript injection!!! With script: ", script}
                                                                    }, nameof(InjectJS)), true, 15);
            }
        }
    }
}
