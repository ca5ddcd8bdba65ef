// Stand-in for Android.Locations (Mono.Android): the device has no GPS fix (no last known location, no
// address), so the app's location code takes its "no position" path.
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.Locations
{
    public enum Accuracy
    {
        Fine = 1,
        Coarse = 2
    }

    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2
    }

    public class Criteria : Java.Lang.Object
    {
        public virtual Accuracy Accuracy { get; set; }
    }

    public class Location : Java.Lang.Object
    {
        public virtual double Latitude { get; set; }
        public virtual double Longitude { get; set; }
    }

    public class Address : Java.Lang.Object
    {
        public virtual int MaxAddressLineIndex => -1;
        public virtual string GetAddressLine(int index) => null;
    }

    public sealed class GpsStatus : Java.Lang.Object
    {
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        public virtual IList<string> GetProviders(Criteria criteria, bool enabledOnly) => new List<string>();
        public virtual Location GetLastKnownLocation(string provider) => null;
        public virtual GpsStatus GetGpsStatus(GpsStatus status) => status ?? new GpsStatus();
        public virtual void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener) { }
        public virtual void RemoveUpdates(ILocationListener listener) { }
    }

    public sealed class Geocoder : Java.Lang.Object
    {
        public Geocoder(Context context)
        {
        }

        public Task<IList<Address>> GetFromLocationAsync(double latitude, double longitude, int maxResults) => Task.FromResult<IList<Address>>(new List<Address>());
    }
}
