/*
 * Stores one taxpayer's identity and registered-office address as a row of the TaxPayersRecords
 * table, filled by ShopProfile from TaxPayerInfoDTO. Unlike the other model classes, it does not
 * derive from BindableBase. Its setters only assign, so no change notification is raised.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace eFacturaManager.Model
{
    [Table("TaxPayersRecords")]
    public class TaxPayerRecord
    {
        /// <summary>
        /// Identity key assigned by the database on insert; it is 0 before saving.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int TaxPayerRecordId { get; set; }

        private string _cui;
        public string CUI
        {
            get => _cui;
            set => _cui = value;
        }

        private string _denumire;
        public string Denumire
        {
            get => _denumire;
            set => _denumire = value;
        }

        private string _adresa;
        public string Adresa
        {
            get => _adresa;
            set => _adresa = value;
        }

        private string _nrRegCom;
        public string NrRegCom
        {
            get => _nrRegCom;
            set => _nrRegCom = value;
        }

        private string _localitate;
        public string Localitate
        {
            get => _localitate;
            set => _localitate = value;
        }

        private string _judet;
        public string Judet
        {
            get => _judet;
            set => _judet = value;
        }

        /// <summary>
        /// County code kept as text beside the county name Judet; nothing here checks that they
        /// match.
        /// </summary>
        private string _codJudet;
        public string CodJudet
        {
            get => _codJudet;
            set => _codJudet = value;
        }

        private string _tara;
        public string Tara
        {
            get => _tara;
            set => _tara = value;
        }

        /// <summary>
        /// Defaults to the UTC construction time; nothing here refreshes it when other fields
        /// change.
        /// </summary>
        private DateTime _lastUpdated = DateTime.UtcNow;
        public DateTime LastUpdated
        {
            get => _lastUpdated;
            set => _lastUpdated = value;
        }
    }
}
