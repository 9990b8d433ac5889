// Part of the Xamarin.Forms.Platform.Android stand-in: the phone's UI thread. One thread runs queued work in
// order, with a SynchronizationContext so awaits in UI code come back to it.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    public class MainThreadDispatcher
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;

        public MainThreadDispatcher()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "Main" };
            _thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == _thread;

        /// <summary>Raised with an exception that escaped work run on the main thread.</summary>
        public event EventHandler<Exception> UnhandledException;

        public void Post(Action action)
        {
            _queue.Add(action);
        }

        private void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    if (UnhandledException == null)
                        Console.Error.WriteLine(e);
                    else
                        UnhandledException(this, e);
                }
            }
        }

        private class MainThreadSynchronizationContext : SynchronizationContext
        {
            private readonly MainThreadDispatcher _dispatcher;

            public MainThreadSynchronizationContext(MainThreadDispatcher dispatcher)
            {
                _dispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback d, object state) => _dispatcher.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_dispatcher.IsMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Exception error = null;
                    _dispatcher.Post(() =>
                    {
                        try { d(state); }
                        catch (Exception e) { error = e; }
                        finally { done.Set(); }
                    });
                    done.Wait();
                    if (error != null)
                        throw error;
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
