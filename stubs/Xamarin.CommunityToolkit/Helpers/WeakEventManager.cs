// Stand-in for Xamarin.CommunityToolkit.Helpers.WeakEventManager (Xamarin.CommunityToolkit package): an event whose subscribers are held weakly, by event name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.CommunityToolkit.Helpers
{
    public class WeakEventManager<TEventArgs>
    {
        private readonly Dictionary<string, List<(WeakReference Target, MethodInfo Method)>> _handlers =
            new Dictionary<string, List<(WeakReference Target, MethodInfo Method)>>();

        public void AddEventHandler(EventHandler<TEventArgs> handler, [CallerMemberName] string eventName = "")
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));

            lock (_handlers)
            {
                if (!_handlers.TryGetValue(eventName, out var list))
                    _handlers[eventName] = list = new List<(WeakReference Target, MethodInfo Method)>();
                list.Add((handler.Target == null ? null : new WeakReference(handler.Target), handler.Method));
            }
        }

        public void RemoveEventHandler(EventHandler<TEventArgs> handler, [CallerMemberName] string eventName = "")
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));

            lock (_handlers)
            {
                if (_handlers.TryGetValue(eventName, out var list))
                {
                    var index = list.FindIndex(h => h.Method == handler.Method && (h.Target?.Target == handler.Target));
                    if (index >= 0)
                        list.RemoveAt(index);
                }
            }
        }

        public void RaiseEvent(object sender, TEventArgs eventArgs, string eventName)
        {
            List<(WeakReference Target, MethodInfo Method)> live;
            lock (_handlers)
            {
                if (!_handlers.TryGetValue(eventName, out var list))
                    return;
                list.RemoveAll(h => h.Target != null && !h.Target.IsAlive);
                live = list.ToList();
            }

            foreach (var (target, method) in live)
            {
                var instance = target?.Target;
                if (target != null && instance == null)
                    continue;
                method.Invoke(instance, new object[] { sender, eventArgs });
            }
        }
    }
}
