// Stand-in for Android.Locations (Mono.Android): locations come from the device (Phone.SetLocation / LocationChanged).
using System;
using System.Collections.Generic;
using Android.Host;
using Android.OS;

namespace Android.Locations
{
    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class Location : Java.Lang.Object, IParcelable
    {
        public Location(string provider)
        {
            Provider = provider;
            Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public string Provider { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>
        /// Android's Location starts with no accuracy (0), but this stub starts at 10.
        /// </summary>
        public float Accuracy { get; set; } = 10;
        public long Time { get; set; }

        public override string ToString()
        {
            return "Location[" + Provider + " " + Latitude + "," + Longitude + "]";
        }
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string NetworkProvider = "network";
        public const string GpsProvider = "gps";
        public const string PassiveProvider = "passive";

        readonly List<(string Provider, ILocationListener Listener)> listeners = new List<(string, ILocationListener)>();
        bool subscribed;

        // what Context.GetSystemService(Context.LocationService) returns
        public LocationManager()
        {
        }

        public IList<string> AllProviders { get { return new List<string> { PassiveProvider, NetworkProvider, GpsProvider }; } }

        public bool IsProviderEnabled(string provider)
        {
            // All three providers switch on and off together with the device's location setting.
            return Phone.LocationOn && AllProviders.Contains(provider);
        }

        // the device's last position, or null before it has one
        public Location GetLastKnownLocation(string provider)
        {
            var lat = Phone.Latitude;
            var lng = Phone.Longitude;
            if (lat == null || lng == null || !Phone.LocationOn)
            {
                return null;
            }
            return new Location(provider) { Latitude = lat.Value, Longitude = lng.Value };
        }

        // Each new device position reaches the listener on the main thread.
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            // The minTime and minDistance arguments are ignored, so every device position is
            // delivered, where Android throttles updates by them.
            lock (listeners)
            {
                listeners.RemoveAll(l => l.Listener == listener);
                listeners.Add((provider, listener));
                if (!subscribed)
                {
                    Phone.LocationChanged += OnPhoneLocation;
                    subscribed = true;
                }
            }
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (listeners)
            {
                listeners.RemoveAll(l => l.Listener == listener);
            }
        }

        void OnPhoneLocation(double lat, double lng)
        {
            if (!Phone.LocationOn)
            {
                return;
            }
            (string Provider, ILocationListener Listener)[] now;
            lock (listeners)
            {
                now = listeners.ToArray();
            }
            foreach (var l in now)
            {
                var location = new Location(l.Provider) { Latitude = lat, Longitude = lng };
                Phone.Post(() => l.Listener.OnLocationChanged(location));
            }
        }

        protected override void Dispose(bool disposing)
        {
            lock (listeners)
            {
                listeners.Clear();
                if (subscribed)
                {
                    Phone.LocationChanged -= OnPhoneLocation;
                    subscribed = false;
                }
            }
            base.Dispose(disposing);
        }
    }
}
