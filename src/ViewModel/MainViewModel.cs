/*
 * Gives the main window a fixed sidebar list built once per view model, each entry pairing the
 * label shown with the relative XAML path of the page it opens. The collection is get-only, so the
 * entries are set here and not swapped from outside.
 */
using miraLor.DataModel;
using System.Collections.ObjectModel;

namespace miraLor.ViewModel
{
    /// <summary>
    /// The main window's view model: the sidebar entries in display order. Overview's scan button
    /// selects index 1, System Scan.
    /// </summary>
    public class MainViewModel
    {
        /// <summary>
        /// Callers pick entries by position, so reordering or inserting entries shifts those
        /// positions; anything before System Scan would move it off index 1.
        /// </summary>
        public ObservableCollection<HomeMenuModel> MenuItems { get; } = new()
        {
            new HomeMenuModel { Name = "Overview", Navlink = "Dashboard/Pages/Overview.xaml" },
            new HomeMenuModel { Name = "System Scan", Navlink = "Dashboard/Pages/System_Scan.xaml" },
            new HomeMenuModel { Name = "Uninstall", Navlink = "Dashboard/Pages/Uninstall.xaml" },
            new HomeMenuModel { Name = "Restore", Navlink = "Dashboard/Pages/Restore.xaml" },
            new HomeMenuModel { Name = "Update", Navlink = "Dashboard/Pages/Update.xaml" },
            new HomeMenuModel { Name = "Tools", Navlink = "Dashboard/Pages/Tools.xaml" },
            new HomeMenuModel { Name = "Settings", Navlink = "Dashboard/Pages/Settings.xaml" },
            new HomeMenuModel { Name = "Support", Navlink = "Dashboard/Pages/Support.xaml" },
            new HomeMenuModel { Name = "About Us", Navlink = "Dashboard/Pages/AboutUs.xaml" },
        };
    }
}
