/*
 * Holds one park's index, name, local and remote web service URLs, domain and flags. ToString
 * returns ParkName, so formatting a ParkConfig as text gives the park name.
 */
using System.Xml.Serialization;

namespace Briteria.Common {
    public class ParkConfig {
        public int ParkIndex { get; set; }

        public string ParkName { get; set; }

        public string LocalWebServiceUrl { get; set; }

        public string RemoteWebServiceUrl { get; set; }

        public string Domain { get; set; }

        public bool Compress { get; set; }

        public int Type { get; set; }

        public int NextMonth { get; set; }

        public override string ToString() {
            return ParkName;
        }
    }
}
