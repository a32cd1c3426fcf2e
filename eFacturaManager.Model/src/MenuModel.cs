/*
 * Describes one menu entry as bindable properties: label, icon, page name, and the enabled,
 * visible, label-visible and selected flags. The view updates when any of them changes.
 */
using MaterialDesignThemes.Wpf;
using Prism.Mvvm;

namespace eFacturaManager.Model
{
    public class MenuModel : BindableBase
    {
        /// <summary>
        /// Only this flag starts true. Under the parameterless constructor the other flags stay
        /// false and the strings stay null.
        /// </summary>
        private bool isEnabled = true;
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                SetProperty(ref isEnabled, value);
            }
        }
        private string label;
        public string Label
        {
            get
            {
                return label;
            }
            set
            {
                SetProperty(ref label, value);
            }
        }


        private PackIconKind icon;
        public PackIconKind Icon
        {
            get
            {
                return icon;
            }
            set
            {
                SetProperty(ref icon, value);
            }
        }

        private string pageName;
        public string PageName
        {
            get
            {
                return pageName;
            }
            set
            {
                SetProperty(ref pageName, value);
            }
        }
        private bool isLabelVisible;
        public bool IsLabelVisible
        {
            get
            {
                return isLabelVisible;
            }
            set
            {
                SetProperty(ref isLabelVisible, value);
            }
        }

        private bool isSelected;
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                SetProperty(ref isSelected, value);
            }
        }

        private bool isVisible;
        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                SetProperty(ref isVisible, value);
            }
        }

        /// <summary>
        /// Leaves IsVisible and IsLabelVisible false and Label and PageName null; callers set them
        /// afterwards.
        /// </summary>
        public MenuModel()
        {

        }

        /// <summary>
        /// Builds a ready entry. For example, new MenuModel(label, icon, page) yields IsVisible and
        /// IsLabelVisible true, IsSelected false, and IsEnabled true from its field default. Each
        /// assignment goes through the property setter and raises PropertyChanged, though nothing
        /// is bound yet.
        /// </summary>
        public MenuModel(string label, PackIconKind icon, string pageName)
        {
            Label = label;
            Icon = icon;
            PageName = pageName;
            IsLabelVisible = true;
            IsSelected = false;
            IsVisible = true;
        }

    }
}
