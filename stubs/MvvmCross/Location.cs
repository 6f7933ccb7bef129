// Replacement for MvvmCross's Location plugin contract (not served by any registry here); the
// platform part watches the device's location.
using System;

namespace MvvmCross.Plugins.Location
{
    public interface IMvxLocationWatcher
    {
        bool Started { get; }

        void Start(MvxLocationOptions options, Action<MvxGeoLocation> success, Action<MvxLocationError> error);

        void Stop();
    }

    public enum MvxLocationAccuracy
    {
        Fine,
        Coarse
    }

    public class MvxLocationOptions
    {
        public MvxLocationAccuracy Accuracy { get; set; }

        public TimeSpan TimeBetweenUpdates { get; set; }
    }

    public class MvxCoordinates
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    /// <summary>
    /// MvxGeoLocation holds only its coordinates in this stub, unlike MvvmCross, where it also
    /// carries a timestamp.
    /// </summary>
    public class MvxGeoLocation
    {
        public MvxCoordinates Coordinates { get; set; }
    }

    public enum MvxLocationErrorCode
    {
        ServiceUnavailable,
        PositionUnavailable
    }

    public class MvxLocationError
    {
        public MvxLocationError(MvxLocationErrorCode code)
        {
            Code = code;
        }

        public MvxLocationErrorCode Code { get; private set; }
    }
}
