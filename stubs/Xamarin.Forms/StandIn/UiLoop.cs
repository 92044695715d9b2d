// Stand-in only (not in Xamarin.Forms): the app's single "main thread", a work queue on a dedicated thread with its own SynchronizationContext.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.StandIn
{
    public static class UiLoop
    {
        sealed class Item
        {
            public Action Action;
            public bool IsTimer;
        }

        sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Enqueue(new Item { Action = () => d(state) });

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsOnLoop) d(state);
                else RunAsync(() => d(state)).GetAwaiter().GetResult();
            }

            public override void OperationStarted() => ChangeOperations(+1);
            public override void OperationCompleted() => ChangeOperations(-1);
            public override SynchronizationContext CreateCopy() => this;
        }

        static readonly object s_lock = new object();
        static readonly Queue<Item> s_queue = new Queue<Item>();
        static readonly List<Exception> s_errors = new List<Exception>();
        static readonly HashSet<Timer> s_timers = new HashSet<Timer>();
        static readonly LoopContext s_context = new LoopContext();
        static volatile Thread s_thread;
        static int s_pending;
        static bool s_executing;
        static int s_operations;
        static long s_version;

        // Starts the loop thread once; later calls do nothing.
        public static void Start()
        {
            if (s_thread != null) return;
            lock (s_lock)
            {
                if (s_thread != null) return;
                var t = new Thread(Run) { IsBackground = true, Name = "Xamarin.Forms UI loop" };
                s_thread = t;
                t.Start();
            }
        }

        internal static bool IsStarted => s_thread != null;

        public static bool IsOnLoop => s_thread != null && Thread.CurrentThread == s_thread;

        public static void Post(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            Enqueue(new Item { Action = action });
        }

        public static Task RunAsync(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            return RunAsync<object>(() => { action(); return null; });
        }

        public static Task<T> RunAsync<T>(Func<T> func)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));
            if (IsOnLoop)
            {
                try { return Task.FromResult(func()); }
                catch (Exception ex) { return Task.FromException<T>(ex); }
            }
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Enqueue(new Item
            {
                Action = () =>
                {
                    try { tcs.SetResult(func()); }
                    catch (Exception ex) { tcs.SetException(ex); }
                }
            });
            return tcs.Task;
        }

        public static Task RunAsync(Func<Task> func)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));
            return RunAsync<object>(async () => { await func().ConfigureAwait(false); return null; });
        }

        // Starts func on the loop; the returned task completes with func's task. While it runs it counts as outstanding work for WaitIdle.
        public static Task<T> RunAsync<T>(Func<Task<T>> func)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Action start = () =>
            {
                Task<T> task;
                try { task = func() ?? Task.FromResult(default(T)); }
                catch (Exception ex) { tcs.SetException(ex); return; }
                if (task.IsCompleted) { Complete(task, tcs); return; }
                ChangeOperations(+1);
                task.ContinueWith(t => { ChangeOperations(-1); Complete(t, tcs); }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            };
            if (IsOnLoop) start();
            else Enqueue(new Item { Action = start });
            return tcs.Task;
        }

        static void Complete<T>(Task<T> task, TaskCompletionSource<T> tcs)
        {
            if (task.IsFaulted) tcs.SetException(task.Exception.InnerExceptions);
            else if (task.IsCanceled) tcs.SetCanceled();
            else tcs.SetResult(task.Result);
        }

        // Blocks (off the loop) until nothing is queued or running and no async void method started on the loop is pending, for ~30 ms in a row.
        public static bool WaitIdle(TimeSpan timeout)
        {
            if (IsOnLoop) throw new InvalidOperationException("WaitIdle cannot be called on the UI loop itself");
            if (!IsStarted) return true;
            var sw = Stopwatch.StartNew();
            long lastVersion = -1;
            TimeSpan? idleSince = null;
            while (true)
            {
                bool idle;
                long version;
                lock (s_lock)
                {
                    idle = s_pending == 0 && !s_executing && s_operations <= 0;
                    version = s_version;
                }
                var now = sw.Elapsed;
                if (idle)
                {
                    if (idleSince == null || version != lastVersion) { idleSince = now; lastVersion = version; }
                    else if (now - idleSince.Value >= TimeSpan.FromMilliseconds(30)) return true;
                }
                else idleSince = null;
                if (now > timeout) return false;
                Thread.Sleep(2);
            }
        }

        // Evaluates condition on the loop every ~10 ms until it is true.
        public static bool WaitUntil(Func<bool> condition, TimeSpan timeout)
        {
            if (condition == null) throw new ArgumentNullException(nameof(condition));
            if (IsOnLoop) throw new InvalidOperationException("WaitUntil cannot be called on the UI loop itself");
            var sw = Stopwatch.StartNew();
            while (true)
            {
                var remaining = timeout - sw.Elapsed;
                if (remaining <= TimeSpan.Zero) return false;
                var t = RunAsync(() => { try { return condition(); } catch { return false; } });
                try
                {
                    if (!t.Wait(remaining)) return false;
                    if (t.Result) return true;
                }
                catch (AggregateException) { }
                Thread.Sleep(10);
            }
        }

        public static IReadOnlyList<Exception> Errors
        {
            get { lock (s_errors) return s_errors.ToArray(); }
        }

        public static void ClearErrors()
        {
            lock (s_errors) s_errors.Clear();
        }

        internal static void Report(Exception ex)
        {
            lock (s_errors) s_errors.Add(ex);
            try { Console.Error.WriteLine("[UiLoop] unhandled exception: " + ex); }
            catch { }
        }

        internal static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Start();
            if (interval < TimeSpan.Zero) interval = TimeSpan.Zero;
            Timer timer = null;
            timer = new Timer(_ => Enqueue(new Item
            {
                IsTimer = true,
                Action = () =>
                {
                    bool again;
                    try { again = callback(); }
                    catch (Exception ex) { Report(ex); again = false; }
                    lock (s_timers)
                    {
                        if (again && s_timers.Contains(timer)) timer.Change(interval, Timeout.InfiniteTimeSpan);
                        else { s_timers.Remove(timer); timer.Dispose(); }
                    }
                }
            }), null, Timeout.Infinite, Timeout.Infinite);
            lock (s_timers)
            {
                s_timers.Add(timer);
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }
        }

        static void ChangeOperations(int delta)
        {
            lock (s_lock)
            {
                s_operations += delta;
                s_version++;
            }
        }

        static void Enqueue(Item item)
        {
            Start();
            lock (s_lock)
            {
                s_queue.Enqueue(item);
                if (!item.IsTimer) { s_pending++; s_version++; }
                Monitor.PulseAll(s_lock);
            }
        }

        static void Run()
        {
            SynchronizationContext.SetSynchronizationContext(s_context);
            while (true)
            {
                Item item;
                lock (s_lock)
                {
                    while (s_queue.Count == 0) Monitor.Wait(s_lock);
                    item = s_queue.Dequeue();
                    if (!item.IsTimer) { s_pending--; s_executing = true; }
                }
                try { item.Action(); }
                catch (Exception ex) { Report(ex); }
                finally
                {
                    lock (s_lock)
                    {
                        if (!item.IsTimer) { s_executing = false; s_version++; }
                    }
                    if (SynchronizationContext.Current != s_context) SynchronizationContext.SetSynchronizationContext(s_context);
                }
            }
        }
    }
}
