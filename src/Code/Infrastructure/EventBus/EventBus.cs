/*
 * Keeps subscribers in a list and, on RaiseEvent, calls the action synchronously on each one that
 * implements the asked type, in subscription order.
 */
using System;
using System.Collections.Generic;

namespace Code.Infrastructure.EventBus
{
    public class EventBus
    {
        private readonly List<IGlobalSubscriber> _subscribers = new List<IGlobalSubscriber>();

        public void Subscribe(IGlobalSubscriber subscriber)
        {
            // No duplicate check: a handler subscribed twice runs twice.
            _subscribers.Add(subscriber);
        }

        public void RaiseEvent<TSubscriber>(Action<TSubscriber> action)
            where TSubscriber : class, IGlobalSubscriber
        {
            foreach (var subscriber in _subscribers)
            {
                if (subscriber is TSubscriber handler)
                    action(handler);
            }
        }
    }
}
