/*
 * Licensing state that RefreshData reloads asynchronously and that GetLicensingInfo and IsTrial
 * read synchronously.
 */
using eFacturaManager.Model;

namespace eFacturaManager.Abstract.Services
{
    public interface ILicensingService
    {
        Task<LicensingInfo> RefreshData();
        LicensingInfo GetLicensingInfo();
        bool IsTrial();
    }
}
