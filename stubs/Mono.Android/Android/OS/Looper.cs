// Stand-in for Android.OS.Looper, Handler and the UI thread's SynchronizationContext (Mono.Android): one
// message queue run by the device's UI thread; await, RunOnUiThread and Handler.Post come back to it.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        [ThreadStatic] static Looper _current;
        readonly List<(long Due, long Seq, Action Action)> _queue = new List<(long, long, Action)>();
        long _seq;
        bool _quit, _busy;

        public static Looper MainLooper { get; internal set; }
        public Thread Thread { get; private set; }

        public static Looper MyLooper()
        {
            return _current;
        }

        internal static long Now => System.Environment.TickCount64;

        internal void Post(Action action, long delayMillis = 0)
        {
            lock (_queue)
            {
                var item = (Now + Math.Max(0, delayMillis), _seq++, action);
                int i = _queue.FindIndex(q => q.Due > item.Item1);
                _queue.Insert(i < 0 ? _queue.Count : i, item);
                Monitor.PulseAll(_queue);
            }
        }

        /// <summary>True when nothing runs and nothing is due within <paramref name="withinMillis"/>.</summary>
        internal bool IsIdle(long withinMillis)
        {
            lock (_queue)
                return !_busy && (_queue.Count == 0 || _queue[0].Due > Now + withinMillis);
        }

        internal void Quit()
        {
            lock (_queue)
            {
                _quit = true;
                Monitor.PulseAll(_queue);
            }
        }

        /// <summary>Starts the UI thread that runs this looper's queue.</summary>
        internal static Looper StartMain(Action<Exception> onCrash)
        {
            var looper = new Looper();
            var ready = new ManualResetEventSlim();
            looper.Thread = new Thread(() =>
            {
                _current = looper;
                SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(looper));
                ready.Set();
                looper.Loop(onCrash);
            }) { IsBackground = true, Name = "main" };
            looper.Thread.Start();
            ready.Wait();
            MainLooper = looper;
            return looper;
        }

        void Loop(Action<Exception> onCrash)
        {
            while (true)
            {
                Action action;
                lock (_queue)
                {
                    while (!_quit && (_queue.Count == 0 || _queue[0].Due > Now))
                        Monitor.Wait(_queue, _queue.Count == 0 ? 1000 : (int)Math.Max(1, _queue[0].Due - Now));
                    if (_quit)
                        return;
                    action = _queue[0].Action;
                    _queue.RemoveAt(0);
                    _busy = true;
                }
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // A failing action goes to onCrash, and the loop then carries on with the next
                    // message; on Android an uncaught exception on the main looper ends the app.
                    onCrash(ex);
                }
                finally
                {
                    lock (_queue)
                        _busy = false;
                }
            }
        }
    }

    /// <summary>Posts to the looper; counts the async void operations still running (idle waits for them).</summary>
    sealed class LooperSynchronizationContext : SynchronizationContext
    {
        internal static int PendingOperations;
        readonly Looper _looper;

        public LooperSynchronizationContext(Looper looper)
        {
            _looper = looper;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _looper.Post(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == _looper.Thread)
                d(state);
            else
                Device.Run(() => d(state));
        }

        public override void OperationStarted()
        {
            Interlocked.Increment(ref PendingOperations);
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref PendingOperations);
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        readonly Looper _looper;

        /// <summary>
        /// Off a looper thread this falls back to the main looper, whereas Android's parameterless
        /// Handler throws when the calling thread has no looper.
        /// </summary>
        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper)
        {
        }

        public Handler(Looper looper)
        {
            _looper = looper;
        }

        public Looper Looper => _looper;

        public bool Post(Action action)
        {
            _looper.Post(action);
            // Reports success even after Quit, whereas Android's Handler.Post returns false when
            // its looper is exiting.
            return true;
        }
    }
}
