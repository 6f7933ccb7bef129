// Stand-in for OneSignal's Android SDK (not served by any registry here): Init keeps the app's
// handler, which the device calls for a push message it receives; SendTags records the tags the
// device shows.
using System.Collections.Generic;

namespace Com.OneSignal
{
    public static class OneSignal
    {
        public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);

        private static NotificationReceived _aoReceber;

        public static SortedDictionary<string, string> Tags { get; } = new SortedDictionary<string, string>();

        public static void Init(NotificationReceived notificationReceivedDelegate)
        {
            _aoReceber = notificationReceivedDelegate;
        }

        public static void EnableInAppAlertNotification(bool enable)
        {
        }

        public static void SendTags(IDictionary<string, string> keyValues)
        {
            foreach (var tag in keyValues)
                Tags[tag.Key] = tag.Value;
        }

        /// <summary>
        /// A push message reaches the phone while the app runs; false when the app never called
        /// Init.
        /// </summary>
        public static bool Receber(string message, Dictionary<string, object> additionalData)
        {
            if (_aoReceber == null)
                return false;
            _aoReceber(message, additionalData, true);
            return true;
        }
    }
}
