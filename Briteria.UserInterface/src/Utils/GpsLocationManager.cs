/*
 * Tracks the device location for one Context and turns it into text. The constructor seeds the
 * location from the last known GPS fix, or else the network fix, and subscribes to updates from
 * the first enabled fine-accuracy provider. OnLocationChanged then keeps the newest fix.
 * Coordinates come as nullable numbers or as strings that fall back to a localized message,
 * GetAddress reverse-geocodes the current fix, and Dispose stops the updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Android.Locations;
using Briteria.Logger;

namespace Briteria.UserInterface.Utils
{
    public class GpsLocationManager : Java.Lang.Object, ILocationListener
    {
        private readonly Context _context;
        private readonly LocationManager _locationManager;
        private Location _currentLocation;

        public GpsLocationManager(Context context)
        {
            _context = context;
            _locationManager = (LocationManager)context.GetSystemService(Context.LocationService);
            // Returns only providers that are enabled right now. If none match, no updates are
            // requested and only the seeded fix, if any, is used.
            var provider = _locationManager.GetProviders(new Criteria { Accuracy = Accuracy.Fine }, true).FirstOrDefault();
            _currentLocation = _locationManager.GetLastKnownLocation(LocationManager.GpsProvider)
                ?? _locationManager.GetLastKnownLocation(LocationManager.NetworkProvider);
            if (!string.IsNullOrEmpty(provider))
            {
                // Asks for updates with a minimum interval of 10000 ms and a minimum movement of
                // 10 metres.
                _locationManager.RequestLocationUpdates(provider, 10000, 10, this);
            }
        }

        public double? LastKnownLatitude => _currentLocation?.Latitude;

        public double? LastKnownLongitude => _currentLocation?.Longitude;

        public string LastKnownLatitudeStr => _currentLocation?.Latitude.ToString() ?? AppResources.GpsLocationManager_no_location_available_message;

        public string LastKnownLongitudeStr => _currentLocation?.Longitude.ToString() ?? AppResources.GpsLocationManager_no_location_available_message;

        public async Task<string> GetAddress()
        {
            if (_currentLocation == null)
                return AppResources.GpsLocationManager_no_location_available_message;

            IList<Address> addressList;
            try
            {
                // Asks for up to 10 results, and only the first is used below.
                addressList = await new Geocoder(_context).GetFromLocationAsync(_currentLocation.Latitude, _currentLocation.Longitude, 10);
            }
            catch (Exception ex)
            {
                Logger.Logger.Default.Log("GpsLocationManager - geocoder failed", LogType.Error, ex);
                return AppResources.GpsLocationManager_no_address_available_message;
            }

            var address = addressList?.FirstOrDefault();
            if (address == null)
                return AppResources.GpsLocationManager_no_address_available_message;

            var text = new StringBuilder();
            // MaxAddressLineIndex is inclusive, hence the <=. Every line is followed by a comma
            // and a line break, so two lines A and B become "A," and "B," on separate lines.
            for (int i = 0; i <= address.MaxAddressLineIndex; i++)
            {
                text.Append(address.GetAddressLine(i)).AppendLine(",");
            }
            return text.ToString();
        }

        public void OnLocationChanged(Location location)
        {
            // A null update keeps the previous fix.
            _currentLocation = location ?? _currentLocation;
        }

        public void OnProviderDisabled(string provider)
        {
        }

        public void OnProviderEnabled(string provider)
        {
        }

        public void OnStatusChanged(string provider, Availability status, Android.OS.Bundle extras)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribes this listener, so the LocationManager stops calling it after
                // disposal.
                _locationManager?.RemoveUpdates(this);
            }
            base.Dispose(disposing);
        }
    }
}
