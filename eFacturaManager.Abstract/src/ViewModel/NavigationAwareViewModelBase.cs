/*
 * Base for Prism region navigation, with empty navigated-to and navigated-from hooks that
 * subclasses can override.
 */
using Prism.Mvvm;
using Prism.Regions;

namespace eFacturaManager.Abstract.ViewModel
{
    public abstract class NavigationAwareViewModelBase : BindableBase, INavigationAware
    {
        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
            
        }

        public virtual bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Matches the class name against the target URI as a prefix. For example, target
            // "Invoices" matches InvoicesViewModel, so Prism reuses that instance.
            return this.GetType().Name.StartsWith(navigationContext.Uri.OriginalString);
        }

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
            
        }
    }
}
