/*
 * Builds fake browser folders under a temporary root, with SQLite cookie tables and zero-filled
 * files, then calls CookieReader.GetAllBrowserCookies and compares the returned paths and sizes
 * with what was built. Each test gets its own root, which Dispose deletes. The Firefox test points
 * XDG_CONFIG_HOME at its root and restores the old value afterwards.
 */
using System.Data.SQLite;
using miraLor.Dashboard.Utility.Services;

namespace miraLor.Tests;

/// <summary>
/// CookieReader on browser folders built here. On Linux the code's backslash paths are single
/// file names: a profile's cookies are the file "Default\Network\Cookies" in User Data. The
/// roaming folder follows XDG_CONFIG_HOME.
/// </summary>
public class CookieReaderTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts with an empty folder of its
    /// own.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("miraLor-tests-").FullName;

    /// <summary>
    /// Deletes recursively, taking the databases and files each test wrote with it.
    /// </summary>
    public void Dispose() => Directory.Delete(_root, true);

    private static void CreateDatabase(string file, string createTable, string insert, params (string Host, string Name)[] rows)
    {
        using var conn = new SQLiteConnection($"Data Source={file};");
        conn.Open();
        using (var create = new SQLiteCommand(createTable, conn))
            create.ExecuteNonQuery();
        foreach (var (host, name) in rows)
        {
            using var cmd = new SQLiteCommand(insert, conn);
            cmd.Parameters.AddWithValue("@host", host);
            cmd.Parameters.AddWithValue("@name", name);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Zero-filled bytes make the file's length equal size, so the expected sizes are known
    /// exactly.
    /// </summary>
    private static string WriteFile(string folder, string name, int size)
    {
        Directory.CreateDirectory(folder);
        string file = Path.Combine(folder, name);
        File.WriteAllBytes(file, new byte[size]);
        return file;
    }

    /// <summary>
    /// A Chromium User Data folder with two profiles, one other folder and, when asked, Local State.
    /// </summary>
    private (string UserData, string[] StorageFiles) CreateChromiumUserData(bool withLocalState)
    {
        string userData = Path.Combine(_root, "User Data");
        // Only these three files, of 10, 20 and 30 bytes, should come back as storage rows.
        string[] storageFiles =
        [
            WriteFile(Path.Combine(userData, "Default", "IndexedDB", "site"), "000003.log", 10),
            WriteFile(Path.Combine(userData, "Default", "WebStorage"), "QuotaManager", 20),
            WriteFile(Path.Combine(userData, "Profile 1", "IndexedDB"), "data.ldb", 30),
        ];
        // These folders are not profiles, and the expected rows leave them out, so finding these
        // files fails the first test.
        WriteFile(Path.Combine(userData, "System Profile", "IndexedDB"), "ignored.ldb", 40);
        WriteFile(Path.Combine(userData, "Crashpad", "IndexedDB"), "ignored.ldb", 50);
        // Cookies are expected only when this file exists, as the second test checks.
        if (withLocalState)
            WriteFile(userData, "Local State", 2);

        const string create = "CREATE TABLE cookies (host_key TEXT, name TEXT)";
        const string insert = "INSERT INTO cookies (host_key, name) VALUES (@host, @name)";
        // Three cookies on two hosts, so one row per host gives two cookie rows for this profile.
        CreateDatabase(Path.Combine(userData, "Default\\Network\\Cookies"), create, insert,
            (".example.com", "a"), (".example.com", "b"), ("shop.example.org", "c"));
        CreateDatabase(Path.Combine(userData, "Profile 1\\Network\\Cookies"), create, insert,
            (".news.example", "d"));
        return (userData, storageFiles);
    }

    [Fact]
    public void Chromium_profiles_give_one_row_per_cookie_host_and_each_storage_file_with_its_size()
    {
        var (userData, storageFiles) = CreateChromiumUserData(withLocalState: true);

        var rows = CookieReader.GetAllBrowserCookies("Google Chrome", userData);

        // Three storage rows with their lengths plus three host rows of size 0: one per distinct
        // host over both profiles.
        var expected = storageFiles.Select(f => (f, new FileInfo(f).Length))
            .Append(("Cookie: .example.com", 0L))
            .Append(("Cookie: shop.example.org", 0L))
            .Append(("Cookie: .news.example", 0L));
        // Both sides are sorted by path, so the order in which the reader returns rows does not
        // matter.
        Assert.Equal(expected.OrderBy(r => r.Item1), rows.Select(r => (r.Path, r.TotalSize)).OrderBy(r => r.Item1));
    }

    [Fact]
    public void Chromium_cookies_are_not_read_without_Local_State()
    {
        var (userData, storageFiles) = CreateChromiumUserData(withLocalState: false);

        var rows = CookieReader.GetAllBrowserCookies("Google Chrome", userData);

        // Without Local State no cookie row appears, only the storage files.
        Assert.Equal(storageFiles.Order(), rows.Select(r => r.Path).Order());
    }

    [Fact]
    public void Firefox_profiles_give_a_name_and_host_row_per_cookie_though_the_User_Data_folder_is_missing()
    {
        // The roaming folder holds the profile, while the User Data path passed below is never
        // created.
        string roaming = Path.Combine(_root, "config");
        string profile = Path.Combine(roaming, "Mozilla\\Firefox\\Profiles", "abc.default-release");
        Directory.CreateDirectory(profile);
        CreateDatabase(Path.Combine(profile, "cookies.sqlite"),
            "CREATE TABLE moz_cookies (host TEXT, name TEXT, value TEXT)",
            "INSERT INTO moz_cookies (host, name, value) VALUES (@host, @name, 'v')",
            (".example.com", "session"), (".example.com", "theme"));
        // The old value is restored in finally so later tests see the environment as before.
        string? saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", roaming);
        try
        {
            var rows = CookieReader.GetAllBrowserCookies("Mozilla Firefox", Path.Combine(_root, "Mozilla\\Firefox\\User Data"));

            // Each cookie gives its own row as name, dash, host, so one host with two cookies
            // gives two rows.
            Assert.Equal(["session - .example.com", "theme - .example.com"], rows.Select(r => r.Path).Order());
            Assert.All(rows, r => Assert.Equal(0, r.TotalSize));
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
        }
    }
}
