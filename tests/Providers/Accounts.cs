using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Tasks;
using Obvovia.Phone;
using Obvovia.Phone.Collections;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.FileSystem;
using Obvovia.Tests.FileExplorer;
using Obvovia.Tests.Services;
using Xunit;
using FileInfo = Obvovia.Phone.Common.FileInfo;

namespace Obvovia.Tests.Providers
{
    /// <summary>
    /// Accounts as the app links them: the provider signs in through the app's sign-in broker (the
    /// test double, which follows the local sign-in pages), and the connection string it hands back
    /// loads the file system the provider makes for the new account.
    /// </summary>
    internal static class Accounts
    {
        static Accounts()
        {
            MainViewModel.Instance.App = new AppServiceDouble();
        }

        internal static string Connect(IProvider provider)
        {
            Assert.Null(LocalServices.Wait<AsyncResult>(cb => provider.Load(cb)).Error);
            AsyncResponse<string> connected = LocalServices.Wait<AsyncResponse<string>>(cb => provider.Connect(new InlineDispatcher(), cb));
            Assert.Null(connected.Error);
            Assert.True(connected.Success);
            return connected.Result;
        }

        internal static T Open<T>(IProvider provider) where T : IFileSystemAsync
        {
            string connection = Connect(provider);
            IFileSystemAsync fileSystem = provider.CreateFileSystem(new GlobalDirectory());
            Assert.Null(LocalServices.Wait<AsyncResult>(cb => ((IFileSystemExtension)fileSystem).Load(connection, cb)).Error);
            return (T)fileSystem;
        }

        /// <summary>
        /// The items of a listing; a paged one is loaded and read item by item as a view would.
        /// </summary>
        internal static List<FileSystemItem> List(Action<string, Action<AsyncResult<IList<FileSystemItem>>>> list, string path)
        {
            AsyncResult<IList<FileSystemItem>> r = LocalServices.Wait<AsyncResult<IList<FileSystemItem>>>(cb => list(path, cb));
            Assert.Null(r.Error);
            var paged = r.Result as IAsyncCollection<FileSystemItem>;
            if (paged != null)
            {
                Assert.Null(LocalServices.Wait<AsyncResult>(cb => paged.LoadAsync(cb)).Error);
            }
            var items = new List<FileSystemItem>();
            for (int i = 0; i < r.Result.Count; i++)
            {
                items.Add(Read(r.Result, i));
            }
            return items;
        }

        /// <summary>
        /// An item of a page not loaded yet reads as null until its page arrives.
        /// </summary>
        private static FileSystemItem Read(IList<FileSystemItem> list, int index)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            FileSystemItem item;
            while ((item = list[index]) == null && DateTime.UtcNow < end)
            {
                Dispatcher.CurrentDispatcher.DoEvents();
                Thread.Sleep(2);
            }
            return item;
        }

        internal static T Done<T>(Action<Action<AsyncResult<T>>> call)
        {
            AsyncResult<T> r = LocalServices.Wait<AsyncResult<T>>(call);
            Assert.Null(r.Error);
            return r.Result;
        }

        /// <summary>
        /// Runs the upload action that the provider's actions offer in the folder: the file is
        /// picked as the photo chooser would pick it and the upload form is answered with OK.
        /// </summary>
        internal static AsyncResponse Upload(IProvider provider, IFileSystemAsync fileSystem, string folder, string label, string fileName, byte[] content)
        {
            // On the phone the app is running; the upload form looks its template up in its
            // resources.
            if (Application.Current == null)
            {
                new Application();
            }
            var app = new AppServiceDouble();
            app.ChosenFiles = new List<FileInfo> { new FileInfo(new PhotoResult { OriginalFileName = fileName, ChosenPhoto = new MemoryStream(content) }) };
            var context = new FileSystemActionContext();
            context.Groups.Add(new FileSystemActionContextGroup { BaseDirectory = folder });
            var actions = provider.GetActionManager(fileSystem, app, new FileSystemCurrency(fileSystem), provider.GetVisualsManager(), new FileSystemSelectionManager());
            FileSystemAction upload = actions.GetActions(context, folder).Single(a => a.DisplayName == label);
            return LocalServices.Wait<AsyncResponse>(cb => upload.ExecuteAction(new InlineDispatcher(), app, cb));
        }

        /// <summary>
        /// The start of a PNG file: enough for the services to read its size.
        /// </summary>
        internal static byte[] Png(int width, int height)
        {
            return new byte[] { 0x89, 0x50, 0x4E, 0x47, 13, 10, 26, 10, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, (byte)width, 0, 0, 0, (byte)height, 8, 2, 0, 0, 0 };
        }
    }
}
