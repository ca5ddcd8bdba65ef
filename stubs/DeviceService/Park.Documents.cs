// Stand-in for the park server (DeviceService.asmx): the spare parts' drawings of each ride. The seed names
// which spare parts (drawings) belong to which ride; the rides' update (Park.Sync.cs) then sends them in
// Ride.SparePartIds, which the device keeps in its Ride_SparePart table.
using System.Collections.Generic;
using System.Linq;

namespace Briteria.DeviceService
{
    public class RideSparePart
    {
        public int RideId { get; set; }
        public int SparePartId { get; set; }
    }

    public partial class ParkData
    {
        public List<RideSparePart> RideSpareParts { get; set; } = new List<RideSparePart>();
    }

    public partial class Park
    {
        void RegisterDocuments()
        {
            foreach (var link in Data.RideSpareParts)
            {
                var ride = Data.Rides.First(r => r.RideId == link.RideId);
                (ride.SparePartIds = ride.SparePartIds ?? new List<int>()).Add(link.SparePartId);
            }
        }
    }
}
