// Stand-in for UblSharp (not served here): reads a UBL 2.1 Invoice document into InvoiceType.
using System.Xml.Linq;
using System.Xml.Serialization;

namespace UblSharp
{
    public static class UblDocument
    {
        /// <summary>
        /// Throws InvalidOperationException when the document is not a T (for InvoiceType, when
        /// the root is not a UBL Invoice).
        /// </summary>
        public static T Load<T>(XDocument document)
        {
            using var reader = document.CreateReader();
            return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }
}
