// Stands in for Silverlight's System.Windows.Threading: one UI thread, which the host runs, does the
// posted work in order; DispatcherTimer ticks on it.
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private volatile bool _running = true;

        // The elements that are created take the dispatcher that the host made last.
        internal static Dispatcher Current { get; private set; }

        internal Dispatcher()
        {
            Current = this;
        }

        public void BeginInvoke(Action action)
        {
            _queue.Add(action);
        }

        internal void Run()
        {
            while (_running)
            {
                try
                {
                    _queue.Take()();
                }
                catch (Exception exception)
                {
                    // As the plug-in reports an unhandled exception, and the page goes on.
                    Console.Error.WriteLine(exception);
                }
            }
        }

        internal void Shutdown()
        {
            BeginInvoke(() => _running = false);
        }
    }

    public class DispatcherTimer
    {
        private readonly Dispatcher _dispatcher = Dispatcher.Current;
        private Timer _timer;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            Timer timer = null;
            // A tick already posted when the timer stops or restarts is dropped.
            timer = new Timer(state => _dispatcher.BeginInvoke(() =>
            {
                if (_timer == timer)
                {
                    Tick?.Invoke(this, EventArgs.Empty);
                }
            }));
            _timer = timer;
            timer.Change(Interval, Interval);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
