// Stand-in for the phone's location service (System.Device.Location): only the members the app
// calls. Positions and the service being turned off come from the phone's input.
using System;
using Stubs;

namespace System.Device.Location
{
    public enum GeoPositionAccuracy { High }
    public enum GeoPositionPermission { Granted, Denied }
    public enum GeoPositionStatus { Ready, Initializing, NoData, Disabled }

    public class GeoCoordinate
    {
        public GeoCoordinate(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class GeoPosition<T>
    {
        public GeoPosition(T location) { Location = location; }
        public T Location { get; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position) { Position = position; }
        public GeoPosition<T> Position { get; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status) { Status = status; }
        public GeoPositionStatus Status { get; }
    }

    public class GeoCoordinateWatcher : IDisposable
    {
        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy) { }
        /// <summary>
        /// MovementThreshold is only stored: every reported fix raises PositionChanged, while the
        /// real watcher skips moves smaller than this threshold.
        /// </summary>
        public double MovementThreshold { get; set; }
        public GeoPositionPermission Permission { get { return Phone.Current.LocationOn ? GeoPositionPermission.Granted : GeoPositionPermission.Denied; } }
        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;
        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;

        /// <summary>
        /// Start only registers the watcher for the phone's gps input; unlike the real watcher,
        /// starting raises no status change by itself.
        /// </summary>
        public void Start() { Phone.Current.Watchers.Add(this); }
        public void Stop() { Phone.Current.Watchers.Remove(this); }
        public void Dispose() { Stop(); StatusChanged = null; PositionChanged = null; }

        internal void OnStatusChanged(GeoPositionStatus status) { StatusChanged?.Invoke(this, new GeoPositionStatusChangedEventArgs(status)); }
        internal void OnPositionChanged(GeoCoordinate location) { PositionChanged?.Invoke(this, new GeoPositionChangedEventArgs<GeoCoordinate>(new GeoPosition<GeoCoordinate>(location))); }
    }
}
