/*
 * Keeps per-user in-app tip flags in the key/value store of SettingsBase, and writes them as XML
 * to a file named after the Windows user. The constructor fixes the storage path and sets
 * ShowAllTips to true by default. SetValue stores further flags by id, and SaveToStorage
 * serializes the whole settings dictionary to that file.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Link360.Common;
using TORVOVO.Core.Application;

namespace TORVOVO.Presentation
{
	public class InAppTipSettings : SettingsBase
	{
	    // Public Static Fields //
		public const string InAppTips_AllTipsId = "InAppTips_ShowAllTips";

	    // Properties //
		public bool InAppTips_ShowAllTips
		{
			// The stored value is unboxed directly, so there must be a bool under this key; the
			// constructor stores one.
			get { return (bool)GetByKey(InAppTips_AllTipsId); }
			set { SetByKey(InAppTips_AllTipsId, value); }
		}

	    // Constructor //
		public InAppTipSettings(string addinsCommonDataPath, string applicationId = "Shell") : base(applicationId)
		{
			StoragePath = Path.Combine(addinsCommonDataPath, Environment.UserName + ".InAppTipSettings.xml");

			InAppTips_ShowAllTips = true;
		}

	    // Public Methods //
		public void SetValue(string id, bool value)
		{
			SetByKey(id, value);
		}

		public void SaveToStorage()
		{
			FileStream fileStream = null;
			var serializer = new XmlSerializer(typeof(XmlSerializableDictionary<string, object>));

			try
			{
				if (!Directory.Exists(Path.GetDirectoryName(StoragePath))) Directory.CreateDirectory(Path.GetDirectoryName(StoragePath));

				// An existing file is first read back only to detect malformed XML. An
				// InvalidOperationException that wraps an XmlException deletes and recreates the
				// file. Any other read error falls to the outer catch, and nothing is written.
				if (File.Exists(StoragePath))
				{
					// This is a fix for the problem with corrupt XML which was generated in older builds
					var deserializedSettings = new XmlSerializableDictionary<string, object>();

					try
					{
						fileStream = new FileStream(StoragePath, FileMode.Open);
						deserializedSettings = (XmlSerializableDictionary<string, object>)serializer.Deserialize(fileStream);
					}

					catch (InvalidOperationException xmlException) when (xmlException.InnerException is XmlException)
					{
						// Just ignore and load defaults. It will overwrite incorrect content afterwards
						fileStream?.Close();
						File.Delete(StoragePath);
						fileStream = new FileStream(StoragePath, FileMode.Create);
					}

					fileStream.Close();
					// Reopening with Truncate empties the file, so the new XML replaces the old
					// content instead of overwriting only its start.
					fileStream = new FileStream(StoragePath, FileMode.Truncate);
				}
				else
				{
					fileStream = new FileStream(StoragePath, FileMode.Create);
				}

				serializer.Serialize(fileStream, _settingsDictionary);
			}
			catch { }
			finally 
			{ 
				// Every failure in saving is swallowed, and this block still closes whichever
				// stream is open.
				if (fileStream != null) fileStream.Close();
			}
		}
	}
}
