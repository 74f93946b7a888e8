/*
 * Collects installed programs from the Windows Uninstall registry keys and gives each one a WPF
 * icon. GetInstalledPrograms reads two HKLM paths under the 64-bit view plus the current user's
 * Uninstall key, maps each subkey through ReadUninstallKey, then drops nameless entries and system
 * components. ReadUninstallKey calls ResolveProgramIcon for every entry. That method walks a chain
 * of sources: registry icon and exe paths, MSI product data and the Installer\Products registry,
 * then Start Menu shortcuts, and finally a shell32 icon. GetIcon turns whichever path is found
 * into a frozen BitmapImage. Most helpers catch their own errors and return null, so a failed
 * lookup usually just moves on to the next source.
 */
using miraLor.DataModel;
using Microsoft.Win32;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace miraLor.Dashboard.Utility.Services
{
    public class InstalledProgramsService
    {
        /// <summary>
        /// Opened under the 64-bit view, the first path holds native entries and the second holds
        /// 32-bit programs' entries. On a 32-bit OS the second path does not exist, and
        /// ReadUninstallKey simply yields nothing for it.
        /// </summary>
        private static readonly string[] UninstallPaths =
        [
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
        ];
        /// <summary>
        /// Results are appended in the order HKLM native, HKLM WOW6432Node, HKCU, with no merging.
        /// A program registered in two of these places appears twice.
        /// </summary>
        public IList<InstalledProgram> GetInstalledPrograms()
        {
            var results = new List<InstalledProgram>();

            // Asking for Registry64 explicitly keeps a 32-bit process from being redirected to
            // WOW6432Node when it reads the first path.
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                foreach (var path in UninstallPaths)
                    results.AddRange(ReadUninstallKey(hklm, path));
            }

            using (var hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser,
                        Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
            {
                // ReadUninstallKey is a lazy iterator, so AddRange has to enumerate it here,
                // inside the using block, while the base key is still open.
                results.AddRange(ReadUninstallKey(hkcu, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"));
            }

            // This filter runs after every entry's icon has already been resolved. Its test
            // catches a DisplayName that was missing, was not a string (the as-cast gives null) or
            // was blank, and a SystemComponent value of 1.
            results.RemoveAll(p => string.IsNullOrWhiteSpace(p.Name) || p.IsSystemComponent);
            return results;
        }

        /// <summary>
        /// The key opened here is disposed when enumeration finishes. A missing path yields an
        /// empty sequence, and a subkey that cannot be opened is skipped.
        /// </summary>
        private IEnumerable<InstalledProgram> ReadUninstallKey(RegistryKey root, string subkeyPath)
        {
            using var key = root.OpenSubKey(subkeyPath);
            if (key is null) yield break;

            foreach (var subName in key.GetSubKeyNames())
            {
                using var app = key.OpenSubKey(subName);
                if (app is null) continue;

                // All values are read before yield returns, so disposing app when the loop moves
                // on is harmless. A missing SystemComponent reads as 0, meaning not a system
                // component. ProductCode is kept only for brace-wrapped, MSI-style subkey names.
                yield return new InstalledProgram
                {
                    Name            = app.GetValue("DisplayName") as string,
                    Publisher       = app.GetValue("Publisher") as string,
                    Version         = app.GetValue("DisplayVersion") as string,
                    UninstallString = app.GetValue("UninstallString") as string,
                    QuietUninstallString = app.GetValue("QuietUninstallString") as string,
                    ModifyPath      = app.GetValue("ModifyPath") as string,
                    ProductCode     = subName.StartsWith("{") && subName.EndsWith("}") ? subName : null,
                    IsSystemComponent = Convert.ToInt32(app.GetValue("SystemComponent", 0)) == 1,
                    EstimatedSizeKB = TryParseLong(app.GetValue("EstimatedSize")),
                    InstallDate     = ParseInstallDate(app.GetValue("InstallDate") as string),
                    Icon = ResolveProgramIcon(app, subName, app.GetValue("DisplayName") as string),
                
                
            };
            }
        }

        /// <summary>
        /// Convert.ToInt64 accepts a DWORD or a numeric string, so DWORD 20480 gives 20480 and
        /// "20480" does too. A non-numeric string or a binary value throws, and the catch turns
        /// that into null.
        /// </summary>
        private static long? TryParseLong(object? value)
        {
            if (value is null) return null;
            try { return Convert.ToInt64(value); }
            catch { return null; }
        }

        private static DateTime? ParseInstallDate(string? raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return null;
            raw = raw.Trim();
            // Eight digits are split 4+2+2 into year, month and day, and a date that cannot exist
            // gives null. Any other form goes to culture-dependent DateTime.TryParse.
            if (raw.Length == 8 && int.TryParse(raw, out _))
                return DateTime.TryParseExact(raw, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : null;
            return DateTime.TryParse(raw, out var d) ? d : null;
        }


        // Extracts exe path from UninstallString
        private static string? ExtractExePath(string? input)
        {
            if (string.IsNullOrWhiteSpace(input)) return null;
            var trimmed = input.Trim().Trim('"');
            var exeIndex = trimmed.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            return exeIndex > 0 ? trimmed[..(exeIndex + 4)] : null;
        }

        /// <summary>
        /// The three candidates are tried in order, and the first that yields an icon wins.
        /// GetFirstExe runs when the array is built, even if an earlier candidate succeeds. In the
        /// later fallbacks, the first path found ends the search: its GetIcon result is returned
        /// even if it is null.
        /// </summary>
        public static ImageSource? ResolveProgramIcon(RegistryKey appKey, string? subName, string? displayName)
        {
            var candidates = new[]
            {
                appKey.GetValue("DisplayIcon") as string,
                ExtractExePath(appKey.GetValue("UninstallString") as string),
                GetFirstExe(appKey.GetValue("InstallLocation") as string),
            };
            foreach (var p in candidates.Where(p => !string.IsNullOrWhiteSpace(p)))
            {
                var icon = GetIcon(p!);
                if (icon is not null) return icon;
            }

            if (!string.IsNullOrWhiteSpace(subName) && subName.StartsWith("{") && subName.EndsWith("}"))
            {
                var exe = GetFirstExe(GetMsiInstallLocation(subName));
                if (exe != null) return GetIcon(exe);

                var cached = GetInstallerCachedIcon(subName);
                if (cached != null) return GetIcon(cached);

                var productIcon = GetInstallerProductIcon(subName);
                if (productIcon != null) return GetIcon(productIcon);
            }

            if (!string.IsNullOrWhiteSpace(displayName))
            {
                var shortcutTarget = GetShortcutIcon(displayName);
                if (shortcutTarget != null) return GetIcon(shortcutTarget);
            }

            // GetIcon drops the ",2" suffix, so the icon is taken from shell32.dll as a whole
            // rather than by index.
            return GetIcon(Environment.ExpandEnvironmentVariables(@"%SystemRoot%\System32\shell32.dll") + ",2");
        }

        // Gets first .exe in a folder
        private static string? GetFirstExe(string? folderPath)
        {
            // Only the folder itself is searched, not its subfolders. Which exe comes first
            // depends on the order Directory.GetFiles returns.
            if (string.IsNullOrWhiteSpace(folderPath) || !Directory.Exists(folderPath)) return null;
            return Directory.GetFiles(folderPath, "*.exe").FirstOrDefault();
        }

        /// <summary>
        /// Win32 call that returns 0 on success. len goes in as the buffer size in characters and
        /// comes back as the length of the value.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        private static extern uint MsiGetProductInfo(string productCode, string property, System.Text.StringBuilder valueBuf, ref int len);

        // Gets the real install folder from MSI metadata
        private static string? GetMsiInstallLocation(string productCode)
        {
            try
            {
                // A value longer than 512 characters makes the call return a nonzero code, so that
                // property counts as not found.
                int len = 512;
                var sb = new System.Text.StringBuilder(len);
                if (MsiGetProductInfo(productCode, "InstallLocation", sb, ref len) == 0)
                    return sb.ToString();

                // len and the buffer are reset because the first call overwrote len. InstallSource
                // is used only when InstallLocation cannot be read.
                len = 512; sb.Clear();
                if (MsiGetProductInfo(productCode, "InstallSource", sb, ref len) == 0)
                    return sb.ToString();
            }
            catch { }
            return null;
        }

        // Looks up ProductIcon from HKCR\Installer\Products by matching the packed product code
        private static string? GetInstallerProductIcon(string productCode)
        {
            // Linear scan of every Installer\Products subkey, comparing its name with the packed
            // product code case-insensitively. Any registry error yields null.
            try
            {
                // PackProductCode throws for a code that is not a GUID. The catch below then
                // returns null.
                var packed = PackProductCode(productCode);
                using var products = Registry.ClassesRoot.OpenSubKey(@"Installer\Products");
                if (products is null) return null;

                foreach (var sub in products.GetSubKeyNames())
                {
                    using var key = products.OpenSubKey(sub);
                    if (string.Equals(sub, packed, StringComparison.OrdinalIgnoreCase))
                        return key!.GetValue("ProductIcon") as string;
                }
            }
            catch { }
            return null;
        }

        // Looks up ProductIcon from HKCR\Installer\Products by matching the packed product code, only if the file exists
        private static string? GetInstallerCachedIcon(string productCode)
        {
            // Same lookup as GetInstallerProductIcon, but it returns the path only when that file
            // exists. When it is missing, ResolveProgramIcon moves on to GetInstallerProductIcon,
            // which returns the same path, and GetIcon then rejects it because the file is
            // missing.
            try
            {
                var packed = PackProductCode(productCode);
                using var products = Registry.ClassesRoot.OpenSubKey(@"Installer\Products");
                if (products is null) return null;

                foreach (var sub in products.GetSubKeyNames())
                {
                    using var key = products.OpenSubKey(sub);
                    if (string.Equals(sub, packed, StringComparison.OrdinalIgnoreCase))
                    {
                        var cached = key!.GetValue("ProductIcon") as string;
                        return (cached != null && File.Exists(cached)) ? cached : null;
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Installer\Products names each product by its packed code: the first three groups of the
        /// GUID reversed, and the two digits of each later byte swapped. Example:
        /// {90120000-0030-0000-0000-0000000FF1CE} becomes 00002109030000000000000000F01FEC. A
        /// code that is no GUID throws, which the callers' catch turns into null.
        /// </summary>
        private static string PackProductCode(string productCode)
        {
            // Braces and dashes are removed, leaving the GUID's 32 hex digits.
            var hex = productCode.Trim('{', '}').Replace("-", "");
            var packed = new string(hex[..8].Reverse().Concat(hex[8..12].Reverse()).Concat(hex[12..16].Reverse()).ToArray());
            // From digit 16 on, each pair is swapped. In the example, "F1CE" becomes "1FEC".
            for (int i = 16; i < 32; i += 2)
                packed += $"{hex[i + 1]}{hex[i]}";
            return packed;
        }

        // Searches Start Menu .lnk files for the display name and returns its path
        private static string? GetShortcutIcon(string programName)
        {
            // Searches the all-users Start Menu first, then the current user's, recursively. A
            // name matches on a case-insensitive substring, so "Git" would also match "GitHub
            // Desktop.lnk". The .lnk path itself is returned, and GetIcon takes its associated
            // icon. An access error in any subfolder ends the whole search with null.
            try
            {
                var startMenuPaths = new[]
                {
                    Environment.ExpandEnvironmentVariables(@"%ProgramData%\Microsoft\Windows\Start Menu\Programs"),
                    Environment.ExpandEnvironmentVariables(@"%AppData%\Microsoft\Windows\Start Menu\Programs"),
                };

                foreach (var startMenu in startMenuPaths.Where(Directory.Exists))
                {
                    var shortcut = Directory.GetFiles(startMenu, "*.lnk", SearchOption.AllDirectories)
                        .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f)
                                            .Contains(programName, StringComparison.OrdinalIgnoreCase));
                    if (shortcut != null) return shortcut;
                }
            }
            catch { }
            return null;
        }

        public static ImageSource? GetIcon(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return null;
            // Any ",index" suffix is removed: "C:\App\app.exe,0" becomes "C:\App\app.exe". A
            // relative path is checked against the current directory.
            var raw = path.Split(',')[0].Trim();
            if (!File.Exists(raw)) return null;

            try
            {
                using var icon = System.Drawing.Icon.ExtractAssociatedIcon(raw);
                if (icon is null) return null;

                using var bmp = icon.ToBitmap();
                using var stream = new MemoryStream();
                bmp.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                // Save leaves the stream at its end, so it is rewound before BitmapImage reads it.
                stream.Seek(0, SeekOrigin.Begin);

                var imageSource = new BitmapImage();
                imageSource.BeginInit();
                imageSource.StreamSource = stream;
                // OnLoad makes EndInit read the whole stream at once, so the stream can be
                // disposed when this method returns. Freeze makes the image immutable and usable
                // from any thread.
                imageSource.CacheOption = BitmapCacheOption.OnLoad;
                imageSource.EndInit();
                imageSource.Freeze();

                return imageSource;
            }
            catch
            {
                return null;
            }
        }
    }
}
