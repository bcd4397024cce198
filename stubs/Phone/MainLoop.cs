// Stand-in for the Android phone: the UI thread (Android's main Looper) with its own
// SynchronizationContext, so that async continuations and async void exceptions come back to it,
// and a watch on HTTP requests in flight, so the phone can tell when the app is idle.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Phone
{
    public sealed class MainLoop : SynchronizationContext, IDisposable
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread thread;
        int pending;

        public MainLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        /// <summary>Called with every exception that escapes a work item (the app would crash).</summary>
        public Action<Exception> Crashed;

        /// <summary>Runs after every work item, on the main thread (the phone syncs its pages).</summary>
        public Action AfterEach;

        /// <summary>Environment.TickCount64 when the last work item ended.</summary>
        public long LastActivity { get; private set; } = Environment.TickCount64;

        public bool IsCurrent => Thread.CurrentThread == thread;

        public bool Busy => Volatile.Read(ref pending) > 0;

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref pending);
            try { queue.Add((d, state)); }
            catch (InvalidOperationException) { Interlocked.Decrement(ref pending); }
        }

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });

        public void Post(Action action) => Post(_ => action(), null);

        /// <summary>Runs the function on the main thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrent)
                return func();
            if (queue.IsAddingCompleted)
                throw new ObjectDisposedException("the phone is off");
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        public void Invoke(Action action) => Invoke(() => { action(); return 0; });

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                try { callback(state); }
                catch (Exception e) { Crashed?.Invoke(e); }
                try { AfterEach?.Invoke(); }
                catch (Exception e) { Crashed?.Invoke(e); }
                LastActivity = Environment.TickCount64;
                Interlocked.Decrement(ref pending);
            }
        }

        public void Dispose() => queue.CompleteAdding();
    }

    /// <summary>Counts HttpClient requests in flight in the process (HttpWebRequest included).</summary>
    public sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static readonly Lazy<HttpWatch> Lazy = new Lazy<HttpWatch>(() =>
        {
            var watch = new HttpWatch();
            DiagnosticListener.AllListeners.Subscribe(watch);
            return watch;
        });
        readonly ConcurrentDictionary<object, long> inFlight = new ConcurrentDictionary<object, long>();

        public static HttpWatch Instance => Lazy.Value;

        public long LastActivity { get; private set; } = Environment.TickCount64;

        /// <summary>Requests started less than the given time ago and not yet answered.</summary>
        public int Pending(TimeSpan younger) => inFlight.Values.Count(start => Environment.TickCount64 - start < younger.TotalMilliseconds);

        void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, (name, a, b) => name.StartsWith("System.Net.Http.HttpRequestOut"));
        }

        void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> e)
        {
            var request = e.Value?.GetType().GetProperty("Request")?.GetValue(e.Value);
            if (request != null && e.Key.EndsWith(".Start"))
                inFlight[request] = Environment.TickCount64;
            else if (request != null && e.Key.EndsWith(".Stop"))
                inFlight.TryRemove(request, out _);
            LastActivity = Environment.TickCount64;
        }

        void IObserver<DiagnosticListener>.OnCompleted() { }
        void IObserver<DiagnosticListener>.OnError(Exception error) { }
        void IObserver<KeyValuePair<string, object>>.OnCompleted() { }
        void IObserver<KeyValuePair<string, object>>.OnError(Exception error) { }
    }
}
