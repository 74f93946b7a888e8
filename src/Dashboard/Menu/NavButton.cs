using System.Windows.Controls;

namespace miraLor.Dashboard.Menu
{
    /// <summary>
    /// A sidebar entry given in XAML, with the page it navigates to.
    /// </summary>
    public class NavButton : ListBoxItem
    {
        public Uri? Navlink { get; set; }
    }
}
