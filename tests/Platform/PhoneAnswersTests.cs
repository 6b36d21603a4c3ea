using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Tasks;
using Xunit;

namespace Obvovia.Tests.Platform
{
    /// <summary>
    /// What the phone answers the app: the licence, message boxes and the photo chooser.
    /// </summary>
    [Collection(PhoneHostDouble.Collection)]
    public class PhoneAnswersTests : IDisposable
    {
        private readonly PhoneHostDouble _host = new PhoneHostDouble();

        public void Dispose()
        {
            PhoneHost.Host = null;
        }

        [Fact]
        public void LicenceIsATrial()
        {
            Assert.True(new LicenseInformation().IsTrial());
        }

        [Fact]
        public void MessageBoxAsksTheHostOrAnswersOk()
        {
            Assert.Equal(MessageBoxResult.OK, MessageBox.Show("Delete?", "App", MessageBoxButton.OKCancel));

            PhoneHost.Host = _host;
            Assert.Equal(MessageBoxResult.Cancel, MessageBox.Show("Delete?", "App", MessageBoxButton.OKCancel));
            Assert.Equal(new[] { "App: Delete? OKCancel" }, _host.Shown);
        }

        [Fact]
        public void ChosenPhotoReachesFileInfoAndCancelReportsCancel()
        {
            PhoneHost.Host = _host;
            string path = Path.Combine(Path.GetTempPath(), "chooser-" + Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllBytes(path, new byte[] { 0xFF, 0xD8, 1, 2, 3 });
            try
            {
                _host.Photo = path;
                var chosen = Choose();
                Assert.Equal(TaskResult.OK, chosen.TaskResult);
                var file = new Obvovia.Phone.Common.FileInfo(chosen);
                Assert.Equal(Path.GetFileName(path), file.Name);
                Assert.Equal(5, file.OpenRead().Length);
            }
            finally
            {
                File.Delete(path);
            }

            _host.Photo = null;
            Assert.Equal(TaskResult.Cancel, Choose().TaskResult);
        }

        private static PhotoResult Choose()
        {
            PhotoResult result = null;
            var task = new PhotoChooserTask();
            task.Completed += (s, e) => result = e;
            task.Show();
            Assert.Null(result);
            Dispatcher.CurrentDispatcher.DoEvents();
            return result;
        }
    }
}
