/*
 * Collects one browser's storage entries as FileInfoData lists. For each "Default" or "Profile*"
 * subfolder of a Chromium-style user-data folder it lists every file under IndexedDB and
 * WebStorage with its size, plus one entry per distinct cookie host from Network\Cookies. When the
 * browser name contains "Firefox" it also lists each cookie row from every Firefox profile's
 * cookies.sqlite under roaming application data. Cookie entries carry a label in Path and a size
 * of zero, and each database is queried through a temporary copy.
 */
using miraLor.DataModel;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace miraLor.Dashboard.Utility.Services
{
    public class CookieReader
    {


        /// <summary>
        /// Returns an empty list unless both the cookie database and the Local State file exist;
        /// Local State is only checked for existence and never read.
        /// </summary>
        private static List<FileInfoData> ReadChromiumCookies(string browserName, string cookiePath, string localStatePath)
        {
            List<FileInfoData> cookies = new List<FileInfoData>();
            if (!File.Exists(cookiePath) || !File.Exists(localStatePath))
                return cookies;

            // The query runs against a copy in a fresh temp file, so the SQLite connection opens
            // the copy instead of the browser's own file.
            string tempDb = Path.GetTempFileName();
            File.Copy(cookiePath, tempDb, true);

            using (var conn = new SQLiteConnection($"Data Source={tempDb};"))
            {
                conn.Open();
                // GROUP BY collapses the table to one row per host, so a host with many cookies
                // yields a single "Cookie: host" entry.
                string query = "SELECT host_key FROM cookies GROUP BY host_key";
                using (var cmd = new SQLiteCommand(query, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string host = reader.GetString(0);
                        cookies.Add(new FileInfoData
                        {
                            TotalSize = 0,
                            Path = $"Cookie: {host}",
                        });
                    }
                }
            }

            return cookies;
        }

        /// <summary>
        /// Same copy-then-query pattern as the Chromium reader but without grouping, so each row of
        /// moz_cookies becomes its own entry.
        /// </summary>
        private static List<FileInfoData> ReadFirefoxCookies(string browserName, string cookiePath)
        {
            List<FileInfoData> cookies = new List<FileInfoData>();
            if (!File.Exists(cookiePath))
                return cookies;

            string tempDb = Path.GetTempFileName();
            File.Copy(cookiePath, tempDb, true);

            using (var conn = new SQLiteConnection($"Data Source={tempDb};"))
            {
                conn.Open();
                string query = "SELECT host, name, value FROM moz_cookies";
                using (var cmd = new SQLiteCommand(query, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Column 1 is name and column 0 is host, so a cookie named sid on
                        // example.org becomes "sid - example.org".
                        cookies.Add(new FileInfoData
                        {
                            Path = $"{reader.GetString(1)} - {reader.GetString(0)}",
                            TotalSize = 0
                        });
                    }
                }
            }


            return cookies;
        }

        /// <summary>
        /// Only subfolders of path named "Default" or starting with "Profile" are scanned. The
        /// Firefox profiles are added when browserName contains "Firefox".
        /// </summary>
        public static List<FileInfoData> GetAllBrowserCookies(string browserName, string path)
        {
            List<FileInfoData> result = new List<FileInfoData>();
            string localFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string roamingFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);


            // A missing path has no Chromium profiles; the Firefox lookup below still runs.
            foreach (var profile in Directory.Exists(path) ? Directory.GetDirectories(path) : [])
            {
                var folderName = Path.GetFileName(profile);
                // The match is ordinal and case-sensitive: "Default" and "Profile 1" pass, while
                // "default" or "profile 1" are skipped.
                if (folderName.Equals("Default") || folderName.StartsWith("Profile"))
                {
                    // IndexedDB sub path

                    string indexedDbPath = Path.Combine(profile, "IndexedDB");
                    string webstorageDbPath = Path.Combine(profile, "WebStorage");

                    if (Directory.Exists(indexedDbPath))
                    {
                        // The search recurses through all subfolders, and each file's length is
                        // read from disk at listing time.
                        foreach (var f in Directory.GetFiles(indexedDbPath, "*.*", SearchOption.AllDirectories))
                        {
                            result.Add(new FileInfoData { Path = f, TotalSize = new FileInfo(f).Length });
                        }
                    }
                    if (Directory.Exists(webstorageDbPath))
                    {
                        foreach (var f in Directory.GetFiles(webstorageDbPath, "*.*", SearchOption.AllDirectories))
                        {
                            result.Add(new FileInfoData { Path = f, TotalSize = new FileInfo(f).Length });
                        }
                    }
                    // Navigate to the network/cookies database itself

                    string cookieFile = profile + "\\Network\\Cookies";
                    // Local State sits in the user-data root given by path, so every profile
                    // checks the same file.
                    string localStateFile = Path.Combine(path, "Local State");
                    result.AddRange(ReadChromiumCookies(browserName, cookieFile, localStateFile));
                }
            }

            // Firefox keeps its cookies DB in the roaming profiles folder
            if (browserName.Contains("Firefox"))
            {
                // This lookup does not depend on path, so Firefox cookies are added even when path
                // does not exist.
                string firefoxProfilesPath = Path.Combine(roamingFolder, "Mozilla\\Firefox\\Profiles");
                if (Directory.Exists(firefoxProfilesPath))
                {
                    foreach (var profile in Directory.GetDirectories(firefoxProfilesPath))
                    {
                        string cookieFile = Path.Combine(profile, "cookies.sqlite");
                        // A fixed "Firefox" name is passed; a profile without cookies.sqlite
                        // contributes nothing because the reader returns an empty list.
                        result.AddRange(ReadFirefoxCookies("Firefox", cookieFile));
                    }
                }
            }


            return result;
        }

    }
}
