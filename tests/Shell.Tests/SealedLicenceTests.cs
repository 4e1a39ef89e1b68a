using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using TORVOVO.Core.Application;
using TORVOVO.Core.Bundle;
using TORVOVO.Licensing;
using TORVOVO.Shell.Licensing;
using Xunit;

namespace Shell.Tests
{
    /// <summary>
    /// The shell's licence check of a paid app whose licence file or registry aliases were not written by the
    /// licensing code: the licensing SDK loads only what it sealed itself.
    /// </summary>
    public class SealedLicenceTests : IDisposable
    {
        private readonly ShellLocator _locator = new ShellLocator();
        private readonly string _root = Path.Combine(Path.GetTempPath(), "shell-sealed-" + Guid.NewGuid().ToString("N"));
        private readonly Dictionary<ApplicationInfo, IEnumerable<BundleInfo>> _apps;
        private readonly string _licensePath;
        private readonly ApplicationLicenseFile _installed = new ApplicationLicenseFile();

        public SealedLicenceTests()
        {
            // The file is written by the licensing code. Only the edits made in each test break
            // its seal.
            var app = LicensingTests.InstallApp(_root, "PaidApp", LicensePaymentType.Paid);
            _apps = new Dictionary<ApplicationInfo, IEnumerable<BundleInfo>> { { app, new BundleInfo[0] } };
            _licensePath = Path.Combine(app.PackageFolder, ApplicationLicenseFacade.LicenseFileName);
            // Loaded once to learn the alias names that SetAliases writes under.
            _installed.LoadFile(_licensePath);
        }

        public void Dispose()
        {
            // The registry keys outlive the temp folder, so they are removed first.
            // DeleteSubKeyTree with false does not throw when a key is absent.
            SetAliases(null);
            Directory.Delete(_root, true);
            _locator.Dispose();
        }

        private LicenseManager StartShell()
        {
            var manager = new LicenseManager(appId => new SoftwareUrls());
            manager.InitLicenses(_apps);
            return manager;
        }

        /// <summary>
        /// Null deletes both alias keys. Any other value is written as the Version of both. Writing
        /// needs rights to HKEY_CLASSES_ROOT.
        /// </summary>
        private void SetAliases(string contents)
        {
            using (var hkcr = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default))
            {
                foreach (var key in new[] { $@"CLSID\{LicensingConstants.Alias1RootKeyName}\{_installed.RegistryAlias1Name}", $@"CLSID\{LicensingConstants.Alias2RootKeyName}\{_installed.RegistryAlias2Name}" })
                {
                    if (contents == null)
                    {
                        hkcr.DeleteSubKeyTree(key, false);
                        continue;
                    }
                    using (var alias = hkcr.CreateSubKey(key))
                    {
                        alias.SetValue("Version", contents);
                    }
                }
            }
        }

        [Fact]
        public void PaidLicenceEditedToFreeIsRefused()
        {
            var manager = StartShell();
            // Unactivated and with no trial started, the app is refused before any edit.
            Assert.False(manager.CheckLicense("PaidApp", true).Item1);

            // Turns the sealed Paid entry into Free without resealing.
            File.WriteAllText(_licensePath, File.ReadAllText(_licensePath).Replace(">Paid<", ">Free<"));

            // With the licence loaded before the edit, then loaded anew.
            Assert.False(manager.CheckLicense("PaidApp", true).Item1);
            Assert.False(manager.CheckLicense("PaidApp", true).Item1);
        }

        [Fact]
        public void HandWrittenActivatedLicenceAndAliasesAreRefused()
        {
            // Built by hand with this machine's first system identifier, so only the sealing
            // differs from a real activation.
            var activated = "<License><LicenseID>1001</LicenseID><UserDefinedString1>Paid</UserDefinedString1><UserDefinedString2>PaidApp</UserDefinedString2>" +
                "<UserDefinedString3>" + _installed.RegistryAlias1Name + "</UserDefinedString3><UserDefinedString4>" + _installed.RegistryAlias2Name +
                "</UserDefinedString4><UserDefinedNumber1>1</UserDefinedNumber1><UserDefinedNumber4>" + (int)LicenseState.Activated +
                "</UserDefinedNumber4><AuthorizedIdentifiers><Identifier>" + LicenseFileBase.GetSystemIdentifiersV1()[0] + "</Identifier></AuthorizedIdentifiers></License>";

            // The installed licence file with the aliases of an activation.
            SetAliases(activated);
            // Aliases alone, with the sealed unactivated file still in place.
            Assert.False(StartShell().CheckLicense("PaidApp", true).Item1);

            // The licence file too.
            File.WriteAllText(_licensePath, activated);
            SetAliases(activated);
            Assert.False(StartShell().CheckLicense("PaidApp", true).Item1);
        }
    }
}
