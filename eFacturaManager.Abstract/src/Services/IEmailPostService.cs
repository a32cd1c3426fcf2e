/*
 * Posts a single email address asynchronously and returns no result.
 */
namespace eFacturaManager.Abstract.Services
{
    public interface IEmailPostService
    {
        Task PostEmailAsync(string emailAddress);
    }
}
