using eFacturaManager.Abstract.Services;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

namespace eFacturaManager.Core.Services
{
    /// <summary>
    /// Provides services to validate the XML signatures.
    /// </summary>
    public class XmlSignatureValidatorService : IXmlSignatureValidatorService
    {
        /// <summary>
        /// Validates the digital signature of an XML file against a specified signature file.
        /// </summary>
        /// <param name="invoicePath">The path of the XML file to be validated.</param>
        /// <param name="signaturePath">The path of the signature file containing the digital signature.</param>
        /// <remarks>
        /// This method loads the XML file and the signature file into XmlDocument objects.
        /// It then extracts the digital signature from the signature file and attempts to validate it against the XML file.
        /// If no certificate is found or an error occurs, a message is written to the console and false is returned.
        /// </remarks>
        /// <returns>Returns true if the signature is valid, otherwise false.</returns>
        public bool Validate(string invoicePath, string signaturePath) 
        {
            try
            {
                // Load the XML file into an XmlDocument
                XmlDocument xmlDoc = new XmlDocument();
                // Both documents must keep whitespace as read, because the digests cover it
                // exactly. Normalizing it would make a valid signature fail.
                xmlDoc.PreserveWhitespace = true;
                xmlDoc.Load(invoicePath);

                // Load the signature file into another XmlDocument
                XmlDocument signatureDoc = new XmlDocument();
                signatureDoc.PreserveWhitespace = true;
                // The first element named Signature in this file is used. If none exists, LoadXml
                // receives null and throws, and the catch returns false. References resolve
                // against the invoice document passed to SignedXml, not against this file.
                signatureDoc.Load(signaturePath);

                // Get the Signature element from the signature file
                XmlElement signatureElement = (XmlElement)signatureDoc.GetElementsByTagName("Signature")[0];

                // Create a SignedXml object
                SignedXml signedXml = new SignedXml(xmlDoc);

                // Load the Signature element into the SignedXml object
                signedXml.LoadXml(signatureElement);

                // Extract the X509 certificate from the signature element
                X509Certificate2 certificate = ExtractCertificateFromSignature(signedXml);

                // Only a certificate embedded in KeyInfo is used; no other key source is
                // consulted.
                if (certificate == null)
                {
                    Console.WriteLine("Certificate not found in the signature.");
                    return false;
                }
                // Check the signature, the certificate's key usage and its chain of trust
                return signedXml.CheckSignature(certificate, false);
            }
            catch (Exception ex)
            {
                // Every exception, including a missing file or malformed XML, yields false, the
                // same result as an invalid signature.
                Console.WriteLine("An error occurred: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Extracts the X509 certificate from the specified XML signature.
        /// </summary>
        /// <param name="signedXml">The SignedXml object containing the XML signature.</param>
        /// <returns>Returns the X509 certificate extracted from the XML signature, or null if no certificate is found.</returns>
        private X509Certificate2 ExtractCertificateFromSignature(SignedXml signedXml)
        {
            // The first certificate of the first X509Data clause that holds any is taken as the
            // signing certificate. CheckSignature then fails if it did not sign.
            if (signedXml.KeyInfo.Count > 0)
            {
                foreach (KeyInfoClause clause in signedXml.KeyInfo)
                {
                    if (clause is KeyInfoX509Data)
                    {
                        KeyInfoX509Data x509Data = (KeyInfoX509Data)clause;
                        if (x509Data.Certificates.Count > 0)
                        {
                            return x509Data.Certificates[0] as X509Certificate2;
                        }
                    }
                }
            }
            return null;
        }
    }
}
