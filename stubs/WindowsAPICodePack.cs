// Stand-in for the shell part of the Windows API Code Pack (Microsoft.WindowsAPICodePack.Shell),
// which no package registry here serves: only the members that miraLor calls. The recycle bin is
// read from the $I records that Windows keeps for each deleted item.
using System.Collections;
using System.Security.Principal;
using System.Text;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public static class KnownFolders
    {
        /// <summary>
        /// The current user's recycle bin on every ready fixed drive, read when it is enumerated.
        /// </summary>
        public static ShellObject RecycleBin => new ShellContainer("Recycle Bin", ReadRecycleBin);

        private static IEnumerable<ShellObject> ReadRecycleBin()
        {
            string sid = WindowsIdentity.GetCurrent().User!.Value;
            foreach (var drive in DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType == DriveType.Fixed))
            {
                string folder = Path.Combine(drive.RootDirectory.FullName, "$Recycle.Bin", sid);
                if (!Directory.Exists(folder)) continue;

                foreach (var record in Directory.GetFiles(folder, "$I*"))
                    yield return ReadRecord(record);
            }
        }

        /// <summary>
        /// A $I record holds its format version (8 bytes), the item's size (8) and the deletion
        /// time (8), then the original path in UTF-16: in version 1 a field of 260 characters, from
        /// version 2 on a 4-byte length followed by the path.
        /// </summary>
        private static ShellObject ReadRecord(string recordPath)
        {
            byte[] data = File.ReadAllBytes(recordPath);
            long version = BitConverter.ToInt64(data, 0);
            ulong size = BitConverter.ToUInt64(data, 8);
            int start = version >= 2 ? 28 : 24;
            string originalPath = Encoding.Unicode.GetString(data, start, data.Length - start).Split('\0')[0];
            return new ShellObject(Path.GetFileName(originalPath), size);
        }
    }

    public class ShellObject
    {
        internal ShellObject(string name, ulong? size)
        {
            Name = name;
            Properties = new ShellProperties(size);
        }

        public string Name { get; }
        public ShellProperties Properties { get; }
    }

    /// <summary>
    /// A shell folder whose items are read each time it is enumerated.
    /// </summary>
    public class ShellContainer : ShellObject, IEnumerable<ShellObject>
    {
        private readonly Func<IEnumerable<ShellObject>> _items;

        internal ShellContainer(string name, Func<IEnumerable<ShellObject>> items) : base(name, null)
        {
            _items = items;
        }

        public IEnumerator<ShellObject> GetEnumerator() => _items().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ShellProperties
    {
        internal ShellProperties(ulong? size) => System = new ShellSystemProperties(size);

        public ShellSystemProperties System { get; }
    }

    public class ShellSystemProperties
    {
        internal ShellSystemProperties(ulong? size) => Size = new ShellProperty<ulong?>(size);

        public ShellProperty<ulong?> Size { get; }
    }

    public class ShellProperty<T>
    {
        internal ShellProperty(T value) => Value = value;

        public T Value { get; }
    }
}
