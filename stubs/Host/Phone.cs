// Stands in for the phone: its screen (the top page printed as numbered lines), touch, keys, alerts, the
// scanner's camera and incoming pushes. One command at a time, then the app runs until it is quiet.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using AlsaRex;
using AlsaRex.Controls;
using AlsaRex.Helpers;
using NControl.Abstractions;
using Newtonsoft.Json.Linq;
using PushNotification.Plugin;
using PushNotification.Plugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Internals;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Host
{
    public class Phone
    {
        /// <summary>
        /// Every page is laid out at this fixed 360 by 640 size, whatever size a real device's
        /// screen would be.
        /// </summary>
        public static readonly Rectangle Screen = new Rectangle(0, 0, 360, 640);
        static readonly object AlertSubscriber = new object();
        static Tee _console;
        static HttpWatch _http;
        static Phone _current;

        readonly MainLoop _loop = new MainLoop();
        readonly List<object> _items = new List<object>();
        readonly List<string> _lines = new List<string>();
        readonly Dictionary<Cell, (ListView List, int Index)> _rows = new Dictionary<Cell, (ListView, int)>();
        Page _shown;

        /// <summary>
        /// The y/n answers for alerts with two buttons, taken in order; when empty ReadAnswer is
        /// asked, and with neither the answer is n.
        /// </summary>
        public Queue<string> Answers { get; } = new Queue<string>();
        public Func<string> ReadAnswer { get; set; }

        public App App { get; }

        public Page Page => TopPage();

        /// <summary>
        /// Xamarin.Forms' platform, as Forms.Init would set it up; once per process.
        /// </summary>
        public static void Setup()
        {
            if (_console != null) return;
            _console = new Tee(Console.Out);
            Console.SetOut(_console);
            Device.PlatformServices = new PlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            ExpressionSearch.Default = new ClosureSearch();
            MessagingCenter.Subscribe<Page, AlertArguments>(AlertSubscriber, Page.AlertSignalName, (page, alert) => _current._loop.Post(() => _current.Answer(alert)));
            _http = new HttpWatch();
        }

        /// <summary>
        /// Boots the phone: the app starts against the server with its files in dataDir and its first screen is printed.
        /// fromNotification: the user opened the app by tapping a notification; location: the phone's GPS fix, if any.
        /// </summary>
        public Phone(string server, string dataDir, bool fromNotification = false, Position? location = null)
        {
            Setup();
            _current = this;
            PlatformServices.Loop = _loop;
            // Forms queues no relayout while one is pending, and one queued on an earlier phone's loop never runs.
            typeof(Layout).GetField("s_relayoutInProgress", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
            Ticker.SetDefault(new LoopTicker());
            Directory.CreateDirectory(dataDir);
            ProgramData.Folder = Path.GetFullPath(dataDir);
            ProgramData.ServerName = server.EndsWith("/") ? server : server + "/";
            using (Enter())
            {
                App = new App();
                if (fromNotification) ProgramData.Settings.OpenNotifications = true;
                Enable(App);
                App.DescendantAdded += (s, e) =>
                {
                    Enable(e.Element);
                    if (e.Element is ExtMap map) Attach(map, location);
                };
                App.SendStart();
                Track();
                Settle();
                Print();
            }
        }

        /// <summary>
        /// Runs one command (empty: just look), lets the app settle, prints the top page; returns
        /// all that was printed meanwhile.
        /// </summary>
        public string Run(string command)
        {
            var capture = new StringBuilder();
            _console.Capture = capture;
            try
            {
                using (Enter())
                {
                    try
                    {
                        if (!Execute(command.Trim())) return capture.ToString();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("error: " + ex.Message);
                    }
                    Settle();
                    Print();
                }
                return capture.ToString();
            }
            finally
            {
                _console.Capture = null;
            }
        }

        /// <summary>
        /// Runs the main loop for that long, so timers fire and answers arrive.
        /// </summary>
        public void Pump(TimeSpan time)
        {
            using (Enter())
            {
                var end = DateTime.UtcNow + time;
                while (DateTime.UtcNow < end)
                    if (!Step()) Thread.Sleep(2);
            }
        }

        bool Execute(string command)
        {
            var verb = command.Split(' ')[0].ToLowerInvariant();
            var rest = command.Substring(verb.Length).Trim();
            var number = rest.Split(' ')[0];
            var arg = rest.Substring(number.Length).Trim();
            switch (verb)
            {
                case "":
                    break;
                case "tap":
                    Tap(Item(number));
                    break;
                case "type":
                    ((Entry)Item(number)).Text = arg;
                    break;
                case "pick":
                    ((Picker)Item(number)).SelectedIndex = int.Parse(arg);
                    break;
                case "pull":
                    var list = (ListView)Item(number);
                    if (list.IsPullToRefreshEnabled) list.BeginRefresh();
                    break;
                case "date":
                    ((DatePicker)Item(number)).Date = DateTime.ParseExact(arg, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case "time":
                    ((TimePicker)Item(number)).Time = TimeSpan.ParseExact(arg, "hh\\:mm", CultureInfo.InvariantCulture);
                    break;
                case "back":
                    // On the first page this only prints a note; unlike a phone, the app is not
                    // left.
                    if (!App.MainPage.SendBackButtonPressed())
                        Console.WriteLine("(first page: back would leave the app)");
                    break;
                case "swipe":
                    var gestures = Ancestors(Item(number) as Element).OfType<ViewGestures>().FirstOrDefault();
                    gestures?.SwipeInvoke((SwipeDirections)Enum.Parse(typeof(SwipeDirections), arg, true));
                    break;
                case "scan":
                    Acr.BarCodes.BarCodes.PendingCode = rest;
                    break;
                case "push":
                    var parts = rest.Split(new[] { '|' }, 2);
                    var body = parts.Length > 1 ? parts[1] : "";
                    // Every push is delivered as coming from an Android device.
                    CrossPushNotification.Listener.OnMessage(new JObject { ["title"] = parts[0], ["body"] = body }, DeviceType.Android);
                    if (CrossPushNotification.Listener.ShouldShowNotification())
                        Console.WriteLine("notification: " + parts[0] + ": " + body);
                    break;
                case "wait":
                    Pump(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
                    break;
                case "quit":
                    App.SendSleep();
                    return false;
                default:
                    Console.WriteLine("commands: tap N, type N TEXT, pick N INDEX, pull N, date N YYYY-MM-DD, time N HH:MM, back, swipe N left|right|up|down, scan CODE, push TITLE|BODY, wait SECONDS, quit");
                    return false;
            }
            return true;
        }

        object Item(string number)
        {
            if (!int.TryParse(number, out var n) || n < 1 || n > _items.Count)
                throw new ArgumentException("no element " + number + " on the screen");
            return _items[n - 1];
        }

        void Tap(object item)
        {
            if (item is VisualElement ve && !ve.IsEnabled)
                return;
            switch (item)
            {
                case PinItem pin:
                    pin.Map.SendPinClicked(pin.Pin);
                    return;
                case Button button:
                    button.SendClicked();
                    return;
                case NControlView control:
                    // A tap on a drawn control always lands at its centre, with the touch
                    // beginning and ending back to back, without movement or delay.
                    var points = new[] { new NGraphics.Point(control.Width / 2, control.Height / 2) };
                    control.TouchesBegan(points);
                    control.TouchesEnded(points);
                    return;
                case LabelSwitch labelSwitch:
                    // Its transparent top layer takes the tap.
                    Tap(labelSwitch.Children.Last());
                    return;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return;
            }
            // Anything else: the nearest view with a tap recogniser, or the list row it lies in.
            foreach (var element in Ancestors(item as Element))
            {
                if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(view);
                    return;
                }
                if (element is Cell cell && _rows.TryGetValue(cell, out var row))
                {
                    row.List.NotifyRowTapped(row.Index, cell);
                    return;
                }
            }
        }

        static IEnumerable<Element> Ancestors(Element element)
        {
            for (; element != null; element = element.Parent)
                yield return element;
        }

        void Answer(AlertArguments alert)
        {
            Console.WriteLine("alert: " + alert.Title);
            Console.WriteLine("  " + Text(alert.Message));
            if (alert.Accept == null)
            {
                Console.WriteLine("  [" + alert.Cancel + "]");
                // An alert with a single button is answered at once with false; a phone would wait
                // for the user to dismiss it.
                alert.SetResult(false);
                return;
            }
            Console.WriteLine("  [" + alert.Accept + "] [" + alert.Cancel + "] y/n?");
            var answer = Answers.Count > 0 ? Answers.Dequeue() : ReadAnswer?.Invoke();
            var yes = answer != null && answer.Trim().StartsWith("y", StringComparison.OrdinalIgnoreCase);
            Console.WriteLine("  " + (yes ? alert.Accept : alert.Cancel));
            alert.SetResult(yes);
        }

        IDisposable Enter()
        {
            var previous = SynchronizationContext.Current;
            _loop.Thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(_loop);
            return new Leave(() => SynchronizationContext.SetSynchronizationContext(previous));
        }

        bool Step()
        {
            var ran = _loop.Step();
            Track();
            return ran;
        }

        /// <summary>
        /// Runs the loop until nothing has run for 150 ms with no request in flight (30 s at most).
        /// </summary>
        void Settle()
        {
            var clock = Stopwatch.StartNew();
            var lastWork = TimeSpan.Zero;
            while (clock.Elapsed.TotalSeconds < 30)
            {
                if (Step() || HttpWatch.InFlight > 0)
                    lastWork = clock.Elapsed;
                else if ((clock.Elapsed - lastWork).TotalMilliseconds > 150)
                    return;
                else
                    Thread.Sleep(2);
            }
        }

        Page TopPage()
        {
            var page = App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;
            return (page as NavigationPage)?.CurrentPage ?? page;
        }

        /// <summary>
        /// When the top page changes, the old one disappears and the new one is laid out on the
        /// screen and appears.
        /// </summary>
        void Track()
        {
            var top = TopPage();
            if (top == _shown) return;
            _shown?.SendDisappearing();
            _shown = top;
            Enable(top);
            top.Layout(Screen);
            top.SendAppearing();
        }

        /// <summary>
        /// What a renderer does for each element it draws; without it nothing is laid out and no
        /// alert is shown.
        /// </summary>
        static void Enable(Element element)
        {
            foreach (var e in new[] { element }.Concat(element.Descendants()).OfType<VisualElement>())
                e.IsPlatformEnabled = true;
        }

        /// <summary>
        /// The map renderer's part: zoom halves or doubles the radius around the same centre; showing the
        /// phone's location moves the map to the phone's fix when it has one.
        /// </summary>
        static void Attach(ExtMap map, Position? location)
        {
            map.SetZoomInOut += zoomIn => map.MoveToRegion(MapSpan.FromCenterAndRadius(map.VisibleRegion.Center, Distance.FromMeters(map.VisibleRegion.Radius.Meters * (zoomIn ? 0.5 : 2))));
            map.SetLocation += enable =>
            {
                if (enable && location.HasValue) map.CurrPhonePos = location.Value;
            };
        }

        void Print()
        {
            var page = TopPage();
            Enable(page);
            page.ForceLayout();
            while (Step()) { }
            _items.Clear();
            _rows.Clear();
            _lines.Clear();
            Walk(page, "", null);
            Console.WriteLine("== " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"") + " ==");
            foreach (var line in _lines)
                Console.WriteLine(line);
        }

        void Add(object item, string indent, string line)
        {
            _items.Add(item);
            _lines.Add(indent + _items.Count.ToString().PadLeft(3) + " " + line);
        }

        /// <summary>
        /// Prints the visible elements in drawing order. Inside a list row (rowTexts given) the
        /// texts join the row's line and only what can be touched gets a line of its own.
        /// </summary>
        void Walk(Element element, string indent, List<string> rowTexts)
        {
            if (element is VisualElement v && (!v.IsVisible || v.Opacity == 0 || v.Scale == 0 || v.Width == 0 || v.Height == 0))
                return;
            var tap = element is View tv && tv.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? " (tap)" : "";
            switch (element)
            {
                case CheckerAwesome checker:
                    Add(checker, indent, "checker [" + (checker.IsChecked ? "x" : " ") + "] " + string.Join(" ", Labels(checker).Where(l => !(l is FontAwesomeLabel)).Select(l => Text(l.Text))));
                    return;
                case ViewNStatus status:
                    if (rowTexts != null) rowTexts.Add("status " + Hex(status.DotColor));
                    else Add(status, indent, "status " + Hex(status.DotColor));
                    return;
                case NDot dot:
                    Add(dot, indent, "dot " + Hex(dot.Color));
                    return;
                case NControlView control:
                    var images = control.Descendants().OfType<Image>().Where(i => i.IsVisible).Select(i => ImageName(i)).Where(n => n != "");
                    Add(control, indent, "button (" + string.Join(" ", images.Concat(Labels(control).Select(l => Text(l.Text ?? l.FormattedText?.ToString())).Where(t => t != ""))) + ")");
                    return;
                case LabelSwitch labelSwitch:
                    Add(labelSwitch, indent, "switch [" + (labelSwitch.Checked ? "on" : "off") + "] " + Text(labelSwitch.Text));
                    return;
                case Button button:
                    Add(button, indent, "button \"" + Text(button.Text) + "\"" + ((button as SelectableButton)?.IsSelected == true ? " (selected)" : ""));
                    return;
                case Entry entry:
                    var shown = entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : Text(entry.Text);
                    Add(entry, indent, "entry [" + entry.Placeholder + "] \"" + shown + "\"");
                    return;
                case Label label:
                    var text = Text(label.Text ?? label.FormattedText?.ToString());
                    if (text == "") return;
                    if (rowTexts != null && tap == "") rowTexts.Add(text);
                    else Add(label, indent, "label \"" + text + "\"" + tap);
                    return;
                case Picker picker:
                    var options = picker.Items.Select((item, i) => i + " " + item);
                    Add(picker, indent, "picker \"" + picker.SelectedItem + "\" [" + string.Join(" | ", options) + "]");
                    return;
                case DatePicker date:
                    Add(date, indent, "date " + date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                    return;
                case TimePicker time:
                    Add(time, indent, "time " + time.Time.ToString("hh\\:mm", CultureInfo.InvariantCulture));
                    return;
                case Switch toggle:
                    Add(toggle, indent, "switch [" + (toggle.IsToggled ? "on" : "off") + "]");
                    return;
                case Image image:
                    if (rowTexts == null || tap != "")
                        Add(image, indent, "image " + ImageName(image) + tap);
                    return;
                case BoxView box:
                    if (tap != "") Add(box, indent, "area (tap)");
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning) Add(indicator, indent, "loading...");
                    return;
                case Map map:
                    PrintMap(map, indent);
                    return;
                case ListView list:
                    PrintRows(list, indent);
                    return;
            }
            if (tap != "" && rowTexts == null)
                Add(element, indent, "area (tap)");
            var children = element.LogicalChildren.ToList();
            for (var i = 0; i < children.Count; i++)
                if (!Covered(children, i))
                    Walk(children[i], indent, rowTexts);
        }

        /// <summary>
        /// A child is hidden by a later (drawn over it) sibling whose background, opaque or nearly
        /// (the panels' white is 89%), covers it.
        /// </summary>
        static bool Covered(List<Element> children, int index)
        {
            var under = children[index] as VisualElement;
            return under != null && children.Skip(index + 1).OfType<VisualElement>().Any(over =>
                over.IsVisible && over.BackgroundColor.A > 0.8 && over.Width > 0 && over.Height > 0 && over.Bounds.Contains(under.Bounds));
        }

        void PrintRows(ListView list, string indent)
        {
            Add(list, indent, "list" + (list.IsPullToRefreshEnabled ? " (pull)" : "") + (list.IsRefreshing ? " refreshing..." : ""));
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (var i = 0; i < cells.Count; i++)
            {
                var cell = cells[i];
                _rows[cell] = (list, i);
                Enable(cell);
                // The row's own line comes first; its touchable parts follow it.
                Add(cell, indent + "  ", null);
                var line = _lines.Count - 1;
                var texts = new List<string>();
                if (cell is ViewCell viewCell) Walk(viewCell.View, indent + "    ", texts);
                if (cell is TextCell textCell) texts.AddRange(new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t)));
                _lines[line] += "row: " + string.Join(" | ", texts);
            }
        }

        void PrintMap(Map map, string indent)
        {
            var region = map.VisibleRegion;
            Add(map, indent, "map " + map.MapType + (map.IsTrafficEnabled ? " traffic" : "") + " centre " + P(region.Center) + " radius " + region.Radius.Kilometers.ToString("0.##", CultureInfo.InvariantCulture) + " km");
            foreach (var pin in map.Pins.ToList())
                Add(new PinItem { Map = map, Pin = pin }, indent + "  ", "pin \"" + Text(pin.Label) + "\" \"" + Text(pin.Address) + "\" " + P(pin.Position));
            var points = map.Polylines.ToList().SelectMany(l => l.Positions).ToList();
            if (points.Count > 0)
                Add(map, indent + "  ", "lines " + map.Polylines.Count + ", " + points.Count + " points, " + P(points.First()) + " .. " + P(points.Last()));
            foreach (var circle in map.Circles.ToList())
                Add(map, indent + "  ", "circle " + P(circle.Center) + " " + circle.Radius.Meters.ToString("0", CultureInfo.InvariantCulture) + " m");
        }

        static string Hex(NGraphics.Color c)
        {
            return "#" + string.Concat(new[] { c.Red, c.Green, c.Blue }.Select(x => ((int)Math.Round(x * 255)).ToString("X2")));
        }

        static string P(Position p)
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.00000}, {1:0.00000})", p.Latitude, p.Longitude);
        }

        static IEnumerable<Label> Labels(Element element)
        {
            return element.Descendants().OfType<Label>().Where(l => l.IsVisible);
        }

        static string ImageName(Image image)
        {
            switch (image.Source)
            {
                case FileImageSource file: return Path.GetFileName(file.File ?? "");
                case UriImageSource uri: return uri.Uri?.ToString() ?? "";
                case null: return "";
                default: return "(picture)";
            }
        }

        /// <summary>
        /// One line per element: line breaks shown as " / ", icon-font glyphs as their code.
        /// </summary>
        static string Text(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            var result = new StringBuilder();
            foreach (var ch in text.Trim().Replace("\r\n", "\n").Replace("\n", " / "))
                result.Append(ch >= '\uE000' && ch <= '\uF8FF' ? "\\u" + ((int)ch).ToString("X4") : ch.ToString());
            return result.ToString();
        }

        class PinItem
        {
            public Map Map;
            public Pin Pin;
        }

        class Leave : IDisposable
        {
            readonly Action _action;

            public Leave(Action action)
            {
                _action = action;
            }

            public void Dispose()
            {
                _action();
            }
        }
    }
}
