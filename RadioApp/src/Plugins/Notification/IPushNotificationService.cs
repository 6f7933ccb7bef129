/*
 * Registers the device for push notifications under a category and channel.
 */
using System.Threading.Tasks;

namespace Radio.App.Plugins.Notification
{
    public interface IPushNotificationService
    {
        Task RegistrarAsync(string categoria, string canal, string chaveSeguranca);
    }
}
