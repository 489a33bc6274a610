/*
 * Runs a Patreon sign-in inside an incognito WebView2 whose user data folder is under local
 * application data. When the control finishes initializing, cookies are cleared, the context menu
 * is suppressed and the authorization URL from PatreonClient is loaded. A navigation to the
 * localhost oauth redirect is cancelled, and its code is passed to PatreonClient.Authenticate. On
 * success, Authenticated is set and the dialog hides; otherwise the login page is loaded again.
 */
using DuoManager.ViewModels;
using Microsoft.VisualBasic;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;

namespace DuoManager.Dialogs
{
    /// <summary>
    /// Interaction logic for OAuthDialog.xaml
    /// </summary>
    public partial class OAuthDialog
    {

        private PatreonClient PatreonClient;
        /// <summary>
        /// Holds the target of the most recent navigation and is overwritten on each
        /// NavigationStarting.
        /// </summary>
        private Uri NextUri;

        /// <summary>
        /// Set to true only after PatreonClient.Authenticate accepts a redirect code, so callers
        /// can read it once the dialog has hidden.
        /// </summary>
        public bool Authenticated { get; private set; }

        public OAuthDialog()
        {
            InitializeComponent();
            InitializeWebView();
        }
        internal OAuthDialog(PatreonClient patreonClient) : this()
        {
            PatreonClient = patreonClient;
        }

        // Initialize WebView
        private void InitializeWebView()
        {
            var appData = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DuoManager");
            var options = new CoreWebView2EnvironmentOptions($"--incognito");
            var environmentTask = CoreWebView2Environment.CreateAsync(userDataFolder: appData, options: options);
            // Blocks until the environment exists, because EnsureCoreWebView2Async needs its
            // result.
            environmentTask.Wait();
            // Not awaited, so initialization finishes later and raises
            // CoreWebView2InitializationCompleted, which starts the login.
            WebView.EnsureCoreWebView2Async(environmentTask.Result);
        }

        private void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            WebView.CoreWebView2.CookieManager.DeleteAllCookies();
            WebView.CoreWebView2.ContextMenuRequested += CoreWebView2_ContextMenuRequested;
            LoadLoginPage();
        }

        private void CoreWebView2_ContextMenuRequested(object sender, CoreWebView2ContextMenuRequestedEventArgs e)
        {
            // Marking the request handled stops the default context menu from appearing.
            e.Handled = true;
        }

        private void LoadLoginPage()
        {
            // Clears cookies again so that a retry after a failed code starts from a fresh
            // session.
            WebView.CoreWebView2.CookieManager.DeleteAllCookies();
            string url = PatreonClient.GetAuthorizationUrl();
            WebView.CoreWebView2.Navigate(url);
        }

        // Called before navigation
        private async void WebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            NextUri = new Uri(e.Uri);
            // Matches the local callback address, and cancelling stops the browser from trying to
            // load it.
            if (WebView.Source != null && e.Uri.StartsWith("http://localhost:38299/oauth"))
            {
                e.Cancel = true;
                // For example, "...oauth?code=abc&state=x" captures "abc" in group 1.
                Match regex = Regex.Match(e.Uri, "code=([^&]+)");
                if (regex.Success && await PatreonClient.Authenticate(regex.Groups[1].Value, "authorization_code"))
                {
                    Authenticated = true;
                    CloseDialog();
                    return;
                }
                // Reached when no code was found or authentication failed, so the user is sent
                // back to log in.
                LoadLoginPage();
            }
        }

        private void ContentDialog_CloseButtonClick(ModernWpf.Controls.ContentDialog sender, ModernWpf.Controls.ContentDialogButtonClickEventArgs args)
        {
            CloseDialog();
        }

        private void CloseDialog()
        {
            WebView.Visibility = Visibility.Hidden;
            Hide();
        }
    }
}
