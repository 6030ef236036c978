/*
 * Routes messages between parts of the app by message type. Subscribe stores a handler in a shared
 * list under a fresh Guid token. Publish walks that list and calls each handler whose registered
 * type accepts the published type. Unsubscribe and ClearSubscriptions remove entries, and these
 * three methods lock the list while changing it.
 */
using wellevia.Interfaces;
using System;
using System.Collections.Generic;

namespace wellevia.Common
{
    internal sealed class EventAggregator : IEventAggregator
    {
        public void Publish<T>(T message)
        {
            Type targetType = typeof(T);

            for (int i = 0; i < _subscriptions.Count; i++)
            {
                Subscription s = _subscriptions[i];
                // Matching uses the compile-time T of the Publish call: a subscription matches T
                // itself or any base type or interface of T, so a handler registered with
                // Subscribe<object> matches every Publish.
                if (s.Type.IsAssignableFrom(targetType))
                {
                    s.Handle(message);
                }
            }
        }

        public Guid Subscribe<T>(Action<T> action)
        {
            if (action == null)
            {
                // A null action is rejected before anything is added to the list.
                throw new NullReferenceException("action");
            }

            Type type = typeof(T);
            Guid guid = Guid.NewGuid();

            Subscription subscription = new(type, action, guid);

            lock (_subscriptions)
            {
                _subscriptions.Add(subscription);
            }

            return subscription.Token;
        }

        public void Unsubscribe(Guid token)
        {
            lock (_subscriptions)
            {
                // Tokens come from Guid.NewGuid, so this normally removes one entry; an unknown
                // token removes nothing and raises no error.
                _ = _subscriptions.RemoveAll(x => x.Token == token);
            }
        }

        public void ClearSubscriptions()
        {
            lock (_subscriptions)
            {
                _subscriptions.Clear();
            }
        }

        private readonly List<Subscription> _subscriptions = [];
    }
}
