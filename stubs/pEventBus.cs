// Stand-in for the pEventBus library: Raise hands an event to every receiver of its type, in the order
// they registered.
using System;
using System.Collections.Generic;

namespace pEventBus
{
    public static class EventBus<T>
    {
        private static readonly List<Action<T>> _receivers = new List<Action<T>>();

        public static void Register(Action<T> receiver)
        {
            _receivers.Add(receiver);
        }

        public static void Raise(T e)
        {
            foreach (Action<T> receiver in _receivers.ToArray())
            {
                receiver(e);
            }
        }
    }
}
