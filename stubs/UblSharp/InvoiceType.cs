// Stand-in for UblSharp's Invoice types (UblSharp is not served here): the UBL 2.1 Invoice
// elements this program reads, mapped with XmlSerializer attributes.
using System.Xml.Serialization;

namespace UblSharp
{
    internal static class Ns
    {
        public const string Invoice = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
        public const string Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        public const string Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
    }

    [XmlRoot("Invoice", Namespace = Ns.Invoice)]
    public class InvoiceType
    {
        [XmlElement(Namespace = Ns.Cbc)] public IdentifierType ID { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public DateType IssueDate { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public DateType DueDate { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public List<TextType> Note { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public TextType DocumentCurrencyCode { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public List<DocumentReferenceType> ContractDocumentReference { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public SupplierPartyType AccountingSupplierParty { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public CustomerPartyType AccountingCustomerParty { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public MonetaryTotalType LegalMonetaryTotal { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public List<InvoiceLineType> InvoiceLine { get; set; }
    }

    public class SupplierPartyType
    {
        [XmlElement(Namespace = Ns.Cac)] public PartyType Party { get; set; }
    }

    public class CustomerPartyType
    {
        [XmlElement(Namespace = Ns.Cac)] public PartyType Party { get; set; }
    }

    public class PartyType
    {
        [XmlElement(Namespace = Ns.Cac)] public List<PartyIdentificationType> PartyIdentification { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public AddressType PostalAddress { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public List<PartyTaxSchemeType> PartyTaxScheme { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public List<PartyLegalEntityType> PartyLegalEntity { get; set; }
    }

    public class PartyIdentificationType
    {
        [XmlElement(Namespace = Ns.Cbc)] public IdentifierType ID { get; set; }
    }

    public class AddressType
    {
        [XmlElement(Namespace = Ns.Cbc)] public TextType StreetName { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public TextType CityName { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public TextType CountrySubentity { get; set; }
    }

    public class PartyTaxSchemeType
    {
        [XmlElement(Namespace = Ns.Cbc)] public IdentifierType CompanyID { get; set; }
    }

    public class PartyLegalEntityType
    {
        [XmlElement(Namespace = Ns.Cbc)] public TextType RegistrationName { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public IdentifierType CompanyID { get; set; }
    }

    public class DocumentReferenceType
    {
        [XmlElement(Namespace = Ns.Cbc)] public IdentifierType ID { get; set; }
    }

    public class MonetaryTotalType
    {
        [XmlElement(Namespace = Ns.Cbc)] public AmountType LineExtensionAmount { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public AmountType TaxExclusiveAmount { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public AmountType TaxInclusiveAmount { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public AmountType PrepaidAmount { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public AmountType PayableAmount { get; set; }
    }

    public class InvoiceLineType
    {
        [XmlElement(Namespace = Ns.Cbc)] public IdentifierType ID { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public QuantityType InvoicedQuantity { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public AmountType LineExtensionAmount { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public ItemType Item { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public PriceType Price { get; set; }
    }

    public class ItemType
    {
        [XmlElement(Namespace = Ns.Cbc)] public List<TextType> Description { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public TextType Name { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public List<TaxCategoryType> ClassifiedTaxCategory { get; set; }
    }

    public class TaxCategoryType
    {
        [XmlElement(Namespace = Ns.Cbc)] public IdentifierType ID { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public NumericType Percent { get; set; }
    }

    public class PriceType
    {
        [XmlElement(Namespace = Ns.Cbc)] public AmountType PriceAmount { get; set; }
    }

    public class TextType
    {
        [XmlText] public string Value { get; set; }
    }

    public class IdentifierType
    {
        [XmlText] public string Value { get; set; }

        public static implicit operator string(IdentifierType identifier) => identifier?.Value;
    }

    public class DateType
    {
        [XmlText(DataType = "date")] public DateTime DateTime { get; set; }
    }

    public class AmountType
    {
        [XmlText] public decimal Value { get; set; }
    }

    public class NumericType
    {
        [XmlText] public decimal Value { get; set; }

        public static implicit operator decimal(NumericType numeric) => numeric.Value;
    }

    public class QuantityType
    {
        [XmlAttribute] public string unitCode { get; set; }
        [XmlText] public decimal Value { get; set; }
    }
}
