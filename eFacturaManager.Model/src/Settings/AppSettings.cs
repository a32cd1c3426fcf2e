/*
 * Holds the saved connections and the one currently selected.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;

namespace eFacturaManager.Model.Settings
{
    public class AppSettings : BindableBase
    {
        private Connection currentConnection;

        public Connection CurrentConnection
        {
            get
            { return currentConnection; }
            set
            {
                SetProperty(ref currentConnection, value);
            }
        }

        /// <summary>
        /// Created eagerly, so it is never null on a new instance. CurrentConnection is not checked
        /// against this list.
        /// </summary>
        public ObservableCollection<Connection> Connections { get; set; } = new ObservableCollection<Connection>();
    }
}
