using System;
using System.IO;
using Microsoft.Win32;
using TORVOVO.Licensing;

namespace Licensing.Tests
{
    /// <summary>
    /// A folder with an add-in's license.lf as the installer ships it, and the registry aliases it
    /// names (removed on dispose).
    /// </summary>
    internal sealed class LicenseFixture : IDisposable
    {
        /// <summary>
        /// trialDays defaults to 30, the full length a paid licence reports before its trial
        /// starts.
        /// </summary>
        public LicenseFixture(string appId, LicensePaymentType paymentType, int trialDays = 30)
        {
            AppId = appId;
            Folder = Path.Combine(Path.GetTempPath(), "lic-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            LicensePath = Path.Combine(Folder, ApplicationLicenseFacade.LicenseFileName);

            // New alias names per fixture keep fixtures from sharing registry keys.
            File = new ApplicationLicenseFile
            {
                LicenseFileVersion = 1,
                LicensedEntryId = appId,
                PaymentType = paymentType,
                TrialPeriodInDays = trialDays,
                RegistryAlias1Name = Guid.NewGuid().ToString("B"),
                RegistryAlias2Name = Guid.NewGuid().ToString("B"),
                TriggerCodeSeed = 4711,
                TriggerCode = 123456789
            };
            File.Product.ProductID = 17;
            File.ProductOption.ProdOptionID = 3;
            // At first only the file is written. Aliases exist only after Write(aliasesToo: true).
            Write(aliasesToo: false);
        }

        public string AppId { get; }
        public string Folder { get; }
        public string LicensePath { get; }
        public ApplicationLicenseFile File { get; }

        public ApplicationLicenseFacade CreateFacade() =>
            new ApplicationLicenseFacade(AppId, LicensePath, new System.Collections.Generic.Dictionary<string, string>());

        /// <summary>Writes File to license.lf, and to both aliases when asked (a consistent earlier state).</summary>
        public string Write(bool aliasesToo)
        {
            string contents = null;
            // The same text goes to the file and, when asked, to both aliases.
            File.GetWritableLicenseFile(ref contents);
            System.IO.File.WriteAllText(LicensePath, contents);
            if (aliasesToo)
            {
                SetAlias(LicensingConstants.Alias1RootKeyName, File.RegistryAlias1Name, contents);
                SetAlias(LicensingConstants.Alias2RootKeyName, File.RegistryAlias2Name, contents);
            }
            return contents;
        }

        public ApplicationLicenseFile ReadBack()
        {
            var file = new ApplicationLicenseFile();
            file.LoadFile(LicensePath);
            return file;
        }

        private static void SetAlias(string root, string name, string contents)
        {
            // An alias is the value "Version" under HKCR\CLSID\root\name.
            using (var hkcr = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default))
            using (var key = hkcr.CreateSubKey($@"CLSID\{root}\{name}"))
                key.SetValue("Version", contents);
        }

        public void Dispose()
        {
            using (var hkcr = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default))
            {
                // false: alias keys that were never written are not an error.
                hkcr.DeleteSubKeyTree($@"CLSID\{LicensingConstants.Alias1RootKeyName}\{File.RegistryAlias1Name}", false);
                hkcr.DeleteSubKeyTree($@"CLSID\{LicensingConstants.Alias2RootKeyName}\{File.RegistryAlias2Name}", false);
            }
            // An IOException while deleting the folder is ignored, so cleanup never fails a test.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
