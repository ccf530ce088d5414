using System;
using System.Collections.Generic;

namespace AntiLogger.Model.Mediator
{
    /// <summary>
    /// Delivers each notification at once, on the notifying thread, to the token's handlers in the
    /// order they registered. No lock is held while a handler runs, so a handler may notify again.
    /// </summary>
    public class Mediator : IMediator
    {
        private readonly Dictionary<MediatorToken, List<Action<object, object>>> _colleagues = new Dictionary<MediatorToken, List<Action<object, object>>>();

        public static Mediator Instance { get; } = new Mediator();

        public void Register(MediatorToken token, Action<object, object> callback)
        {
            lock (_colleagues)
            {
                if (!_colleagues.TryGetValue(token, out var callbacks))
                {
                    // The list is created once per token. This class never removes a handler, so
                    // the singleton keeps every registered callback alive.
                    _colleagues[token] = callbacks = new List<Action<object, object>>();
                }
                callbacks.Add(callback);
            }
        }

        public void Register<T1, T2>(MediatorToken token, Action<T1, T2> callback)
        {
            // The cast runs on each notification. An argument of another type throws
            // InvalidCastException out of NotifyColleagues.
            Register(token, (arg1, arg2) => callback((T1)arg1, (T2)arg2));
        }

        public void NotifyColleagues(MediatorToken token)
        {
            NotifyColleagues(token, null, null);
        }

        public void NotifyColleagues(MediatorToken token, object arg1)
        {
            NotifyColleagues(token, arg1, null);
        }

        public void NotifyColleagues(MediatorToken token, object arg1, object arg2)
        {
            Action<object, object>[] callbacks;
            lock (_colleagues)
            {
                if (!_colleagues.TryGetValue(token, out var registered))
                {
                    // A token with no handlers is a no-op.
                    return;
                }
                // The copy lets a handler register on this token while the loop runs. A handler
                // added that way gets only later notifications.
                callbacks = registered.ToArray();
            }
            foreach (var callback in callbacks)
            {
                callback(arg1, arg2);
            }
        }
    }
}
