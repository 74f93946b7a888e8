using System.Windows;

namespace miraLor
{
    /// <summary>
    /// Opens MainWindow (StartupUri) and runs the silent update check once at start.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Not awaited: the check reports through its own dialogs and the window opens meanwhile.
            _ = Updater.CheckForUpdatesAsync();
        }
    }
}
