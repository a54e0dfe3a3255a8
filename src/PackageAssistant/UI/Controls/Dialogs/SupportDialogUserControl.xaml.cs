/*
 * Hosts a WebView2 dialog that shows the Endpoints.ChatUrl page and talks with it both ways.
 * Initialization starts from the constructor and is not awaited. After a navigation completes,
 * InjectJS fetches a script from cloud storage and runs it in the page. _scriptInjected stops any
 * later run once that succeeds. Messages posted from the page go to webView_WebMessageReceived,
 * which acts only on SEND_LOGS messages by asking cloud storage to send logs.
 */
using PackageAssistant.DI;
using PackageAssistant.UI.Base;

using App;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;

namespace PackageAssistant.UI.Controls.Dialogs
{
    public partial class SupportDialogUserControl : BaseDialogUserControl
    {
        /// <summary>
        /// Set only after ExecuteScriptAsync succeeds, so a failed attempt is retried on the next
        /// completed navigation.
        /// </summary>
        private bool _scriptInjected = false;

        public SupportDialogUserControl()
        {
            InitializeComponent();

            // Not awaited: the dialog appears before the browser is ready.
            InitializeWebViewAsync();
        }

        private async void InitializeWebViewAsync()
        {
            string webView2DataFolder = AppPaths.WebViewUserDataFolder;

            // The user-data folder is created before the WebView2 environment is built on it.
            ServiceLocator.LocalDriveManager.EnsureFolderExists(webView2DataFolder);

            // Create environment with data folder
            CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, webView2DataFolder, null);

            // This must finish before Source is set, or the control would initialize with a
            // default environment instead of env.
            await webView.EnsureCoreWebView2Async(env);

            webView.Source = new Uri(Endpoints.ChatUrl);
        }

        private async void InjectJS(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Once the script has run, later navigations inside the page do not inject it again.
            if (_scriptInjected)
                return;

            string script = string.Empty;
            try
            {
                script = await ServiceLocator.CloudStorageManager.GetChatScriptAsync();
                await webView.CoreWebView2.ExecuteScriptAsync(script);

                _scriptInjected = true;
            }
            catch (Exception ex)
            {
                // The failure is logged with whatever script text was fetched, and _scriptInjected
                // stays false.
                ServiceLocator.LoggingManager.WriteLocal(new ExceptionDetails(ex, new Dictionary<string, object>()
                                                                    {
                                                                        { "Error with javascript injection!!! With script: ", script}
                                                                    }, nameof(InjectJS)), true, 15);
            }
        }

        // Handling messages
        private async void webView_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // A posted string, e.g. "SEND_LOGS:<ticket id>"; other messages are not for us.
            string msg;
            // A message posted as JSON rather than as a string makes this call throw
            // ArgumentException, and such messages are ignored.
            try
            {
                msg = e.TryGetWebMessageAsString();
            }
            catch(ArgumentException)
            {
                return;
            }
            // Splits at the first colon only, so "SEND_LOGS:a:b" gives "SEND_LOGS" and "a:b", and
            // any colons in the payload survive.
            var parts = msg.Split(new[] { ':' }, 2);

            // A message with no colon yields a single part and is dropped.
            if(parts.Length < 2)
                return;

            string type = parts[0];
            string json = parts[1];

            // The type must match exactly, including case. "SEND_LOGS:" with nothing after the
            // colon is ignored.
            if(type == "SEND_LOGS" && !string.IsNullOrEmpty(json))
                await ServiceLocator.CloudStorageManager.SendLogsToTicketAsync(json);
        }
    }
}
