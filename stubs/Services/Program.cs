// Stand-in for the services the app talks to (DropBox, SkyDrive, Google, YouTube, Picasa, Drive,
// Flickr, and their sign-in pages): one program that serves each service's endpoints from real
// files under DIR/<service>/. The phone stand-in sends every request here when PHONE_SERVICES is
// set, with the original URL in the header X-Original-Url; the host of that URL picks the service.
//
//   dotnet run --project stubs/Services -- --urls http://127.0.0.1:5080 --data DIR
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Obvovia.Services
{
    /// <summary>
    /// One service replacement: answers the requests whose original URL names one of its hosts.
    /// </summary>
    public interface IService
    {
        Task HandleAsync(HttpContext context, Uri url);
    }

    public class Program
    {
        /// <summary>
        /// The services, one line each: its folder under the data folder, how it is made on that
        /// folder and on the token store, and the hosts of its original URLs.
        /// </summary>
        private static readonly (string Folder, Func<string, TokenStore, IService> Create, string[] Hosts)[] Services =
        {
            ("dropbox", (folder, tokens) => new DropBox(folder, tokens), new[] { "api.dropbox.com", "api-content.dropbox.com", "www.dropbox.com" }),
            ("google", (folder, tokens) => new Google(folder, tokens), new[] { "accounts.google.com" }),
            ("drive", (folder, tokens) => new Drive(folder, tokens), new[] { "www.googleapis.com", "docs.google.com" }),
            ("youtube", (folder, tokens) => new YouTube(folder, tokens), new[] { "gdata.youtube.com", "uploads.gdata.youtube.com" }),
            ("picasa", (folder, tokens) => new Picasa(folder, tokens), new[] { "picasaweb.google.com" }),
            ("skydrive", (folder, tokens) => new SkyDrive(folder, tokens), new[] { "login.live.com", "oauth.live.com", "apis.live.net" }),
            ("facebook", (folder, tokens) => new Facebook(folder, tokens), new[] { "graph.facebook.com", "www.facebook.com" }),
            ("flickr", (folder, tokens) => new Flickr(folder, tokens), new[] { "www.flickr.com", "api.flickr.com", "up.flickr.com", "farm1.staticflickr.com" }),
        };

        public static void Main(string[] args)
        {
            WebApplication app = Build(args);
            app.Run();
        }

        /// <summary>
        /// Starts the services in this process on a free loopback port (or on urls) with the given
        /// data folder. Stop it with Stop().
        /// </summary>
        public static ServicesHost Start(string dataFolder, string urls = "http://127.0.0.1:0")
        {
            WebApplication app = Build(new[] { "--urls", urls, "--data", dataFolder });
            app.StartAsync().GetAwaiter().GetResult();
            return new ServicesHost(app);
        }

        private static WebApplication Build(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ApplicationName = typeof(Program).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            WebApplication app = builder.Build();

            string data = Path.GetFullPath(builder.Configuration["data"] ?? "data");
            var tokens = new TokenStore(Path.Combine(data, "tokens"));
            var byHost = new Dictionary<string, IService>(StringComparer.OrdinalIgnoreCase);
            foreach (var entry in Services)
            {
                string folder = Path.Combine(data, entry.Folder);
                Directory.CreateDirectory(folder);
                IService service = entry.Create(folder, tokens);
                foreach (string host in entry.Hosts)
                {
                    byHost[host] = service;
                }
            }

            app.Run(context =>
            {
                string original = context.Request.Headers["X-Original-Url"];
                IService service;
                Uri url;
                if (string.IsNullOrEmpty(original) || !Uri.TryCreate(original, UriKind.Absolute, out url)
                    || !byHost.TryGetValue(url.Host, out service))
                {
                    context.Response.StatusCode = StatusCodes.Status404NotFound;
                    return Task.CompletedTask;
                }
                return service.HandleAsync(context, url);
            });
            return app;
        }
    }

    /// <summary>
    /// The services running in this process (tests).
    /// </summary>
    public sealed class ServicesHost : IDisposable
    {
        private readonly WebApplication _app;

        internal ServicesHost(WebApplication app)
        {
            _app = app;
        }

        /// <summary>
        /// The address it listens on, e.g. http://127.0.0.1:41234: the value for PHONE_SERVICES.
        /// </summary>
        public string Address
        {
            get { return _app.Urls.First(); }
        }

        public void Stop()
        {
            _app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)_app).Dispose();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
