/*
 * Holds the license values for one CUI as bindable properties: connection and conversion counts,
 * trial and expiry data, and two flags. The setters raise PropertyChanged only on a real change.
 */
using Prism.Mvvm;
using System;

namespace eFacturaManager.Model
{
    public class LicensingInfo : BindableBase
    {
        private string cui;
        public string Cui
        {
            set { SetProperty(ref cui, value); }
            get { return cui; }
        }

        /// <summary>
        /// Both counts default to 0 on a new instance.
        /// </summary>
        private int connections;
        public int Connections
        {
            set { SetProperty(ref connections, value); }
            get { return connections; }
        }
        private int conversions;
        public int Conversions
        {
            set { SetProperty(ref conversions, value); }
            get { return conversions; }
        }

        private bool exit;
        public bool Exit
        {
            set { SetProperty(ref exit, value); }
            get { return exit; }
        }

        private bool remove;
        public bool Remove
        {
            set { SetProperty(ref remove, value); }
            get { return remove; }
        }

        private bool trial;
        public bool Trial
        {
            set { SetProperty(ref trial, value); }
            get { return trial; }
        }

        /// <summary>
        /// Defaults to DateTime.MinValue until assigned, so an unset instance carries the earliest
        /// possible date.
        /// </summary>
        private DateTime expire;
        public DateTime Expire
        {
            set { SetProperty(ref expire, value); }
            get { return expire; }
        }
    }
}
