using System;
using System.Collections.Generic;

namespace SelreBex.RemoteNotificationManagerXamarin
{
    /// <summary>
    /// Registers the device for push messages and tells the push registry its token, with the
    /// custom properties (such as the chosen team) that messages are targeted by.
    /// </summary>
    public abstract class IRemoteNotificationManager
    {
        /// <summary>
        /// The preference the device token is kept under; the registration service writes it, and
        /// it is null while no token is known.
        /// </summary>
        public const string RemoteNotificationDeviceTokenKey = "RemoteNotificationDeviceToken";

        /// <summary>
        /// Properties sent with every upload; a property added again replaces its earlier value.
        /// </summary>
        protected readonly Dictionary<string, string> _CustomProperties = new Dictionary<string, string>();

        public abstract void RegisterRemoteNotification();
        public abstract void RemoveNotification();
        public abstract void UploadDeviceToken();

        public virtual void AddCustomProperty(string name, string value)
        {
            lock (_CustomProperties)
            {
                _CustomProperties[name] = value;
            }
        }
    }
}
