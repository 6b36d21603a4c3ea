// Stand-in for the phone itself: the program's start. It runs the app on this thread (the UI
// thread), shows its screen as text and takes the user's input as commands, one a line on
// standard input (see PhoneConsole.Commands). The app's web traffic goes to PHONE_SERVICES.
//
//   PHONE_SERVICES=http://127.0.0.1:5080 dotnet run --project stubs/PhoneHost
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Obvovia.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PHONE_SERVICES")))
                Console.WriteLine("[phone] PHONE_SERVICES is not set: the app's requests go to the real addresses");

            // Input is read on its own thread, so the UI thread keeps turning between commands.
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            bool echo = Console.IsInputRedirected;
            Func<string> next = () =>
            {
                string line;
                try
                {
                    line = lines.Take();
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
                if (echo)
                    Console.WriteLine("> " + line);
                return line;
            };

            var phone = new PhoneConsole(Console.Out, next);
            phone.Start();
            phone.WriteScreen();
            while (!phone.HasEnded)
            {
                if (!echo)
                    Console.Write("> ");
                string line = null;
                while (!phone.HasEnded && !lines.TryTake(out line, 10))
                {
                    if (lines.IsCompleted)
                        break;
                    phone.Pump();
                }
                if (phone.HasEnded)
                    break;
                if (line != null && echo)
                    Console.WriteLine("> " + line);
                if (!phone.Execute(line))
                    break;
            }
            return 0;
        }
    }
}
