/*
 * Holds one registration for the event aggregator: the type used for matching, the handler kept as
 * object so registrations of any type share one list, and its Guid token.
 */
using System;

namespace wellevia.Common
{
    internal sealed class Subscription
    {
        internal Subscription(Type type, object handler, Guid token)
        {
            Type = type;
            Handler = handler;
            Token = token;
        }

        internal void Handle<T>(T message)
        {
            ((Action<T>)Handler).Invoke(message);
        }

        internal Type Type { get; }
        private object Handler { get; }
        internal Guid Token { get; }
    }
}
