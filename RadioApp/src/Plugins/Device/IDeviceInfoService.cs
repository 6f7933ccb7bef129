/*
 * Exposes the device id and OS platform as read-only strings.
 */
namespace Radio.App.Plugins.Device
{
    public interface IDeviceInfoService
    {
        string DeviceId { get; }  

        string OSPlatform { get; }
    }
}
