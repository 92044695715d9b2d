// Stand-in for Xamarin.Forms 4.8 (not the real package): Device, MessagingCenter, DependencyService, commands, animations, easing, OnPlatform/OnIdiom and effects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.StandIn;

namespace Xamarin.Forms
{
    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }

    [Obsolete("TargetPlatform is obsolete as of version 2.3.4. Please use RuntimePlatform instead.")]
    public enum TargetPlatform { Other, iOS, Android, WinPhone, Windows }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";
        public const string macOS = "macOS";
        public const string GTK = "GTK";
        public const string Tizen = "Tizen";
        public const string WPF = "WPF";

        // Stand-in: settable; the host sets "iOS" or "Android" from its own setting.
        public static string RuntimePlatform { get; set; } = Android;
        /// <summary>
        /// Publicly settable and Phone from the start in this stub; in Xamarin.Forms callers can
        /// only read it, and the platform's initialization sets it.
        /// </summary>
        public static TargetIdiom Idiom { get; set; } = TargetIdiom.Phone;
        public static FlowDirection FlowDirection { get; internal set; } = FlowDirection.LeftToRight;
        public static IReadOnlyList<string> Flags { get; private set; } = new List<string>();

        [Obsolete("OS is obsolete as of version 2.3.4. Please use RuntimePlatform instead.")]
        public static TargetPlatform OS
        {
            get
            {
                switch (RuntimePlatform)
                {
                    case iOS: return TargetPlatform.iOS;
                    case Android: return TargetPlatform.Android;
                    case UWP: return TargetPlatform.Windows;
                    default: return TargetPlatform.Other;
                }
            }
        }

        public static bool IsInvokeRequired => UiLoop.IsStarted && !UiLoop.IsOnLoop;

        public static void SetFlags(IReadOnlyList<string> flags) => Flags = flags ?? new List<string>();
        public static void SetFlowDirection(FlowDirection flowDirection) => FlowDirection = flowDirection;

        public static void BeginInvokeOnMainThread(Action action) => UiLoop.Post(action);
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func) => UiLoop.RunAsync(func);
        public static Task InvokeOnMainThreadAsync(Action action) => UiLoop.RunAsync(action);
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) => UiLoop.RunAsync(funcTask);
        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => UiLoop.RunAsync(funcTask);
        public static Task<SynchronizationContext> GetMainThreadSynchronizationContextAsync() => UiLoop.RunAsync(() => SynchronizationContext.Current);

        // A real timer; each tick runs the callback on the UI loop, and it repeats while the callback returns true.
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            UiLoop.StartTimer(interval, callback);
        }

        public static void OpenUri(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            // Nothing is opened in this stub: the URI's text is only appended to a shared list
            // under that list's lock, unlike Xamarin.Forms, which hands the URI to the platform to
            // launch.
            lock (Opened.Uris) Opened.Uris.Add(uri.ToString());
        }

        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType(), false);
        public static double GetNamedSize(NamedSize size, Type targetElementType) => GetNamedSize(size, targetElementType, false);

        /// <summary>
        /// Fixed sizes that ignore the element type, the platform and useOldSizes in this stub,
        /// unlike Xamarin.Forms, where platform code picks the size; FontSizeConverter turns named
        /// sizes into numbers through this overload, so it gets these same values.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 20;
                case NamedSize.Title: return 28;
                case NamedSize.Subtitle: return 20;
                case NamedSize.Caption: return 12;
                default: return 16;
            }
        }

        [Obsolete("OnPlatform is obsolete as of version 2.3.4. Please use switch(RuntimePlatform) instead.")]
        public static void OnPlatform(Action iOS = null, Action Android = null, Action WinPhone = null, Action Default = null)
        {
            switch (RuntimePlatform)
            {
                case Device.iOS: (iOS ?? Default)?.Invoke(); break;
                case Device.Android: (Android ?? Default)?.Invoke(); break;
                // Every platform other than iOS and Android runs WinPhone here, or Default when
                // WinPhone is null (macOS too); Xamarin.Forms runs WinPhone only for Windows
                // targets and just Default for any other platform.
                default: (WinPhone ?? Default)?.Invoke(); break;
            }
        }

        [Obsolete("OnPlatform<> (generic) is obsolete as of version 2.3.4. Please use switch(RuntimePlatform) instead.")]
        public static T OnPlatform<T>(T iOS, T Android, T WinPhone)
            => RuntimePlatform == Device.iOS ? iOS : RuntimePlatform == Device.Android ? Android : WinPhone;
    }

    // ---------- MessagingCenter ----------

    public interface IMessagingCenter
    {
        void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class;
        void Send<TSender>(TSender sender, string message) where TSender : class;
        void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class;
        void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class;
        void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class;
        void Unsubscribe<TSender>(object subscriber, string message) where TSender : class;
    }

    public class MessagingCenter : IMessagingCenter
    {
        sealed class Subscription
        {
            /// <summary>
            /// Held strongly in this stub, so a subscriber stays reachable and keeps getting
            /// messages until Unsubscribe or ClearSubscribers; Xamarin.Forms keeps subscribers only
            /// through weak references, so a collected one drops out by itself.
            /// </summary>
            public object Subscriber;
            public Action<object, object> Callback;
        }

        public static IMessagingCenter Instance { get; } = new MessagingCenter();

        readonly Dictionary<(string, Type, Type), List<Subscription>> _subscriptions = new Dictionary<(string, Type, Type), List<Subscription>>();

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class => Instance.Send(sender, message, args);
        public static void Send<TSender>(TSender sender, string message) where TSender : class => Instance.Send(sender, message);
        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
            => Instance.Subscribe(subscriber, message, callback, source);
        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
            => Instance.Subscribe(subscriber, message, callback, source);
        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class => Instance.Unsubscribe<TSender, TArgs>(subscriber, message);
        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class => Instance.Unsubscribe<TSender>(subscriber, message);

        void IMessagingCenter.Send<TSender, TArgs>(TSender sender, string message, TArgs args)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            InnerSend(message, typeof(TSender), typeof(TArgs), sender, args);
        }

        void IMessagingCenter.Send<TSender>(TSender sender, string message)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            InnerSend(message, typeof(TSender), null, sender, null);
        }

        void IMessagingCenter.Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            InnerSubscribe(subscriber, message, typeof(TSender), typeof(TArgs), (s, a) =>
            {
                if (source == null || ReferenceEquals(s, source)) callback((TSender)s, (TArgs)a);
            });
        }

        void IMessagingCenter.Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            InnerSubscribe(subscriber, message, typeof(TSender), null, (s, a) =>
            {
                if (source == null || ReferenceEquals(s, source)) callback((TSender)s);
            });
        }

        void IMessagingCenter.Unsubscribe<TSender, TArgs>(object subscriber, string message) => InnerUnsubscribe(message, typeof(TSender), typeof(TArgs), subscriber);
        void IMessagingCenter.Unsubscribe<TSender>(object subscriber, string message) => InnerUnsubscribe(message, typeof(TSender), null, subscriber);

        void InnerSubscribe(object subscriber, string message, Type senderType, Type argType, Action<object, object> callback)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            lock (_subscriptions)
            {
                var key = (message, senderType, argType);
                if (!_subscriptions.TryGetValue(key, out var list)) _subscriptions[key] = list = new List<Subscription>();
                list.Add(new Subscription { Subscriber = subscriber, Callback = callback });
            }
        }

        void InnerUnsubscribe(string message, Type senderType, Type argType, object subscriber)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            if (message == null) throw new ArgumentNullException(nameof(message));
            lock (_subscriptions)
            {
                var key = (message, senderType, argType);
                if (!_subscriptions.TryGetValue(key, out var list)) return;
                list.RemoveAll(s => ReferenceEquals(s.Subscriber, subscriber));
                if (list.Count == 0) _subscriptions.Remove(key);
            }
        }

        void InnerSend(string message, Type senderType, Type argType, object sender, object args)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            var key = (message, senderType, argType);
            Subscription[] copy;
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(key, out var list)) return;
                copy = list.ToArray();
            }
            foreach (var sub in copy)
            {
                bool stillSubscribed;
                lock (_subscriptions) stillSubscribed = _subscriptions.TryGetValue(key, out var live) && live.Contains(sub);
                if (stillSubscribed) sub.Callback(sender, args);
            }
        }

        internal static void ClearSubscribers()
        {
            var mc = (MessagingCenter)Instance;
            lock (mc._subscriptions) mc._subscriptions.Clear();
        }
    }

    // ---------- DependencyService ----------

    public enum DependencyFetchTarget { GlobalInstance, NewInstance }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        internal Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly object s_lock = new object();
        static readonly HashSet<Assembly> s_scanned = new HashSet<Assembly>();
        static readonly List<Type> s_attributed = new List<Type>();
        static readonly Dictionary<Type, Type> s_registered = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> s_globalInstances = new Dictionary<Type, object>();
        static bool s_loadedBaseDirectory;

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            Type impl;
            lock (s_lock)
            {
                if (fetchTarget == DependencyFetchTarget.GlobalInstance && s_globalInstances.TryGetValue(typeof(T), out var existing)) return (T)existing;
                impl = FindImplementation(typeof(T));
                if (impl == null) return null;
                if (fetchTarget == DependencyFetchTarget.GlobalInstance)
                {
                    var instance = (T)Activator.CreateInstance(impl, true);
                    s_globalInstances[typeof(T)] = instance;
                    return instance;
                }
            }
            return (T)Activator.CreateInstance(impl, true);
        }

        /// <summary>
        /// Goes straight to Get in this stub; Xamarin.Forms first asks any resolver set through
        /// DependencyResolver.ResolveUsing and falls back to Get only when that gives nothing.
        /// </summary>
        public static T Resolve<T>(DependencyFetchTarget fallbackFetchTarget = DependencyFetchTarget.GlobalInstance) where T : class => Get<T>(fallbackFetchTarget);

        public static void Register<T>() where T : class
        {
            lock (s_lock)
            {
                if (!s_registered.ContainsKey(typeof(T))) s_registered[typeof(T)] = typeof(T);
            }
        }

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (s_lock)
            {
                s_registered[typeof(T)] = typeof(TImpl);
                s_globalInstances.Remove(typeof(T));
            }
        }

        public static void RegisterSingleton<T>(T instance) where T : class
        {
            lock (s_lock)
            {
                s_registered[typeof(T)] = instance.GetType();
                s_globalInstances[typeof(T)] = instance;
            }
        }

        static Type FindImplementation(Type target)
        {
            if (s_registered.TryGetValue(target, out var registered)) return registered;
            var found = Lookup(target);
            if (found != null) return found;
            ScanLoadedAssemblies();
            found = Lookup(target);
            if (found != null || s_loadedBaseDirectory) return found;
            s_loadedBaseDirectory = true;
            LoadBaseDirectoryAssemblies();
            ScanLoadedAssemblies();
            return Lookup(target);
        }

        static Type Lookup(Type target)
        {
            var t = s_attributed.FirstOrDefault(target.IsAssignableFrom);
            if (t != null) return t;
            return s_registered.Values.FirstOrDefault(target.IsAssignableFrom);
        }

        static void ScanLoadedAssemblies()
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!s_scanned.Add(asm)) continue;
                try
                {
                    foreach (var attr in asm.GetCustomAttributes<DependencyAttribute>())
                        if (attr.Implementor != null && !s_attributed.Contains(attr.Implementor)) s_attributed.Add(attr.Implementor);
                }
                catch (Exception) { }
            }
        }

        static readonly string[] s_skipPrefixes = { "System.", "Microsoft.", "netstandard", "mscorlib", "xunit", "testhost", "Newtonsoft", "LiteDB", "SkiaSharp", "NodaTime", "QRCoder", "zxing", "NuGet", "coverlet", "Castle", "Moq" };

        // Platform assemblies the entry point references but has not touched yet are not loaded: load the app folder's assemblies once.
        static void LoadBaseDirectoryAssemblies()
        {
            string dir = AppContext.BaseDirectory;
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) return;
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name), StringComparer.OrdinalIgnoreCase);
            foreach (var path in Directory.GetFiles(dir, "*.dll"))
            {
                var file = Path.GetFileNameWithoutExtension(path);
                if (loaded.Contains(file) || s_skipPrefixes.Any(p => file.StartsWith(p, StringComparison.OrdinalIgnoreCase))) continue;
                try
                {
                    var name = AssemblyName.GetAssemblyName(path);
                    Assembly.Load(name);
                }
                catch (Exception) { }
            }
        }
    }

    // ---------- commands ----------

    public class Command : ICommand
    {
        readonly Func<object, bool> _canExecute;
        readonly Action<object> _execute;

        public Command(Action<object> execute) { _execute = execute ?? throw new ArgumentNullException(nameof(execute)); }

        public Command(Action execute) : this(o => execute())
        {
            if (execute == null) throw new ArgumentNullException(nameof(execute));
        }

        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute)
        {
            _canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
        }

        public Command(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute())
        {
            if (execute == null) throw new ArgumentNullException(nameof(execute));
            if (canExecute == null) throw new ArgumentNullException(nameof(canExecute));
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);
        public event EventHandler CanExecuteChanged;
        public void Execute(object parameter) => _execute(parameter);
        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => { if (IsValidParameter(o)) execute((T)o); })
        {
            if (execute == null) throw new ArgumentNullException(nameof(execute));
        }

        public Command(Action<T> execute, Func<T, bool> canExecute)
            : base(o => { if (IsValidParameter(o)) execute((T)o); }, o => IsValidParameter(o) && canExecute((T)o))
        {
            if (execute == null) throw new ArgumentNullException(nameof(execute));
            if (canExecute == null) throw new ArgumentNullException(nameof(canExecute));
        }

        static bool IsValidParameter(object o)
        {
            if (o != null) return o is T;
            var t = typeof(T);
            if (Nullable.GetUnderlyingType(t) != null) return true;
            return !t.IsValueType;
        }
    }

    // ---------- easing & animation (no time passes: every animation jumps to its end) ----------

    [TypeConverter(typeof(EasingTypeConverter))]
    public class Easing
    {
        readonly Func<double, double> _easingFunc;

        public static readonly Easing Linear = new Easing(x => x);
        public static readonly Easing SinOut = new Easing(x => Math.Sin(x * Math.PI * 0.5f));
        public static readonly Easing SinIn = new Easing(x => 1.0f - Math.Cos(x * Math.PI * 0.5f));
        public static readonly Easing SinInOut = new Easing(x => -Math.Cos(Math.PI * x) / 2.0f + 0.5f);
        public static readonly Easing CubicIn = new Easing(x => x * x * x);
        public static readonly Easing CubicOut = new Easing(x => Math.Pow(x - 1.0f, 3.0f) + 1.0f);
        public static readonly Easing CubicInOut = new Easing(x => x < 0.5f ? Math.Pow(x * 2.0f, 3.0f) / 2.0f : (Math.Pow((x - 1) * 2.0f, 3.0f) + 2.0f) / 2.0f);
        public static readonly Easing BounceOut;
        public static readonly Easing BounceIn;
        public static readonly Easing SpringIn = new Easing(x => x * x * ((1.70158f + 1) * x - 1.70158f));
        public static readonly Easing SpringOut = new Easing(x => (x - 1) * (x - 1) * ((1.70158f + 1) * (x - 1) + 1.70158f) + 1);

        static Easing()
        {
            BounceOut = new Easing(p =>
            {
                if (p < 1 / 2.75f) return 7.5625f * p * p;
                if (p < 2 / 2.75f) { p -= 1.5f / 2.75f; return 7.5625f * p * p + .75f; }
                if (p < 2.5f / 2.75f) { p -= 2.25f / 2.75f; return 7.5625f * p * p + .9375f; }
                p -= 2.625f / 2.75f;
                return 7.5625f * p * p + .984375f;
            });
            BounceIn = new Easing(p => 1.0f - BounceOut.Ease(1 - p));
        }

        public Easing(Func<double, double> easingFunc) { _easingFunc = easingFunc ?? throw new ArgumentNullException(nameof(easingFunc)); }
        public double Ease(double v) => _easingFunc(v);
        public static implicit operator Easing(Func<double, double> func) => new Easing(func);
    }

    public class Animation : IEnumerable
    {
        readonly List<Animation> _children = new List<Animation>();
        readonly Action<double> _step;
        readonly double _beginning;
        readonly double _end;
        readonly Easing _easing;
        readonly Action _finished;
        double _beginAt;
        double _finishAt = 1;

        public Animation() : this(f => { }) { }

        public Animation(Action<double> callback, double start = 0.0f, double end = 1.0f, Easing easing = null, Action finished = null)
        {
            _step = callback ?? throw new ArgumentNullException(nameof(callback));
            _beginning = start;
            _end = end;
            _easing = easing ?? Easing.Linear;
            _finished = finished;
        }

        public IEnumerator GetEnumerator() => _children.GetEnumerator();

        public void Add(double beginAt, double finishAt, Animation animation)
        {
            if (beginAt < 0 || beginAt > 1) throw new ArgumentOutOfRangeException(nameof(beginAt));
            if (finishAt < 0 || finishAt > 1) throw new ArgumentOutOfRangeException(nameof(finishAt));
            if (finishAt <= beginAt) throw new ArgumentException("finishAt must be greater than beginAt");
            animation._beginAt = beginAt;
            animation._finishAt = finishAt;
            _children.Add(animation);
        }

        public Animation Insert(double beginAt, double finishAt, Animation animation)
        {
            Add(beginAt, finishAt, animation);
            return this;
        }

        public Animation WithConcurrent(Animation animation, double beginAt = 0.0f, double finishAt = 1.0f)
        {
            animation._beginAt = beginAt;
            animation._finishAt = finishAt;
            _children.Add(animation);
            return this;
        }

        public Animation WithConcurrent(Action<double> callback, double start = 0.0f, double end = 1.0f, Easing easing = null, double beginAt = 0.0f, double finishAt = 1.0f)
            => WithConcurrent(new Animation(callback, start, end, easing), beginAt, finishAt);

        public Action<double> GetCallback() => x =>
        {
            _step(_beginning + (_end - _beginning) * _easing.Ease(x));
            foreach (var child in _children)
            {
                double p = (x - child._beginAt) / (child._finishAt - child._beginAt);
                child.GetCallback()(Math.Max(0, Math.Min(1, p)));
            }
        };

        void RunFinished()
        {
            foreach (var child in _children) child.RunFinished();
            _finished?.Invoke();
        }

        /// <summary>
        /// rate, length, easing and repeat are ignored in this stub: the callback tree runs once at
        /// progress 1, the finish handlers run, and finished gets the end value with false;
        /// Xamarin.Forms steps the animation over time and starts it again while repeat returns
        /// true.
        /// </summary>
        public void Commit(IAnimatable owner, string name, uint rate = 16, uint length = 250, Easing easing = null, Action<double, bool> finished = null, Func<bool> repeat = null)
        {
            owner?.BatchBegin();
            GetCallback()(1.0);
            owner?.BatchCommit();
            RunFinished();
            finished?.Invoke(_end, false);
        }
    }

    public static class AnimationExtensions
    {
        /// <summary>
        /// Always false in this stub, as no animation is ever left running to abort or report;
        /// Xamarin.Forms returns true when it aborts a running animation with that handle.
        /// </summary>
        public static bool AbortAnimation(this IAnimatable self, string handle) => false;
        public static bool AnimationIsRunning(this IAnimatable self, string handle) => false;

        public static void Animate(this IAnimatable self, string name, Animation animation, uint rate = 16, uint length = 250, Easing easing = null,
            Action<double, bool> finished = null, Func<bool> repeat = null)
            => animation.Commit(self, name, rate, length, easing, finished, repeat);

        public static void Animate(this IAnimatable self, string name, Action<double> callback, double start, double end, uint rate = 16, uint length = 250,
            Easing easing = null, Action<double, bool> finished = null, Func<bool> repeat = null)
            => new Animation(callback, start, end, easing).Commit(self, name, rate, length, easing, finished, repeat);

        public static void Animate(this IAnimatable self, string name, Action<double> callback, uint rate = 16, uint length = 250, Easing easing = null,
            Action<double, bool> finished = null, Func<bool> repeat = null)
            => new Animation(callback).Commit(self, name, rate, length, easing, finished, repeat);

        public static void Animate<T>(this IAnimatable self, string name, Func<double, T> transform, Action<T> callback, uint rate = 16, uint length = 250,
            Easing easing = null, Action<T, bool> finished = null, Func<bool> repeat = null)
        {
            var value = transform(1.0);
            callback(value);
            finished?.Invoke(value, false);
        }

        public static Func<double, double> Interpolate(double start, double end = 1.0f, double reverseVal = 0.0f, bool reverse = false)
        {
            double target = reverse ? reverseVal : end;
            return x => start + (target - start) * x;
        }
    }

    // Animations complete at once: the final values are set and the task reports "not cancelled" (false).
    public static class ViewExtensions
    {
        static readonly Task<bool> s_done = Task.FromResult(false);

        public static void CancelAnimations(this VisualElement view) { }
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null) { view.Opacity = opacity; return s_done; }
        public static Task<bool> LayoutTo(this VisualElement view, Rectangle bounds, uint length = 250, Easing easing = null) { view.Layout(bounds); return s_done; }
        public static Task<bool> RelRotateTo(this VisualElement view, double drotation, uint length = 250, Easing easing = null) { view.Rotation += drotation; return s_done; }
        public static Task<bool> RelScaleTo(this VisualElement view, double dscale, uint length = 250, Easing easing = null) { view.Scale += dscale; return s_done; }
        public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null) { view.Rotation = rotation; return s_done; }
        public static Task<bool> RotateXTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null) { view.RotationX = rotation; return s_done; }
        public static Task<bool> RotateYTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null) { view.RotationY = rotation; return s_done; }
        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null) { view.Scale = scale; return s_done; }
        public static Task<bool> ScaleXTo(this VisualElement view, double scale, uint length = 250, Easing easing = null) { view.ScaleX = scale; return s_done; }
        public static Task<bool> ScaleYTo(this VisualElement view, double scale, uint length = 250, Easing easing = null) { view.ScaleY = scale; return s_done; }

        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
        {
            view.TranslationX = x;
            view.TranslationY = y;
            return s_done;
        }
    }

    // ---------- OnPlatform / OnIdiom ----------

    [ContentProperty("Value")]
    public class On
    {
        [TypeConverter(typeof(ListStringTypeConverter))]
        public IList<string> Platform { get; set; }
        public object Value { get; set; }

        internal bool Matches(string platform)
            => Platform != null && Platform.Any(p => p != null && p.Split(',').Any(x => x.Trim() == platform));
    }

    internal static class OnValue
    {
        public static T As<T>(object value)
        {
            if (value is T t) return t;
            return ValueConversion.TryConvert(value, typeof(T), true, out var r) && r is T rt ? rt : default;
        }
    }

    [ContentProperty("Platforms")]
    public class OnPlatform<T>
    {
        bool _hasDefault, _hasIOS, _hasAndroid, _hasWinPhone;
        T _default, _ios, _android, _winPhone;

        public OnPlatform() { Platforms = new List<On>(); }

        public T Default { get => _default; set { _hasDefault = true; _default = value; } }
        public IList<On> Platforms { get; private set; }
        [Obsolete("Obsolete in Xamarin.Forms.")] public T iOS { get => _ios; set { _hasIOS = true; _ios = value; } }
        [Obsolete("Obsolete in Xamarin.Forms.")] public T Android { get => _android; set { _hasAndroid = true; _android = value; } }
        [Obsolete("Obsolete in Xamarin.Forms.")] public T WinPhone { get => _winPhone; set { _hasWinPhone = true; _winPhone = value; } }

        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            var platform = Device.RuntimePlatform;
            foreach (var on in onPlatform.Platforms)
                if (on != null && on.Matches(platform)) return OnValue.As<T>(on.Value);
            if (platform == Device.iOS && onPlatform._hasIOS) return onPlatform._ios;
            if (platform == Device.Android && onPlatform._hasAndroid) return onPlatform._android;
            if (platform == Device.UWP && onPlatform._hasWinPhone) return onPlatform._winPhone;
            return onPlatform._hasDefault ? onPlatform._default : default;
        }
    }

    public class OnIdiom<T>
    {
        bool _isPhoneSet, _isTabletSet, _isDesktopSet, _isTVSet, _isWatchSet, _isDefaultSet;
        T _phone, _tablet, _desktop, _tv, _watch, _default;

        public T Phone { get => _phone; set { _phone = value; _isPhoneSet = true; } }
        public T Tablet { get => _tablet; set { _tablet = value; _isTabletSet = true; } }
        public T Desktop { get => _desktop; set { _desktop = value; _isDesktopSet = true; } }
        public T TV { get => _tv; set { _tv = value; _isTVSet = true; } }
        public T Watch { get => _watch; set { _watch = value; _isWatchSet = true; } }
        public T Default { get => _default; set { _default = value; _isDefaultSet = true; } }

        public static implicit operator T(OnIdiom<T> onIdiom)
        {
            switch (Device.Idiom)
            {
                case TargetIdiom.Phone: if (onIdiom._isPhoneSet) return onIdiom._phone; break;
                case TargetIdiom.Tablet: if (onIdiom._isTabletSet) return onIdiom._tablet; break;
                case TargetIdiom.Desktop: if (onIdiom._isDesktopSet) return onIdiom._desktop; break;
                case TargetIdiom.TV: if (onIdiom._isTVSet) return onIdiom._tv; break;
                case TargetIdiom.Watch: if (onIdiom._isWatchSet) return onIdiom._watch; break;
            }
            return onIdiom._isDefaultSet ? onIdiom._default : default;
        }
    }

    // ---------- effects ----------

    public abstract class Effect
    {
        internal Effect() { }

        public Element Element { get; internal set; }
        public bool IsAttached { get; private set; }
        public string ResolveId { get; internal set; }

        protected abstract void OnAttached();
        protected abstract void OnDetached();

        /// <summary>
        /// Every name gives an effect that does nothing in this stub, unlike Xamarin.Forms, which
        /// looks the name up among effects exported with ExportEffect and falls back to such an
        /// empty effect only when none matches; a RoutingEffect's Inner is therefore always one of
        /// these.
        /// </summary>
        public static Effect Resolve(string name) => new NullEffect { ResolveId = name };

        internal virtual void AttachTo(Element element)
        {
            Element = element;
            if (IsAttached) return;
            OnAttached();
            IsAttached = true;
        }

        internal virtual void DetachFrom(Element element)
        {
            if (!IsAttached) return;
            OnDetached();
            IsAttached = false;
            Element = null;
        }
    }

    internal sealed class NullEffect : Effect
    {
        protected override void OnAttached() { }
        protected override void OnDetached() { }
    }

    public class RoutingEffect : Effect
    {
        protected RoutingEffect(string effectId)
        {
            Inner = Resolve(effectId);
            ResolveId = effectId;
        }

        internal Effect Inner { get; }

        protected override void OnAttached() { }
        protected override void OnDetached() { }

        internal override void AttachTo(Element element)
        {
            Inner?.AttachTo(element);
            base.AttachTo(element);
        }

        internal override void DetachFrom(Element element)
        {
            Inner?.DetachFrom(element);
            base.DetachFrom(element);
        }
    }
}
