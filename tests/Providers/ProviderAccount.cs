using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Tasks;
using Obvovia.Phone;
using Obvovia.Phone.Collections;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.FileSystem;
using Obvovia.Tests.FileExplorer;
using Obvovia.Tests.Services;
using Xunit;

namespace Obvovia.Tests.Providers
{
    /// <summary>
    /// One account of a provider as the app joins them: the provider signs in through the app's
    /// broker (the connections page), its file system is made for the account and loaded with the
    /// connection string, and its actions come from the provider's action manager and visuals.
    /// </summary>
    internal class ProviderAccount
    {
        public readonly AppServiceDouble App = new AppServiceDouble();
        public readonly IProvider Provider;
        public readonly IFileSystemAsync FileSystem;

        public ProviderAccount(IProvider provider)
        {
            // On the phone the app is running; the action forms look their templates up in its
            // resources.
            if (Application.Current == null)
            {
                new Application();
            }
            MainViewModel.Instance.App = App;
            Provider = provider;
            Assert.Null(LocalServices.Wait<AsyncResult>(provider.Load).Error);
            var connected = LocalServices.Wait<AsyncResponse<string>>(cb => provider.Connect(new InlineDispatcher(), cb));
            Assert.True(connected.Success);
            FileSystem = provider.CreateFileSystem(new GlobalDirectory());
            Assert.Null(LocalServices.Wait<AsyncResult>(cb => ((IFileSystemExtension)FileSystem).Load(connected.Result, cb)).Error);
        }

        public List<FileSystemItem> Directories(string path)
        {
            return Items(cb => FileSystem.GetDirectories(path, cb));
        }

        public List<FileSystemItem> Files(string path)
        {
            return Items(cb => FileSystem.GetFiles(path, cb));
        }

        /// <summary>
        /// A listing, a paged one read item by item as the file list reads it.
        /// </summary>
        private static List<FileSystemItem> Items(Action<Action<AsyncResult<IList<FileSystemItem>>>> list)
        {
            var r = LocalServices.Wait(list);
            Assert.Null(r.Error);
            var paged = r.Result as AsyncCollection<FileSystemItem>;
            if (paged == null)
            {
                return r.Result.ToList();
            }
            int count = LocalServices.Wait<AsyncResult<int>>(paged.GetCountAsync).Result;
            return Enumerable.Range(0, count).Select(i => LocalServices.Wait<AsyncResult<FileSystemItem>>(cb => paged.GetItemAsync(i, cb)).Result).ToList();
        }

        /// <summary>
        /// Picks the file as the photo chooser would and runs the upload action offered in the
        /// folder, answering its form with OK.
        /// </summary>
        public AsyncResponse Upload(string folder, string uploadLabel, string fileName, byte[] content)
        {
            App.ChosenFiles = new List<Obvovia.Phone.Common.FileInfo> { new Obvovia.Phone.Common.FileInfo(new PhotoResult { OriginalFileName = fileName, ChosenPhoto = new MemoryStream(content) }) };
            var context = new FileSystemActionContext();
            context.Groups.Add(new FileSystemActionContextGroup { BaseDirectory = folder });
            var actions = Provider.GetActionManager(FileSystem, App, new FileSystemCurrency(FileSystem), Provider.GetVisualsManager(), new FileSystemSelectionManager());
            var upload = actions.GetActions(context, folder).Single(a => a.DisplayName == uploadLabel);
            return LocalServices.Wait<AsyncResponse>(cb => upload.ExecuteAction(new InlineDispatcher(), App, cb));
        }

        /// <summary>
        /// The start of a PNG file: enough for the services to read its size.
        /// </summary>
        public static byte[] Png(int width, int height)
        {
            return new byte[] { 0x89, 0x50, 0x4E, 0x47, 13, 10, 26, 10, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, (byte)width, 0, 0, 0, (byte)height, 8, 2, 0, 0, 0 };
        }
    }
}
