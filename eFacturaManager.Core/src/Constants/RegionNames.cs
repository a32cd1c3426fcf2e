/*
 * Keeps UI region names as shared strings, so every registration and lookup refers to each region
 * by the same key.
 */
namespace eFacturaManager.Core.Constants
{
    public static class RegionNames
    {
        public static readonly string MainMenu = "MainMenuRegion";
        public static readonly string Content = "ContentRegion";
        public static readonly string RecordNavigation = "RecordNavigationRegion";
        public static readonly string RecordDetail = "RecordDetailRegion";
    }
}
