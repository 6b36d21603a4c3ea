/*
 * Drives a WebBrowser to the sign-in address built by GoogleClient and checks which navigation
 * events fire on the way to the callback address. Each test hooks its own handler and blocks in
 * LocalServices.Wait, which pumps the dispatcher. Meanwhile the constructor's handlers log every
 * Navigated and NavigationFailed into _events by host.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Obvovia.Phone.Google;
using Obvovia.Tests.Services;
using Xunit;

namespace Obvovia.Tests.Platform
{
    /// <summary>
    /// The browser control against the local sign-in page: it follows the redirect to the
    /// callback address, as the sign-in popup needs.
    /// </summary>
    public class BrowserTests
    {
        private const string Callback = "http://localhost/signed-in";

        private readonly WebBrowser _browser = new WebBrowser();
        private readonly List<string> _events = new List<string>();

        public BrowserTests()
        {
            // Reading the data folder starts the local services before any sign-in address is
            // built.
            LocalServices.Folder("google");
            _browser.Navigated += (s, e) => _events.Add("navigated " + e.Uri.Host);
            _browser.NavigationFailed += (s, e) => _events.Add("failed " + e.Uri.Host);
        }

        private static Uri SignInPage()
        {
            return new Uri(GoogleClient.GetRequestUrl("browser-tests", "https://gdata.youtube.com", Callback));
        }

        [Fact]
        public void SignInRedirectStopsAtTheCallbackWhenCancelled()
        {
            var seen = new List<string>();
            var callback = LocalServices.Wait<NavigatingEventArgs>(done =>
            {
                _browser.Navigating += (s, e) =>
                {
                    seen.Add(e.Uri.Host);
                    if (e.Uri.AbsoluteUri.StartsWith(Callback))
                    {
                        e.Cancel = true;
                        done(e);
                    }
                };
                _browser.Navigate(SignInPage());
            });

            // There are two Navigating events: one for the sign-in page, then one for its redirect
            // to the callback, which is the one cancelled.
            Assert.Equal(new[] { SignInPage().Host, "localhost" }, seen);
            Assert.StartsWith(Callback + "?code=", callback.Uri.AbsoluteUri);
            // Pumps for about 300 ms (10 × 30), so a late Navigated or NavigationFailed would have
            // reached _events by now.
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(30);
                Dispatcher.CurrentDispatcher.DoEvents();
            }
            Assert.Empty(_events);
        }

        [Fact]
        public void AddressThatAnswersAnErrorFails()
        {
            var failed = LocalServices.Wait<NavigationFailedEventArgs>(done =>
            {
                // This handler is added after the constructor's, so _events already holds the
                // failure when done runs.
                _browser.NavigationFailed += (s, e) => done(e);
                _browser.Source = SignInPage();
            });

            Assert.StartsWith(Callback + "?code=", failed.Uri.AbsoluteUri);
            Assert.Equal(WebExceptionStatus.ProtocolError, ((WebException)failed.Exception).Status);
            // There is no Navigated for the sign-in page's host, so the redirect raised nothing
            // before the callback failed.
            Assert.Equal(new[] { "failed localhost" }, _events);
        }
    }
}
