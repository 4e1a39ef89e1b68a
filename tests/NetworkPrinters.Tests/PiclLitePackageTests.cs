using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.PrinterServices;
using TORVOVO.NetworkPrinters.App;
using Xunit;

namespace NetworkPrinters.Tests
{
    /// <summary>
    /// The check UpdatePrinter makes before it sends a firmware package to a PICL Lite (M511) printer: the package's
    /// Upgrade.json, the MD5 of its three binaries, and a version not older than the printer's. The check is private and
    /// its class needs the running app (dispatcher, services) to be built, so it is reached by reflection on an
    /// instance made without its constructor, with the package path set as the update dialog sets it. UpdatePrinter's
    /// lambdas share one compiler-made class that also holds the splash screens' Func&lt;Window&gt;, so the check loads
    /// only where WPF is (not under Mono): there the tests are skipped.
    /// </summary>
    public class PiclLitePackageTests : IDisposable
    {
        private static readonly string[] Binaries = { "stm32wb5x_BLE_Stack_full_fw.bin", "BleHipBridge.bin", "Artemis.bin" };

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "NetworkPrinters.Tests", Guid.NewGuid().ToString("N"));

        public PiclLitePackageTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [SkippableFact]
        public void NewerPackageWithMatchingHashesCanBeInstalled()
        {
            SkipWithoutWpf();
            var package = MakePackage("2.1.0");

            Assert.True(CanUpgrade(package, "2.0.5"));
        }

        [SkippableFact]
        public void OlderPackageIsRefusedUnlessTheOneShotDowngradeFlagIsSet()
        {
            SkipWithoutWpf();
            var package = MakePackage("1.9.0");
            Assert.False(CanUpgrade(package, "2.0.5", "M511 desk"));

            // PrinterData.xml beside the program may allow one downgrade for a model: it is allowed once, then the
            // flag is written back as false.
            var printerData = Path.Combine(PrinterServicesWrapperInstallLocation(), "PrinterData.xml");
            var original = File.ReadAllText(printerData);
            try
            {
                File.WriteAllText(printerData, original.Replace("<PrinterTypes>",
                    "<PrinterTypes><PrinterType Name=\"M511\"><IsFirmwareDowngradeAllowed>true</IsFirmwareDowngradeAllowed></PrinterType>"));

                Assert.True(CanUpgrade(package, "2.0.5", "M511 desk"));
                Assert.False(CanUpgrade(package, "2.0.5", "M511 desk"));
            }
            finally
            {
                File.WriteAllText(printerData, original);
            }
        }

        [SkippableFact]
        public void PackageWithAWrongHashOrNoUpgradeJsonIsRejected()
        {
            SkipWithoutWpf();
            var tampered = MakePackage("2.1.0", corrupt: "BleHipBridge.bin");
            Assert.Contains("MD5", Assert.ThrowsAny<Exception>(() => CanUpgrade(tampered, "2.0.5")).Message);

            var noManifest = MakePackage("2.1.0", withManifest: false);
            Assert.Contains("Upgrade.json", Assert.ThrowsAny<Exception>(() => CanUpgrade(noManifest, "2.0.5")).Message);
        }

        private string MakePackage(string version, string corrupt = null, bool withManifest = true)
        {
            var path = Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".zip");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                var components = Binaries.Select(name =>
                {
                    var content = Encoding.ASCII.GetBytes("firmware part " + name);
                    using (var entry = zip.CreateEntry(name).Open())
                    {
                        entry.Write(content, 0, content.Length);
                    }
                    var md5 = name == corrupt ? Md5(new byte[] { 1 }) : Md5(content);
                    return $"{{\"Name\":\"{name}\",\"Version\":\"{version}\",\"MD5\":\"{md5}\",\"Location\":\"{name}\"}}";
                }).ToList();
                if (withManifest)
                {
                    using (var writer = new StreamWriter(zip.CreateEntry("Upgrade.json").Open()))
                    {
                        writer.Write("{\"Components\":[" + string.Join(",", components) + "]}");
                    }
                }
            }
            return path;
        }

        private static string Md5(byte[] content)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(content).Select(b => b.ToString("x2")));
            }
        }

        private static bool CanUpgrade(string packagePath, string printerFirmware, string printerName = "M511 test")
        {
            var updatePrinter = (UpdatePrinter)FormatterServices.GetUninitializedObject(typeof(UpdatePrinter));
            typeof(UpdatePrinter).GetProperty("UpdateFilePath", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(updatePrinter, packagePath);
            var check = typeof(UpdatePrinter).GetMethod("CanUpgradePiclLiteFirmware", BindingFlags.Instance | BindingFlags.NonPublic);
            try
            {
                return (bool)check.Invoke(updatePrinter, new object[] { new PiclLitePrinter(printerName, printerFirmware) });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        private static void SkipWithoutWpf()
        {
            bool wpf;
            try
            {
                Assembly.Load("PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                wpf = true;
            }
            catch (Exception)
            {
                wpf = false;
            }
            Skip.IfNot(wpf, "UpdatePrinter needs WPF (PresentationFramework), which Mono does not have");
        }

        private static string PrinterServicesWrapperInstallLocation()
        {
            return TORVOVO.Common.Components.PrinterServicesWrapper.GetInstallLocation();
        }

        /// <summary>An M511 as the check sees it: its name and the firmware version it reports.</summary>
        internal class PiclLitePrinter : IUpgradablePrinter
        {
            public PiclLitePrinter(string name, string firmwareVersion)
            {
                Name = name;
                FirmwareVersion = firmwareVersion;
                PrinterInfo = new PrinterInformation { Name = name };
            }

            public string Name { get; set; }
            public PrinterInformation PrinterInfo { get; set; }
            public IPrintMethodInteraction IPrintMethodInteraction { get; set; }
            public SyranexPrinterInformation SyranexPrinterInfo { get; set; }
            public bool IsBidirectional => true;
            public IBidirectionalInformation BidirectionalInfo => null;
            public IBidirectionalInformation BidirectionalInfoWithRetry => null;
            public string AppInvoking { get; set; }
            public string PrinterName { get; set; }
            public string Location { get; set; }
            public string SerialNumber { get; set; }
            public string LastError { get; set; }
            public string FirmwareVersion { get; }
            public string LabelLibraryVersion => null;
            public string FWUpgradeFileType { get; set; }
            public string YBUpgradeFileType { get; set; }
            public int PrinterDpi => 300;
            public void SendUpgradePackage(string upgradePackage, UpgradeTypeEnum upgradeTypeEnum, bool isBcsUsbPrinter) => throw new NotSupportedException();
            public bool IsOnlyAbleToUpdateLabelLibrary() => false;
            public bool IsOnlyAbleToUpdateFirmware() => false;
        }
    }
}
