using System;
using System.IO;
using System.Net;
using System.Net.Browser;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Obvovia.Services;

namespace Obvovia.Tests.Services
{
    /// <summary>
    /// The service replacements, started once per test run in this process on a free loopback port
    /// with a temporary data folder; PHONE_SERVICES points at them. Each test uses its own folder
    /// names and tokens, so tests don't collide.
    /// </summary>
    public static class LocalServices
    {
        private static readonly Lazy<string> _data = new Lazy<string>(() =>
        {
            string data = Path.Combine(Path.GetTempPath(), "obvovia-services-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            ServicesHost host = Program.Start(data);
            Environment.SetEnvironmentVariable("PHONE_SERVICES", host.Address);
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                host.Stop();
                Directory.Delete(data, true);
            };
            return data;
        }, LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// The data folder of a service (e.g. "dropbox"), starting the services if needed.
        /// </summary>
        public static string Folder(string service)
        {
            return Path.Combine(_data.Value, service);
        }

        /// <summary>
        /// Opens a sign-in page as the browser would, through the phone's network, and returns the
        /// address it redirects to.
        /// </summary>
        public static string Redirect(string url)
        {
            _ = _data.Value;
            var page = (HttpWebRequest)WebRequestCreator.ClientHttp.Create(new Uri(url));
            page.AllowAutoRedirect = false;
            WebResponse response;
            try
            {
                response = page.GetResponse();
            }
            catch (WebException e)
            {
                response = e.Response;
            }
            return response.Headers["Location"];
        }

        /// <summary>
        /// Starts a call and waits for its callback (which comes on a web thread), pumping this
        /// thread's dispatcher meanwhile for code that marshals back to it.
        /// </summary>
        public static T Wait<T>(Action<Action<T>> call)
        {
            _ = _data.Value;
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            call(r => done.TrySetResult(r));
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            while (!done.Task.IsCompleted)
            {
                if (DateTime.UtcNow > end)
                {
                    throw new TimeoutException("no callback");
                }
                Dispatcher.CurrentDispatcher.DoEvents();
                Thread.Sleep(2);
            }
            return done.Task.Result;
        }
    }
}
