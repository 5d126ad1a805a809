// Stand-in for DotRas, the wrapper of Windows' Remote Access Service (RAS). It keeps phone-book
// entries in memory for the life of the process and talks to no VPN server.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DotRas
{
    public enum RasPhoneBookType { User }

    public enum RasVpnStrategy { PptpOnly, L2tpOnly, Ikev2Only }

    public enum RasDeviceType { Vpn }

    public enum RasEncryptionType { None, MPPEAny }

    public enum RasPreSharedKey { Client }

    public class RasDevice
    {
        internal string Name { get; private set; }

        /// <summary>
        /// Windows names its VPN miniports "WAN Miniport (PPTP)" and so on; the name given is a
        /// part of that.
        /// </summary>
        public static RasDevice GetDeviceByName(string name, RasDeviceType deviceType)
        {
            // Always returns a device, whatever the name; the real GetDeviceByName looks the name
            // up among the installed RAS devices.
            return new RasDevice { Name = "WAN Miniport " + name };
        }
    }

    public class RasEntryOptions
    {
        public bool PreviewDomain { get; set; }
        public bool ShowDialingProgress { get; set; }
        public bool PromoteAlternates { get; set; }
        public bool DoNotNegotiateMultilink { get; set; }
        public bool UsePreSharedKey { get; set; }
    }

    public class RasEntry
    {
        internal string Name { get; private set; }
        internal string PhoneNumber { get; private set; }
        internal RasVpnStrategy VpnStrategy { get; private set; }
        internal RasDevice Device { get; private set; }
        public RasEntryOptions Options { get; } = new RasEntryOptions();
        public RasEncryptionType EncryptionType { get; set; }
        internal string PreSharedKey { get; private set; }
        internal RasPhoneBook Owner { get; set; }

        public static RasEntry CreateVpnEntry(string name, string serverAddress, RasVpnStrategy strategy, RasDevice device)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("The entry name is empty.", nameof(name));
            return new RasEntry { Name = name, PhoneNumber = serverAddress, VpnStrategy = strategy, Device = device };
        }

        public bool UpdateCredentials(RasPreSharedKey key, string value)
        {
            // Only keeps the key on the entry; the real method stores it in the Windows RAS
            // credentials.
            PreSharedKey = value;
            return true;
        }

        /// <summary>
        /// Entries are held by reference, so the changes are already in the phone book; an entry
        /// that is in none cannot be written.
        /// </summary>
        public bool Update()
        {
            if (Owner == null) throw new InvalidOperationException("The entry is not in a phone book.");
            // Writes nothing to disk; the real Update saves the entry into its phone-book file.
            return true;
        }
    }

    public class RasEntryCollection
    {
        private readonly RasPhoneBook _owner;
        internal RasEntryCollection(RasPhoneBook owner) { _owner = owner; }

        public void Add(RasEntry entry)
        {
            lock (RasPhoneBook.Books)
            {
                var list = _owner.List();
                if (list.Any(e => e.Name == entry.Name)) throw new ArgumentException("An entry with this name is already in the phone book.");
                entry.Owner = _owner;
                list.Add(entry);
            }
        }

        public bool Contains(string name)
        {
            lock (RasPhoneBook.Books) return _owner.List().Any(e => e.Name == name);
        }

        public bool Remove(string name)
        {
            lock (RasPhoneBook.Books) return _owner.List().RemoveAll(e => e.Name == name) > 0;
        }
    }

    public class RasPhoneBook : IDisposable
    {
        /// <summary>Entries per phone-book path, for the life of the process.</summary>
        internal static readonly Dictionary<string, List<RasEntry>> Books = new Dictionary<string, List<RasEntry>>();

        public RasPhoneBook()
        {
            Entries = new RasEntryCollection(this);
        }

        public string Path { get; private set; }
        public RasEntryCollection Entries { get; }

        public void Open(string phoneBookPath)
        {
            // Reads no file; the real Open loads the entries stored at that path.
            Path = phoneBookPath;
        }

        internal List<RasEntry> List()
        {
            if (Path == null) throw new InvalidOperationException("The phone book is not open.");
            if (!Books.TryGetValue(Path, out var list)) Books[Path] = list = new List<RasEntry>();
            return list;
        }

        internal static bool HasEntry(string phoneBookPath, string name)
        {
            lock (Books) return phoneBookPath != null && Books.TryGetValue(phoneBookPath, out var list) && list.Any(e => e.Name == name);
        }

        public static string GetPhoneBookPath(RasPhoneBookType phoneBookType)
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return System.IO.Path.Combine(folder, "Microsoft", "Network", "Connections", "Pbk", "rasphone.pbk");
        }

        public void Dispose()
        {
            Path = null;
        }
    }
}
