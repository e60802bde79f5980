// Stand-in for the Plugin.FirebasePushNotification package (not served here). Device: plain
// stand-in. It keeps the set of push topics this device is subscribed to.
using System.Collections.Generic;
using System.Linq;

namespace Plugin.FirebasePushNotification
{
    public static class CrossFirebasePushNotification
    {
        public static FirebasePushNotificationImplementation Current { get; } = new FirebasePushNotificationImplementation();
    }

    public sealed class FirebasePushNotificationImplementation
    {
        private readonly object _gate = new object();
        private readonly HashSet<string> _topics = new HashSet<string>();

        internal FirebasePushNotificationImplementation()
        {
        }

        /// <summary>
        /// A copy of the topics subscribed to now.
        /// </summary>
        public IReadOnlyCollection<string> SubscribedTopics
        {
            get
            {
                lock (_gate)
                {
                    return _topics.ToList();
                }
            }
        }

        public void Subscribe(string topic)
        {
            lock (_gate)
            {
                _topics.Add(topic);
            }
        }

        public void Subscribe(string[] topics)
        {
            lock (_gate)
            {
                _topics.UnionWith(topics);
            }
        }

        public void Unsubscribe(string topic)
        {
            lock (_gate)
            {
                _topics.Remove(topic);
            }
        }
    }
}
