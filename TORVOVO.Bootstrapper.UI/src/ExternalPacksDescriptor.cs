using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;

namespace TORVOVO.Bootstrapper.UI
{
    #region ExternalPacksDescriptor Class

    /// <summary>
    /// Class that describe the packages to embed in the bundle
    /// </summary>
    [XmlRoot("Packages")]    
    public class ExternalPacksDescriptor
    {
        /// <summary>
        /// The packages to embed
        /// </summary>
        [XmlElement("Package")]
        public List<ExternalPackDescriptor> Packages { get; set; }

        /// <summary>
        /// Load a package descriptor from a file
        /// </summary>
        /// <param name="filePath">The package descriptor file path</param>
        /// <returns>The package descriptor</returns>
        public static ExternalPacksDescriptor Load(string filePath)
        {
            // Create an instance of the XmlSerializer class;
            // specify the type of object to be deserialized.
            using (FileStream fs = File.OpenRead(filePath))
            using (XmlReader reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                // Loading throws on a missing file or on XML that does not match this shape;
                // ApplyExternalPacks catches and logs that.
                XmlSerializer serializer = new XmlSerializer(typeof(ExternalPacksDescriptor));

                // Use the Deserialize method to restore the object's state.
                return (ExternalPacksDescriptor)serializer.Deserialize(reader);
            }
        }
    }
    #endregion

    #region ExternalPackDescriptor Class

    /// <summary>
    /// Class that describe a MSI package to embed in the bundle
    /// </summary>
    public class ExternalPackDescriptor
    {
        /// <summary>
        /// The full path of the package
        /// </summary>
        [XmlAttribute]
        public string Source
        {
            get;
            set;
        }
    }
    #endregion

    #region ExternalPacksManager Class

    /// <summary>
    /// Manage the package embedding
    /// </summary>
    public static class ExternalPacksManager
    {
        #region Constants

        private const string PackFileName = "PackageSetup.xml";

        #endregion

        #region Public Methods

        /// <summary>
        /// Apply the package embedding. The embedded package will be placed in the Package cache. 
        /// Remarks : the packages description file must be named "PackageSetup.xml" and placed in the same folder as the bootstrapper
        /// </summary>
        /// <param name="environment">Environment</param>
        /// <param name="application">BundoleApplication</param>
        public static void ApplyExternalPacks(IEnvironmentManager environment, IBootstrapperApplicationProxy application)
        {
            // Any failure here, whether a missing source file, bad XML or a denied copy, is logged
            // and swallowed so setup carries on. Files already copied stay in the cache.
            try
            {
                // Get the infos
                string exeDirectory = Path.GetDirectoryName(application["WixBundleOriginalSource"]);
                // The setup file sits next to the original bundle executable
                // (WixBundleOriginalSource), not the engine's temporary copy. If the file is
                // absent, nothing is copied and nothing is logged.
                string packageFile = Path.Combine(exeDirectory, PackFileName);
                if (!File.Exists(packageFile))
                    return;

                // Ensure the package cache folder exists
                Directory.CreateDirectory(environment.PackagesCacheFolder);

                // Load the packages descriptions
                ExternalPacksDescriptor description = ExternalPacksDescriptor.Load(packageFile);

                // Copy the msi in the package cache and remove the readonly flag if set
                foreach (var package in description.Packages)
                {
                    // Compute the path
                    string sourcePath = Path.Combine(exeDirectory, package.Source);
                    // Only the file name is kept, so packages in different source subfolders that
                    // share a name overwrite each other in the cache; the last one listed wins.
                    string fileName = System.IO.Path.GetFileName(package.Source);
                    string destinationPath = Path.Combine(environment.PackagesCacheFolder, fileName);

                    // Copy the msi
                    File.Copy(sourcePath, destinationPath, true);

                    // Set the right attributes
                    File.SetAttributes(destinationPath, FileAttributes.Normal);
                }
            }
            catch (System.Exception ex)
            {
                // Logging the whole exception keeps the stack trace in the engine log.
                application.EngineLog(LogLevel.Error, $"Can not copy external packs: {ex}");
            }            
        }

        #endregion
    }
    #endregion

    #region EnvironmentManager Class

    /// <summary>
    /// Helper methods to determine information about the environment including registry keys and product version.
    /// </summary>
    public class EnvironmentManager : IEnvironmentManager
    {
        #region Constants

        /// <summary>
        /// The same COM class name is checked in both the 32-bit and the 64-bit registration.
        /// </summary>
        private const string AdeComClassName = "Microsoft.ACE.OLEDB.12.0";
        private const string SyranexWorkstationKey = @"SOFTWARE\Syranex Corp\Syranex Workstation\Setup";
        private const string InstallLanguageValueName = "InstallLanguage";
        private const string Link360DesktopKey = @"SOFTWARE\Syranex LINK360\LINK360 Desktop\Setup";
        private const string BonjourKey = @"SOFTWARE\Apple Inc.\Bonjour";
        private const string SyranexWorkstationUpgradeCode = "{8EB07A13-66DB-4189-B102-7D7E5D34B5E0}";
        private const string SyranexPrintUtilityUpgradeCode = "{E939FEA0-92A5-47C2-81A7-96E3A110FB71}";
        private const string EmbeddedPackagesCacheSubFolder = @"Syranex Corp\Syranex Workstation\CommonData\PackagesCache";

        #endregion

        #region Properties

        /// <summary>
        /// Program Files path for the current architecture
        /// </summary>
        public string ProgramFilesPath
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles); }
        }

        /// <summary>
        /// Program Files (x86) path for the current architecture
        /// </summary>
        public string ProgramFilesX86Path
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86); }
        }

        /// <summary>
        /// Gets the embedded packages cache folder path (Environment.SpecialFolder.CommonApplicationData + Syranex Workstation sub folder)
        /// </summary>
        public string PackagesCacheFolder
        {
            get
            {
                // Get the CommonApplicationData folder path
                string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

                // return the CommonApplicationData + Syranex Workstation sub folder path
                return Path.Combine(commonAppData, EmbeddedPackagesCacheSubFolder);
            }        
        }

        /// <summary>
        /// Gets a value indicating whether the current application was built for 64-bit mode.
        /// </summary>
        public bool Is64BitProcess
        {
            get { return Environment.Is64BitProcess; }
        }

        /// <summary>
        /// Gets a value indicating whether the current operating system is 64-bit.
        /// </summary>
        public bool Is64BitOperatingSystem
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        /// <summary>
        /// Gets a value indicating whether Link360 Desktop is installed (looked up in the 32-bit registry view).
        /// </summary>
        public bool IsLink360DesktopInstalled
        {
            // The 32-bit view is read whatever the bitness of this process, so the answer is the
            // same from a 32-bit or 64-bit bootstrapper.
            get { return AnyLocalMachineKeyExists(RegistryView.Registry32, new[] { Link360DesktopKey }); }
        }

        public bool Is32SyranexWorkstationInstalled
        {
            get { return AnyLocalMachineKeyExists(RegistryView.Registry32, new[] { SyranexWorkstationKey }); }
        }

        public bool Is64SyranexWorkstationInstalled
        {
            get { return AnyLocalMachineKeyExists(RegistryView.Registry64, new[] { SyranexWorkstationKey }); }
        }

        public bool IsBonjourInstalled
        {
            get { return AnyLocalMachineKeyExists(RegistryView.Registry64, new[] { BonjourKey }); }
        }

        #endregion

        #region Methods

        public bool IsAde32Installed()
        {
            return TORVOVO.Core.ComRegistrationServices.IsComClassRegisteredX86(AdeComClassName);
        }

        public bool IsAde64Installed()
        {
            return TORVOVO.Core.ComRegistrationServices.IsComClassRegisteredX64(AdeComClassName);
        }

        /// <summary>
        /// Returns if any of the keys exists in the local machine registry.
        /// </summary>
        /// <param name="registryView">The registry view.</param>
        /// <param name="keyNames">The registry keys</param>
        private bool AnyLocalMachineKeyExists(RegistryView registryView, IEnumerable<string> keyNames)
        {
            // The base key is not disposed here; only each subkey is.
            var rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);

            bool exists = false;
            // Every key is checked even after one is found; an empty list returns false.
            foreach(var keyName in keyNames)
            {
                using (var key = rootKey.OpenSubKey(keyName))
                {
                    if (key != null)
                    {
                        key.Close();
                        exists = true;
                    }
                }
            }

            return exists;
        }

        /// <summary>
        /// Returns the value for the first product installed with the given upgrade code.
        /// </summary>
        /// <param name="varName">Registry value name.</param>
        /// <param name="upgradeCode">MSI upgrade code.</param>
        private string GetMsiValue(string varName, string upgradeCode)
        {
            // Sized for a product code GUID in braces: 38 characters plus the terminator, 39 in
            // total. Index 0 asks for only the first related product, so any others are ignored.
            StringBuilder sb = new StringBuilder(39);
            if (MSI.MsiEnumRelatedProducts(upgradeCode, 0, 0, sb) == 0)
            {
                // If the value is longer than 512 characters, or the call fails, the return code
                // is not checked, so the text returned can be empty or cut short.
                int length = 512;
                StringBuilder buffer = new StringBuilder(length);

                MSI.MsiGetProductInfo(sb.ToString(), varName, buffer, ref length);
                return buffer.ToString();
            }

            return null;
        }

        /// <summary>
        /// Returns the installed version of the Syranex Workstation.
        /// </summary>
        public Version GetInstalledSyranexWorkstationVersion()
        {
            var syranexWorkstationVersionString = GetMsiValue("VersionString", SyranexWorkstationUpgradeCode);
            Version syranexWorkstationVersion;
            // TryParse fails on a null or empty string, so a product that is not installed gives
            // null here, not an exception.
            if (Version.TryParse(syranexWorkstationVersionString, out syranexWorkstationVersion))
                return syranexWorkstationVersion;

            return null;
        }

        /// <summary>
        /// Returns the installed version of the Syranex Print Utility.
        /// </summary>
        public Version GetInstalledSyranexPrintUtilityVersion()
        {
            var syranexPrintUtilityVersionString = GetMsiValue("VersionString", SyranexPrintUtilityUpgradeCode);
            Version syranexPrintUtilityVersion;
            if (Version.TryParse(syranexPrintUtilityVersionString, out syranexPrintUtilityVersion))
                return syranexPrintUtilityVersion;

            return null;
        }

        /// <summary>
        /// Returns the Syranex Workstation install location.
        /// </summary>
        public string SyranexWorkstationInstallPath()
        {
            return GetMsiValue("InstallLocation", SyranexWorkstationUpgradeCode);
        }

        /// <summary>
        /// Returns the install language of the Syranex Workstation.
        /// </summary>
        public string GetInstalledSyranexWorkstationLanguageName()
        {
            // The 64-bit view is read first; on a 32-bit system both views show the same hive, so
            // the loop stops on the first key it finds.
            var registryViews = new[] { RegistryView.Registry64, RegistryView.Registry32};
            foreach (var registryView in registryViews)
            {
                var rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);
                using (var key = rootKey.OpenSubKey(SyranexWorkstationKey))
                {
                    if (key != null)
                    {
                        // The cast throws when the value is missing (null) or is not a DWORD; a
                        // value that is not a valid culture id makes the CultureInfo constructor
                        // throw.
                        int installLanguageValue = (int)key.GetValue(InstallLanguageValueName);
                        return new System.Globalization.CultureInfo(installLanguageValue).Name;
                    }
                }
            }
            
            return null;
        }
        #endregion
    }
    #endregion
}
