/*
 * Persists the firmware details of printers in a PrinterVersionSettings.xml file through the
 * SettingsBase key/value store. SetValue flattens each PrinterFirmwareInfo into one
 * comma-separated "name:value" string stored under an id. PrinterValueStringToPrinterFirmwareInfo
 * splits such strings back, by position, into objects for the lookup, listing and duplicate-update
 * methods. LoadFromStorage replaces the in-memory dictionary with the file's contents, and an
 * unreadable file is replaced by an empty one. The writers and the parser share the field order,
 * so it must stay in step across them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Link360.Common;
using TORVOVO.Core.Application;

namespace TORVOVO.Core
{
    [XmlInclude(typeof(PrinterFirmwareInfo))]
    public class PrinterVersionSettings : SettingsBase
    {
        public PrinterVersionSettings(string addinsCommonDataPath, string applicationId = "Shell")
            : base(applicationId)
        {
            // applicationId defaults to "Shell" and goes to SettingsBase; the file always sits
            // directly in addinsCommonDataPath.
            StoragePath = Path.Combine(addinsCommonDataPath, "PrinterVersionSettings.xml");
        }

        public override void LoadFromStorage()
        {
            XmlSerializableDictionary<string, object> deserializedCollection;
            FileStream fileStream = null;
            XmlSerializer serializer = new XmlSerializer(typeof(XmlSerializableDictionary<string, object>));

            try
            {
                // With no file, the method returns before touching _settingsDictionary, so
                // whatever it already held stays.
                if (!File.Exists(StoragePath)) return;

                fileStream = new FileStream(StoragePath, FileMode.Open);
                deserializedCollection = (XmlSerializableDictionary<string, object>)serializer.Deserialize(fileStream);
            }
            catch (Exception)
            {
                // Any open or deserialize failure closes the stream, deletes the file and creates
                // an empty replacement, discarding every stored entry. The dictionary in memory is
                // left as it was.
                fileStream?.Close();

                File.Delete(StoragePath);

                // The new stream is assigned to fileStream so the finally block closes it, leaving
                // an empty file on disk.
                fileStream = new FileStream(StoragePath, FileMode.Create);

                return;
            }
            finally
            {
                fileStream?.Close();
            }


            // Entries are copied into a fresh dictionary, so keys that existed only in memory and
            // not in the file are dropped.
            _settingsDictionary = new XmlSerializableDictionary<string, object>();

            foreach (var kvp in deserializedCollection)
            {
                _settingsDictionary.Add(kvp.Key, kvp.Value);
            }

        }

        public void SetValue(string id, PrinterFirmwareInfo value)
        {
            // This field order sets the positions the parser reads: 0 serial, 1 firmware version,
            // 2 firmware date, 3 label library version, 4 label library date, 5 printer name, 6
            // driver name, 7 and 8 the two booleans, 9 minimum firmware version, 10 DPI, 11 RFID
            // flag, 12 alias. Booleans format as "True"/"False", which Boolean.Parse reads back. A
            // null RFID flag formats as an empty value, which the parser turns back into null. The
            // parser splits on ',' and ':', so a value holding either character is read back
            // shifted or cut short.
            string strConcatdPrinterAndLabelLibVersions = string.Format("serialNumber:{0},firmwareVersionNumber:{1},firmwareUpgradeDate:{2},labelLibraryVersionNumber:{3},labelLibraryUpgradeDate:{4},printerName:{5},driverName:{6},canUpdateOnlyYB:{7},canUpdateOnlyFw:{8},firmwareVersionNumberMinimumCanUpgrade:{9},printerDpi:{10},encodeRfidDataSupported:{11},appStoreAlias:{12}",
                value.SerialNumber, value.FirmwareVersionNumber, value.FirmwareUpgradeDate, value.LabelLibraryVersionNumber, value.LabelLibraryUpgradeDate,
                value.PrinterName, value.DriverName, value.CanUpdateOnlyLabelLibrary, value.CanUpdateOnlyFirmware, value.FirmwareVersionNumberMinimumCanUpgrade,
                value.PrinterDpi, value.EncodeRfidDataSupported, value.AppStoreAlias);

            SetByKey(id, strConcatdPrinterAndLabelLibVersions);

        }

        public void SetValue(string id, string serialNumber, string firmwareVersionNumber, string firmwareUpgradeDate, string FirmwareVersionNumberMinimumCanUpgrade, string labelLibraryVersionNumber, string labelLibraryUpgradeDate, string printerName, string driverName, bool canUpdateOnlyYB)
        {
            // This overload writes only nine fields, with the minimum upgradable version in
            // position 8, and stores no DPI, RFID flag or alias.
            string strConcatdPrinterAndLabelLibVersions = string.Format("serialNumber:{0},firmwareVersionNumber:{1},firmwareUpgradeDate:{2},labelLibraryVersionNumber:{3},labelLibraryUpgradeDate:{4},printerName:{5},driverName:{6},canUpdateOnlyYB:{7},firmwareVersionNumberMinimumCanUpgrade:{8}",
                serialNumber, firmwareVersionNumber, firmwareUpgradeDate, labelLibraryVersionNumber, labelLibraryUpgradeDate, printerName, driverName, canUpdateOnlyYB, FirmwareVersionNumberMinimumCanUpgrade);

            SetByKey(id, strConcatdPrinterAndLabelLibVersions);

        }

        /// <summary>
        /// This method deletes the corresponding key form the dictionary of _settingsDictionary.
        /// </summary>
        /// <param name="id">Identifier of object starting with printerSerialAndLabelLibaryVersionValue</param>
        public void RemoveValue(string id)
        {
            // Any exception from RemoveByKey is swallowed, so a removal never fails the caller.
            try
            {
                RemoveByKey(id);
            }
            catch
            {
                // Do nothing 
            }
        }

        public PrinterFirmwareInfo GetPrinterFirmwareInfoByPrinterName(string printerName)
        {
            // The cast expects the stored value to be a string or null. Null or empty means no
            // record, and a string that fails to parse also yields null.
            string strConcatdPrinterAndLabelLibVersions = (string)GetByKey(printerName);
            if (string.IsNullOrEmpty(strConcatdPrinterAndLabelLibVersions))
            {
                return null;
            }
            else
            {
                PrinterFirmwareInfo printerAndLabelInfo = PrinterValueStringToPrinterFirmwareInfo(strConcatdPrinterAndLabelLibVersions);

                return printerAndLabelInfo;
            }
        }

        public void UpdateDuplicatePrinterFirmwareInfo(string printerName, PrinterFirmwareInfo printerFirmwareInfo)
        {
            // Finds every stored record with the same serial number and driver name as the record
            // under printerName, and overwrites each one with printerFirmwareInfo under that
            // record's own printer name. Records whose serial number is empty, "0" or "0.0" never
            // match.
            object kvpValObj = GetByKey(printerName);

            string kvpValString = kvpValObj != null ? kvpValObj.ToString() : null;

            if (string.IsNullOrEmpty(kvpValString))
            {
                //Do nothing
            }
            else
            {
                List<PrinterFirmwareInfo> updatedEntries = new List<PrinterFirmwareInfo>();

                PrinterFirmwareInfo currentEntry = PrinterValueStringToPrinterFirmwareInfo(kvpValString);

                // The record under printerName itself is among the matches when its serial number
                // qualifies.
                foreach (var kvp in _settingsDictionary)
                {
                    var kvpVal = kvp.Value as string;

                    if (string.IsNullOrEmpty(kvpVal))
                    {
                        //Do nothing 
                    }
                    else
                    {
                        PrinterFirmwareInfo oldEntry = PrinterValueStringToPrinterFirmwareInfo(kvpVal);

                        if (oldEntry != null)
                        {
                            if (oldEntry.SerialNumber == currentEntry.SerialNumber && oldEntry.DriverName == currentEntry.DriverName &&
                                !string.IsNullOrEmpty(oldEntry.SerialNumber) && !string.Equals(oldEntry.SerialNumber, "0") && !string.Equals(oldEntry.SerialNumber, "0.0"))
                            {
                                updatedEntries.Add(oldEntry);
                            }
                        }
                    }
                }

                // Matches are gathered first and written afterwards, so SetValue does not run
                // while _settingsDictionary is being enumerated. Each write reuses the same
                // object: it sets PrinterName to the match's name and stores the object under that
                // name as the key. The caller's object therefore ends up holding the last match's
                // name.
                foreach (var entry in updatedEntries)
                {
                    printerFirmwareInfo.PrinterName = entry.PrinterName;
                    SetValue(entry.PrinterName, printerFirmwareInfo);
                }
            }
        }

        public int GetPrinterQuantity()
        {
            // Counts every entry, including values that are not strings or fail to parse, so the
            // result can exceed the number of records GetAllPrintersFirmwareInfo returns.
            return _settingsDictionary.Count;
        }

        public IEnumerable<PrinterFirmwareInfo> GetAllPrintersFirmwareInfo()
        {
            List<PrinterFirmwareInfo> outputList = new List<PrinterFirmwareInfo>();
            foreach (var kvp in _settingsDictionary)
            {
                // Non-string values and strings that fail to parse are left out of the list; parse
                // failures are also logged.
                if (kvp.Value is string)
                {
                    PrinterFirmwareInfo printerAndLabelInfo = PrinterValueStringToPrinterFirmwareInfo((string)kvp.Value);

                    if (printerAndLabelInfo != null)
                        outputList.Add(printerAndLabelInfo);
                }
            }

            return outputList;
        }


        private PrinterFirmwareInfo PrinterValueStringToPrinterFirmwareInfo(string value)
        {
            try
            {
                // Each field is the text between the first ':' and any second ':' of its
                // comma-separated part. A part with no ':' throws IndexOutOfRangeException and
                // rejects the whole record. Fields 0 to 8 are required. Fields 9 to 12 are
                // optional and keep the parameterless-constructor defaults when absent, so a
                // nine-part string yields DPI 0, a null RFID flag and an empty alias.
                string[] valueSplit = value.Split(',');
                PrinterFirmwareInfo printerInfo = new PrinterFirmwareInfo();

                printerInfo.SerialNumber = valueSplit[0].Split(':')[1];
                printerInfo.FirmwareVersionNumber = valueSplit[1].Split(':')[1];
                printerInfo.FirmwareUpgradeDate = valueSplit[2].Split(':')[1];
                printerInfo.LabelLibraryVersionNumber = valueSplit[3].Split(':')[1];
                printerInfo.LabelLibraryUpgradeDate = valueSplit[4].Split(':')[1];
                printerInfo.PrinterName = valueSplit[5].Split(':')[1];
                printerInfo.DriverName = valueSplit[6].Split(':')[1];
                printerInfo.CanUpdateOnlyLabelLibrary = Boolean.Parse(valueSplit[7].Split(':')[1]);
                printerInfo.CanUpdateOnlyFirmware = Boolean.Parse(valueSplit[8].Split(':')[1]);
                if (valueSplit.Length > 9)
                    printerInfo.FirmwareVersionNumberMinimumCanUpgrade = valueSplit[9].Split(':')[1];
                if (valueSplit.Length > 10)
                    printerInfo.PrinterDpi = Int32.Parse(valueSplit[10].Split(':')[1]);
                // TryParse is used instead of Parse, so an empty or unrecognized value gives null
                // rather than rejecting the record.
                if (valueSplit.Length > 11)
                    printerInfo.EncodeRfidDataSupported = bool.TryParse(valueSplit[11].Split(':')[1], out bool supportedValue)
                        ? (bool?)supportedValue : null;
                if (valueSplit.Length > 12)
                    printerInfo.AppStoreAlias = valueSplit[12].Split(':')[1];

                return printerInfo;
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing required field or a non-boolean flag, is logged
                // as an error and yields null, which callers treat as no record or skip.
                BWServiceLocator.Current.GetLogger<PrinterVersionSettings>().Error("Unable to parse printer when checking for FW updates", ex);

                return null;
            }
        }
    }
}
