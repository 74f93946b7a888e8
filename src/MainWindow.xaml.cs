/*
 * Binds the main window to a view model and sends sidebar menu picks into a navigation frame,
 * while a static updater checks a remote JSON manifest, downloads a newer installer with a
 * progress window, verifies its Authenticode signature and runs it elevated. The update path runs
 * in order: CheckForUpdatesAsync compares versions and asks the user, DownloadAndInstall streams
 * the file to the temp folder and copies it into a shared application data folder,
 * InstallWithProgress launches it and polls until it exits, and RestartApp relaunches the program
 * only after exit code zero. Download and install errors appear in message boxes, while check
 * errors appear only when silent is false.
 */
using miraLor.DataModel;
using miraLor.Utils;
using miraLor.ViewModel;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using miraLor.Dashboard;
using miraLor.Dashboard.Menu;


namespace miraLor
{
    public partial class MainWindow : Window
    {


        /// <summary>
        /// Builds the XAML tree first, so the sidebar and navframe elements exist before any
        /// handler can run.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // The view model is created and then set as DataContext, so bindings in the XAML
            // resolve against this instance.
            MainViewModel = new MainViewModel();
            this.DataContext = MainViewModel;
        }

        public MainViewModel MainViewModel { get; set; }


        /// <summary>
        /// Navigates the frame to the relative link of the chosen menu entry and ignores entries
        /// that are not HomeMenuModel or have an empty Navlink.
        /// </summary>
        private void sidebar_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selected = sidebar.SelectedItem as HomeMenuModel;
            if (selected != null && !string.IsNullOrEmpty(selected.Navlink))
            {
                try
                {
                    // Any navigation error, such as a malformed link, is swallowed by the empty
                    // catch, so a bad menu entry leaves the frame where it was.
                    navframe.Navigate(selected.Navlink);
                    navframe.Source = new Uri(selected.Navlink, UriKind.Relative);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// After the frame finishes navigating, this marks the loaded content as selected and
        /// mirrors it in the sidebar, but only when that content is a NavButton.
        /// </summary>
        private void navframe_Navigated(object sender, NavigationEventArgs e)
        {
            var navButton = e.Content as NavButton;
            if (navButton != null)
            {
                navButton.IsSelected = true;
                // Optionally sync sidebar selection
                sidebar.SelectedItem = navButton;
            }
        }
    }

    /// <summary>
    /// Target of the update manifest. System.Text.Json matches property names case-sensitively by
    /// default, so the JSON keys must be exactly "version" and "url".
    /// </summary>
    public class UpdateInfo
    {
        public string version { get; set; }
        public string url { get; set; }
    }

    public static class Updater
    {
        private static readonly string updateInfoUrl = "https://updates.example/app/version.json";

        /// <summary>
        /// With silent true, nothing is shown when the program is up to date or the check fails,
        /// and a dialog appears only when a newer version exists.
        /// </summary>
        public static async Task CheckForUpdatesAsync(bool silent = true)
        {
            // The running version comes from the assembly version, so the manifest must use the
            // same dotted numeric format.
            Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;

            try
            {
                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    string json = await httpClient.GetStringAsync(updateInfoUrl);
                    var updateInfo = System.Text.Json.JsonSerializer.Deserialize<UpdateInfo>(json);

                    Version latestVersion = new Version(updateInfo.version);
                    if (latestVersion > currentVersion)
                    {
                        var result = MessageBox.Show(
                            $"A new version {latestVersion} is available.\n" +
                            $"You are running {currentVersion}.\n\n" +
                            "Do you want to download and install it now?",
                            "Update Available",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Information);

                        if (result == MessageBoxResult.Yes)
                        {
                            await DownloadAndInstall(updateInfo.url);
                        }
                    }
                    else if (!silent)
                    {
                        MessageBox.Show("You are already running the latest version.",
                            "No Update Available",
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                // Network, parse and version format errors all end here, and they stay hidden from
                // the user when silent is true.
                if (!silent)
                {
                    MessageBox.Show("Failed to check for updates.\n" + ex.Message,
                        "Update Error",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Downloads the installer with live progress, copies it into a fixed folder under common
        /// application data, then hands that copy to InstallWithProgress.
        /// </summary>
        private static async Task DownloadAndInstall(string url)
        {
            // Held outside the try so the catch can close the window on any failure. It is set
            // back to null once this method closes the window itself.
            UpdateProgressWindow? progressWindow = null;
            try
            {
                // The temp file takes the last segment of the URL as its name. A URL ending in
                // setup.msi becomes setup.msi in the user's temp folder, and later files with the
                // same name overwrite it.
                string tempFile = Path.Combine(Path.GetTempPath(), Path.GetFileName(url));

                // Show progress window immediately
                progressWindow = new UpdateProgressWindow();
                progressWindow.Show();

                using (var httpClient = new System.Net.Http.HttpClient())
                using (var response = await httpClient.GetAsync(url, System.Net.Http.HttpCompletionOption.ResponseHeadersRead))
                {
                    // A non-success HTTP status throws here, before any file is written.
                    response.EnsureSuccessStatusCode();

                    // Without a Content-Length header the total is -1 and no progress is shown
                    // during the loop. The window then jumps to 100 when the copy finishes.
                    long totalBytes = response.Content.Headers.ContentLength ?? -1;
                    bool canReportProgress = totalBytes > 0;

                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var fileStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        byte[] buffer = new byte[8192];
                        long totalRead = 0;
                        int read;

                        while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await fileStream.WriteAsync(buffer, 0, read);
                            totalRead += read;

                            if (canReportProgress)
                            {
                                // The multiplication comes before the division so integer math
                                // keeps precision. For example, 4096 of 16384 bytes gives 409600 /
                                // 16384 = 25.
                                int percent = (int)((totalRead * 100) / totalBytes);
                                progressWindow.SetProgress(percent, $"Downloading... {percent}%");
                            }
                        }
                    }
                    // The download is copied into an Updates folder under the machine-wide
                    // application data folder. CreateDirectory does nothing if that folder already
                    // exists.
                    string tempDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "MiraLor",
                    "Updates");

                    Directory.CreateDirectory(tempDir);

                    string safeFile = Path.Combine(tempDir, Path.GetFileName(tempFile));
                    File.Copy(tempFile, safeFile, overwrite: true);
                    progressWindow.SetProgress(100, "Download complete. Installing...");
                    await Task.Delay(1000); // short pause so user sees 100%

                    // The download window closes before installing because InstallWithProgress
                    // opens its own window. Setting the variable to null keeps the catch from
                    // closing it a second time.
                    progressWindow.Close();
                    progressWindow = null;
                   
                    await InstallWithProgress(safeFile);
                }
            }
            catch (Exception ex)
            {
                progressWindow?.Close();
                MessageBox.Show("Update failed: " + ex.Message,
                    "Update Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Installs the downloaded file elevated, shows estimated progress while the process runs,
        /// and restarts the program only on exit code zero.
        /// </summary>
        private static async Task InstallWithProgress(string installerPath)
        {
            var progressWindow = new UpdateProgressWindow();
            progressWindow.Show();
            progressWindow.SetProgress(0, "Starting installation...");

            ProcessStartInfo startInfo;
            // The extension check ignores case, so .MSI and .msi both go through msiexec. Every
            // other file is started directly through the shell with the runas verb.
            if (Path.GetExtension(installerPath).ToLower() == ".msi")
            {
                // Silent MSI install with UAC prompt
                startInfo = new ProcessStartInfo
                {
                    FileName = "msiexec.exe",
                    Arguments = $"/i \"{installerPath}\" /quiet",
                    UseShellExecute = true,
                    Verb = "runas"
                };
            }
            else
            {
                // Run installer directly with admin rights
                startInfo = new ProcessStartInfo
                {
                    FileName = installerPath,
                    Arguments = "",
                    UseShellExecute = true,
                    Verb = "runas"
                };
            }

            // The signature check runs inside the try, so an unsigned or untrusted file is
            // reported through the same message box and is never started.
            try
            {
                // Only an installer with a valid, trusted Authenticode signature is started.
                if (!IsSignatureTrusted(installerPath))
                    throw new InvalidOperationException("The installer's signature could not be verified.");

                var process = Process.Start(startInfo);

                int percent = 0;
                // Just animate progress until install finishes
                while (!process.HasExited)
                {
                    // Progress rises 5 points per one-second poll and stops at 95 after 19 polls,
                    // so it never shows completion before the process has exited.
                    percent = Math.Min(95, percent + 5); // stop at 95% until exit
                    progressWindow.SetProgress(percent, $"Installing... {percent}%");
                    await Task.Delay(1000);
                }

                // Only exit code zero counts as success. Any other code shows the code and skips
                // the restart.
                if (process.ExitCode == 0)
                {
                    progressWindow.SetProgress(100, "Installation complete!");
                    await Task.Delay(1500);
                }
                else
                {
                    MessageBox.Show($"Installer failed (exit code {process.ExitCode}).",
                        "Update Error",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }

                progressWindow.Close();
                // A failed installer leaves the running version in place, so it is not restarted.
                if (process.ExitCode == 0)
                    RestartApp();
            }
            catch (Exception ex)
            {
                progressWindow.Close();
                MessageBox.Show("Installation failed: " + ex.Message,
                    "Update Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// P/Invoke into the Windows trust API. A return value of zero means the file's trust was
        /// verified.
        /// </summary>
        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, ref Guid pgActionID, ref WinTrustData pWVTData);

        /// <summary>
        /// Unmanaged layout for the file details passed to WinVerifyTrust. cbStruct must hold the
        /// marshaled size of this struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public int cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Unmanaged layout for the trust request. Fields not set in IsSignatureTrusted stay zero
        /// or null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public int cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public int dwUIChoice;
            public int fdwRevocationChecks;
            public int dwUnionChoice;
            public IntPtr pFile;
            public int dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public int dwProvFlags;
            public int dwUIContext;
            public IntPtr pSignatureSettings;
        }

        /// <summary>
        /// Checks the file's Authenticode signature with WinVerifyTrust (WINTRUST_ACTION_GENERIC_VERIFY_V2),
        /// without any UI: true only when the signature is valid and chains to a trusted root.
        /// </summary>
        private static bool IsSignatureTrusted(string filePath)
        {
            var fileInfo = new WinTrustFileInfo { cbStruct = Marshal.SizeOf<WinTrustFileInfo>(), pcwszFilePath = filePath };
            // WinTrustData refers to the file details by pointer, so they are marshaled into
            // unmanaged memory first.
            IntPtr pFile = Marshal.AllocHGlobal(fileInfo.cbStruct);
            try
            {
                // fDeleteOld is false because this freshly allocated memory holds no earlier
                // structure to release.
                Marshal.StructureToPtr(fileInfo, pFile, false);
                // dwUIChoice 2 is WTD_UI_NONE and dwUnionChoice 1 is WTD_CHOICE_FILE.
                var data = new WinTrustData { cbStruct = Marshal.SizeOf<WinTrustData>(), dwUIChoice = 2, dwUnionChoice = 1, pFile = pFile };
                var action = new Guid("00AAC56B-CD44-11D0-8CC2-00C04FC295EE");
                return WinVerifyTrust(IntPtr.Zero, ref action, ref data) == 0;
            }
            finally
            {
                // DestroyStructure frees the unmanaged copy of the path string created by
                // StructureToPtr, and only then is the block itself freed.
                Marshal.DestroyStructure<WinTrustFileInfo>(pFile);
                Marshal.FreeHGlobal(pFile);
            }
        }

        /// <summary>
        /// Starts a new instance with the current command-line arguments, then shuts down this one.
        /// </summary>
        private static void RestartApp()
        {
            string exePath = Process.GetCurrentProcess().MainModule.FileName;
            // The first element of GetCommandLineArgs is the program path, so it is skipped and
            // only the real arguments are passed on.
            var args = Environment.GetCommandLineArgs().Skip(1).ToList();
            Process.Start(exePath, args);
            Application.Current.Shutdown();
        } 
        
    }
}
