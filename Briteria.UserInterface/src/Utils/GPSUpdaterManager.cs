/*
 * Keeps one device location and turns it into text for callers. InitializeLocationManager must run
 * first: it stores the context and manager, then seeds the location from the last known fixes.
 * GetAddress reverse-geocodes that location, and GetLatitude and GetLongitude return its
 * coordinates as strings or null. As an ILocationListener, OnLocationChanged replaces the stored
 * location with each fix it receives, so later calls see the newer position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Android.Locations;
using Android.Text;
using Java.IO;
using Briteria.Logger;
using System.Net.NetworkInformation;

namespace Briteria.UserInterface.Utils
{
	public class GPSUpdaterManager : Java.Lang.Object, ILocationListener
	{ 
		private Location _currentLocation;
		private LocationManager _locationManager;
		private TextView _locationText;
		private string _addressText;
		private string _locationProvider;
		private Context _ctx;

    public void InitializeLocationManager(object _locationMngr, Context ctx)
    {
			_ctx = ctx;
			// The argument is cast directly, so anything other than a LocationManager throws
			// InvalidCastException here.
			_locationManager = (LocationManager)_locationMngr;
			Criteria criteriaForLocationService = new Criteria
			{
				Accuracy = Accuracy.Fine
			};
			IList<string> acceptableLocationProviders = _locationManager.GetProviders(criteriaForLocationService, true);

			if (acceptableLocationProviders.Any())
			{
				_locationProvider = acceptableLocationProviders.First();
			}
			else
			{
				_locationProvider = string.Empty;
			}

			GpsStatus gpsStatusListener = _locationManager.GetGpsStatus(null);

			// The network fix is read first and replaced by the GPS fix when one exists, so GPS
			// wins when both are known.
			_currentLocation = _locationManager.GetLastKnownLocation(LocationManager.NetworkProvider);
				Location networkLocationNew = _locationManager.GetLastKnownLocation(LocationManager.GpsProvider);
				if (networkLocationNew != null)
				{
					_currentLocation = networkLocationNew;
				}
    }
    
    /// <summary>
    /// Returns the fallback message when there is no location or the geocoder throws, with the
    /// error logged. Up to 10 results are requested but only the first is used, and an empty result
    /// list gives the second message.
    /// </summary>
    public async Task<string> GetAddress()
    {
			_addressText = "Can't determine the current address.";

			if (_currentLocation == null)
				return _addressText;
				

			Geocoder geocoder = new Geocoder(_ctx);
            IList<Address> addressList;
            try
			{
				addressList = await geocoder.GetFromLocationAsync(_currentLocation.Latitude, _currentLocation.Longitude, 10);
			}
            catch (Exception eX)
			{
				Logger.Logger.Default.Log(eX.Message + eX.StackTrace, LogType.Error);
				return _addressText;
			}
			

			if (addressList != null)
			{
				Address address = addressList.FirstOrDefault();
				if (address != null)
				{
					StringBuilder deviceAddress = new StringBuilder();

					// The bound is inclusive, so a MaxAddressLineIndex of 1 appends two lines,
					// each followed by a comma and a line break.
					for (int i = 0; i <= address.MaxAddressLineIndex; i++)
					{
						deviceAddress.Append(address.GetAddressLine(i))
							.AppendLine(",");
					}
					_addressText = deviceAddress.ToString();
				}
				else
				{
					_addressText = "Unable to determine the address.";
				}
			}

			return _addressText;
    }
    
    /// <summary>
    /// Formatting uses the current culture, so the decimal separator may be a comma; null means no
    /// location is known.
    /// </summary>
    public string GetLatitude()
    {
			if (_currentLocation != null) {
				return _currentLocation.Latitude.ToString ();
        }

        return null;
    }
    
    public string GetLongitude()
    {
			if (_currentLocation != null) {
				return _currentLocation.Longitude.ToString ();
			}

			return null;
    }
    
    public void OnLocationChanged(Location location)
    {
        // The fix is stored before the text view check so the getters and GetAddress use it even
        // when no view is attached.
        _currentLocation = location;

        if (_locationText == null)
            return;

        if (_currentLocation == null)
        {
            _locationText.Text = "Unable to determine your location.";
        }
        else
        {
            _locationText.Text = string.Format("{0},{1}", _currentLocation.Latitude, _currentLocation.Longitude);
        }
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
	}
}
