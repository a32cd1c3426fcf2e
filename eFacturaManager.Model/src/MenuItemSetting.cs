/*
 * Empty bindable type: it holds no state and its constructor does nothing.
 */
using Prism.Mvvm;

namespace eFacturaManager.Model
{
    public class MenuItemSetting : BindableBase
    {
        public MenuItemSetting()
        {
        }
    }
}
