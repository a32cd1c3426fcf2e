/*
 * Holds one invoice line for reporting. Codes, name and description are strings; price, quantity,
 * VAT and totals are decimals. Each property raises PropertyChanged when its value changes.
 */
namespace eFacturaManager.Model.Reporting
{
    using Prism.Mvvm;

    public class DetailLine : BindableBase
    {
        /// <summary>
        /// String fields start as empty strings, not null, so a line that is never filled still
        /// yields empty text.
        /// </summary>
        private string id = "";
        public string Id { get => id; set => SetProperty(ref id, value); }

        private string umCode = "";
        public string UMCode { get => umCode; set => SetProperty(ref umCode, value); }
        private string vatCode = "";
        public string VATCode { get => vatCode; set => SetProperty(ref vatCode, value); }
        private string name = "";
        public string Name { get => name; set => SetProperty(ref name, value); }
        private string description = "";
        public string Description { get => description; set => SetProperty(ref description, value); }

        private decimal vatPercentage = 0;
        public decimal VATPercentage { get => vatPercentage; set => SetProperty(ref vatPercentage, value); }
        private decimal unitPrice = 0;
        public decimal UnitPrice { get => unitPrice; set => SetProperty(ref unitPrice, value); }
        private decimal quantity = 0;
        public decimal Quantity { get => quantity; set => SetProperty(ref quantity, value); }
        /// <summary>
        /// LineTotal and VATValue are stored, not computed. Setting Quantity to 2 and UnitPrice to
        /// 10 leaves LineTotal at 0 until it is assigned.
        /// </summary>
        private decimal lineTotal = 0;
        public decimal LineTotal { get => lineTotal; set => SetProperty(ref lineTotal, value); }
        private decimal vatValue = 0;
        public decimal VATValue { get => vatValue; set => SetProperty(ref vatValue, value); }
    }
}
