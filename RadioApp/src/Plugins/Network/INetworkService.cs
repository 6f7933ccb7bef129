/*
 * Single connectivity query; Request calls it before and after each request.
 */
namespace Radio.App.Plugins.Network
{
    public interface INetworkService
    {
        bool HasInternetAccess();
    }
}
