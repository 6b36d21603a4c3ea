/*
 * Drives the whole phone app through PhoneConsole. Each test puts files in a local service's data
 * folder, starts a console, sends text commands with Execute, and checks the text page that Screen
 * returns. Every test ends with quit in a finally block. Where a test acts on the app directly
 * rather than through a command, such as raising a drag or calling an App method, it calls
 * WaitIdle before reading the screen. The connections file is deleted both before and after each
 * test, so every test starts with no linked account.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using Microsoft.Phone.Controls;
using Obvovia.Host;
using Obvovia.Phone;
using Obvovia.Phone.FileExplorer;
using Obvovia.Tests.Platform;
using Obvovia.Tests.Services;
using Xunit;

namespace Obvovia.Tests.Host
{
    /// <summary>
    /// The app started by the phone's console and driven by its commands, from an empty store
    /// (the linked accounts file in the test host's isolated storage, removed before and after)
    /// against the service replacements.
    /// </summary>
    [Collection(PhoneHostDouble.Collection)]
    public class PhoneConsoleTests : IDisposable
    {
        /// <summary>
        /// The file's name in the application's isolated store, shared by the constructor and
        /// Dispose.
        /// </summary>
        private const string ConnectionsFile = "connections.xml";

        public PhoneConsoleTests()
        {
            // xUnit builds a new instance for each test and disposes it afterwards. Calling
            // Dispose here also clears a file left by an earlier run that stopped before its own
            // Dispose.
            Dispose();
        }

        public void Dispose()
        {
            // The file is deleted only if it exists, so a test that never linked an account passes
            // through here with nothing to do.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                if (store.FileExists(ConnectionsFile))
                    store.DeleteFile(ConnectionsFile);
        }

        [Fact]
        public void LinksAnAccountAndListsItsFolders()
        {
            // The folder is created before the console starts, so it already exists when the
            // account is first listed.
            Directory.CreateDirectory(Path.Combine(LocalServices.Folder("dropbox"), "Host holidays"));
            var phone = new PhoneConsole(new StringWriter(), () => null);
            phone.Start();
            try
            {
                string connections = phone.Screen();
                // The screen text starts with a "page" line naming the shown XAML page, followed
                // by one line per control.
                Assert.StartsWith("page /Views/ConnectionsPage.xaml", connections);
                // Each label is matched together with its line end, so a button whose label merely
                // begins with the service name does not count.
                foreach (string service in new[] { "Facebook", "Flickr", "DropBox", "Picasa", "Google Drive", "YouTube", "SkyDrive" })
                    Assert.Contains("[button] " + service + Environment.NewLine, connections);

                // The first tap on the connections page links the account and opens the main page,
                // where the account is shown as an item. The second tap opens that item and lists
                // the account's folders. The later tests reach their folders with the same pair of
                // taps.
                phone.Execute("tap DropBox");
                string main = phone.Screen();
                Assert.StartsWith("page /Views/Main.xaml", main);
                Assert.Contains("[item] DropBox" + Environment.NewLine, main);

                phone.Execute("tap DropBox");
                Assert.Contains("[item] Host holidays" + Environment.NewLine, phone.Screen());
            }
            finally
            {
                // Closing clears the app's saved files.
                phone.Execute("quit");
            }
        }

        [Fact]
        public void TheBackKeyClosesAnUnansweredSignInAndTheConnectionsPageStaysUsable()
        {
            // The services are started first; then the phone's network points at a port where
            // nothing listens, for this test only (its collection runs alone).
            LocalServices.Folder("picasa");
            // The current address is saved so the finally block can restore it for the tests that
            // run after this one.
            string services = Environment.GetEnvironmentVariable("PHONE_SERVICES");
            // Port 0 lets the operating system pick a free port. Stopping the listener releases
            // the port, so the address points at a port with no listener.
            var nothing = new TcpListener(IPAddress.Loopback, 0);
            nothing.Start();
            int port = ((IPEndPoint)nothing.LocalEndpoint).Port;
            nothing.Stop();
            // This is set before the console is built and started, so the new app instance uses
            // the unreachable address.
            Environment.SetEnvironmentVariable("PHONE_SERVICES", "http://127.0.0.1:" + port);
            var phone = new PhoneConsole(new StringWriter(), () => null);
            phone.Start();
            try
            {
                phone.Execute("tap Picasa");
                Assert.Contains("popup Authentication", phone.Screen());

                // After back, the screen must show the connections page again, with no popup left
                // and no button marked "(disabled)".
                phone.Execute("back");
                string screen = phone.Screen();
                Assert.StartsWith("page /Views/ConnectionsPage.xaml", screen);
                Assert.DoesNotContain("popup", screen);
                Assert.DoesNotContain("(disabled)", screen);
            }
            finally
            {
                phone.Execute("quit");
                Environment.SetEnvironmentVariable("PHONE_SERVICES", services);
            }
        }

        [Fact]
        public void OpensAPhotoAndATextFileAndFindsThemBySearch()
        {
            string folder = Path.Combine(LocalServices.Folder("dropbox"), "Host files");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "hostphoto.png"), Obvovia.Tests.Providers.Accounts.Png(4, 3));
            File.WriteAllText(Path.Combine(folder, "hostnotes.txt"), "hello notes");
            var phone = new PhoneConsole(new StringWriter(), () => null);
            phone.Start();
            try
            {
                // The two DropBox taps, then the folder tap, then the file tap open the photo
                // viewer.
                foreach (string command in new[] { "tap DropBox", "tap DropBox", "tap Host files", "tap hostphoto.png" })
                    phone.Execute(command);
                Assert.StartsWith("page /Views/PhotoViewer.xaml", phone.Screen());

                foreach (string command in new[] { "back", "tap hostnotes.txt" })
                    phone.Execute(command);
                // The text file's content appears on the screen between quotes.
                Assert.Contains("\"hello notes\"", phone.Screen());

                // From the folder, the app bar's Search opens the search page, and the query is
                // typed into QueryTextBox.
                foreach (string command in new[] { "back", "bar Search", "type QueryTextBox hostnotes" })
                    phone.Execute(command);
                Assert.Contains("hostnotes.txt", phone.Screen());
            }
            finally
            {
                phone.Execute("quit");
            }
        }

        [Fact]
        public void APhotoDraggedAFullScreenWidthWithoutAFlickBecomesTheCurrentOne()
        {
            string folder = Path.Combine(LocalServices.Folder("dropbox"), "Host drag");
            Directory.CreateDirectory(folder);
            // Each file is padded with 100 * i bytes after the same image, so the sizes tell the
            // photos apart: 29, 129 and 229 bytes, as the assertions on drag1 and drag2 show.
            for (int i = 0; i < 3; i++)
                File.WriteAllBytes(Path.Combine(folder, "drag" + i + ".png"), Obvovia.Tests.Providers.Accounts.Png(4, 3).Concat(new byte[100 * i]).ToArray());
            var phone = new PhoneConsole(new StringWriter(), () => null);
            phone.Start();
            try
            {
                foreach (string command in new[] { "tap DropBox", "tap DropBox", "tap Host drag", "tap drag1.png" })
                    phone.Execute(command);
                Assert.Contains("[image Photo] 129 bytes", phone.Screen());

                // The drag is raised on the current page taken from the root frame, because the
                // console has no command for this gesture.
                var page = (UIElement)((PhoneApplicationFrame)Application.Current.RootVisual).Content;
                page.RaiseDrag(-480, 0, 0, 0);
                // The drag's effects are waited for before the screen is read.
                phone.WaitIdle();
                Assert.Contains("[image Photo] 229 bytes", phone.Screen());

                // Swiped up, the details below it are the third photo's.
                phone.Execute("swipe up");
                Assert.Contains("drag2.png", phone.Screen());
            }
            finally
            {
                phone.Execute("quit");
            }
        }

        [Fact]
        public void MovingToTheNextPhotoTellsTheSlotsThatKeepTheirPhotoOfTheirNewPlace()
        {
            string folder = Path.Combine(LocalServices.Folder("dropbox"), "Host slots");
            Directory.CreateDirectory(folder);
            for (int i = 0; i < 3; i++)
                File.WriteAllBytes(Path.Combine(folder, "slot" + i + ".png"), Obvovia.Tests.Providers.Accounts.Png(4, 3));
            var phone = new PhoneConsole(new StringWriter(), () => null);
            phone.Start();
            // Collects the name of each property change the view model raises after subscription.
            var raised = new List<string>();
            PropertyChangedEventHandler changed = (s, e) => raised.Add(e.PropertyName);
            try
            {
                foreach (string command in new[] { "tap DropBox", "tap DropBox", "tap Host slots", "tap slot1.png" })
                    phone.Execute(command);
                // The handler is attached only after the photo is open, so it records only the
                // swipe's changes.
                PhotoViewerViewModel.Instance.PropertyChanged += changed;
                phone.Execute("swipe left");

                // The second and third slots keep the second and third photos, now left of and at
                // the centre.
                Assert.Equal(new[] { -1, 0 }, new[] { PhotoViewerViewModel.Instance.SecondPhotoSign, PhotoViewerViewModel.Instance.ThirdPhotoSign });
                Assert.Contains("SecondPhotoSign", raised);
                Assert.Contains("ThirdPhotoSign", raised);
            }
            finally
            {
                // The view model is a shared Instance, so the handler is removed to keep later
                // tests from adding to this list.
                PhotoViewerViewModel.Instance.PropertyChanged -= changed;
                phone.Execute("quit");
            }
        }

        [Fact]
        public void AFormAndASignInOpenedWithoutACompletedActionCloseWithoutAnError()
        {
            // Called only to start the local services. The returned path is unused.
            LocalServices.Folder("dropbox");
            // The writer is kept so the test can check that nothing marked "[error]" was written
            // while the popups closed.
            var output = new StringWriter();
            var phone = new PhoneConsole(output, () => null);
            phone.Start();
            try
            {
                var app = (App)Application.Current;
                // A UIDispatcher over the root frame, needed to open a form and a sign-in from the
                // test rather than from a page.
                var dispatcher = new UIDispatcher(app.RootFrame);
                app.ShowFormAsync(dispatcher, "a form");
                phone.WaitIdle();
                Assert.Contains("popup Form", phone.Screen());
                phone.Execute("tap ok");
                Assert.DoesNotContain("[error]", output.ToString());

                // No completion action is passed, so closing the sign-in with back must not raise
                // an error either.
                app.AuthenticationBrokerAsync(dispatcher, new Uri("https://api.dropbox.com/1/account/info"), new Uri("http://callback.example/"));
                phone.WaitIdle();
                Assert.Contains("popup Authentication", phone.Screen());
                phone.Execute("back");

                Assert.DoesNotContain("popup", phone.Screen());
                Assert.DoesNotContain("[error]", output.ToString());
            }
            finally
            {
                phone.Execute("quit");
            }
        }

        [Fact]
        public void SelectedTilesGoToTheBasketWhichClearsThem()
        {
            string folder = Path.Combine(LocalServices.Folder("dropbox"), "Host basket");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
            File.WriteAllText(Path.Combine(folder, "b.txt"), "b");
            var phone = new PhoneConsole(new StringWriter(), () => null);
            phone.Start();
            try
            {
                // Selecting both files makes the screen show their count, "2 fichiers
                // sélectionnés".
                foreach (string command in new[] { "tap DropBox", "tap DropBox", "tap Host basket", "select a.txt", "select b.txt" })
                    phone.Execute(command);
                Assert.Contains("2 fichiers sélectionnés", phone.Screen());

                // Tapping the count opens the basket, whose items include "Effacer la sélection".
                phone.Execute("tap 2 fichiers");
                Assert.Contains("[item] Effacer la sélection", phone.Screen());

                phone.Execute("tap Effacer la sélection");
                // After that item is tapped, no text about the selection remains on the screen.
                Assert.DoesNotContain("sélection", phone.Screen());
            }
            finally
            {
                phone.Execute("quit");
            }
        }
    }
}
