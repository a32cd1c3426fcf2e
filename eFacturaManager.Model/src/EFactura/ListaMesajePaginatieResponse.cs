/*
 * Holds one page of a paginated message list: the Mesaj items in Mesaje, plus the paging counters
 * and the serial, cui and titlu strings that come with them. Each counter and string has a
 * JsonProperty attribute that maps it to a snake_case key, so the C# names can change without
 * touching the wire format. Values are stored as received, and nothing here checks that the
 * counters agree with each other or with the size of Mesaje.
 */
using Newtonsoft.Json;
using Prism.Mvvm;
using System.Collections.Generic;

namespace eFacturaManager.Model.EFactura
{
    public class ListaMesajePaginatieResponse : BindableBase
    {
        private List<Mesaj> _mesaje;
        private int _numarInregistrariInPagina;
        private int _numarTotalInregistrariPerPagina;
        private int _numarTotalInregistrari;
        private int _numarTotalPagini;
        private int _indexPaginaCurenta;
        private string _serial;
        private string _cui;
        private string _titlu;

        /// <summary>
        /// Mesaje has no JsonProperty, so Json.NET binds it by its own name, matched without regard
        /// to case. It stays null when the key is absent.
        /// </summary>
        public List<Mesaj> Mesaje
        {
            get => _mesaje;
            set => SetProperty(ref _mesaje, value);
        }

        [JsonProperty("numar_inregistrari_in_pagina")]
        public int NumarInregistrariInPagina
        {
            get => _numarInregistrariInPagina;
            set => SetProperty(ref _numarInregistrariInPagina, value);
        }

        [JsonProperty("numar_total_inregistrari_per_pagina")]
        public int NumarTotalInregistrariPerPagina
        {
            get => _numarTotalInregistrariPerPagina;
            set => SetProperty(ref _numarTotalInregistrariPerPagina, value);
        }

        [JsonProperty("numar_total_inregistrari")]
        public int NumarTotalInregistrari
        {
            get => _numarTotalInregistrari;
            set => SetProperty(ref _numarTotalInregistrari, value);
        }

        [JsonProperty("numar_total_pagini")]
        public int NumarTotalPagini
        {
            get => _numarTotalPagini;
            set => SetProperty(ref _numarTotalPagini, value);
        }

        [JsonProperty("index_pagina_curenta")]
        public int IndexPaginaCurenta
        {
            get => _indexPaginaCurenta;
            set => SetProperty(ref _indexPaginaCurenta, value);
        }

        [JsonProperty("serial")]
        public string Serial
        {
            get => _serial;
            set => SetProperty(ref _serial, value);
        }

        [JsonProperty("cui")]
        public string Cui
        {
            get => _cui;
            set => SetProperty(ref _cui, value);
        }

        [JsonProperty("titlu")]
        public string Titlu
        {
            get => _titlu;
            set => SetProperty(ref _titlu, value);
        }
    }
}
