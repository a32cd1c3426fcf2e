// Stand-in for MaterialDesignThemes.Wpf.PackIconKind (MaterialDesignThemes is not served here):
// the icons the menu names.
namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        FileDocumentMultiple,
        InternetExplorer,
        Printer3D,
        Settings
    }
}
