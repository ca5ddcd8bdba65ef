using System;
using System.Collections.Generic;

namespace rides.protocol
{
    /// <summary>
    /// Lista delle notifiche ricevute da un device.
    /// ServerOpera risponde indicando se esistono notifiche
    /// non ricevute dal device.
    /// </summary>
    [Serializable]
    public class CmdGCMNotificationReceived : CmdBase
    {
        /// <summary>
        /// Ids of the notifications the device has received. The reply's NotificationsMissing is
        /// answered against this list.
        /// </summary>
        public List<int> NotificationsReceivedList { get; set; }
    }

    [Serializable]
    public class ResGCMNotificationReceived : ResBase
    {
        /// <summary>
        /// true se ci sono notifiche non ricevute dal device
        /// false se il device ha ricevuto tutte le notifiche.
        /// </summary>
        public bool NotificationsMissing{ get; set; }
    }
}
