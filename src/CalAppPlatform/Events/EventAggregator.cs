using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace CalAppPlatform.Events
{
    // Publish/subscribe hub: a message is handed to every handler subscribed to its type (or a base type of it).
    public class EventAggregator
    {
        public static EventAggregator Instance { get; } = new EventAggregator();

        private readonly object sync = new object();
        private readonly List<KeyValuePair<Type, Delegate>> handlers = new List<KeyValuePair<Type, Delegate>>();

        public void Subscribe<T>(Action<T> handler)
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));
            lock (sync)
                handlers.Add(new KeyValuePair<Type, Delegate>(typeof(T), handler));
        }

        public void Unsubscribe<T>(Action<T> handler)
        {
            lock (sync)
                handlers.RemoveAll(h => h.Key == typeof(T) && h.Value.Equals(handler));
        }

        public void Publish(object message)
        {
            if (message == null)
                return;
            List<Delegate> targets;
            lock (sync)
                targets = handlers.Where(h => h.Key.IsInstanceOfType(message)).Select(h => h.Value).ToList();
            foreach (var target in targets)
            {
                try
                {
                    target.DynamicInvoke(message);
                }
                catch (TargetInvocationException exc) when (exc.InnerException != null)
                {
                    // the handler's own exception, not the reflection wrapper
                    ExceptionDispatchInfo.Capture(exc.InnerException).Throw();
                }
            }
        }
    }
}
