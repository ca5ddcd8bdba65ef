/*
 * Holds a device id and IP address, which AppSettings stores as XML.
 */
using System.Xml.Serialization;

namespace Briteria.Common {
    public class DeviceSettings {
        public string DeviceId { get; set; }

        public string IpAddress { get; set; }

        public static readonly DeviceSettings Emtpy = new DeviceSettings();
    }
}
