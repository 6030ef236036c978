/*
 * Contract the event aggregator implements: publish by type, subscribe for a Guid token,
 * unsubscribe or clear.
 */
using System;

namespace wellevia.Interfaces
{
    internal interface IEventAggregator
    {
        void Publish<T>(T message);
        Guid Subscribe<T>(Action<T> action);
        void Unsubscribe(Guid token);
        void ClearSubscriptions();
    }
}
