/*
 * Code-behind for the uninstall page. The constructor sets a new view model as DataContext and
 * then calls getAllApp, which reads the machine-wide Uninstall registry key and turns each subkey
 * into an UninstallAppModel in a local list.
 */
using miraLor.DataModel;
using miraLor.ViewModel;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Windows.Controls;

namespace miraLor.Dashboard.Pages
{
    /// <summary>
    /// Interaction logic for Uninstall.xaml
    /// </summary>
    /// 

    public partial class Uninstall : Page
    {
        public Uninstall()
        {
            InitializeComponent();
            this.DataContext = new UnistallViewModel();
           
            getAllApp();
        }

        private void getAllApp()
        {
            string registryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            List<UninstallAppModel> installedApps = new List<UninstallAppModel>();
            // Browser names come from StartMenuInternet, trying the WOW6432Node path first and the
            // plain path only if that key is absent. The null-conditionals leave names null when
            // neither key exists.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Clients\StartMenuInternet");
            if (key == null)
            {
                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet");
            }
            var names = key?.GetSubKeyNames();
            key?.Dispose();
            // The using blocks here and around each subkey close every registry handle, even when
            // a subkey's entry is skipped.
            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(registryKey))
            {
               foreach (String keyName in regKey.GetSubKeyNames())
                {
                    using (RegistryKey subKey = regKey.OpenSubKey(keyName))
                    {
                        try
                        {
                            var displayName = subKey.GetValue("DisplayName");
                            var estimatedSize = subKey.GetValue("EstimatedSize");
                            UninstallAppModel app;
                            // A subkey without DisplayName is still listed, named by
                            // subKey.ToString(), which gives the key's full registry path. A
                            // missing EstimatedSize becomes an empty string.
                            if (displayName != null)
                            {
                                if (estimatedSize != null)
                                {
                                    app = new UninstallAppModel(displayName.ToString(), "", estimatedSize.ToString());
                                }
                                else
                                {
                                    app = new UninstallAppModel(displayName.ToString(), "", "" );
                                }
                                installedApps.Add(app);


                            }
                            else
                            {
                                app = new UninstallAppModel(subKey.ToString(), "", "");
                                installedApps.Add(app);
                            }

                        }
                        catch (System.Exception)
                        {
                            // An error while reading one subkey drops only that entry, and the
                            // loop goes on with the next subkey name.
                            continue;

                        }

                    }


                }



            }



        }



    }
}
