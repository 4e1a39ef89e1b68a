// Stand-in for Prism.Events.EventBase and SubscriptionToken (Prism is not served by NuGet here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Prism.Events
{
    /// <summary>Identifies one subscription; disposing it unsubscribes.</summary>
    public class SubscriptionToken : IDisposable, IEquatable<SubscriptionToken>
    {
        private readonly Guid _token = Guid.NewGuid();
        private Action<SubscriptionToken> _unsubscribe;

        public SubscriptionToken(Action<SubscriptionToken> unsubscribe) => _unsubscribe = unsubscribe;

        public bool Equals(SubscriptionToken other) => other != null && _token == other._token;
        public override bool Equals(object obj) => Equals(obj as SubscriptionToken);
        public override int GetHashCode() => _token.GetHashCode();

        public void Dispose()
        {
            _unsubscribe?.Invoke(this);
            _unsubscribe = null;
        }
    }

    /// <summary>
    /// Holds the subscriptions of one event. Subscribers are kept by strong reference.
    /// </summary>
    public abstract class EventBase
    {
        protected internal sealed class Subscription
        {
            public SubscriptionToken Token;
            public Delegate Action;
            public ThreadOption ThreadOption;
            public Func<object, bool> Filter;
            public Action<object> Invoke;
        }

        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public SynchronizationContext SynchronizationContext { get; set; }

        protected SubscriptionToken InternalSubscribe(Delegate action, Action<object> invoke, ThreadOption threadOption, Func<object, bool> filter)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            var subscription = new Subscription
            {
                Token = new SubscriptionToken(Unsubscribe),
                Action = action,
                ThreadOption = threadOption,
                Filter = filter ?? (_ => true),
                Invoke = invoke
            };
            lock (_subscriptions) _subscriptions.Add(subscription);
            return subscription.Token;
        }

        protected void InternalPublish(object payload)
        {
            Subscription[] subscriptions;
            lock (_subscriptions) subscriptions = _subscriptions.ToArray();
            foreach (Subscription subscription in subscriptions)
            {
                if (!subscription.Filter(payload)) continue;
                switch (subscription.ThreadOption)
                {
                    case ThreadOption.BackgroundThread:
                        Task.Run(() => subscription.Invoke(payload));
                        break;
                    case ThreadOption.UIThread when SynchronizationContext != null:
                        SynchronizationContext.Post(_ => subscription.Invoke(payload), null);
                        break;
                    default:
                        subscription.Invoke(payload);
                        break;
                }
            }
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions) _subscriptions.RemoveAll(s => s.Token.Equals(token));
        }

        protected void InternalUnsubscribe(Delegate action)
        {
            lock (_subscriptions) _subscriptions.RemoveAll(s => s.Action.Equals(action));
        }

        protected bool InternalContains(Delegate action)
        {
            lock (_subscriptions) return _subscriptions.Any(s => s.Action.Equals(action));
        }

        public virtual bool Contains(SubscriptionToken token)
        {
            lock (_subscriptions) return _subscriptions.Any(s => s.Token.Equals(token));
        }
    }
}
