// Stand-in for Android.Locations (Mono.Android): the device has a GPS receiver, with no fix until the host gives
// one (Android.Device.Gps): then the listeners the app registered get it on the UI thread, and it is the last
// known location. Geocoding is an outside service: the Geocoder finds no address.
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

        static Location _fix;
        internal static readonly List<ILocationListener> Listeners = new List<ILocationListener>();

        public virtual IList<string> GetProviders(Criteria criteria, bool enabledOnly) => new List<string> { GpsProvider };
        public virtual Location GetLastKnownLocation(string provider) => provider == GpsProvider ? _fix : null;
        public virtual GpsStatus GetGpsStatus(GpsStatus status) => status ?? new GpsStatus();

        public virtual void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            if (provider == GpsProvider && !Listeners.Contains(listener))
                Listeners.Add(listener);
        }

        public virtual void RemoveUpdates(ILocationListener listener) => Listeners.Remove(listener);

        /// <summary>The GPS receiver's new fix (on the UI thread).</summary>
        internal static void Fix(Location location)
        {
            _fix = location;
            foreach (var listener in Listeners.ToArray())
                listener.OnLocationChanged(location);
        }
    }

    public sealed class Geocoder : Java.Lang.Object
    {
        public Geocoder(Context context)
        {
        }

        public Task<IList<Address>> GetFromLocationAsync(double latitude, double longitude, int maxResults) => Task.FromResult<IList<Address>>(new List<Address>());
    }
}
