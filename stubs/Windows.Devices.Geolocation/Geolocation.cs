// Stand-in for Windows' location API (WinRT Windows.Devices.Geolocation): only the members the
// shell calls. There is no location provider here, so access is never granted and no position
// is found.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Windows.Devices.Geolocation
{
    public enum GeolocationAccessStatus
    {
        Unspecified,
        Allowed,
        Denied
    }

    public enum PositionAccuracy
    {
        Default,
        High
    }

    /// <summary>A started asynchronous WinRT operation.</summary>
    public interface IAsyncOperation<TResult>
    {
        Task<TResult> AsTask(CancellationToken cancellationToken);
    }

    public class CivicAddress
    {
        public string Country { get; set; }
        public string State { get; set; }
        public string City { get; set; }
    }

    public class Geocoordinate
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class Geoposition
    {
        public CivicAddress CivicAddress { get; set; }
        public Geocoordinate Coordinate { get; set; }
    }

    public class Geolocator
    {
        public PositionAccuracy DesiredAccuracy { get; set; }

        /// <summary>No location service runs on this machine: the access is denied.</summary>
        public static Task<GeolocationAccessStatus> RequestAccessAsync()
        {
            return Task.FromResult(GeolocationAccessStatus.Denied);
        }

        public IAsyncOperation<Geoposition> GetGeopositionAsync()
        {
            return new NoPositionOperation();
        }

        private class NoPositionOperation : IAsyncOperation<Geoposition>
        {
            public Task<Geoposition> AsTask(CancellationToken cancellationToken)
            {
                return Task.FromException<Geoposition>(new InvalidOperationException("No location provider is available."));
            }
        }
    }
}
