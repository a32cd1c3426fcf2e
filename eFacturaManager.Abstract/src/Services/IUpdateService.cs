/*
 * Update info that RefreshUpdateInfo reloads asynchronously and GetUpdateInfo reads synchronously.
 */
using eFacturaManager.Model;

namespace eFacturaManager.Abstract.Services
{
    public interface IUpdateService
    {
        Task<UpdateInfo> RefreshUpdateInfo();
        UpdateInfo GetUpdateInfo();
    }
}
