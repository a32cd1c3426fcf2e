/*
 * Gathers everything one printed invoice needs: supplier and customer parties, the list of lines,
 * identifiers, dates, note, currency and contract reference, and the monetary totals. Each
 * property is bindable. The totals are independent stored values, so whatever fills the object
 * sets each one itself and keeps them consistent with the lines.
 */
using System;
using System.Collections.Generic;

namespace eFacturaManager.Model.Reporting
{
    using Prism.Mvvm;

    public class ReportData : BindableBase
    {
        /// <summary>
        /// Starts with an empty line list so lines can be added at once. Supplier and Customer stay
        /// null until assigned.
        /// </summary>
        public ReportData()
        {
            InvoiceLines = new List<DetailLine>();
        }

        private Party _supplier;
        public Party Supplier
        {
            get { return _supplier; }
            set { SetProperty(ref _supplier, value); }
        }

        private Party _customer;

        public Party Customer
        {
            get { return _customer; }
            set { SetProperty(ref _customer, value); }
        }

        /// <summary>
        /// A plain List: SetProperty notifies only when the whole list is replaced, so adding or
        /// removing lines raises no change event.
        /// </summary>
        private List<DetailLine> _invoiceLines;

        public List<DetailLine> InvoiceLines
        {
            get { return _invoiceLines; }
            set { SetProperty(ref _invoiceLines, value); }
        }

        private string _invoiceNumber;

        public string InvoiceNumber
        {
            get { return _invoiceNumber; }
            set { SetProperty(ref _invoiceNumber, value); }
        }

        /// <summary>
        /// Both dates start at DateTime.MinValue when never assigned.
        /// </summary>
        private DateTime _invoiceDate;

        public DateTime InvoiceDate
        {
            get { return _invoiceDate; }
            set { SetProperty(ref _invoiceDate, value); }
        }

        private DateTime _dueDate;

        public DateTime DueDate
        {
            get { return _dueDate; }
            set { SetProperty(ref _dueDate, value); }
        }

        private string _note;

        public string Note
        {
            get { return _note; }
            set { SetProperty(ref _note, value); }
        }

        /// <summary>
        /// The currency code is kept as text; nothing here checks its form.
        /// </summary>
        private string _documentCurrencyCode;

        public string DocumentCurrencyCode
        {
            get { return _documentCurrencyCode; }
            set { SetProperty(ref _documentCurrencyCode, value); }
        }

        private string _contractDocumentReference;

        public string ContractDocumentReference
        {
            get { return _contractDocumentReference; }
            set { SetProperty(ref _contractDocumentReference, value); }
        }

        /// <summary>
        /// Totals default to 0 and are never derived here. Setting TaxExclusiveAmount to 100 and
        /// TaxAmount to 19 leaves TaxInclusiveAmount and PayableAmount at 0 until they are set too.
        /// </summary>
        private decimal _lineExtensionAmount = 0;
        public decimal LineExtensionAmount
        {
            get { return _lineExtensionAmount; }
            set { SetProperty(ref _lineExtensionAmount, value); }
        }

        private decimal _taxExclusiveAmount = 0;
        public decimal TaxExclusiveAmount
        {
            get { return _taxExclusiveAmount; }
            set { SetProperty(ref _taxExclusiveAmount, value); }
        }

        private decimal _taxInclusiveAmount = 0;
        public decimal TaxInclusiveAmount
        {
            get { return _taxInclusiveAmount; }
            set { SetProperty(ref _taxInclusiveAmount, value); }
        }

        private decimal _taxAmount = 0;
        public decimal TaxAmount
        {
            get { return _taxAmount; }
            set { SetProperty(ref _taxAmount, value); }
        }

        /// <summary>
        /// PrepaidAmount is not subtracted from anything here; PayableAmount holds whatever was
        /// assigned.
        /// </summary>
        private decimal _prepaidAmount = 0;
        public decimal PrepaidAmount
        {
            get { return _prepaidAmount; }
            set { SetProperty(ref _prepaidAmount, value); }
        }

        private decimal _payableAmount = 0;
        public decimal PayableAmount
        {
            get { return _payableAmount; }
            set { SetProperty(ref _payableAmount, value); }
        }
    }
}
