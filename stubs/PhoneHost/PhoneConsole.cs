// Stand-in for the phone itself (the host's part): it creates the app's Application on its UI
// thread, raises the lifetime events, pumps the UI thread, shows the screen as text and passes on
// the user's input, typed as commands. It also answers the app's message boxes, photo chooser and
// tasks (IPhoneHost), asking the user on the same input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Browser;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using C1.Phone;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Obvovia.Host
{
    /// <summary>
    /// The phone as a console: commands in, the screen out. Every call runs on the thread that
    /// called Start, which is the app's UI thread.
    /// </summary>
    public sealed class PhoneConsole : IPhoneHost
    {
        public const string Commands =
            "screen | tap <text or name> | hold <text or name> | select <text or name> | type <name> <text> | key <name> <key> | " +
            "bar <text> | back | swipe left|right|up|down | doubletap <name> | pinch <name> <ratio> | quit";

        /// <summary>
        /// How long the app may stay quiet before it counts as idle.
        /// </summary>
        private static readonly TimeSpan Settle = TimeSpan.FromMilliseconds(300);

        /// <summary>
        /// A timer due sooner than this is work still to come.
        /// </summary>
        private static readonly TimeSpan TimerSoon = TimeSpan.FromSeconds(1);

        private readonly TextWriter _output;
        private readonly Func<string> _readLine;
        private Dispatcher _dispatcher;

        /// <summary>
        /// The phone writes to output and reads the user's answers (to a message box or the photo
        /// chooser) with readLine, which returns null when there is no more input.
        /// </summary>
        public PhoneConsole(TextWriter output, Func<string> readLine)
        {
            _output = output;
            _readLine = readLine;
            IdleTimeout = TimeSpan.FromSeconds(10);
        }

        /// <summary>
        /// The longest wait for the app to become idle after a command.
        /// </summary>
        public TimeSpan IdleTimeout { get; set; }

        /// <summary>
        /// The app has closed (quit, or the back key at its first page).
        /// </summary>
        public bool HasEnded { get; private set; }

        #region Start and the UI loop

        /// <summary>
        /// Starts the app as the phone did: creates it, raises Launching and waits until it is idle.
        /// </summary>
        public void Start()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            Microsoft.Phone.PhoneHost.Host = this;
            Run(() => new Obvovia.Phone.App());
            PhoneApplicationService.RaiseLaunching();
            WaitIdle();
        }

        /// <summary>
        /// One turn of the UI thread: the queued work, due timers and a frame.
        /// </summary>
        public void Pump()
        {
            Run(() => _dispatcher.DoEvents());
        }

        /// <summary>
        /// Pumps until the app is idle: no queued UI work, no timer due soon, no web request in
        /// flight and no background work queued, for a short while; or until the time-out.
        /// </summary>
        public void WaitIdle()
        {
            DateTime end = DateTime.UtcNow + IdleTimeout;
            DateTime? quietSince = null;
            while (DateTime.UtcNow < end)
            {
                bool busy = IsBusy();
                Pump();
                busy = busy || IsBusy();
                if (busy)
                    quietSince = null;
                else if (quietSince == null)
                    quietSince = DateTime.UtcNow;
                else if (DateTime.UtcNow - quietSince >= Settle)
                    return;
                Thread.Sleep(5);
            }
        }

        private bool IsBusy()
        {
            DateTime? timer = _dispatcher.NextTimerDue;
            return _dispatcher.HasQueuedWork
                || (timer != null && timer.Value - DateTime.UtcNow < TimerSoon)
                || WebRequestCreator.RequestsInFlight > 0
                || ThreadPool.PendingWorkItemCount > 0;
        }

        /// <summary>
        /// Runs app code; an exception it lets through goes to the app's UnhandledException and
        /// is shown, and the phone goes on.
        /// </summary>
        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                var inner = ex is System.Reflection.TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                if (Application.Current != null)
                    Application.Current.RaiseUnhandledException(inner);
                var frames = (inner.StackTrace ?? "").Split('\n').Take(4).Select(l => l.Trim());
                Say("[error] " + inner.GetType().Name + ": " + inner.Message + Environment.NewLine + "        " + string.Join(Environment.NewLine + "        ", frames));
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Runs one command line, waits until the app is idle and writes the screen. Returns false
        /// once the app has ended.
        /// </summary>
        public bool Execute(string line)
        {
            line = (line ?? "quit").Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                return !HasEnded;
            string[] words = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string command = words[0].ToLowerInvariant();
            string argument = words.Length > 1 ? words[1].Trim() : "";
            switch (command)
            {
                case "screen":
                    break;
                case "quit":
                    Quit();
                    return false;
                case "tap":
                    Act(argument, e => e.RaiseTap(new GestureEventArgs()));
                    break;
                case "hold":
                    Act(argument, e => e.RaiseHold(new GestureEventArgs()));
                    break;
                case "select":
                    Select(argument);
                    break;
                case "doubletap":
                    Act(argument, e => e.RaiseDoubleTap());
                    break;
                case "type":
                    Type(argument);
                    break;
                case "key":
                    Key(argument);
                    break;
                case "bar":
                    Bar(argument);
                    break;
                case "back":
                    Back();
                    break;
                case "swipe":
                    Swipe(argument);
                    break;
                case "pinch":
                    Pinch(argument);
                    break;
                default:
                    Say("[?] commands: " + Commands);
                    return !HasEnded;
            }
            if (HasEnded)
            {
                Quit();
                return false;
            }
            WaitIdle();
            WriteScreen();
            return !HasEnded;
        }

        private void Quit()
        {
            Run(PhoneApplicationService.RaiseClosing);
            WaitIdle();
            HasEnded = true;
            if (Microsoft.Phone.PhoneHost.Host == this)
                Microsoft.Phone.PhoneHost.Host = null;
            Say("[phone] the app has closed");
        }

        /// <summary>
        /// Raises a gesture on the shown element called that.
        /// </summary>
        private void Act(string called, Action<UIElement> gesture)
        {
            var found = FindShown(called);
            if (found != null)
                Run(() => gesture(found));
        }

        /// <summary>
        /// select TEXT: the selection gesture on the tile showing that text; it joins the list's
        /// selection, or leaves it.
        /// </summary>
        private void Select(string called)
        {
            var found = FindShown(called);
            if (found == null)
                return;
            C1ListBoxItem tile;
            var list = ScreenText.TileListOf(found, out tile);
            if (list == null)
                Say("[?] \"" + called + "\" is no tile of a list");
            else
                Run(() => list.ToggleSelection(tile));
        }

        private UIElement FindShown(string called)
        {
            if (called.Length == 0)
            {
                Say("[?] say which element: its text or name");
                return null;
            }
            var found = ScreenText.Find(Shown(), called);
            if (found == null)
                Say("[?] nothing shown is called \"" + called + "\"");
            return found;
        }

        /// <summary>
        /// type NAME TEXT: focuses the text box of that name and sets its text.
        /// </summary>
        private void Type(string argument)
        {
            string[] words = argument.Split(new[] { ' ' }, 2);
            var found = FindShown(words[0]);
            if (found == null)
                return;
            string text = words.Length > 1 ? words[1] : "";
            var textBox = found as TextBox;
            var c1TextBox = found as C1TextBoxBase;
            if (textBox == null && c1TextBox == null)
            {
                Say("[?] " + words[0] + " is no text box");
                return;
            }
            Run(() =>
            {
                ((System.Windows.Controls.Control)found).Focus();
                if (textBox != null)
                    textBox.Text = text;
                else
                    c1TextBox.C1Text = text;
            });
        }

        /// <summary>
        /// key NAME KEY: the key (Enter, Back, ...) pressed in the element of that name.
        /// </summary>
        private void Key(string argument)
        {
            string[] words = argument.Split(new[] { ' ' }, 2);
            Key key;
            if (words.Length < 2 || !Enum.TryParse(words[1].Trim(), true, out key))
            {
                Say("[?] key <name> <key>, the key one of: " + string.Join(", ", Enum.GetNames(typeof(Key))));
                return;
            }
            var found = FindShown(words[0]);
            if (found == null)
                return;
            Run(() =>
            {
                var control = found as System.Windows.Controls.Control;
                if (control != null)
                    control.Focus();
                found.RaiseKeyDown(new KeyEventArgs(key));
            });
        }

        /// <summary>
        /// bar TEXT: taps the current page's application bar button or menu item with that text.
        /// </summary>
        private void Bar(string text)
        {
            var bar = Page == null ? null : Page.ApplicationBar;
            if (bar == null || !bar.IsVisible)
            {
                Say("[?] the page shows no application bar");
                return;
            }
            var entries = bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>()).ToList();
            var entry = entries.FirstOrDefault(e => string.Equals(e.Text, text, StringComparison.OrdinalIgnoreCase))
                ?? entries.FirstOrDefault(e => e.Text != null && text.Length > 0 && e.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            if (entry == null)
                Say("[?] the application bar has no \"" + text + "\"");
            else if (!entry.IsEnabled)
                Say("[?] \"" + entry.Text + "\" is disabled");
            else
                Run(entry.PerformClick);
        }

        /// <summary>
        /// The hardware back key: closes an open menu, else goes to the frame (the page may take
        /// it; at the first page the app closes).
        /// </summary>
        private void Back()
        {
            if (C1ContextMenu.OpenMenus.Count > 0)
            {
                Run(C1ContextMenu.OpenMenus[C1ContextMenu.OpenMenus.Count - 1].Hide);
                return;
            }
            var frame = Frame;
            if (frame != null)
                Run(() => frame.HandleBackKey());
        }

        /// <summary>
        /// swipe DIRECTION: a flick across the page from its first shown image (the photo).
        /// </summary>
        private void Swipe(string direction)
        {
            double x = 0, y = 0;
            switch (direction.ToLowerInvariant())
            {
                case "left": x = -1; break;
                case "right": x = 1; break;
                case "up": y = -1; break;
                case "down": y = 1; break;
                default:
                    Say("[?] swipe left|right|up|down");
                    return;
            }
            var page = Page;
            if (page == null)
                return;
            var image = ScreenText.Walk(page, 0).Select(e => e.Element).FirstOrDefault(e => e is Image);
            var target = image ?? page;
            Run(() => target.RaiseDrag(x * 200, y * 200, x * 2000, y * 2000));
        }

        /// <summary>
        /// pinch NAME RATIO: two fingers on the element of that name move apart (ratio above 1) or
        /// together; the pinch goes to the first element up from it that listens for pinches.
        /// </summary>
        private void Pinch(string argument)
        {
            string[] words = argument.Split(new[] { ' ' }, 2);
            double ratio;
            if (words.Length < 2 || !double.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out ratio) || ratio <= 0)
            {
                Say("[?] pinch <name> <ratio>, e.g. pinch Photo 2");
                return;
            }
            var found = FindShown(words[0]);
            if (found == null)
                return;
            for (UIElement element = found; element != null; element = element.VisualParent)
            {
                var listener = C1GestureService.FindGestureListener(element);
                if (listener != null)
                {
                    var fe = found as FrameworkElement;
                    var center = fe == null ? new Point() : new Point(fe.ActualWidth / 2, fe.ActualHeight / 2);
                    Run(() => listener.RaisePinch(center, ratio));
                    return;
                }
            }
            Say("[?] nothing there takes a pinch");
        }

        #endregion

        #region The screen

        private PhoneApplicationFrame Frame
        {
            get { return Application.Current == null ? null : Application.Current.RootVisual as PhoneApplicationFrame; }
        }

        private PhoneApplicationPage Page
        {
            get { return Frame == null ? null : Frame.Content as PhoneApplicationPage; }
        }

        /// <summary>
        /// What the user can act on, topmost first: open menus, the popup, the page.
        /// </summary>
        private List<ShownElement> Shown()
        {
            var shown = new List<ShownElement>();
            foreach (var menu in Enumerable.Reverse(C1ContextMenu.OpenMenus))
                shown.AddRange(ScreenText.Walk(menu, 1));
            var transitionFrame = Frame as TransitionFrame;
            if (transitionFrame != null && transitionFrame.PopupContent != null)
                shown.AddRange(ScreenText.Walk(transitionFrame.PopupContent, 1));
            if (Page != null)
                shown.AddRange(ScreenText.Walk(Page, 1));
            return shown;
        }

        /// <summary>
        /// The screen as text: the page with its application bar, then the popup and the open
        /// menus over it.
        /// </summary>
        public string Screen()
        {
            var text = new StringBuilder();
            var root = Application.Current == null ? null : Application.Current.RootVisual;
            var frame = Frame;
            if (root == null)
            {
                text.AppendLine("(starting)");
            }
            else if (frame == null)
            {
                text.AppendLine("(starting screen)");
                ScreenText.Write(text, ScreenText.Walk(root, 1));
            }
            else
            {
                text.AppendLine("page " + frame.CurrentSource);
                var page = Page;
                if (page != null)
                {
                    ScreenText.Write(text, ScreenText.Walk(page, 1));
                    WriteBar(text, page.ApplicationBar);
                }
                var transitionFrame = frame as TransitionFrame;
                if (transitionFrame != null && transitionFrame.PopupContent != null)
                {
                    text.AppendLine("popup " + transitionFrame.PopupContent.GetType().Name);
                    ScreenText.Write(text, ScreenText.Walk(transitionFrame.PopupContent, 1));
                }
            }
            foreach (var menu in C1ContextMenu.OpenMenus)
            {
                text.AppendLine("menu");
                ScreenText.Write(text, ScreenText.Walk(menu, 1));
            }
            return text.ToString();
        }

        private static void WriteBar(StringBuilder text, IApplicationBar bar)
        {
            if (bar == null || !bar.IsVisible)
                return;
            Func<ApplicationBarMenuItem, string> entry = e => "[" + e.Text + Icon(e as ApplicationBarIconButton) + (e.IsEnabled ? "" : " (disabled)") + "]";
            if (bar.Buttons.Count > 0)
                text.AppendLine("bar " + string.Join(" ", bar.Buttons.Cast<ApplicationBarMenuItem>().Select(entry)));
            if (bar.IsMenuEnabled && bar.MenuItems.Count > 0)
                text.AppendLine("bar menu " + string.Join(" ", bar.MenuItems.Cast<ApplicationBarMenuItem>().Select(entry)));
        }

        /// <summary>
        /// A button's icon by its file name (/icons/appbar.thumb.up.add.png: thumb.up.add), as
        /// some buttons show their state by their icon.
        /// </summary>
        private static string Icon(ApplicationBarIconButton button)
        {
            if (button == null || button.IconUri == null)
                return "";
            string icon = Path.GetFileNameWithoutExtension(button.IconUri.OriginalString);
            return " (" + (icon.StartsWith("appbar.") ? icon.Substring("appbar.".Length) : icon) + ")";
        }

        public void WriteScreen()
        {
            _output.Write(Screen());
            _output.Flush();
        }

        private void Say(string line)
        {
            _output.WriteLine(line);
            _output.Flush();
        }

        #endregion

        #region IPhoneHost

        public MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton button)
        {
            Say("[message] " + (string.IsNullOrEmpty(caption) ? "" : caption + ": ") + text + (button == MessageBoxButton.OKCancel ? "  (ok/cancel)" : "  (ok)"));
            while (true)
            {
                string answer = _readLine();
                if (answer == null)
                    return MessageBoxResult.Cancel;
                switch (answer.Trim().ToLowerInvariant())
                {
                    case "ok":
                        return MessageBoxResult.OK;
                    case "cancel":
                        return MessageBoxResult.Cancel;
                }
                Say("[message] answer ok or cancel");
            }
        }

        public string ChoosePhoto()
        {
            Say("[photo chooser] a file path, or cancel");
            while (true)
            {
                string answer = _readLine();
                if (answer == null || answer.Trim().Equals("cancel", StringComparison.OrdinalIgnoreCase))
                    return null;
                string path = answer.Trim();
                if (File.Exists(path))
                    return path;
                Say("[photo chooser] no file at " + path + "; a file path, or cancel");
            }
        }

        public void OpenWebBrowser(Uri uri)
        {
            Say("[browser] would open " + uri.AbsoluteUri);
        }

        public void OpenMarketplace(string page)
        {
            Say("[store] would open the app's " + page + " page");
        }

        public void Exit()
        {
            HasEnded = true;
        }

        #endregion
    }
}
