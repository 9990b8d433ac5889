using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.ViewModels
{
    /// <summary>
    /// Event whose handlers return tasks; they are awaited one after another, in the order they
    /// were added.
    /// </summary>
    public class AsyncEvent<TEventArgs> where TEventArgs : EventArgs
    {
        private readonly List<Func<object, TEventArgs, Task>> invocationList;
        private readonly object locker;

        private AsyncEvent()
        {
            invocationList = new List<Func<object, TEventArgs, Task>>();
            locker = new object();
        }

        /// <summary>
        /// A null event becomes a new instance, so "evt += handler" works on an unset field; the
        /// returned instance must be assigned back.
        /// </summary>
        public static AsyncEvent<TEventArgs> operator +(AsyncEvent<TEventArgs> e, Func<object, TEventArgs, Task> callback)
        {
            if (callback == null) throw new NullReferenceException("callback is null");

            //Note we can do this as static methods can access private members of other instances of the same 
            //class so we can access e.invocationList
            if (e == null) e = new AsyncEvent<TEventArgs>();
            lock (e.locker) e.invocationList.Add(callback);
            return e;
        }

        public static AsyncEvent<TEventArgs> operator -(AsyncEvent<TEventArgs> e, Func<object, TEventArgs, Task> callback)
        {
            if (callback == null) throw new NullReferenceException("callback is null");

            //Note we can do this as static methods can access private members of other instances of the same 
            //class so we can access e.invocationList
            if (e == null) return null;
            // Removes only the first matching delegate, so a handler added twice must be removed
            // twice.
            lock (e.locker) e.invocationList.Remove(callback);

            return e;
        }

        public async Task InvokeAsync(object sender, TEventArgs eventArgs)
        {
            List<Func<object, TEventArgs, Task>> tmpInvocationList;
            // Handlers may add or remove subscribers during invocation because they work on this
            // copy. The change only affects the next run.
            lock (locker)
            {
                tmpInvocationList = new List<Func<object, TEventArgs, Task>>(invocationList);
            }

            foreach (Func<object, TEventArgs, Task> callback in tmpInvocationList)
            {
                // Each handler finishes before the next starts; an exception stops the remaining
                // handlers.
                await callback.Invoke(sender, eventArgs);
            }
        }
    }
}
