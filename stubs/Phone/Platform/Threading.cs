// Stand-in for the phone platform's UI thread (System.Windows.Threading): one dispatcher per
// UI thread, whose queue and timers run only when the host (or a test) pumps it on that thread.
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        [ThreadStatic]
        private static Dispatcher _current;

        private readonly Thread _thread;
        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly List<DispatcherTimer> _timers = new List<DispatcherTimer>();

        private Dispatcher(Thread thread)
        {
            _thread = thread;
        }

        /// <summary>
        /// The dispatcher of the calling thread, made on first use (not on the phone: the host's).
        /// </summary>
        public static Dispatcher CurrentDispatcher
        {
            get { return _current ?? (_current = new Dispatcher(Thread.CurrentThread)); }
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == _thread;
        }

        public DispatcherOperation BeginInvoke(Action a)
        {
            lock (_queue)
                _queue.Enqueue(a);
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            return BeginInvoke(() => d.DynamicInvoke(args));
        }

        internal void AddTimer(DispatcherTimer timer)
        {
            lock (_queue)
                if (!_timers.Contains(timer)) _timers.Add(timer);
        }

        internal void RemoveTimer(DispatcherTimer timer)
        {
            lock (_queue)
                _timers.Remove(timer);
        }

        /// <summary>
        /// Work queued now (not timers).
        /// </summary>
        public bool HasQueuedWork
        {
            get { lock (_queue) return _queue.Count > 0; }
        }

        /// <summary>
        /// When the next running timer is due, or null with none running.
        /// </summary>
        public DateTime? NextTimerDue
        {
            get
            {
                lock (_queue)
                {
                    DateTime? next = null;
                    foreach (var t in _timers)
                        if (next == null || t.Due < next) next = t.Due;
                    return next;
                }
            }
        }

        /// <summary>
        /// Host side: runs the queued work, then the timers that are due, on the owner thread.
        /// Returns how many items ran.
        /// </summary>
        public int DoEvents()
        {
            if (!CheckAccess())
                throw new InvalidOperationException("DoEvents must run on the dispatcher's thread.");
            int count = 0;
            while (true)
            {
                Action next = null;
                lock (_queue)
                    if (_queue.Count > 0) next = _queue.Dequeue();
                if (next == null) break;
                next();
                count++;
            }
            List<DispatcherTimer> due;
            lock (_queue)
                due = _timers.FindAll(t => t.Due <= DateTime.UtcNow);
            foreach (var timer in due)
            {
                timer.Due = DateTime.UtcNow + timer.Interval;
                timer.RaiseTick();
                count++;
            }
            if (Media.CompositionTarget.RaiseRendering())
                count++;
            return count;
        }
    }

    public class DispatcherOperation
    {
    }

    public class DispatcherTimer
    {
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        public event EventHandler Tick;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled { get; private set; }

        internal DateTime Due { get; set; }

        public void Start()
        {
            Due = DateTime.UtcNow + Interval;
            IsEnabled = true;
            _dispatcher.AddTimer(this);
        }

        public void Stop()
        {
            IsEnabled = false;
            _dispatcher.RemoveTimer(this);
        }

        internal void RaiseTick()
        {
            var handler = Tick;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
