/*
 * Describes one invoice message row. The persisted columns sit in the ApiInvoiceRecords table,
 * while the [NotMapped] properties carry display and file details that are never stored. Every
 * property goes through Prism's SetProperty, which assigns the value and raises PropertyChanged
 * only when the new value differs, so a bound list refreshes per changed field. ShopProfile fills
 * instances from Mesaj objects by matching member names, which is why several properties keep
 * their underscore spellings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Prism.Mvvm;

namespace eFacturaManager.Model
{
    [Table("ApiInvoiceRecords")]
    public class ApiInvoiceRecord : BindableBase
    {
        /// <summary>
        /// Identity column: the database assigns the value on insert, so a new, unsaved record
        /// still holds 0.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ApiInvoiceRecordId { get; set; }

        private string _dataCreare;
        /// <summary>
        /// Raw creation text kept beside DataCreareDateTime. Neither setter touches the other, so
        /// whoever fills one must fill the other to keep them in step.
        /// </summary>
        public string Data_Creare
        {
            get => _dataCreare;
            set => SetProperty(ref _dataCreare, value);
        }

        private DateTime _dataCreareDateTime;
        public DateTime DataCreareDateTime
        {
            get => _dataCreareDateTime;
            set => SetProperty(ref _dataCreareDateTime, value);
        }

        private string _cif;
        public string Cif
        {
            get => _cif;
            set => SetProperty(ref _cif, value);
        }

        private string _idSolicitare;
        public string Id_Solicitare
        {
            get => _idSolicitare;
            set => SetProperty(ref _idSolicitare, value);
        }

        private string _detalii;
        public string Detalii
        {
            get => _detalii;
            set => SetProperty(ref _detalii, value);
        }

        private string _tip;
        public string Tip
        {
            get => _tip;
            set => SetProperty(ref _tip, value);
        }

        private string _id;
        public string Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        private string _cifEmitent;
        public string CifEmitent
        {
            get => _cifEmitent;
            set => SetProperty(ref _cifEmitent, value);
        }

        private string _cifBeneficiar;
        public string CifBeneficiar
        {
            get => _cifBeneficiar;
            set => SetProperty(ref _cifBeneficiar, value);
        }

        /// <summary>
        /// Stored flag. Nothing in this class ties it to FilePath or FileHash, so a record can
        /// report downloaded with no path set.
        /// </summary>
        private bool _isDownloaded;
        public bool IsDownloaded
        {
            get => _isDownloaded;
            set => SetProperty(ref _isDownloaded, value);
        }

        private string _fileHash;
        public string FileHash
        {
            get => _fileHash;
            set => SetProperty(ref _fileHash, value);
        }

        private string? _filePath;

        public string? FilePath
        {
            get => _filePath;
            set => SetProperty(ref _filePath, value);
        }


        /// <summary>
        /// Stamped with the UTC construction time, so every new instance is dated even if the
        /// caller never sets it. Assigning a loaded value replaces it.
        /// </summary>
        private DateTime _dateAdded = DateTime.UtcNow;
        public DateTime DateAdded
        {
            get => _dateAdded;
            set => SetProperty(ref _dateAdded, value);
        }

        /// <summary>
        /// Null until something assigns it; no setter here updates it automatically.
        /// </summary>
        private DateTime? _dateModified;
        public DateTime? DateModified
        {
            get => _dateModified;
            set => SetProperty(ref _dateModified, value);
        }

        /// <summary>
        /// From here down every property is [NotMapped]: it lives only in memory and is lost when
        /// the record is reloaded.
        /// </summary>
        private string _emitent;
        [NotMapped]
        public string Emitent
        {
            get => _emitent;
            set => SetProperty(ref _emitent, value);
        }

        private string _beneficiar;
        [NotMapped]
        public string Beneficiar
        {
            get => _beneficiar;
            set => SetProperty(ref _beneficiar, value);
        }

        private string _fileName;
        [NotMapped]
        public string? FileName
        {
            get => _fileName;
            set => SetProperty(ref _fileName, value);
        }

        private string _pdfFileName;
        [NotMapped]
        public string? PdfFileName
        {
            get => _pdfFileName;
            set => SetProperty(ref _pdfFileName, value);
        }

        private string _xmlFileName;
        [NotMapped]
        public string? XmlFileName
        {
            get => _xmlFileName;
            set => SetProperty(ref _xmlFileName, value);
        }

        private string? _invoiceNumber;
        [NotMapped]
        public string? InvoiceNumber
        {
            get => _invoiceNumber;
            set => SetProperty(ref _invoiceNumber, value);
        }

        private decimal? _invoiceTotal;
        [NotMapped]
        public decimal? InvoiceTotal
        {
            get => _invoiceTotal;
            set => SetProperty(ref _invoiceTotal, value);
        }

        /// <summary>
        /// Selection state for list views. Because it is unmapped, it resets to false on each load.
        /// </summary>
        private bool _isSelected;
        [NotMapped]
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
