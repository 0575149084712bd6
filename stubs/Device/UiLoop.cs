// Part of the Android device stand-in: the UI thread and its SynchronizationContext. Work posted
// to it runs in order; an exception that escapes app code is shown, as Android would crash on it.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Device
{
    class UiLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly Thread thread;
        long lastActivity;
        int running;

        public UiLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public event Action<Exception> Crashed;

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Exchange(ref lastActivity, clock.ElapsedMilliseconds);
            queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == thread)
                d(state);
            else
                Invoke(() => { d(state); return true; });
        }

        /// <summary>Runs on the UI thread and waits for the result.</summary>
        public T Invoke<T>(Func<T> func)
        {
            var result = new TaskCompletionSource<T>();
            Post(_ =>
            {
                try { result.SetResult(func()); }
                catch (Exception e) { result.SetException(e); }
            }, null);
            return result.Task.GetAwaiter().GetResult();
        }

        /// <summary>No UI work queued or running for the given time.</summary>
        public bool IsQuiet(int quietMilliseconds) =>
            queue.Count == 0 && Volatile.Read(ref running) == 0 && clock.ElapsedMilliseconds - Interlocked.Read(ref lastActivity) >= quietMilliseconds;

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var work in queue.GetConsumingEnumerable())
            {
                Volatile.Write(ref running, 1);
                try
                {
                    work.Callback(work.State);
                }
                catch (Exception e)
                {
                    Crashed?.Invoke(e);
                }
                finally
                {
                    Interlocked.Exchange(ref lastActivity, clock.ElapsedMilliseconds);
                    Volatile.Write(ref running, 0);
                }
            }
        }
    }
}
