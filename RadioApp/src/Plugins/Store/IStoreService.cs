/*
 * Opens the store page or the review page for an app id.
 */
using System.Threading.Tasks;

namespace Radio.App.Plugins.Store
{
    public interface IStoreService
    {
        Task<bool> ReviewAppAsync(string appId); 
      
        Task<bool> GotoStoreAsync(string appId);        
    }
}
