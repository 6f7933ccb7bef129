/*
 * Opens the platform share flow with a message and subject and reports a boolean result.
 */
using System.Threading.Tasks;

namespace Radio.App.Plugins.Share
{
    public interface IShareService
    {
        Task<bool> MakeShareAsync(string message, string subject);
    }
}
