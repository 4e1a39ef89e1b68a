// Stand-in for com.softwarekey.Client.Licensing.LicenseAlias and LicenseWindowsRegistryAlias: a
// second copy of the licence kept elsewhere (here a registry value), so that deleting or
// replacing the licence file is noticed.
using System;
using com.softwarekey.Client.Utils;
using Microsoft.Win32;

namespace com.softwarekey.Client.Licensing
{
    public abstract class LicenseAlias
    {
        protected LicenseAlias(string location)
        {
            Location = location;
        }

        public string Location { get; }

        /// <summary>The copy read by the last CheckAlias; null when there is none.</summary>
        public string Contents { get; protected set; }

        public DateTime LastUpdated { get; protected set; }

        public LicenseError LastError { get; protected set; } = LicenseError.None;

        /// <summary>Reads the copy into Contents; false when it could not be read.</summary>
        public abstract bool CheckAlias();

        public abstract bool WriteAlias(string contents);
    }

    public class LicenseWindowsRegistryAlias : LicenseAlias
    {
        private readonly RegistryHive _hive;
        private readonly string _valueName;

        public LicenseWindowsRegistryAlias(string location, AuthorEncryptionKey key, bool isEncrypted, RegistryHive hive, string valueName)
            : base(location)
        {
            _hive = hive;
            _valueName = valueName;
        }

        public override bool CheckAlias()
        {
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(_hive, RegistryView.Default))
                using (var key = baseKey.OpenSubKey(Location))
                {
                    Contents = key?.GetValue(_valueName) as string;
                }
                LastError = LicenseError.None;
                return true;
            }
            catch (Exception ex)
            {
                Contents = null;
                LastError = new LicenseError(LicenseErrorNumbers.AliasReadFailed, ex.Message);
                return false;
            }
        }

        public override bool WriteAlias(string contents)
        {
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(_hive, RegistryView.Default))
                using (var key = baseKey.CreateSubKey(Location))
                {
                    key.SetValue(_valueName, contents ?? string.Empty);
                }
                Contents = contents;
                LastUpdated = DateTime.UtcNow;
                LastError = LicenseError.None;
                return true;
            }
            catch (Exception ex)
            {
                LastError = new LicenseError(LicenseErrorNumbers.AliasWriteFailed, ex.Message);
                return false;
            }
        }
    }
}
