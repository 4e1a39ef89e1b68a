using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace PrintersDiscovery
{
	/// <summary>
	/// Used for reading XML files that contain both printer information and manually added printer information for printers that are not discoverable.
	/// This is serialized from its XML format.
	/// </summary>
	internal class ManualOrMetadataPrinterConfigurationManager
	{
		#region Private Data

		/// <summary>
		/// One shared lock serializes every read-modify-write on the settings files, whichever path
		/// is used; Save itself does not take it.
		/// </summary>
		private static readonly object _lockObject = new object();

		#endregion

		#region Save All

		/// <summary>
		/// Informs system to save all manually added printers and printer data as a whole in one payload; prevents multiple writes on filesystem.
		/// </summary>
		/// <param name="path">The path where to save the XML file.</param>
		/// <param name="newManualEntries">All entries users has manually added after launching this app.</param>
		/// <param name="newMetadataEntries">Lists of all direct printers and their information discovered on the subnet.</param>
		/// <returns>Returns true is the save succeeded; otherwise false.</returns>
		internal static bool Save(string path, List<ManualPrinterDiscoveryData> newManualEntries, List<DirectPrinterData> newMetadataEntries)
		{
			if (null == newManualEntries)
			{
				newManualEntries = new List<ManualPrinterDiscoveryData>();
			}

			// reinitialize the XML file to save the manual printers and metadata entries.
			XElement brothersManualPrinterInformationElement = new XElement(
					"SyranexManualPrinterInformation",
					new XAttribute("Version", "2"));

			XElement manualPrinterEntriesElement = new XElement("ManualPrinterEntries");
			brothersManualPrinterInformationElement.Add(manualPrinterEntriesElement);

			bool isAdded = true;

			#region Save current manual and metadata entries

			// print manual printers
			var oldManualEntries = GetManualEntries(path, out bool isValidFormat);

			foreach (var newEntry in newManualEntries)
			{
				if (isValidFormat)
				{
					// Matching here is case-sensitive, unlike the case-insensitive lookups in the
					// add, remove and cache methods.
					var currentEntry = oldManualEntries.FirstOrDefault(e => e.PrinterName == newEntry.PrinterName);
					DoNotOverrideExistingValidPrintEngineValues(newEntry, currentEntry);
				}

				// Only the result of the last entry survives in isAdded; an entry without a
				// printer name is skipped silently.
				isAdded = AddManualEntry(newEntry, manualPrinterEntriesElement);
			}



			if (null == newMetadataEntries)
			{
				newMetadataEntries = new List<DirectPrinterData>();
			}

			// The manual entries were already read above; this second read of the same file reuses
			// isValidFormat, so the metadata merge depends only on whether the metadata section
			// parsed.
			var oldMetaEntries = GetMetadataEntries(path, out isValidFormat);

			if (isValidFormat)
			{
				foreach (var newMetaEntry in newMetadataEntries)
				{
					var currentMetadata = oldMetaEntries.FirstOrDefault(e => e.PrinterName == newMetaEntry.PrinterName);
					DoNotOverrideExistingValidPrintEngineValues(newMetaEntry, currentMetadata);
				}
			}

			// print metadata entries
			XElement metaEntries = null;
			// This overwrites isAdded from the manual loop, so a failed manual entry is not
			// reported once metadata serialization succeeds.
			metaEntries = AddMetadataEntries(path, newMetadataEntries, out isAdded);
			if (null != metaEntries)
				brothersManualPrinterInformationElement.Add(metaEntries);

			#endregion


			// The file is written to a uniquely named sibling first and then copied over the
			// target, so a serialization failure leaves the existing file untouched; the copy
			// itself still overwrites in place.
			string tempFile = path + "." + Guid.NewGuid().ToString();
			try
			{
				brothersManualPrinterInformationElement.Save(tempFile);
				File.Copy(tempFile, path, true);
				try
				{
					File.Delete(tempFile);
				}
				catch (Exception e)
				{
					PrintEngine.Logging.ProxyLogger.Instance.Error(e);
				}
				return isAdded;
			}
			catch (Exception e)
			{
				PrintEngine.Logging.ProxyLogger.Instance.Error(e);
				return false;
			}
		}

		/// <summary>
		/// Keeps cached print engine data when the incoming record lacks it. A non-numeric new
		/// version such as "unknown" is replaced by a numeric old one such as "1.5"; a blank new
		/// version also takes a non-numeric, non-blank old one. Fonts are kept only when the new
		/// value is blank.
		/// </summary>
		private static void DoNotOverrideExistingValidPrintEngineValues(IPrinterCommonData newEntry, IPrinterCommonData oldEntry)
		{
			if (oldEntry == null || newEntry == null)
				return;

			if (!double.TryParse(newEntry.PrintEngineVersion, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _) &&
				double.TryParse(oldEntry.PrintEngineVersion, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _))
			{
				// Make sure old version is valid
				newEntry.PrintEngineVersion = oldEntry.PrintEngineVersion;

			}
			else if (string.IsNullOrWhiteSpace(newEntry.PrintEngineVersion) && !double.TryParse(oldEntry.PrintEngineVersion, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _) && !string.IsNullOrWhiteSpace(oldEntry.PrintEngineVersion))
			{
				newEntry.PrintEngineVersion = oldEntry.PrintEngineVersion;
			}

			if (string.IsNullOrWhiteSpace(newEntry.PrintEngineSupportedFonts) && !string.IsNullOrWhiteSpace(oldEntry.PrintEngineSupportedFonts))
			{
				newEntry.PrintEngineSupportedFonts = oldEntry.PrintEngineSupportedFonts;
			}
		}

		#endregion

		#region Add or Update Single Manual Printer

		/// <summary>
		/// Creates or updates an existing printer record in the given file based on printer name.
		/// </summary>
		/// <param name="path">The file that contains the manual printer information.</param>
		/// <param name="driverName">Printer driver used by this printer.</param>
		/// <param name="printerName">Printer's system name used by this printer.</param>
		/// <param name="hostNameOrIpAddress">The host name or IP address of the printer.</param>
		/// <param name="displayName">The name of the printer that is displayed in the interface.</param>
		/// <remarks>This method is thread-safe.</remarks>
		/// <returns>Returns true if printer information is successfully updated.</returns>
		internal static bool AddOrUpdateManualEntry(string path, string driverName, string printerName, string hostNameOrIpAddress, string displayName)
		{
			lock (_lockObject)
			{
				// The update is refused when any entry is malformed so the rewrite cannot discard the
				// rejected entries.
				var list = GetManualEntries(path, out bool valid);
				if (!valid)
				{
					return false;
				}
				if (null == list)
				{
					list = new List<ManualPrinterDiscoveryData>();
				}
				var record = list.FirstOrDefault(
					item => 0 == string.Compare(item.PrinterName, printerName, true));
				if (null == record)
				{
					record = new ManualPrinterDiscoveryData();
					list.Add(record);
				}
				record.HostNameOrIpAddress = hostNameOrIpAddress;
				record.PrinterName = printerName;
				record.DriverName = driverName;
				record.DisplayName = displayName;

				var metadataList = GetMetadataEntries(path, out valid);
				// This checks the manual list, not metadataList; GetMetadataEntries never returns
				// null, so the check has no effect on metadata.
				if (null == list)
				{
					metadataList = new List<DirectPrinterData>();
				}
				return ManualOrMetadataPrinterConfigurationManager.Save(path, list, metadataList);
			}
		}

		/// <summary>
		/// Creates or updates an existing printer record in the given file based on printer name.
		/// </summary>
		/// <param name="path">The file that contains the metadata printer information.</param>
		/// <param name="printerContext">A printer data object that contains all printer information display on the app.</param>
		/// <remarks>This method is thread-safe.</remarks>
		/// <returns>Returns true if printer information is successfully updated.</returns>
		internal static bool AddOrUpdateMetadataEntry(string path, DirectPrinterData printerContext)
		{
			lock (_lockObject)
			{
				var list = GetMetadataEntries(path, out bool valid);
				if (null == list)
				{
					list = new List<DirectPrinterData>();
				}
				var record = list.FirstOrDefault(
					item => 0 == string.Compare(item.PrinterName, printerContext.PrinterName, true));
				if (null == record)
				{
					list.Add(printerContext);
				}
				else
				{
					// Replacing instead of updating in place drops stored print engine values, but
					// Save restores them from the file when the new record lacks valid ones.
					list.Remove(record);
					list.Add(printerContext);
				}

				var manualList = GetManualEntries(path, out valid);
				if (!valid)
				{
					return false;
				}
				if (null == manualList)
				{
					manualList = new List<ManualPrinterDiscoveryData>();
				}
				return ManualOrMetadataPrinterConfigurationManager.Save(path, manualList, list);
			}
		}
		#endregion

		#region Remove Printer

		/// <summary>
		/// Removes printer record in the given file based on printer name.
		/// </summary>
		/// <param name="path">The file that contains the manual printer.</param>
		/// <param name="printerName">Printer's system name used by this printer.</param>
		/// <remarks>This method is thread-safe.</remarks>
		/// <returns>Returns a boolean value indicating the success of the operation.</returns>
		internal static bool RemoveManual(string path, string printerName)
		{
			lock (_lockObject)
			{
				var list = GetManualEntries(path, out bool valid);
				// Removal is refused when any entry is malformed so the rewrite cannot discard the
				// rejected entries.
				if (!valid)
				{
					return false;
				}
				if (null == list)
				{
					list = new List<ManualPrinterDiscoveryData>();
				}
				var record = list.FirstOrDefault(
					item => 0 == string.Compare(item.PrinterName, printerName, true));

				if (null == record)
				{
					return false;
				}
				list.Remove(record);


				var metadataList = GetMetadataEntries(path, out valid);
				if (null == list)
				{
					metadataList = new List<DirectPrinterData>();
				}

				return ManualOrMetadataPrinterConfigurationManager.Save(path, list, metadataList);
			}
		}

		/// <summary>
		/// Removes printer record in the given file based on printer name.
		/// </summary>
		/// <param name="path">The file that contains the manual printer information.</param>
		/// <param name="printerName">Printer's system name used by this printer.</param>
		/// <remarks>This method is thread-safe.</remarks>
		/// <returns>Returns a boolean value indicating the success of the operation.</returns>
		internal static bool RemoveMetadataEntry(string path, string printerName)
		{
			lock (_lockObject)
			{
				var list = GetMetadataEntries(path, out bool valid);
				if (!valid)
				{
					return false;
				}
				if (null == list)
				{
					list = new List<DirectPrinterData>();
				}
				var record = list.FirstOrDefault(
					item => 0 == string.Compare(item.PrinterName, printerName, true));

				if (null == record)
				{
					return false;
				}
				list.Remove(record);

				var manualList = GetManualEntries(path, out valid);
				if (!valid)
				{
					return false;
				}
				if (null == manualList)
				{
					manualList = new List<ManualPrinterDiscoveryData>();
				}

				return ManualOrMetadataPrinterConfigurationManager.Save(path, manualList, list);
			}
		}
		#endregion


		#region Print Engine caching

		/// <summary>
		/// This caches supported fonts and PE version for a given printer.
		/// This is used when a printer is not ready and we called PrintEngine to get extra information.
		/// </summary>
		/// <param name="path">The file path where this data is cached.</param>
		/// <returns>Return true if successful.</returns>
		internal static bool CachePrinterEngineVersionAndSupportedFonts(string path, string printerName, string peVersion, string peSupportedFonts)
		{
			lock (_lockObject)
			{
				var manualDiscovery = GetManualEntries(path, out bool valid);
				if (!valid)
				{
					return false;
				}

				var metaDiscovery = GetMetadataEntries(path, out valid);
				if (!valid)
				{
					return false;
				}

				// The printer name decides which section is updated: names containing "USB"
				// (case-sensitive) go to metadata entries, all others to manual entries. A name
				// with no matching record still causes a rewrite of the file.
				if (!printerName.Contains("USB"))
				{
					if (manualDiscovery != null)
					{
						var record = manualDiscovery.FirstOrDefault(item => 0 == string.Compare(item.PrinterName, printerName, true));
						if (null != record)
						{
							record.PrintEngineVersion = peVersion;
							record.PrintEngineSupportedFonts = peSupportedFonts;
						}
					}
				}
				else
				{
					// USB printers
					if (metaDiscovery != null)
					{
						var record = metaDiscovery.FirstOrDefault(item => 0 == string.Compare(item.PrinterName, printerName, true));
						if (null != record)
						{
							record.PrintEngineVersion = peVersion;
							record.PrintEngineSupportedFonts = peSupportedFonts;
						}
					}
				}

				return ManualOrMetadataPrinterConfigurationManager.Save(path, manualDiscovery, metaDiscovery);
			}
		}

		/// <summary>
		/// Retrieves cached print engine version and supported fonts for the printer based on the printer name provided.
		/// </summary>
		internal static void GetCachePrinterEngineVersionAndSupportedFonts(string path, string printerName, out string peVersion, out string peSupportedFonts)
		{
			peVersion = string.Empty;
			peSupportedFonts = string.Empty;
			lock (_lockObject)
			{
				var manualEntries = GetManualEntries(path, out bool valid);
				if (!valid)
				{
					return;
				}

				var metadataEntries = GetMetadataEntries(path, out valid);
				if (!valid)
				{
					return;
				}

				// Manual entries take precedence when the same name exists in both sections.
				var manualPrinter = manualEntries.FirstOrDefault(record => 0 == string.Compare(record.PrinterName, printerName, true));
				if (null != manualPrinter)
				{
					peVersion = manualPrinter.PrintEngineVersion;
					peSupportedFonts = manualPrinter.PrintEngineSupportedFonts;
					return;
				}
				var metadataPrinter = metadataEntries.FirstOrDefault(record => 0 == string.Compare(record.PrinterName, printerName, true));
				if (null != metadataPrinter)
				{
					peVersion = metadataPrinter.PrintEngineVersion;
					peSupportedFonts = metadataPrinter.PrintEngineSupportedFonts;
				}
			}
		}

		#endregion


		#region Retrievers and Utility


		/// <summary>
		/// Retrieves all XML elements corresponding to Printer Information records in the given file.
		/// </summary>
		/// <param name="path">The path of the file containing the manual printer information.</param>
		/// <param name="valid">If true, then file is valid; otherwise false.</param>
		/// <returns>Returns a list of printer information records. The list is empty if the file does not exist.</returns>
		internal static List<ManualPrinterDiscoveryData> GetManualEntries(string path, out bool valid)
		{
			valid = false;
			bool hasAnyError = false;
			XElement data = null;
			var showsList = new List<ManualPrinterDiscoveryData>();
			try
			{
				// A missing file counts as valid and empty, so the first save can create it.
				if (File.Exists(path))
				{
					data = XElement.Load(path);
				}
				else
				{
					valid = true;
					return showsList;
				}
			}
			catch (Exception e)
			{
				PrintEngine.Logging.ProxyLogger.Instance.Error(e);
				return showsList;
			}

			// A file without this section is reported invalid, which blocks edits and caching
			// until a save rewrites it.
			var entries = data.Element("ManualPrinterEntries");
			if (null == entries)
			{
				return showsList;
			}
			foreach (var printerElement in entries.Elements("ManualPrinterEntry"))
			{
				var _printerName = GetAttributeValue(printerElement, "PrinterName", null);
				var _hostName = GetAttributeValue(printerElement, "HostNameOrIpAddress", null);
				var _driverName = GetAttributeValue(printerElement, "DriverName", null);
				var _displayName = GetAttributeValue(printerElement, "DisplayName", null);
				var _peVersion = GetAttributeValue(printerElement, "PeVersion", null);
				var _peSupportedFonts = GetAttributeValue(printerElement, "PeSupportedFonts", null);

				// Entries lacking a printer name, host or driver are skipped and mark the whole
				// file invalid; display name and print engine values may be absent.
				if (string.IsNullOrWhiteSpace(_printerName))
				{
					hasAnyError = true;
					continue;
				}
				else if (string.IsNullOrWhiteSpace(_hostName))
				{
					hasAnyError = true;
					continue;
				}
				else if (string.IsNullOrWhiteSpace(_driverName))
				{
					hasAnyError = true;
					continue;
				}

				var item = new ManualPrinterDiscoveryData
				{
					PrinterName = _printerName,
					HostNameOrIpAddress = _hostName,
					DriverName = _driverName,
					DisplayName = _displayName,
					PrintEngineVersion = _peVersion,
					PrintEngineSupportedFonts = _peSupportedFonts,
				};

				showsList.Add(item);
			}

			if (!hasAnyError)
			{
				valid = true;
			}

			return showsList;
		}

		/// <summary>
		/// Retrieves all XML elements corresponding to metadata printer Information records in the given file.
		/// </summary>
		/// <param name="path">The path of the file containing the metadata printer information.</param>
		/// <param name="valid">If true, then file is valid; othwerwise false.</param>
		/// <returns>Returns a list of metadata printer information records. The list is empty if the file does not exist.</returns>
		internal static List<DirectPrinterData> GetMetadataEntries(string path, out bool valid)
		{
			valid = false;
			bool hasAnyError = false;
			var showsList = new List<DirectPrinterData>();
			try
			{
				if (!File.Exists(path))
				{
					valid = true;
					return showsList;
				}

				using (TextReader textReader = new StreamReader(path))
				{
					using (XmlReader reader = XmlReader.Create(textReader))
					{
						// Only the first MetadataPrinterEntries element in document order is read;
						// its absence yields an empty, valid list.
						if (reader.ReadToDescendant("MetadataPrinterEntries"))
						{
							XmlSerializer serializer = new XmlSerializer(typeof(List<DirectPrinterData>), new XmlRootAttribute("MetadataPrinterEntries"));
							showsList = (List<DirectPrinterData>)serializer.Deserialize(reader.ReadSubtree());
						}
					}
				}
			}
			catch (Exception ex)
			{
				PrintEngine.Logging.ProxyLogger.Instance.Error(ex);
				valid = false;
				return showsList;
			}

			// hasAnyError is never set in this method, so validity here depends only on whether
			// reading threw.
			if (!hasAnyError)
			{
				valid = true;
			}

			return showsList;
		}

		#endregion

		#region Print Helper Methods

		/// <summary>
		/// Installs a copy of manual printer information file from the given path to specific destination path.
		/// </summary>
		/// <param name="pathSource">The source path of the manual printer information file to copy.</param>
		/// <param name="pathDestination">The destination path where the manual printer information file is to be written.</param>
		/// <returns>Returns true if successful; otherwise false.</returns>
		internal static bool InstallManualPrintersFile(string pathSource, string pathDestination)
		{
			try
			{
				// A malformed manual section aborts the copy, but metadata read errors do not; an
				// unreadable metadata section is copied as empty.
				var manualListOld = GetManualEntries(pathSource, out bool valid);
				if (!valid)
				{
					return false;
				}
				var metaListOld = GetMetadataEntries(pathSource, out valid);
				try
				{
					return ManualOrMetadataPrinterConfigurationManager.Save(pathDestination, manualListOld, metaListOld);
				}
				catch (Exception e)
				{
					PrintEngine.Logging.ProxyLogger.Instance.Error(e);
					return false;
				}
			}
			catch (Exception e)
			{
				PrintEngine.Logging.ProxyLogger.Instance.Error(e);
				return false;
			}
		}

		/// <summary>
		/// Archives a copy of manual printer information file from the given path to specific destination path.
		/// </summary>
		/// <param name="pathSource">The source path of the manual printer information file to copy.</param>
		/// <param name="pathDestination">The destination path where the manual printer information file is to be written.</param>
		/// <returns>Returns true if successful; otherwise false.</returns>
		internal static bool ArchiveManualPrintersFile(string pathSource, string pathDestination)
		{
			try
			{
				// Fails, returning false, when the destination already exists, since overwrite is
				// not allowed.
				File.Copy(pathSource, pathDestination);
				return true;
			}
			catch (Exception e)
			{
				PrintEngine.Logging.ProxyLogger.Instance.Error(e);
				return false;
			}
		}

		/// <summary>
		/// Private utility to get value of a given attribute in the given XML element.
		/// </summary>
		/// <param name="element">The element to inspect.</param>
		/// <param name="name">The name of the attribute to inspect.</param>
		/// <param name="defaultValue">The default value of the attribute to return if the attribute is missing from the element.</param>
		/// <returns>Returns the value of the attribute or the specified default value if the attribute is missing.</returns>
		private static string GetAttributeValue(XElement element, string name, string defaultValue)
		{
			try
			{
				if (null == element)
				{
					return defaultValue;
				}
				XAttribute attribute = element.Attribute(name);
				if (null == attribute)
				{
					return defaultValue;
				}
				return attribute.Value;
			}
			catch (Exception ex)
			{
				PrintEngine.Logging.ProxyLogger.Instance.Error(ex);
				return defaultValue;
			}
		}

		/// <summary>
		/// Adds a printer element of the given printer information record to the given parent XML element node.
		/// </summary>
		/// <param name="entry">The printer information record to serialize into an XML element node.</param>
		/// <returns>Returns true if successful; otherwise false.</returns>
		private static bool AddManualEntry(ManualPrinterDiscoveryData entry, XElement syranexManualPrinterInformationRoot)
		{
			// Blank optional fields become empty strings because XAttribute rejects a null value.
			if (string.IsNullOrWhiteSpace(entry.HostNameOrIpAddress))
			{
				entry.HostNameOrIpAddress = string.Empty;
			}

			if (string.IsNullOrWhiteSpace(entry.PrinterName))
			{
				return false;
			}

			if (string.IsNullOrWhiteSpace(entry.DriverName))
			{
				entry.DriverName = string.Empty;
			}

			if (string.IsNullOrWhiteSpace(entry.DisplayName))
			{
				entry.DisplayName = string.Empty;
			}

			if (string.IsNullOrWhiteSpace(entry.PrintEngineVersion))
			{
				entry.PrintEngineVersion = string.Empty;
			}

			if (string.IsNullOrWhiteSpace(entry.PrintEngineSupportedFonts))
			{
				entry.PrintEngineSupportedFonts = string.Empty;
			}

			syranexManualPrinterInformationRoot.Add(
					new XElement(
						"ManualPrinterEntry",
						new XAttribute("PrinterName", entry.PrinterName),
						new XAttribute("HostNameOrIpAddress", entry.HostNameOrIpAddress),
						new XAttribute("DriverName", entry.DriverName),
						new XAttribute("DisplayName", entry.DisplayName),
						new XAttribute("PeVersion", entry.PrintEngineVersion),
						new XAttribute("PeSupportedFonts", entry.PrintEngineSupportedFonts)));
			return true;
		}

		/// <summary>
		/// Adds a printer element of the given printer Metadata record to the given parent XML element node.
		/// </summary>
		/// <param name="metadataEntries">The metadata printer information records to serialize into an XML element node.</param>
		/// <returns>Returns the serialized metadata element, or null if it could not be created.</returns>
		private static XElement AddMetadataEntries(string fileLocation, List<DirectPrinterData> metadataEntries, out bool isAdded)
		{
			XElement metaEntries = null;
			isAdded = true;
			try
			{
				// Metadata is written whether or not the target file already exists.
				if (null == metadataEntries)
				{
					isAdded = false;
					return null;
				}

				using (StringWriter textWriter = new StringWriter())
				{
					// The empty default namespace keeps the serialized list from carrying a
					// namespace that the reader's root lookup would not match.
					XmlSerializer serializer = new XmlSerializer(typeof(List<DirectPrinterData>), new XmlAttributeOverrides(), new Type[0],
						new XmlRootAttribute("MetadataPrinterEntries"), string.Empty);

					serializer.Serialize(textWriter, metadataEntries);

					metaEntries = XElement.Parse(textWriter.ToString());
				}
			}
			catch (Exception ex)
			{
				PrintEngine.Logging.ProxyLogger.Instance.Error(ex);
				isAdded = false;
			}
			return metaEntries;
		}

		#endregion
	}
}
