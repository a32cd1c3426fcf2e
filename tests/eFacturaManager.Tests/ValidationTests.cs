using eFacturaManager.Core.Services;
using eFacturaManager.Core.Util;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Xunit;

namespace eFacturaManager.Tests
{
    public class ValidationTests
    {
        [Fact]
        public void Signature_of_the_invoice_passes_with_a_trusted_certificate_and_fails_once_the_invoice_changes_or_the_certificate_is_not_trusted()
        {
            var folder = TestFiles.NewFolder();
            var invoicePath = Path.Combine(folder, "4200001.xml");
            File.Copy(TestFiles.InvoiceXml, invoicePath);

            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=eFacturaManager Test " + Guid.NewGuid(), key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyCertSign, true));
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            // Whitespace is kept so the digest matches the file as stored.
            var invoice = new XmlDocument { PreserveWhitespace = true };
            invoice.Load(invoicePath);
            var signed = new SignedXml(invoice) { SigningKey = key };
            // The empty URI signs the whole document, so any later edit to the invoice changes its
            // digest.
            signed.AddReference(new Reference("") { DigestMethod = SignedXml.XmlDsigSHA256Url });
            signed.KeyInfo.AddClause(new KeyInfoX509Data(certificate));
            signed.ComputeSignature();
            var signaturePath = Path.Combine(folder, "semnatura_4200001.xml");
            File.WriteAllText(signaturePath, signed.GetXml().OuterXml);

            var validator = new XmlSignatureValidatorService();
            // Not yet in the root store, so the intact signature must still be rejected.
            Assert.False(validator.Validate(invoicePath, signaturePath));

            // The signing certificate is trusted only while it is in this user's root store.
            using var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            roots.Open(OpenFlags.ReadWrite);
            // Exporting as Cert gives only the public certificate, so no private key enters the
            // store.
            var trusted = X509CertificateLoader.LoadCertificate(certificate.Export(X509ContentType.Cert));
            roots.Add(trusted);
            try
            {
                Assert.True(validator.Validate(invoicePath, signaturePath));

                File.WriteAllText(invoicePath, File.ReadAllText(invoicePath).Replace("357.00", "1357.00"));
                Assert.False(validator.Validate(invoicePath, signaturePath));
            }
            finally
            {
                // In finally so a failed assertion never leaves the test certificate trusted.
                roots.Remove(trusted);
            }
        }

        [Fact]
        public void Cui_check_digit_and_form()
        {
            var util = new ResourceUtil();

            Assert.True(util.ValidateCUI("12345674"));
            Assert.True(util.ValidateCUI("RO18547290"));
            // Only the last digit differs from the first case, so the check digit alone fails it.
            Assert.False(util.ValidateCUI("12345675"));
            Assert.False(util.ValidateCUI("BG12345674"));
            Assert.False(util.ValidateCUI("7"));
            Assert.False(util.ValidateCUI("12345678901"));
        }
    }
}
