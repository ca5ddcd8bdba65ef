/*
 * Static front over a single GPSUpdaterManager: GPSInit creates it and hands it the
 * LocationManager and Context, and the address, latitude and longitude calls forward to it.
 */
using System;
using Android.Locations;
using Android.Content;
using System.Threading.Tasks;

namespace Briteria.UserInterface.Utils
{
	public static class GPSLocationManager
	{
        static Location _currentLocation;
        static string _locationProvider;
        static GPSUpdaterManager GPSUpdaterManager;
        static LocationManager _locationManager;

        /// <summary>
        /// Call this first, because the other methods dereference the instance it creates and throw
        /// NullReferenceException before it runs. A second call replaces that instance.
        /// </summary>
        public static void GPSInit(LocationManager locationManager, Context ctx) {
            _locationManager = locationManager;
            GPSUpdaterManager = new GPSUpdaterManager();
            GPSUpdaterManager.InitializeLocationManager(_locationManager, ctx);
        }

        public async static Task<string> getAddress()
        {
            string address = await GPSUpdaterManager.GetAddress();
            return address;
        }

        public static string GPSLatitude() {
            return GPSUpdaterManager.GetLatitude();
        }

        public static string GPSLongitude() {
            return GPSUpdaterManager.GetLongitude();
        }
    }
}
