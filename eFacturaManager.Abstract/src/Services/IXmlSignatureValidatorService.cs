/*
 * Validates an invoice file against a separate signature file and returns true or false.
 */
namespace eFacturaManager.Abstract.Services
{
    public interface IXmlSignatureValidatorService
    {
        bool Validate(string invoicePath, string signaturePath);
    }
}
