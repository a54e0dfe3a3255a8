/*
 * Shows the loan orders dashboard in a WebView2 control and runs a chat script fetched from cloud
 * storage. The constructor starts the WebView setup without waiting for it, so the page appears
 * before the browser is ready. The web address is set only after the environment and the core have
 * been created.
 */
using PackageAssistant.Animations;
using System;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using PackageAssistant.DI;
using App;

namespace PackageAssistant.UI.Pages
{
    /// <summary>
    /// Interaction logic for LoansPage.xaml
    /// </summary>
    public partial class LoansPage : BasePage
    {
        public LoansPage()
        {
            InitializeComponent();
            InitializeWebViewAsync();
            PageUnloadAnimation = PageAnimation.SlideAndFadeOutToRight;
        }

        private async void InitializeWebViewAsync()
        {
            string userDataDirectoryPath = AppPaths.WebViewUserDataFolder;

            // The user data folder must exist before the WebView2 environment is created with it.
            ServiceLocator.LocalDriveManager.EnsureFolderExists(userDataDirectoryPath);

            var env = await CoreWebView2Environment.CreateAsync(null, userDataDirectoryPath);
            await webView.EnsureCoreWebView2Async(env);

            webView.Source = new Uri(Endpoints.DashboardLoanOrders);
        }

        /// <summary>
        /// Runs when each navigation completes and fetches the script again each time. Failures are
        /// logged locally together with the script text, which stays empty if the fetch itself
        /// failed.
        /// </summary>
        private async void InjectJS(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            var script = string.Empty;
            try
            {
                script = await ServiceLocator.CloudStorageManager.GetChatScriptAsync();
                await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            catch (Exception ex)
            {
                ServiceLocator.LoggingManager.WriteLocal(new ExceptionDetails(ex, new System.Collections.Generic.Dictionary<string, object>
                {
                    { "Error with javascript injection!!! With script: ", script }
                }, "InjectJS"), true, 15);
            }
        }
    }
}
