// Stands in for the phone's platform layer under Xamarin.Forms (what Forms.Init and the renderers give):
// the main thread (one queue of actions and timers, run by whoever pumps it), the animation ticker,
// named font sizes, text measuring, the system resources and the constraint-expression search.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    /// <summary>
    /// The main thread: actions posted from anywhere (BeginInvokeOnMainThread, await continuations)
    /// and timer ticks, run one at a time by Step on the pumping thread.
    /// </summary>
    public class MainLoop : SynchronizationContext
    {
        readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();
        readonly List<LoopTimer> _timers = new List<LoopTimer>();
        readonly Stopwatch _clock = Stopwatch.StartNew();

        public Thread Thread { get; set; }

        public void Post(Action action)
        {
            _queue.Enqueue(action);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _queue.Enqueue(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (_timers)
                _timers.Add(new LoopTimer { Due = _clock.Elapsed + interval, Interval = interval, Callback = callback });
        }

        /// <summary>
        /// Runs one queued action, else one due timer tick; false when nothing was due. An exception
        /// that would crash the app is printed instead.
        /// </summary>
        public bool Step()
        {
            try
            {
                if (_queue.TryDequeue(out var action))
                {
                    action();
                    return true;
                }
                LoopTimer timer;
                lock (_timers)
                {
                    timer = _timers.Where(t => t.Due <= _clock.Elapsed).OrderBy(t => t.Due).FirstOrDefault();
                    if (timer == null) return false;
                    _timers.Remove(timer);
                }
                if (timer.Callback())
                    StartTimer(timer.Interval, timer.Callback);
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + ex.GetType().Name + ": " + ex.Message + " " + ex.StackTrace?.Split('\n').FirstOrDefault()?.Trim());
            }
            return true;
        }

        class LoopTimer
        {
            public TimeSpan Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
        }
    }

    public class PlatformServices : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();

        public static MainLoop Loop { get; set; }

        public bool IsInvokeRequired => Thread.CurrentThread != Loop.Thread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            Loop.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new LoopTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies().Append(typeof(AlsaRex.App).Assembly).Distinct().ToArray();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Android's sizes in sp.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return Http.GetStreamAsync(uri, cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException();
        }

        public void OpenUriAction(Uri uri)
        {
            Console.WriteLine("open: " + uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Loop.StartTimer(interval, callback);
        }

        public void QuitApplication()
        {
            Console.WriteLine("quit");
        }

        /// <summary>
        /// What a native control would measure: text about 7 wide and 20 high a line, wrapped to
        /// the width it is given; anything without text 40 by 40.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = (view as Label)?.Text ?? (view as Label)?.FormattedText?.ToString() ?? (view as Button)?.Text ?? (view as Entry)?.Text;
            if (text == null)
                return new SizeRequest(new Size(Math.Min(40, widthConstraint), Math.Min(40, heightConstraint)));
            var width = Math.Max(10, text.Length * 7.0);
            var lines = Math.Ceiling(width / widthConstraint);
            return new SizeRequest(new Size(Math.Min(width, widthConstraint), Math.Min(20 * lines, heightConstraint)));
        }
    }

    /// <summary>
    /// Animation frames every 16 ms on the main loop while animations run.
    /// </summary>
    public class LoopTicker : Ticker
    {
        bool _enabled;
        bool _scheduled;

        protected override void EnableTimer()
        {
            _enabled = true;
            if (_scheduled) return;
            _scheduled = true;
            Device.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (_enabled) SendSignals();
                _scheduled = _enabled;
                return _enabled;
            });
        }

        protected override void DisableTimer()
        {
            _enabled = false;
        }
    }

    /// <summary>
    /// Finds the views a RelativeLayout constraint expression reads (the fields of its closure),
    /// so the layout knows what the constraint depends on.
    /// </summary>
    public class ClosureSearch : ExpressionVisitor, IExpressionSearch
    {
        List<object> _found;
        Type _type;

        public List<T> FindObjects<T>(Expression expression) where T : class
        {
            _found = new List<object>();
            _type = typeof(T);
            Visit(expression);
            return _found.Cast<T>().ToList();
        }

        protected override Expression VisitMember(MemberExpression node)
        {
            if (node.Expression is ConstantExpression closure && node.Member is FieldInfo field)
            {
                var value = field.GetValue(closure.Value);
                if (_type.IsInstanceOfType(value) && !_found.Contains(value))
                    _found.Add(value);
            }
            return base.VisitMember(node);
        }
    }

    public class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }

    /// <summary>
    /// Counts the HTTP requests in flight (from the runtime's own "System.Net.Http" events), so a
    /// command can wait until the app has its answers.
    /// </summary>
    public class HttpWatch : EventListener
    {
        static int _inFlight;

        public static int InFlight => Math.Max(0, _inFlight);

        protected override void OnEventSourceCreated(EventSource source)
        {
            if (source.Name == "System.Net.Http")
                EnableEvents(source, EventLevel.Informational);
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            if (e.EventName == "RequestStart")
                Interlocked.Increment(ref _inFlight);
            else if (e.EventName == "RequestStop")
                Interlocked.Decrement(ref _inFlight);
        }
    }

    /// <summary>
    /// The console as the screen: everything written goes out and, while a command runs, into its
    /// transcript too.
    /// </summary>
    public class Tee : TextWriter
    {
        readonly TextWriter _out;

        public Tee(TextWriter output)
        {
            _out = output;
        }

        public StringBuilder Capture { get; set; }

        public override Encoding Encoding => _out.Encoding;

        public override void Write(char value)
        {
            _out.Write(value);
            Capture?.Append(value);
        }

        public override void Write(string value)
        {
            _out.Write(value);
            Capture?.Append(value);
        }

        public override void Flush()
        {
            _out.Flush();
        }
    }
}
