/*
 * Represents one message entry and derives values as raw strings are set. Data_Creare also fills
 * DataCreareDateTime, and Detalii also fills CifEmitent and CifBeneficiar, so anything that
 * assigns the raw string gets them without a separate step.
 */
using Prism.Mvvm;
using System;
using System.Text.RegularExpressions;

namespace eFacturaManager.Model.EFactura
{
    public class Mesaj : BindableBase
    {
        private string _dataCreare;
        private string _cif;
        private string _idSolicitare;
        private string _detalii;
        private string _tip;
        private string _id;
        private DateTime _dataCreareDateTime;

        public string Data_Creare
        {
            get => _dataCreare;
            set
            {
                SetProperty(ref _dataCreare, value);
                // ParseExact needs exactly twelve digits, from year down to minute, or it throws.
                // The raw string is stored first, so a bad value updates Data_Creare but leaves
                // DataCreareDateTime as it was.
                DataCreareDateTime = DateTime.ParseExact(value, "yyyyMMddHHmm", null);
            }
        }

        public string Cif
        {
            get => _cif;
            set => SetProperty(ref _cif, value);
        }

        public string Id_Solicitare
        {
            get => _idSolicitare;
            set => SetProperty(ref _idSolicitare, value);
        }

        public string Detalii
        {
            get => _detalii;
            set
            {
                SetProperty(ref _detalii, value);
                // Each pattern takes the first run of digits after its key, so
                // "cif_emitent=123;cif_beneficiar=456" yields "123" and "456". A key with no match
                // leaves the previous value untouched.
                var matchEmitent = Regex.Match(value, @"cif_emitent=(\d+)");
                var matchBeneficiar = Regex.Match(value, @"cif_beneficiar=(\d+)");

                if (matchEmitent.Success)
                {
                    CifEmitent = matchEmitent.Groups[1].Value;
                }

                if (matchBeneficiar.Success)
                {
                    CifBeneficiar = matchBeneficiar.Groups[1].Value;
                }
            }
        }

        public string Tip
        {
            get => _tip;
            set => SetProperty(ref _tip, value);
        }

        public string Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public DateTime DataCreareDateTime
        {
            get => _dataCreareDateTime;
            set => SetProperty(ref _dataCreareDateTime, value);
        }

        public string CifEmitent { get; private set; }
        public string CifBeneficiar { get; private set; }
    }
}
