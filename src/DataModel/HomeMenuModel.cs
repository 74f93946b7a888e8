namespace miraLor.DataModel
{
    /// <summary>
    /// A sidebar entry: its name and the XAML path of its page.
    /// </summary>
    public class HomeMenuModel
    {
        public string Name { get; set; } = string.Empty;
        public string Navlink { get; set; } = string.Empty;
    }
}
