/*
 * Manages one product entry's license file and two encrypted registry copies of it, moving the
 * entry through free, non-activated, trial (demo) and activated states. The constructor loads and
 * checks the license file. For bundle containers whose product option is in the eligible set, it
 * also loads a shared flex file that sits beside the main file. Initialize then attaches the
 * registry aliases and, depending on the state, cross-checks them against the file, this machine's
 * system identifiers and the clock, calling MakeEntryAsNotAvailableToUse when a check fails.
 * Online activation, phone activation and container transfer all end in ActivateLicense, and every
 * state change is persisted through SaveLicense. The License object and the
 * _userEnteredFlexLicenseCreds flag are shared by these paths, so a credential check must run
 * before ActivateOnline can take the flex route.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using com.softwarekey.Client.Compatibility.ProtectionPLUS4;
using com.softwarekey.Client.Encryption;
using com.softwarekey.Client.Licensing;
using com.softwarekey.Client.WebService;
using com.softwarekey.Client.WebService.XmlActivationService;
using com.softwarekey.Client.WebService.XmlLicenseService;
using log4net;
using Microsoft.Win32;
using TORVOVO.Licensing.Properties;

namespace TORVOVO.Licensing
{
    /// <summary>
    /// Generic over the concrete license file type, so alias contents, activation results and
    /// scratch copies can all be parsed with new TEntryLicenseFile() and tested by the same rule
    /// lambdas.
    /// </summary>
    public abstract class EntryLicense<TEntryLicenseFile> where TEntryLicenseFile : EntryLicenseFile, new()
    {
        /// <summary>
        /// Clock tolerance. A LastUpdated stamp up to 12 hours ahead of UtcNow is still accepted.
        /// In demo mode, each alias stamp must also lie within 12 hours of the file's stamp, either
        /// way.
        /// </summary>
        private const int AllowedTimeDiffInHours = 12;

        /// <summary>
        /// Both service URIs are read once in the constructor, and every web-service call builds a
        /// fresh client pointed at one of them.
        /// </summary>
        private readonly string _activationServiceUri;
        private readonly string _licensingServiceUri;
        /// <summary>
        /// Set as a side effect of InfoCheckResultsAreValid and LicenseFileCheckResultsAreValid
        /// whenever the reported product option is the flex option. ActivateOnline requests the
        /// flex option only while this is true, so one of the check calls must come first.
        /// </summary>
        private bool _userEnteredFlexLicenseCreds;

        internal abstract bool IsEntryAvailableToUse();
        /// <summary>
        /// Decides which container type LoadLicenseFile accepts. A Bundle type is the only one for
        /// which LoadFlexLicense looks for a flex file.
        /// </summary>
        protected abstract LicenseContainerType GetDesiredContainerType();
        /// <summary>
        /// Called when alias, identifier or clock checks fail, and after the license has been moved
        /// out to a transfer container.
        /// </summary>
        protected abstract void MakeEntryAsNotAvailableToUse();

        public string LicensedEntryId { get; private set; }
        internal string LicenseFilePath { get; private set; }
        internal int LicenseId
        {
            get { return License.LicenseID; }
        }

        /// <summary>
        /// Replaced by a fresh object on every LoadLicenseFile, so a reference kept from before
        /// ReloadLicenseFile no longer reflects the file on disk.
        /// </summary>
        protected TEntryLicenseFile License { get; set; }
        /// <summary>
        /// Stays null unless the container type is Bundle and the product option is flex-eligible.
        /// If the load throws, the error is only logged and the object assigned before the load
        /// stays in place.
        /// </summary>
        private TEntryLicenseFile FlexLicense { get; set; }
        protected ILog Log { get; private set; }

        internal EntryLicense(string entryId, string licenseFilePath)
        {
            // The logger is keyed by the runtime subclass type, so log lines name the concrete
            // entry.
            Log = LogManager.GetLogger(GetType());

            // Later log lines repeat only the hexadecimal hash of this path, which lets lines
            // about the same file be matched up.
            Log.Info($"Create License from file: {licenseFilePath}[#{licenseFilePath.GetHashCode():X}]");

            LicensedEntryId = entryId;
            LicenseFilePath = licenseFilePath;

            _activationServiceUri = Settings.Default.Licensing_ActivationService;
            _licensingServiceUri = Settings.Default.Licensing_LicenseService;

            // The order matters. LoadFlexLicense reads License through IsIncludedInFlexSuite, so
            // the main file must be loaded first. While the main file is checked here, FlexLicense
            // is still null, so ShouldUseFlexLicense is false and the main file's entry ID must
            // match exactly. Load failures are rethrown, so construction fails on a missing or
            // unsupported file.
            LoadLicenseFile();
            LoadFlexLicense();

            Log.Info($"Create License from file ends: [#{LicenseFilePath.GetHashCode():X}]");
        }

        /// <summary>
        /// Free entries return before any alias is attached or anything is saved.
        /// </summary>
        public void Initialize(bool ignoreRegistryValidation = false)
        {
            if (License.PaymentType == LicensePaymentType.Free)
            {
                return;
            }

            try
            {
                // Each alias is a Version value under HKEY_CLASSES_ROOT\CLSID\<root
                // key>\<per-license name>, encrypted with the license's own key. Both names come
                // from the license file, so SetRegistryAliasKey1/2 change where the aliases are
                // read and written the next time this runs.
                var aliasRoot1 = new LicenseWindowsRegistryAlias($@"CLSID\{LicensingConstants.Alias1RootKeyName}\{License.RegistryAlias1Name}",
                    License.GetEncryptionKey(), true, RegistryHive.ClassesRoot, "Version");
                var aliasRoot2 = new LicenseWindowsRegistryAlias($@"CLSID\{LicensingConstants.Alias2RootKeyName}\{License.RegistryAlias2Name}",
                    License.GetEncryptionKey(), true, RegistryHive.ClassesRoot, "Version");

                // Aliases are attached to the current License object. ReloadLicenseFile builds a
                // new License before calling this method.
                License.AddAlias(aliasRoot1);
                License.AddAlias(aliasRoot2);

                // Any state other than these three skips the checks but is still saved below.
                switch (License.LicenseState)
                {
                    case LicenseState.NonActivated:
                        InitializeNonActivatedLicense(ignoreRegistryValidation);
                        break;
                    case LicenseState.DemoMode:
                        InitializeDemoLicense();
                        break;
                    case LicenseState.Activated:
                        InitializeActivatedLicense();
                        break;
                }

                // Writes the same contents to the license file and to both aliases, including any
                // state just restored or activated above.
                SaveLicense();
            }
            catch (Exception ex)
            {
                // Only the message is logged; the original exception is rethrown unchanged.
                Log.Error(ex.Message);
                throw;
            }
            
            Log.Debug($"License initialized.[#{LicenseFilePath.GetHashCode():X}]");
        }

        /// <summary>
        /// True when the main license's product option ID is in the fixed flex-eligible list,
        /// whether or not a flex file exists.
        /// </summary>
        public bool IsIncludedInFlexSuite
        {
            get
            {
                return LicensingConstants.FlexEligibleProductOptions.Contains(License.ProductOption.ProdOptionID);
            }
        }

        /// <summary>
        /// An assigned flex object whose product option ID is 0 counts as not loaded.
        /// </summary>
        public bool IsFlexLicenseLoaded
        {
            get
            {
                return FlexLicense != null && FlexLicense.ProductOption.ProdOptionID != 0;
            }
        }

        /// <summary>
        /// Gates every flex path: the entry-ID exception in LoadLicenseFile, the wider product
        /// option match in the two check methods, and the second trigger code in ActivateByPhone.
        /// </summary>
        public bool ShouldUseFlexLicense
        {
            get { return IsIncludedInFlexSuite && IsFlexLicenseLoaded; }
        }

        /// <summary>
        /// Runs when the file says NonActivated. The registry aliases may still hold a trial or an
        /// activation, and this method copies that state into the file once the aliases pass
        /// validation.
        /// </summary>
        private void InitializeNonActivatedLicense(bool ignoreRegistryValidation = false)
        {
            // A transfer token is created up front, so the file carries one even if the entry is
            // never activated. CreateTransferContainer copies this token into the container.
            EnsureTransferActivationTokenExists();

            int readAliasCount, remainingAliasCountToCheck;
            License.CheckAliases(out readAliasCount, out remainingAliasCountToCheck);

            // With ignoreRegistryValidation, the aliases are read but nothing in them is applied.
            // Initialize still saves afterwards, which writes the file's NonActivated contents
            // over both aliases.
            if (ignoreRegistryValidation)
            {
                return;
            }

            // When the alias check reports two read and none remaining, and this is a 32-bit
            // process on a 64-bit OS, the 64-bit registry view is consulted instead.
            if (readAliasCount == 2 && remainingAliasCountToCheck == 0 && !Environment.Is64BitProcess && Environment.Is64BitOperatingSystem)
            {
                AttemptRestoreLicenseFrom32BitTo64Bit();
            }
            else
            {
                // If no alias has contents, there is nothing to restore and the file keeps its
                // NonActivated state.
                if (License.Aliases.Count(la => la.Contents != null) == 0)
                {
                    return;
                }
                    
                // When the number of aliases read differs from the number attached, the entry is
                // made unavailable rather than restored from a partial set.
                if (readAliasCount != License.Aliases.Count)
                {
                    MakeEntryAsNotAvailableToUse();
                    return;
                }
  
                // Only the first alias is parsed to pick the state to restore. ValidateAliases
                // then checks every alias against the matching rule list.
                var firstAlias = License.Aliases.First();
                var aliasFile = new TEntryLicenseFile();
                if (aliasFile.Load(firstAlias.Contents))
                {
                    if (aliasFile.LicenseState == LicenseState.DemoMode)
                    {
                        // Demo rules: same entry ID, demo state, authorized identifiers that match
                        // this machine, and a stamp in the past or under 12 hours ahead. Example:
                        // a LastUpdated 3 hours ahead of UtcNow gives 3 < 12 and passes, while 15
                        // hours ahead fails.
                        var validationList = new List<Func<TEntryLicenseFile, bool>>
                                             {
                                                 lic => string.Equals(lic.LicensedEntryId, License.LicensedEntryId, StringComparison.InvariantCulture),
                                                 lic => lic.LicenseState == LicenseState.DemoMode,
                                                 lic => ValidateSystemIdentifiers(lic),
                                                 lic =>
                                                 DateTime.UtcNow > lic.LastUpdated || (lic.LastUpdated - DateTime.UtcNow).TotalHours < AllowedTimeDiffInHours
                                             };
                        if (!ValidateAliases(License, validationList))
                        {
                            MakeEntryAsNotAvailableToUse();
                            return;
                        }

                        // The trial window is copied from the alias, and the state is now
                        // DemoMode. StartTrialPeriod therefore returns early afterwards instead of
                        // resetting the dates.
                        License.LicenseState = LicenseState.DemoMode;
                        License.LicenseID = aliasFile.LicenseID;
                        License.EffectiveStartDate = aliasFile.EffectiveStartDate;
                        License.EffectiveEndDate = aliasFile.EffectiveEndDate;
                    }
                    else if (aliasFile.LicenseState == LicenseState.Activated)
                    {
                        // The activated rules drop the clock test and compare only entry ID, state
                        // and system identifiers.
                        var activationValidationList = new List<Func<TEntryLicenseFile, bool>>
                                                       {
                                                           lic =>
                                                           string.Equals(lic.LicensedEntryId,
                                                               License.LicensedEntryId, StringComparison.InvariantCulture),
                                                           lic => lic.LicenseState == LicenseState.Activated,
                                                           lic => ValidateSystemIdentifiers(lic)
                                                       };
                        if (!ValidateAliases(License, activationValidationList))
                        {
                            MakeEntryAsNotAvailableToUse();
                            return;
                        }

                        License.LicenseID = aliasFile.LicenseID;
                        // ActivateLicense regenerates the transfer token and saves, so the token
                        // created at the top of this method is replaced.
                        ActivateLicense();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the first alias's location through the 64-bit registry view, so a 32-bit process
        /// can pick up a trial or activation stored there. It then applies the same rule lists and
        /// copying as InitializeNonActivatedLicense.
        /// </summary>
        private void AttemptRestoreLicenseFrom32BitTo64Bit()
        {
            var firstAlias = License.Aliases.First();
            var oldVersion = ReadRegistryWith64BitView(firstAlias);

            // A missing 64-bit value, or one that fails to parse, leaves the license NonActivated
            // without making the entry unavailable.
            if (oldVersion == null)
            {
                return;
            }

            var aliasFile = new TEntryLicenseFile();
            if (!aliasFile.Load(oldVersion))
            {
                return;
            }

            if (aliasFile.LicenseState == LicenseState.DemoMode)
            {
                var validationList = new List<Func<TEntryLicenseFile, bool>>
                                     {
                                         lic => string.Equals(lic.LicensedEntryId, License.LicensedEntryId, StringComparison.InvariantCulture),
                                         lic => lic.LicenseState == LicenseState.DemoMode,
                                         lic => ValidateSystemIdentifiers(lic),
                                         lic => DateTime.UtcNow > lic.LastUpdated || (lic.LastUpdated - DateTime.UtcNow).TotalHours < AllowedTimeDiffInHours
                                     };
                // ValidateAliases also falls back to the 64-bit view for any alias whose own
                // contents are empty.
                if (!ValidateAliases(License, validationList))
                {
                    MakeEntryAsNotAvailableToUse();
                    return;
                }

                License.LicenseState = LicenseState.DemoMode;
                License.EffectiveStartDate = aliasFile.EffectiveStartDate;
                License.EffectiveEndDate = aliasFile.EffectiveEndDate;
                License.LicenseID = aliasFile.LicenseID;
            }
            else if (aliasFile.LicenseState == LicenseState.Activated)
            {
                var activationValidationList = new List<Func<TEntryLicenseFile, bool>>
                                               {
                                                   lic =>
                                                   string.Equals(lic.LicensedEntryId, License.LicensedEntryId,
                                                       StringComparison.InvariantCulture),
                                                   lic => lic.LicenseState == LicenseState.Activated,
                                                   lic => ValidateSystemIdentifiers(lic)
                                               };
                if (!ValidateAliases(License, activationValidationList))
                {
                    MakeEntryAsNotAvailableToUse();
                    return;
                }
                Log.Debug("Activating " + aliasFile.UserDefinedString2 + " in 32 bit mode that was already activated in 64 bit mode" +
                              $" [#{LicenseFilePath.GetHashCode():X}]");
                License.LicenseID = aliasFile.LicenseID;
                ActivateLicense();
            }
        }

        /// <summary>
        /// Runs for a file already in demo mode. First the file's own identifiers and clock stamp
        /// are checked. Then every alias must agree with the file on entry ID, state, identifiers,
        /// both effective dates, and a LastUpdated within 12 hours either way.
        /// </summary>
        private void InitializeDemoLicense()
        {
            EnsureTransferActivationTokenExists();
            var licenseIsValid = ValidateSystemIdentifiers(License);

            // A stamp in the past passes. So does one less than 12 hours ahead of UtcNow, while a
            // stamp 12 or more hours ahead fails.
            licenseIsValid = licenseIsValid && (DateTime.UtcNow > License.LastUpdated || (License.LastUpdated - DateTime.UtcNow).TotalHours < AllowedTimeDiffInHours);
            
            var firstAlias = License.Aliases.First();
            var aliasFile = new TEntryLicenseFile();
            // A null first alias is tolerated at this point, but contents that fail to parse make
            // the license invalid.
            if (firstAlias.Contents != null && !aliasFile.Load(firstAlias.Contents))
            {
                licenseIsValid = false;
            }

            if (!licenseIsValid)
            {
                Log.Warn($"Demo license invalid : [#{LicenseFilePath.GetHashCode():X}]" + Environment.NewLine +
                         $"DateTime.UtcNow  - {DateTime.UtcNow}" + Environment.NewLine +
                         $"License.LastUpdated - {License.LastUpdated}");
            }

            // The && short-circuits, so ValidateAliases runs only if the earlier checks passed.
            // Example: an alias LastUpdated 13 hours before the file's gives |−13| = 13, which is
            // not under 12, so the check fails.
            licenseIsValid = licenseIsValid && ValidateAliases(License,
                                                               new List<Func<TEntryLicenseFile, bool>>
                                                               {
                                                                   lic =>
                                                                   string.Equals(lic.LicensedEntryId,
                                                                       License.LicensedEntryId, StringComparison.InvariantCulture),
                                                                   lic => lic.LicenseState == License.LicenseState,
                                                                   lic => ValidateSystemIdentifiers(lic),
                                                                   lic =>
                                                                   lic.EffectiveStartDate == License.EffectiveStartDate,
                                                                   lic =>
                                                                   lic.EffectiveEndDate == License.EffectiveEndDate,
                                                                   lic =>
                                                                   Math.Abs((lic.LastUpdated - License.LastUpdated).TotalHours) <
                                                                   AllowedTimeDiffInHours
                                                               });
            if (!licenseIsValid)
            {
                MakeEntryAsNotAvailableToUse();
            }

            License.LicenseID = aliasFile.LicenseID;
        }

        /// <summary>
        /// For an activated file, the file's identifiers must match this machine before the aliases
        /// are examined. Aliases are not compared on dates or clock here.
        /// </summary>
        private void InitializeActivatedLicense()
        {
            var licenseIsValid = ValidateSystemIdentifiers(License)
                                     ? ValidateAliases(License,
                                                       new List<Func<TEntryLicenseFile, bool>>
                                                       {
                                                           lic =>
                                                           string.Equals(lic.LicensedEntryId, License.LicensedEntryId,
                                                               StringComparison.InvariantCulture),
                                                           lic => lic.LicenseState == License.LicenseState,
                                                           lic => ValidateSystemIdentifiers(lic)
                                                       })
                                     : false;
            
            if (!licenseIsValid)
            {
                Log.Warn($"Activated license is invalid. [#{LicenseFilePath.GetHashCode():X}]");
            }

            // -1 is the value SetPaidAppAsHidden writes. For such an entry, a failed check is only
            // logged and the entry is left available.
            if (!licenseIsValid && License.TrialPeriodInDays > -1)
            {
                string text = $"[#{LicenseFilePath.GetHashCode():X}]";
                Log.Warn("Activating License in: " + License.RegistryAlias1Name + " and " + Environment.NewLine + License.RegistryAlias2Name + text);
                MakeEntryAsNotAvailableToUse();
            }
        }

        /// <summary>
        /// For a 32-bit process, the CLSID part of HKEY_CLASSES_ROOT resolves through the 32-bit
        /// registry view. Opening HKLM\SOFTWARE\Classes with RegistryView.Registry64 reaches the
        /// 64-bit copy instead. Returns null when the key or its Version value is absent.
        /// </summary>
        private string ReadRegistryWith64BitView(LicenseAlias alias)
        {
            var origSubKey = "SOFTWARE\\Classes\\" + alias.Location;
            var origKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            var subKey = origKey?.OpenSubKey(origSubKey);

            if (subKey == null)
            {
                return null;
            }

            var value = subKey.GetValue("Version");
            return value?.ToString();
        }

        /// <summary>
        /// Every alias must load and pass every rule; a null rule list requires only that each
        /// alias loads. An empty alias fails, except in a 32-bit process on a 64-bit OS where a
        /// 64-bit value exists. In that case that value alone decides the result and the method
        /// returns at once, so later aliases are not examined.
        /// </summary>
        private bool ValidateAliases(TEntryLicenseFile licenseFile, List<Func<TEntryLicenseFile, bool>> aliasLicenseValidations)
        {
            foreach (var alias in licenseFile.Aliases)
            {
                // Refreshes the alias's Contents from the registry before they are inspected.
                alias.CheckAlias();

                if (string.IsNullOrWhiteSpace(alias.Contents))
                {
                    if (!Environment.Is64BitProcess && Environment.Is64BitOperatingSystem)
                    {
                        var version = ReadRegistryWith64BitView(alias);

                        if (version != null)
                        {
                            var createdAliasFile = new TEntryLicenseFile();
                            if (!createdAliasFile.Load(version))
                            {
                                return false;
                            }

                            if (aliasLicenseValidations != null && !aliasLicenseValidations.All(licValidation => licValidation.Invoke(createdAliasFile)))
                            {
                                Log.Debug("Aliases do not match targeted license! RegistryKey was found" +
                                          " Activation Status: " + licenseFile.UserDefinedString1 +
                                          " Application: " + licenseFile.UserDefinedString2);
                                return false;
                            }

                            return true;
                        }
                    }

                    // The logged strings come from the license being validated, not from the
                    // alias.
                    Log.Debug("Alias content is empty! Activation Status: " + licenseFile.UserDefinedString1 +
                              " Application: " + licenseFile.UserDefinedString2);
                    return false;
                }

                var aliasFile = new TEntryLicenseFile();
                if (!aliasFile.Load(alias.Contents))
                {
                    Log.WarnFormat($"Load aliasFile failed. [#{LicenseFilePath.GetHashCode():X}]");
                    return false;
                }

                // All stops at the first rule that returns false, so later rules, such as the
                // identifier check, do not run for that alias.
                if (aliasLicenseValidations != null && !aliasLicenseValidations.All(licValidation => licValidation.Invoke(aliasFile)))
                {
                    Log.Warn($"Aliases do not match targeted license! [#{LicenseFilePath.GetHashCode():X}]");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares the license's authorized identifiers with this machine's current identifiers.
        /// On a mismatch it retries with the V1 identifier set, so a license bound with either set
        /// passes. Both failures are logged, but only a second failure returns false.
        /// </summary>
        private bool ValidateSystemIdentifiers(TEntryLicenseFile licenseFile)
        {
            string errorString;
            var result = ValidateSystemIdentifiers(licenseFile.AuthorizedIdentifiers, LicenseFileBase.GetSystemIdentifiers(), out errorString);

            if (!result)
            {
                Log.Warn($"SystemIdentifierValidation is not valid for current binding. " + errorString + $"[#{LicenseFilePath.GetHashCode():X}]");
                result = ValidateSystemIdentifiers(licenseFile.AuthorizedIdentifiers, LicenseFileBase.GetSystemIdentifiersV1(), out errorString);
                if (!result)
                {
                    Log.Warn($"SystemIdentifierValidation is not valid. " + errorString + $"[#{LicenseFilePath.GetHashCode():X}]");
                }
            }

            return result;
        }

        /// <summary>
        /// errorString is empty on success and holds the validator's last error otherwise.
        /// LoadLicenseFromContainer also calls this, passing decoded target identifiers in place of
        /// a license's list.
        /// </summary>
        private bool ValidateSystemIdentifiers(List<SystemIdentifier> authorizedIdentifiers, List<SystemIdentifier> currentIdentifiers, out string errorString)
        {
            var validation = new SystemIdentifierValidation(authorizedIdentifiers, currentIdentifiers, -1);
            var result = validation.Validate();
            errorString = result ? string.Empty : validation.LastError.ErrorString;
            return result;
        }

        public bool IsFreeEntry()
        {
            return License.PaymentType == LicensePaymentType.Free;
        }

        public bool IsNonStarted()
        {
            return License.LicenseState == LicenseState.NonActivated;
        }

        /// <summary>
        /// Only paid licenses have an activation state here. Other payment types throw
        /// NotSupportedException instead of returning false.
        /// </summary>
        public bool IsActivated()
        {
            if (License.PaymentType != LicensePaymentType.Paid)
            {
                throw new NotSupportedException($"Method can not be called for this payment type: {License.PaymentType}");
            }
            return License.LicenseState == LicenseState.Activated;
        }

        /// <summary>
        /// Builds a new License from disk and reruns Initialize with registry validation on, which
        /// reattaches the aliases and saves. FlexLicense is not reloaded, so the flex entry-ID
        /// exception can now apply to the main file.
        /// </summary>
        internal void ReloadLicenseFile()
        {
            LoadLicenseFile();
            Initialize(false);
        }
        
        /// <summary>
        /// Only for Bundle containers with a flex-eligible product option. The flex file is
        /// expected in the same directory as the main license file, under a fixed name.
        /// </summary>
        private void LoadFlexLicense()
        {
            try
            {
                if (GetDesiredContainerType() == LicenseContainerType.Bundle && IsIncludedInFlexSuite)
                {
                    var flexFile = Path.Combine(Path.GetDirectoryName(LicenseFilePath), LicensingConstants.FlexLicenseFileName);

                    // FlexLicense is assigned before the load. This way, when LoadLicenseFile
                    // reaches its entry-ID check, ShouldUseFlexLicense can see the file being
                    // loaded and accept its flex product name.
                    LoadLicenseFile(flexFile, (FlexLicense = new TEntryLicenseFile()));
                }
            }
            catch (Exception ex)
            {
                // Flex errors never stop construction; the entry simply carries on without a
                // usable flex license.
                Log.Error("An error occurred when attempting to load the Flex license for the " + LicensedEntryId + " suite.", ex);
            }
        }

        /// <summary>
        /// License is always replaced with a fresh object first, so nothing from a previous load
        /// survives.
        /// </summary>
        private void LoadLicenseFile()
        {
            License = new TEntryLicenseFile();
            LoadLicenseFile(LicenseFilePath, License);
        }

        /// <summary>
        /// Each rejection is thrown as a plain Exception, logged by its message and rethrown, so
        /// callers see the specific reason.
        /// </summary>
        private void LoadLicenseFile(string specifiedFilePath, TEntryLicenseFile entryLicenseFile)
        {
            try
            {
                if (!File.Exists(specifiedFilePath))
                {
                    throw new Exception($"License file '{specifiedFilePath}' not found ");
                }
                
                if (entryLicenseFile == null || !(entryLicenseFile.LoadFile(specifiedFilePath)))
                {
                    throw new Exception($"Unable to load license file '{specifiedFilePath}'. Error: '{entryLicenseFile?.LastError.ErrorString}'");
                }
                
                if (entryLicenseFile.ContainerType != GetDesiredContainerType())
                {
                    throw new Exception($"Unsupported license file container type '{entryLicenseFile.ContainerType}");
                }

                // Only Free and Paid are accepted. The trial and activation methods below throw
                // NotSupportedException for anything other than Paid.
                if (entryLicenseFile.PaymentType != LicensePaymentType.Free && entryLicenseFile.PaymentType != LicensePaymentType.Paid)
                {
                    throw new Exception($"Unsupported license file payment type '{entryLicenseFile.PaymentType}");
                }

                if (entryLicenseFile.LicenseFileVersion != 1)
                {
                    throw new Exception($"Unsupported license file version '{entryLicenseFile.LicenseFileVersion}");
                }
                
                // Entry IDs are compared ordinally here, while the alias rules compare them with
                // InvariantCulture.
                if (!string.Equals(entryLicenseFile.LicensedEntryId, LicensedEntryId, StringComparison.Ordinal))
                {
                    if (!(entryLicenseFile.LicensedEntryId == LicensingConstants.FlexLicenseProductName && ShouldUseFlexLicense))
                    {
                        throw new Exception($"License file doesn't match to specified licensed entry. License file belongs to '{LicensedEntryId}'");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// A trial exists only when TrialPeriodInDays is positive. A value of 0 means no trial, and
        /// -1 is the value written for hidden apps.
        /// </summary>
        private bool IsTrialSupported()
        {
            if (License.PaymentType != LicensePaymentType.Paid)
            {
                throw new NotSupportedException($"Method can not be called for this payment type: {License.PaymentType}");
            }

            return License.TrialPeriodInDays > 0;
        }

        /// <summary>
        /// Demo mode is the only sign that a trial has started; no separate flag is kept.
        /// </summary>
        protected bool IsTrialStarted()
        {
            if (License.PaymentType != LicensePaymentType.Paid)
            {
                throw new NotSupportedException($"Method can not be called for this payment type: {License.PaymentType}");
            }

            return License.LicenseState == LicenseState.DemoMode;
        }

        /// <summary>
        /// Example: a hidden app with -1 counts as expired, while a not-started 30-day trial does
        /// not. Non-paid licenses throw through GetTrialPeriodDaysLeft.
        /// </summary>
        internal bool IsTrialExpired()
        {
            return GetTrialPeriodDaysLeft() <= 0;
        }

        /// <summary>
        /// The checks run in order: payment type, trial support, then already-started. A second
        /// call on a running trial therefore returns without moving its dates.
        /// </summary>
        internal void StartTrialPeriod()
        {
            if (License.PaymentType != LicensePaymentType.Paid)
            {
                throw new NotSupportedException($"Method can not be called for this payment type: {License.PaymentType}");
            }

            if (!IsTrialSupported())
            {
                throw new NotSupportedException("Trial period is not supported for current product");
            }

            if (IsTrialStarted())
            {
                return;
            }

            License.LicenseState = LicenseState.DemoMode;
            // Example: a 30-day trial started today gets an end date 30 days ahead.
            // GetTrialPeriodDaysLeft then returns 30 today and 0 from the end date onward. These
            // dates use local DateTime.Today, while the clock checks use UtcNow.
            License.EffectiveStartDate = DateTime.Today;
            License.EffectiveEndDate = License.EffectiveStartDate.AddDays(License.TrialPeriodInDays);
            Log.Debug("License set to demo mode.");
            SaveLicense();
        }

        internal void SetPaidAppAsHidden()
        {
            if (License.PaymentType != LicensePaymentType.Paid)
            {
                throw new NotSupportedException($"Method can not be called for this payment type: {License.PaymentType}");
            }

            // -1 makes IsTrialSupported false and makes GetTrialPeriodDaysLeft return -1. It also
            // stops InitializeActivatedLicense from disabling the entry after a failed check.
            License.TrialPeriodInDays = -1;
            SaveLicense();
        }

        internal void SetGrandfatherCutoffDate(DateTime date)
        {
            License.GrandfatherCutoffDate = date;
            SaveLicense();
        }

        internal void SetRegistryAliasKey1(Guid guid)
        {
            // The "B" format writes the GUID in braces with hyphens. Initialize builds the
            // registry path from this name on its next run.
            License.RegistryAlias1Name = guid.ToString("B");
            SaveLicense();
        }

        internal void SetRegistryAliasKey2(Guid guid)
        {
            License.RegistryAlias2Name = guid.ToString("B");
            SaveLicense();
        }

        internal DateTime GetGrandfatherCutoffDate()
        {
            return License.GrandfatherCutoffDate;
        }

        internal void SetIsGrandfathered(bool value)
        {
            // Stored as 1 or 0. TransferLicenseToContainer resets it to 0 when the license leaves
            // this machine.
            if (value)
            { 
                License.IsGrandfathered = 1;
            }
            else
            {
                License.IsGrandfathered = 0;
            }
            SaveLicense();
        }

        /// <summary>
        /// Product and option IDs are taken straight from the service without being compared to the
        /// local license. Each setter saves, so the file is written twice. A failed call changes
        /// nothing and is not reported.
        /// </summary>
        internal void SetProductInformation(int licenseId, string password)
        {
            var validator = GetOnlineLicenseInformation(licenseId, password);
            if (validator == null)
            {
                return;
            }

            SetProductID(validator.ProductID);
            SetProductOptionID(validator.ProdOptionID);
        }

        internal void SetProductID(int id)
        {
            License.Product.ProductID = id;
            SaveLicense();
        }

        internal void SetProductOptionID(int id)
        {
            License.ProductOption.ProdOptionID = id;
            SaveLicense();
        }

        internal void SetAsPaidApp()
        {
            License.PaymentType = LicensePaymentType.Paid;
            SaveLicense();
        }

        internal void SetAsNonActivated()
        {
            License.LicenseState = LicenseState.NonActivated;
            SaveLicense();
        }

        internal int GetTrialPeriodDaysLeft()
        {
            if (License.PaymentType != LicensePaymentType.Paid)
            {
                throw new NotSupportedException($"Method can not be called for this payment type: {License.PaymentType}");
            }

            //If user hasn't started trial - ignoring effective dates
            if (!IsTrialStarted())
            {
                // Before the trial starts, the configured length is returned as is, including 0 or
                // -1.
                return License.TrialPeriodInDays;
            }

            // Whole days from today to the end date, floored at 0 once today is past it.
            var diff = DateTime.Today > License.EffectiveEndDate ? 0 : (License.EffectiveEndDate - DateTime.Today).Days;

            // A negative trial length overrides the date calculation, so a hidden app reports -1
            // even while in demo mode.
            if (License.TrialPeriodInDays < 0)
            {
                diff = License.TrialPeriodInDays;
            }

            return diff;
        }

        /// <summary>
        /// Exceptions thrown by the call are logged and turned into false. The connection check
        /// runs outside that try, so the listed connection error codes still surface as
        /// LicensingException.
        /// </summary>
        internal bool ValidateLicenseRegistration(int licenseId, string password)
        {
            var licensingService = new XmlLicenseService { Url = _licensingServiceUri };

            var checker = new InfoCheck(licensingService)
            {
                LicenseID = licenseId,
                Password = password,
            };

            bool callResult;
            try
            {
                callResult = checker.CallWebService();
            }
            catch (Exception ex)
            {
                Log.Error("License validation failed", ex);
                return false;
            }

            if (!callResult)
            {
                CheckIfErrorIsWebServiceConnectionError(checker.LastError);
                Log.Error($"ValidateLicenseRegistration CallWebService failed non-connection related: {checker.LastError.ErrorString}, AppId={License.LicensedEntryId}");
                return false;
            }
            
            // Also records whether the flex product option was reported, which ActivateOnline
            // relies on later.
            if (!InfoCheckResultsAreValid(checker))
            {
                Log.Error($"ValidateLicenseRegistration failed. Checker.ProductID={checker.ProductID}, License.ProductID={License.Product.ProductID}, Checker.ProdOptionID={checker.ProdOptionID}, License.ProdOptionID={License.ProductOption.ProdOptionID}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike ValidateLicenseRegistration, exceptions from the call itself propagate to the
        /// caller.
        /// </summary>
        internal RegistrationData GetOnlineRegistrationData(int licenseId, string password)
        {
            var licensingService = new XmlLicenseService {Url = _licensingServiceUri};

            var checker = new InfoCheck(licensingService)
            {
                LicenseID = licenseId,
                Password = password,
            };

            if (!checker.CallWebService())
            {
                CheckIfErrorIsWebServiceConnectionError(checker.LastError);
                Log.Error($"GetOnlineRegistrationData CallWebService failed non-connection related. {checker.LastError.ErrorString}, AppId={License.LicensedEntryId}");
                return null;
            }

            if (!InfoCheckResultsAreValid(checker))
            {
                Log.Error($"GetOnlineRegistrationData failed. Checker.ProductID={checker.ProductID}, License.ProductID={License.Product.ProductID}, Checker.ProdOptionID={checker.ProdOptionID}, License.ProdOptionID={License.ProductOption.ProdOptionID}");
                return null;
            }

            // Postal code, phone and fax are formatted with the invariant culture, so the digits
            // do not depend on the user's locale.
            var registrationData = new RegistrationData
                                   {
                                       Company = checker.Company,
                                       FirstName = checker.FirstName,
                                       LastName = checker.LastName,
                                       Address1 = checker.Address1,
                                       Address2 = checker.Address2,
                                       City = checker.City,
                                       State = checker.StateProvince,
                                       PostalCode = checker.PostalCode.ToString(CultureInfo.InvariantCulture),
                                       Country = checker.Country,
                                       Phone = checker.Phone.ToString(CultureInfo.InvariantCulture),
                                       Fax = checker.Fax.ToString(CultureInfo.InvariantCulture),
                                       Email = checker.Email
                                   };

            // An empty country from the service is replaced with "USA".
            if (string.IsNullOrEmpty(registrationData.Country))
            {
                registrationData.Country = "USA";
            }

            return registrationData;
        }

        /// <summary>
        /// Sends the registration with the local product ID. A failure not in the connection code
        /// list returns false; listed codes throw.
        /// </summary>
        internal bool RegisterLicense(int licenseId, string password, RegistrationData registrationData)
        {
            var licensingService = new XmlLicenseService { Url = _licensingServiceUri };

            var updateReg = new UpdateRegistration(licensingService)
                       {
                           LicenseID = licenseId,
                           Password = password,
                           ProductID = License.Product.ProductID,
                           Company = registrationData.Company,
                           FirstName = registrationData.FirstName,
                           LastName = registrationData.LastName,
                           Country = registrationData.Country,
                           StateProvince = registrationData.State,
                           City = registrationData.City,
                           Address1 = registrationData.Address1,
                           Address2 = registrationData.Address2,
                           PostalCode = registrationData.PostalCode,
                           Phone = registrationData.Phone,
                           Fax = registrationData.Fax,
                           Email = registrationData.Email
                       };

            if (!updateReg.CallWebService())
            {
                CheckIfErrorIsWebServiceConnectionError(updateReg.LastError);
                Log.Error($"RegisterLicense CallWebService failed non-connection related: {updateReg.LastError.ErrorString}, AppId={License.LicensedEntryId}");
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Builds an activation request bound to this machine, strips its client timestamp,
        /// encrypts and signs it, and sends it directly to the activation service. The returned
        /// license file is checked in a scratch object before it is loaded into License and
        /// activated.
        /// </summary>
        internal bool ActivateOnline(int licenseId, string password, bool useFlexLicenseFile = false)
        {
            string licenseFileContents;

            var licensingService = new XmlActivationService {Url = _activationServiceUri};

            // Saved so the entry keeps its own product option after loading a result that may
            // carry the flex option.
            var existingProdOptionId = License.ProductOption.ProdOptionID;
            
            try
            {
                // The request carries this machine's current identifiers, not the V1 set.
                var pcData = SystemIdentifier.GenerateActivationDataXml(LicenseFileBase.GetSystemIdentifiers());

                var catcher = new ActivateInstallationLicenseFile(licensingService, License.GetEncryptionKey())
                                  {
                                      LicenseID = licenseId,
                                      Password = password,
                                      ProductID = License.Product.ProductID,
                                      ActivationData = pcData
                                  };

                // The flex option is used only when the caller asks for it and a prior check saw
                // flex credentials. Only on this route is the entered license ID written to the
                // local license.
                if (useFlexLicenseFile && _userEnteredFlexLicenseCreds)
                {
                    catcher.ProdOptionID = LicensingConstants.FlexLicenseProductOption;
                    License.LicenseID = licenseId;
                }
                else
                {
                    catcher.ProdOptionID = License.ProductOption.ProdOptionID;
                }

                // Generating the plain-text request lets the ClientDateTime element be removed
                // before encryption. The service is then called directly rather than through the
                // catcher.
                var xmlOut = catcher.GeneratePlainTextRequest();

                var ndXmlDocument = new XmlDocument();
                ndXmlDocument.LoadXml(xmlOut);

                var clientDateTimeElement = ndXmlDocument.SelectSingleNode("/ActivateInstallationLicenseFile/PrivateData/ClientDateTime");
                // If the element is absent, the null-conditional leaves the document unchanged.
                clientDateTimeElement?.ParentNode.RemoveChild(clientDateTimeElement);

                var xmlOutWithoutDate = ndXmlDocument.OuterXml;

                var encryptedXml = EncryptRequest(xmlOutWithoutDate);
                var xmlNode = licensingService.ActivateInstallationLicenseFile(encryptedXml);

                if (!catcher.ProcessResponse(ref xmlNode))
                {
                    Log.Error($"License activation failed with responce - {xmlNode.InnerText}");
                    return false;
                }
                
                licenseFileContents = catcher.LicenseFileContents;
            }
            catch (WebException ex)
            {
                throw new LicensingException($"Error calling web service: {ex.Message}") { Error = LicensingError.ErrorCallingWebService};
            }
            catch (Exception ex)
            {
                Log.Info("Error ActivateOnline", ex);
                return false;
            }

            // Parsing into a scratch object first means a file for another product or option is
            // rejected without touching License. The check also updates
            // _userEnteredFlexLicenseCreds.
            var soloLicenseFile = new TEntryLicenseFile();
            if (!soloLicenseFile.Load(licenseFileContents) ||
                !LicenseFileCheckResultsAreValid(soloLicenseFile))
            {
                Log.Info($"License activation unsuccesful:  soloLicenseFile.ProductID={soloLicenseFile.Product.ProductID}, License.ProductID={License.Product.ProductID}, soloLicenseFile.ProdOptionID={soloLicenseFile.ProductOption.ProdOptionID}, License.ProdOptionID={License.ProductOption.ProdOptionID}, error={soloLicenseFile.LastError.ErrorString}");
                return false;
            }

            if (!License.LoadLicenseFileContent(licenseFileContents))
            {
                Log.Info($"LoadLicenseFileContent failed: {License.LastError.ErrorString}");
                return false;
            }

            // Puts back the option ID read before the call, overwriting whatever the returned file
            // carried.
            License.ProductOption.ProdOptionID = existingProdOptionId;

            ActivateLicense();
            return true;
        }

        /// <summary>
        /// Only the error numbers in this list throw, as ErrorCallingWebService. Every other number
        /// returns quietly, and the caller logs it as a non-connection failure.
        /// </summary>
        private void CheckIfErrorIsWebServiceConnectionError(LicenseError licenseError)
        {
            if (new[] {9100, 9101, 9103, 9104, 9105, 9106, 9107}.Any(ec => ec == licenseError.ErrorNumber))
            {
                Log.Error($"Error calling web service due to connection related: {licenseError.ErrorString}");
                throw new LicensingException($"Error calling web service: {licenseError.ErrorString}") { Error = LicensingError.ErrorCallingWebService };
            }
        }

        /// <summary>
        /// Unlike the other InfoCheck callers, this one does no connection check or product
        /// validation; any failure just returns null.
        /// </summary>
        private InfoCheck GetOnlineLicenseInformation(int LicenseID, string Password)
        {
            // set up the service
            var licensingService = new XmlLicenseService { Url = _licensingServiceUri };

            // setup a class to handle the information coming back from the license web service
            var checker = new InfoCheck(licensingService)
                          {
                              LicenseID = LicenseID,
                              Password = Password,
                          };
            // call the request method
            if (checker.CallWebService())
            {
                return checker;
            }

            return null;
        }

        /// <summary>
        /// Example: without flex, both the product and the option must equal the local ones. With
        /// flex, the product must match and the option may be the local one or the flex option. The
        /// flag is updated even when validation fails.
        /// </summary>
        private bool InfoCheckResultsAreValid(InfoCheck infoChecker)
        {
            var defaultCheck = !ShouldUseFlexLicense &&
                               infoChecker.ProductID == License.Product.ProductID &&
                               infoChecker.ProdOptionID == License.ProductOption.ProdOptionID;
            var flexCheck = ShouldUseFlexLicense &&
                            infoChecker.ProductID == License.Product.ProductID &&
                            (infoChecker.ProdOptionID == License.ProductOption.ProdOptionID ||
                            infoChecker.ProdOptionID == LicensingConstants.FlexLicenseProductOption);

            _userEnteredFlexLicenseCreds = infoChecker.ProdOptionID == LicensingConstants.FlexLicenseProductOption;

            return defaultCheck || flexCheck;
        }

        /// <summary>
        /// Applies the same rules as InfoCheckResultsAreValid to a license file returned by
        /// activation, with the same side effect on the flag.
        /// </summary>
        private bool LicenseFileCheckResultsAreValid(TEntryLicenseFile licenseFile)
        {
            var defaultCheck = !ShouldUseFlexLicense &&
                               licenseFile.Product.ProductID == License.Product.ProductID &&
                               licenseFile.ProductOption.ProdOptionID == License.ProductOption.ProdOptionID;
            var flexCheck = ShouldUseFlexLicense &&
                            licenseFile.Product.ProductID == License.Product.ProductID &&
                            (licenseFile.ProductOption.ProdOptionID == License.ProductOption.ProdOptionID ||
                            licenseFile.ProductOption.ProdOptionID == LicensingConstants.FlexLicenseProductOption);

            _userEnteredFlexLicenseCreds = licenseFile.ProductOption.ProdOptionID == LicensingConstants.FlexLicenseProductOption;

            return defaultCheck || flexCheck;
        }

        /// <summary>
        /// TCode derives a trigger code from the entered activation code, the two user codes and
        /// the license's seed, and that code must equal the stored trigger code. With flex, a match
        /// against either the main or the flex license is accepted. Nothing is saved unless it
        /// matches.
        /// </summary>
        internal bool ActivateByPhone(int userCode1, int userCode2, int activationCode)
        {
            var ourTriggerCode = PLUS4Methods.TCode(activationCode, userCode1, userCode2, License.TriggerCodeSeed);

            if (ShouldUseFlexLicense)
            {
                var flexTriggerCode = PLUS4Methods.TCode(activationCode, userCode1, userCode2, FlexLicense.TriggerCodeSeed);

                if (ourTriggerCode != License.TriggerCode && flexTriggerCode != FlexLicense.TriggerCode)
                {
                    Log.Info($"ActivateByPhone validation with flex - UserCode1:{userCode1}, UserCode2:{userCode2}, AuthCode:{activationCode}, TCSeed:{License.TriggerCodeSeed}, Server.TC:{ourTriggerCode}, Local.TC:{License.TriggerCode}, Flex.TCSeed:{FlexLicense.TriggerCodeSeed}, FlexServer.TC:{flexTriggerCode}, Flex.TC{FlexLicense.TriggerCode}, [#{LicenseFilePath.GetHashCode():X}]");
                    return false;
                }
            }
            else if (ourTriggerCode != License.TriggerCode)
            {
                Log.Info($"ActivateByPhone validation - UserCode1:{userCode1}, UserCode2:{userCode2}, AuthCode:{activationCode}, TCSeed:{License.TriggerCodeSeed}, Server.TC:{ourTriggerCode}, Local.TC:{License.TriggerCode}, [#{LicenseFilePath.GetHashCode():X}]");
                return false;
            }

            ActivateLicense();
            return true;
        }

        /// <summary>
        /// First step of moving a license to this machine, run while it is not activated here.
        /// Writes a container holding the license configuration, this machine's identifiers as
        /// newline-joined text, and this license's transfer token.
        /// </summary>
        public void CreateTransferContainer(string licenseContainerPath)
        {
            if (License.LicenseState == LicenseState.Activated)
            {
                throw new LicensingException { Error = LicensingError.InvalidLicenseState };
            }

            var transferLicenseFile = new TransferLicenseFile();

            transferLicenseFile.LoadConfigurationFromLicenseFile(License);

            transferLicenseFile.TargetSystemIdentifiers = EncodeSystemIdentifiers(LicenseFileBase.GetSystemIdentifiers());
            transferLicenseFile.TransferToken = License.TransferActivationToken;

            WriteLicenseFile(transferLicenseFile, licenseContainerPath);
        }

        /// <summary>
        /// Second step, on the machine that holds the activation. The container must still be in
        /// state None. License data is copied into it, it is marked LicenseContainer and written
        /// back to the same path, and then this entry is disabled and saved.
        /// </summary>
        public void TransferLicenseToContainer(string licenseContainerPath)
        {
            if (License.LicenseState != LicenseState.Activated)
            {
                throw new LicensingException { Error = LicensingError.InvalidLicenseState };
            }

            var transferLicenseFile = new TransferLicenseFile();
            if (!transferLicenseFile.LoadFile(licenseContainerPath))
            {
                throw new LicensingException { Error = LicensingError.InvalidTransferFile };
            }

            if (transferLicenseFile.ContainerType != LicenseContainerType.TransferContainer)
            {
                throw new LicensingException { Error = LicensingError.InvalidTransferFile };
            }

            if (transferLicenseFile.TransferState != TransferState.None)
            {
                throw new LicensingException { Error = LicensingError.InvalidTransferState };
            }

            transferLicenseFile.LoadLicenseDataFromLicenseFile(License);

            transferLicenseFile.TransferState = TransferState.LicenseContainer;
            WriteLicenseFile(transferLicenseFile, licenseContainerPath);

            // The container is written before the entry is disabled, so if writing throws, this
            // machine keeps its usable license.
            MakeEntryAsNotAvailableToUse();

            if (License.IsGrandfathered == 1)
            {
                License.IsGrandfathered = 0;
            }

            SaveLicense();
        }

        /// <summary>
        /// Final step, back on the target machine. The container must be in state LicenseContainer,
        /// and the identifiers recorded in step one must match this machine.
        /// </summary>
        public void LoadLicenseFromContainer(string licenseContainerPath)
        {
            if (License.LicenseState == LicenseState.Activated)
            {
                throw new LicensingException { Error = LicensingError.InvalidLicenseState };
            }

            var transferLicenseFile = new TransferLicenseFile();
            if (!transferLicenseFile.LoadFile(licenseContainerPath))
            {
                throw new LicensingException { Error = LicensingError.InvalidTransferFile };
            }

            if (transferLicenseFile.ContainerType != LicenseContainerType.TransferContainer)
            {
                throw new LicensingException { Error = LicensingError.InvalidTransferFile };
            }

            if (transferLicenseFile.TransferState != TransferState.LicenseContainer)
            {
                throw new LicensingException { Error = LicensingError.InvalidTransferState };
            }

            var currentSystemIdentifiers = LicenseFileBase.GetSystemIdentifiers();
            var targetSystemIdentifiers = DecodeSystemIdentifiers(transferLicenseFile.TargetSystemIdentifiers);

            string errorString;
            // No V1 fallback here, unlike ValidateSystemIdentifiers(TEntryLicenseFile).
            if (!ValidateSystemIdentifiers(targetSystemIdentifiers, currentSystemIdentifiers, out errorString))
            {
                throw new LicensingException { Error = LicensingError.TransferFileDoesntMatchCurrentSystem };
            }

            License.LoadLicenseDataFromLicenseFile(transferLicenseFile);

            // The license is activated, which issues a new transfer token, before the container is
            // deleted. If activation or saving throws, the container stays on disk.
            ActivateLicense();
            File.Delete(licenseContainerPath);
        }

        /// <summary>
        /// Identifiers are joined with Environment.NewLine, the separator DecodeSystemIdentifiers
        /// splits on.
        /// </summary>
        private string EncodeSystemIdentifiers(IEnumerable<SystemIdentifier> identifiers)
        {
            return string.Join(Environment.NewLine, identifiers.Select(x => x.ToString()));
        }

        /// <summary>
        /// Lines that fail SystemIdentifier.TryParse are skipped without error.
        /// </summary>
        private List<SystemIdentifier> DecodeSystemIdentifiers(string encodedIdentifiers)
        {
            var result = new List<SystemIdentifier>();

            foreach (var encodedIdentifier in encodedIdentifiers.Split(new[] {Environment.NewLine}, StringSplitOptions.None))
            {
                SystemIdentifier systemIdentifier;
                if (SystemIdentifier.TryParse(encodedIdentifier, out systemIdentifier))
                {
                    result.Add(systemIdentifier);
                }
            }

            return result;
        }

        private void EnsureTransferActivationTokenExists()
        {
            // Only a null or empty token is replaced, so an existing token is kept across
            // restarts.
            if (string.IsNullOrEmpty(License.TransferActivationToken))
            {
                RegenerateTransferActivationToken();
            }
        }

        private void RegenerateTransferActivationToken()
        {
            // The "N" format gives 32 hex digits without hyphens. Each activation calls this, so a
            // token written into an earlier transfer container differs from the current one.
            License.TransferActivationToken = Guid.NewGuid().ToString("N");
            Log.Info($"New TransferActivationToken is generated. [#{LicenseFilePath.GetHashCode():X}]");
        }
        
        /// <summary>
        /// The only place in this class that sets the Activated state. Every activation path comes
        /// through here, so each one gets a new token and a save.
        /// </summary>
        private void ActivateLicense()
        {
            License.LicenseState = LicenseState.Activated;
            RegenerateTransferActivationToken();
            SaveLicense();
        }

        /// <summary>
        /// The aliases receive the same writable contents as the file, and a failing alias is only
        /// logged. If GetWritableLicenseFile fails, nothing is written and no exception is raised.
        /// </summary>
        private void SaveLicense()
        {
            try
            {
                string tempLicenseFileContents = null;

                if (!License.GetWritableLicenseFile(ref tempLicenseFileContents))
                {
                    Log.ErrorFormat("Couldn't get GetWritableLicenseFile: {0}", LicenseFilePath);
                    return;
                }

                // Aliases are written before the file, so if the file write throws, the registry
                // already holds the new contents.
                foreach (var alias in License.Aliases)
                {
                    if (!alias.WriteAlias(tempLicenseFileContents))
                    {
                        Log.Debug($"Failed to write to '{alias.Location}' - {alias.LastError}, [{alias.LastUpdated}] ");
                    }
                }

                string licenseFilePathTemp = LicenseFilePath + ".tmp";

                // Writing to a .tmp file first means the license file itself is never left partly
                // written. File.Replace keeps the previous version as .bak, and File.Move covers a
                // first save.
                File.WriteAllText(licenseFilePathTemp, tempLicenseFileContents);
                if (File.Exists(LicenseFilePath))
                {
                    File.Replace(licenseFilePathTemp, LicenseFilePath, LicenseFilePath + ".bak");
                }
                else
                {
                    File.Move(licenseFilePathTemp, LicenseFilePath);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Encrypts the document nodes and adds a signature, using the license's own encryption
        /// key. Only ActivateOnline uses the result.
        /// </summary>
        private string EncryptRequest(string request)
        { 
            var encryptor = new XmlRsaEncryption(License.GetEncryptionKey(), request)
                            {
                                EncryptionOptions = XmlRsaEncryptionOptions.DocumentNodes,
                                SignatureOptions = XmlRsaSignatureOptions.Signature
                            };

            encryptor.Process();
            return encryptor.OutputDocumentString;
        }
        
        /// <summary>
        /// Writes straight to the target path, with no temporary file or backup, unlike
        /// SaveLicense.
        /// </summary>
        private void WriteLicenseFile(LicenseFileBase licenseFile, string filePath)
        {
            string fileOutput = null;
            licenseFile.GetWritableLicenseFile(ref fileOutput);

            File.WriteAllText(filePath, fileOutput);
        }
    }
}
