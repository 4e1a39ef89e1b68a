using System;
using Microsoft.Win32;

namespace PrintEngine.Common.Framework
{
    /// <summary>
    /// Helper methods for accessing the registry.
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// The print quality mode index sub key.
        /// </summary>
        public const string PrintQualityModeIndexSubKey = "PrintModeIndex";

        public const string StoreFileOnPrinterSubkey = "StoreToFile";

        public const string StoreToFilePersistSubkey = "StoreToFilePersist";

        /// <summary>
        /// The print quality mode name subkey.
        /// </summary>
        public const string PrintQualityModeNameSubkey = "PrintModeName";

        /// <summary>
        /// The list of avialable  print quality modes sub key.
        /// </summary>
        public const string ListOfAvailablePrintQualityModesSubkey = "CurrentPrintModes";

        /// <summary>
        /// The cut option subkey.
        /// </summary>
        public const string CutOptionSubkey = "CutOption";

        /// <summary>
        /// The media offset x subkey.
        /// </summary>
        public const string MediaOffsetXSubkey = "MediaOffsetX";

        /// <summary>
        /// The media offset y subkey.
        /// </summary>
        public const string MediaOffsetYSubkey = "MediaOffsetY";

        /// <summary>
        /// The mirror print subkey.
        /// </summary>
        public const string MirrorPrintSubkey = "MirorPrint";

        /// <summary>
        /// The additional rotation subkey.
        /// </summary>
        public const string AdditionalRotationSubkey = "AdditionalRotation";

        /// <summary>
        /// The collate subkey.
        /// </summary>
        public const string CollateSubkey = "Collate";

        /// <summary>
        /// The default orientation subkey.
        /// </summary>
        public const string DefaultOrientationSubkey = "PrefOrientation";

        /// <summary>
        /// The reverse print subkey.
        /// </summary>
        public const string ReversePrintSubkey = "ReversePrint";

        /// <summary>
        /// The use Syranex workstation settings subkey.
        /// </summary>
        public const string UseSyranexWorkstationSettingsSubkey = "UseSyranexWorkstationSettings";

        /// <summary>
        /// The media part number subkey.
        /// </summary>
        public const string MediaPartNumberSubkey = "MediaPartNumber";

        /// <summary>
        /// The current print modes subkey.
        /// </summary>
        public const string CurrentPrintModesSubkey = "CurrentPrintModes";

        /// <summary>
        /// The local machine registry path. Use this if you're using the Registry.LocalMachine.OpenSubKey(..) method.
        /// </summary>
        public const string LocalMachineRegistryPath = @"SYSTEM\CurrentControlSet\Control\Print\Printers\{0}\PrinterDriverData";

        /// <summary>
        /// The user registry path. Use this if you're using the Registry.Users.OpenSubKey(..) method.
        /// </summary>
        public const string UserRegistryPath32Bit = @".DEFAULT\Software\Syranex\Printers\{0}";

        /// <summary>
        /// Opened under Registry.CurrentUser, while the 32-bit path is under
        /// Registry.Users\.DEFAULT.
        /// </summary>
        public const string UserRegistryPath64Bit = @"Software\Syranex\Printers\{0}";

        /// <summary>
        /// Opens the printer's writable user key and creates it when missing; the caller must Close
        /// the returned key.
        /// </summary>
        public static RegistryKey GetPrinterRegistryUserKey(string printerName, bool use64BitKey)
        {
            RegistryKey registryKey;

            if (use64BitKey)
            {
                string subKey = string.Format(UserRegistryPath64Bit, printerName);
                registryKey = Registry.CurrentUser.OpenSubKey(subKey, true);
                if (registryKey == null)
                    registryKey = Registry.CurrentUser.CreateSubKey(subKey, true);
            }
            else
            {
                string subKey = string.Format(UserRegistryPath32Bit, printerName);
                // This branch always calls CreateSubKey, which also opens an existing key.
                registryKey = Registry.Users.CreateSubKey(subKey, true);
                if (registryKey == null)
                    registryKey = Registry.Users.CreateSubKey(subKey, true);
            }

            return registryKey;
        }

        public static void SetStoreOnPrinterSubkey(string printerName, bool storeOnPrinter, bool use64BitKey)
        {
            RegistryKey statusKey = GetPrinterRegistryUserKey(printerName, use64BitKey);
            if (storeOnPrinter)
            {
                statusKey.SetValue(StoreFileOnPrinterSubkey, 1);
            }
            else
            {
                statusKey.SetValue(StoreFileOnPrinterSubkey, 0);
            }
            statusKey.Close();
        }

        /// <summary>
        /// The set print quality mode subkey.
        /// </summary>
        /// <param name="printerName">
        /// The printer name.
        /// </param>
        /// <param name="printModeIndex">
        /// The print mode index.
        /// </param>
        public static void SetPrintQualityModeSubkey(string printerName, int printModeIndex, bool use64BitKey)
        {
            var statusKey = GetPrinterRegistryUserKey(printerName, use64BitKey);
            // Stored as a DWORD.
            statusKey.SetValue(PrintQualityModeIndexSubKey, Convert.ToUInt32(printModeIndex), RegistryValueKind.DWord);
            statusKey.Close();
        }

        public static int GetPrintQualityModeIndex(string printerName)
        {
            try
            {
                string localMachSubKey = string.Format(LocalMachineRegistryPath, printerName);
                RegistryKey localMachKey = Registry.LocalMachine.OpenSubKey(localMachSubKey);
                // A null localMachKey (printer key absent) throws and returns -1 from the catch.
                object printModeIndexValue = localMachKey.GetValue(PrintQualityModeIndexSubKey);
                localMachKey.Close();
                byte[] v = (printModeIndexValue as byte[]);
                int printModeIndex = -1;
                // Driver data may be a DWORD (int) or REG_BINARY bytes; binary is read as a
                // little-endian int32 from the first 4 bytes.
                if (printModeIndexValue is int)
                {
                    printModeIndex = (int)printModeIndexValue;
                }
                else if (v != null)
                {
                    printModeIndex = BitConverter.ToInt32(v, 0);
                }
                // -1 means not set or unreadable.
                return printModeIndex;
            }
            catch
            {
                return -1;
            }
        }
        /// <summary>
        /// The set use Syranex workstation settings subkey.
        /// </summary>
        /// <param name="printerName">
        /// The printer name.
        /// </param>
        /// <param name="setValue">
        /// if true use Syranex workstation settings.
        /// </param>
        /// <param name="use64BitKey"></param>
        public static void SetUseSyranexWorkstationSettingsSubkey(string printerName, bool setValue, bool use64BitKey)
        {
            var statusKey = GetPrinterRegistryUserKey(printerName, use64BitKey);
            if (setValue)
            {
                statusKey.SetValue(UseSyranexWorkstationSettingsSubkey, 1);
            }
            else
            {
                statusKey.SetValue(UseSyranexWorkstationSettingsSubkey, 0);
            }
            statusKey.Close();
        }

        /// <summary>
        /// Writes the cut option to the registry.
        /// </summary>
        /// <param name="printerName">
        /// The printer name.
        /// </param>
        /// <param name="cutOption">
        /// The cut option.
        /// </param>
        public static void SetEndOfJobCutOptionSubkey(string printerName, EndOfJobCutOption cutOption, bool use64BitKey)
        {
            var statusKey = GetPrinterRegistryUserKey(printerName, use64BitKey);
            object value;
            switch (cutOption)
            {
                case EndOfJobCutOption.CUT_AFTER_EACH_MEDIA:
                    // Stored codes: 0 per media, 1 per label, 2 at end of job. The getters below
                    // map the same codes back, and unknown values fall back to 1.
                    value = 0;
                    break;
                case EndOfJobCutOption.CUT_AFTER_EACH_LABEL:
                    value = 1;
                    break;
                case EndOfJobCutOption.CUT_AT_END_OF_JOB:
                    value = 2;
                    break;
                default:
                    value = 1;
                    break;
            }

            statusKey.SetValue(CutOptionSubkey, value);
            statusKey.Close();
        }

        /// <summary>
        /// Gets the end of job cut option for J7300 printers
        /// </summary>
        /// <param name="printerName">
        /// The printer name.
        /// </param>
        /// <param name="isContinuousPart">
        /// is the current part continuous
        /// </param>
        /// <returns>
        /// The <see cref="EndOfJobCutOption"/>.
        /// </returns>
        public static EndOfJobCutOption GetEndOfJobCutOptionForJ7300(string printerName, bool isContinuousPart)
        {
            var localMachSubKey = string.Format(LocalMachineRegistryPath, printerName);
            var localMachKey = Registry.LocalMachine.OpenSubKey(localMachSubKey);
            var cutOptionValue = localMachKey?.GetValue(CutOptionSubkey);
            var v = cutOptionValue as byte[];
            if (v != null)
            {
                cutOptionValue = BitConverter.ToInt32(v, 0);
            }

            EndOfJobCutOption cutOption;
            // Matches boxed ints only; a value of another type, such as a string, takes the
            // default.
            switch (cutOptionValue)
            {
                case 0:
                    cutOption = EndOfJobCutOption.CUT_AFTER_EACH_MEDIA;
                    break;
                case 1:
                    cutOption = EndOfJobCutOption.CUT_AFTER_EACH_LABEL;
                    break;
                case 2:
                    // CUT_AT_END_OF_JOB is never supported for the case that the current part is continuous.  So, we default to CUT_AFTER_EACH_LABEL.
                    cutOption = isContinuousPart ? EndOfJobCutOption.CUT_AFTER_EACH_LABEL : EndOfJobCutOption.CUT_AT_END_OF_JOB;
                    break;
                default:
                    cutOption = EndOfJobCutOption.CUT_AFTER_EACH_LABEL;
                    break;
            }

            localMachKey?.Close();

            return cutOption;
        }


        /// <summary>
        /// Gets the end of job cut option.
        /// This method doesn't support J7300 since it's different from other printers.
        /// For J7300 the best approach is to check if the part is continous and if it is, we know for sure
        /// that the user can't select cut only at the end of the job.
        /// </summary>
        /// <param name="printerName">
        /// The printer name.
        /// </param>
        /// <returns>
        /// The <see cref="EndOfJobCutOption"/>.
        /// </returns>
        public static EndOfJobCutOption GetEndOfJobCutOptionSubkeyValue(string printerName)
        {
            // The check is on the name text, so any printer whose name contains J7300, in any
            // case, is refused.
            if (printerName.ToUpperInvariant().Contains("J7300")) throw new ArgumentException("Do not use this Method for the J7300, use GetEndOfJobCutOptionForJ7300 method instead");

            var localMachSubKey = string.Format(LocalMachineRegistryPath, printerName);
            var localMachKey = Registry.LocalMachine.OpenSubKey(localMachSubKey);
            var cutOptionValue = localMachKey?.GetValue(CutOptionSubkey);
            var v = cutOptionValue as byte[];
            if (v != null)
            {
                cutOptionValue = BitConverter.ToInt32(v, 0);
            }

            EndOfJobCutOption cutOption;
            switch (cutOptionValue)
            {
                case 0:
                    cutOption = EndOfJobCutOption.CUT_AFTER_EACH_MEDIA;
                    break;
                case 1:
                    cutOption = EndOfJobCutOption.CUT_AFTER_EACH_LABEL;
                    break;
                case 2:
                    cutOption = EndOfJobCutOption.CUT_AT_END_OF_JOB;
                    break;
                default:
                    cutOption = EndOfJobCutOption.CUT_AFTER_EACH_LABEL;
                    break;
            }

            localMachKey?.Close();

            return cutOption;
        }

        /// <summary>
        /// Set the mirror print subkey.
        /// </summary>
        /// <param name="printerName">
        /// Name of the printer.
        /// </param>
        /// <param name="mirror">
        /// If true, apply the mirror to the print.
        /// </param>
        public static void SetMirrorPrintSubkey(string printerName, bool mirror, bool use64BitKey)
        {
            var statusKey = GetPrinterRegistryUserKey(printerName, use64BitKey);
            object value = null;
            switch (mirror)
            {
                case false:
                    value = 0;
                    break;
                case true:
                    value = 1;
                    break;
            }

            statusKey.SetValue(MirrorPrintSubkey, value);
            statusKey.Close();
        }

        /// <summary>
        /// Get the mirror print subkey value.
        /// </summary>
        /// <param name="printerName">
        /// The printer name.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public static bool GetMirrorPrintSubkeyValue(string printerName)
        {
            var localMachSubKey = string.Format(LocalMachineRegistryPath, printerName);
            var localMachKey = Registry.LocalMachine.OpenSubKey(localMachSubKey);
            var mirroPrintValue = localMachKey?.GetValue(MirrorPrintSubkey);
            var v = mirroPrintValue as byte[];
            if (v != null)
            {
                mirroPrintValue = BitConverter.ToInt32(v, 0);
            }

            bool mirrorPrint;
            switch (mirroPrintValue)
            {
                case 0:
                    mirrorPrint = false;
                    break;
                case 1:
                    mirrorPrint = true;
                    break;
                default:
                    mirrorPrint = false;
                    break;
            }

            localMachKey?.Close();

            return mirrorPrint;
        }

        /// <summary>
        /// The set additional rotation subkey.
        /// </summary>
        /// <param name="printerName">
        /// The printer name.
        /// </param>
        /// <param name="rotation">
        /// The rotation.
        /// </param>
        public static void SetAdditionalRotationSubkey(string printerName, int rotation, bool use64BitKey)
        {
            var statusKey = GetPrinterRegistryUserKey(printerName, use64BitKey);
            // Rotation is kept to 0..3 quarter turns; anything outside becomes 0.
            if (rotation < 0 || rotation > 3) rotation = 0;
            statusKey.SetValue(AdditionalRotationSubkey, rotation);
            statusKey.Close();
        }

        /// <summary>
        /// Get the additional rotation subkey value.
        /// </summary>
        /// <param name="printerName">
        /// The printer name.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public static int GetAdditionalRotationSubkeyValue(string printerName)
        {
            try
            {
                string localMachSubKey = string.Format(LocalMachineRegistryPath, printerName);
                RegistryKey localMachKey = Registry.LocalMachine.OpenSubKey(localMachSubKey);
                object rotationPrintValue = localMachKey.GetValue(AdditionalRotationSubkey);
                localMachKey.Close();
                byte[] v = (rotationPrintValue as byte[]);
                // 0 is returned when the value is missing, of another type, or the key cannot be
                // read.
                int rotation = 0;
                if (rotationPrintValue is int)
                {
                    rotation = (int)rotationPrintValue;
                }
                else if (v != null)
                {
                    rotation = BitConverter.ToInt32(v, 0);
                }
                return rotation;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// The set media part number subkey.
        /// </summary>
        /// <param name="printerName">
        /// The printer name.
        /// </param>
        /// <param name="mediaPartNumber">
        /// The media part number.
        /// </param>
        public static void SetMediaPartNumberSubkey(string printerName, string mediaPartNumber, bool use64BitKey)
        {
            var statusKey = GetPrinterRegistryUserKey(printerName, use64BitKey);
            statusKey.SetValue(MediaPartNumberSubkey, mediaPartNumber);
            statusKey.Close();
        }

        /// <summary>
        /// The set current print modes subkey.
        /// </summary>
        /// <param name="printerName">
        /// The printer name.
        /// </param>
        /// <param name="currentPrintModes">
        /// The current print modes.
        /// </param>
        public static void SetCurrentPrintModesSubkey(string printerName, string currentPrintModes, bool use64BitKey)
        {
            var statusKey = GetPrinterRegistryUserKey(printerName, use64BitKey);
            statusKey.SetValue(CurrentPrintModesSubkey, currentPrintModes);
            statusKey.Close();
        }
    }
}
