/*
 * View model contract that holds observable records of a BindableBase type, loaded asynchronously
 * for a date range.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;

namespace eFacturaManager.Abstract.ViewModel
{
    public interface IRecordNavigationViewModel<T> where T : BindableBase
    {
        ObservableCollection<T> Records { get; }

        Task LoadAsync(DateTime startDate, DateTime endDate);
    }
}
