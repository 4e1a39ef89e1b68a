/*
 * Keeps a user-editable parts database in one XML file on disk, on top of the loading and saving
 * that PartsDatabase provides, and adds a list of printer part adjustments stored in the same
 * file. Load creates the file through SaveAs when it is missing; otherwise it reads the
 * adjustments and then hands the file to the base loader. Save writes the base data first and then
 * adds the adjustments to the file just written. Both paths end by recording the file's size and
 * write time, which CustomPartsFileWasChanged compares against to tell whether the file has
 * changed since.
 */
#region using directives

using PrintEngine.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

#endregion

namespace PrintEngine.LabelPartsDB
{
	public class CustomPartsDatabase : PartsDatabase
	{
		#region consts
		private const string PRINTER_ADJUSTMENTS_NODE = "PrinterPartAdjustments";
		private const string PRINTER_ADJUSTMENT = "PrinterAdjustment";
		#endregion

		#region private fields

		private readonly ObservableCollectionEx<LabelPartInfo> m_parts = new ObservableCollectionEx<LabelPartInfo>();

		/// <summary>
		/// a cache of the file information of the custom database on disk
		/// </summary>
		private System.IO.FileInfo _customDatabaseFileInfo = null;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="CustomPartsDatabase" /> class.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		public CustomPartsDatabase(string filePath)
		{
			FilePath = filePath;
			StandardPartsAdjustments = new List<PrinterPartAdjustment>();
		}

		/// <summary>
		/// Hides the base member but returns the same collection, so callers get an ICollection
		/// view of the base parts.
		/// </summary>
		public new ICollection<LabelPartInfo> Parts
		{
			get { return base.Parts; }
		}

		public event EventHandler CustomPartsFileChanged;
		private void RaiseCustomPartsFileChangedEvent()
		{
			if (CustomPartsFileChanged != null)
			{
				CustomPartsFileChanged(this, null);
			}
		}

		/// <summary>
		/// With no recorded snapshot, any existing file counts as changed. Otherwise a different
		/// length or UTC write time counts as a change, and any error while reading the file's
		/// details, such as the file having been deleted, also reports a change.
		/// </summary>
		public bool CustomPartsFileWasChanged
		{
			get
			{
				if(_customDatabaseFileInfo == null)
				{
					if (System.IO.File.Exists(FilePath))
					{
						return true;
					}
					return false;
				}
				else
				{
					try
					{
						var newFileInfo = new FileInfo(_customDatabaseFileInfo.FullName);
						var sizeWasChanged = newFileInfo.Length != _customDatabaseFileInfo.Length;
						var timeWasChanged = newFileInfo.LastWriteTimeUtc != _customDatabaseFileInfo.LastWriteTimeUtc;
						return sizeWasChanged || timeWasChanged;
					}
					catch
					{
						return true;
					}
				}
			}
		}

		public ICollection<PrinterPartAdjustment> StandardPartsAdjustments { get; set; }

		protected String FilePath { get; set; }

		public new void Load()
		{
			// A missing file is created from the in-memory data; the finally records the snapshot
			// even when SaveAs throws.
			if (!System.IO.File.Exists(FilePath))
			{
				try
				{
					SaveAs(FilePath);
				}
				finally
				{
					SaveModificationTimestamp();
				}
			}
			else
			{
				SaveModificationTimestamp();
				// Adjustments are read from the same file before the base loader runs.
				LoadStandardPartsAdjustments(FilePath);
				base.Load(FilePath, null, null);
			}
		}

		public void Save()
		{
			try
			{
				SaveAs(FilePath);
				// Must come after SaveAs, because it reopens the file SaveAs just wrote and adds
				// the adjustment nodes to it.
				SaveStandardPartsAdjusments(FilePath);
				RaiseCustomPartsFileChangedEvent();
			}
			finally
			{
				// Taken after both writes, so this object's own save is not later reported by
				// CustomPartsFileWasChanged.
				SaveModificationTimestamp();
			}
		}

		public bool Contains(Guid partId)
		{
		    // Linear scan over all parts, comparing ids.
		    return Parts.Any(item => item.Id == partId);
		}

		protected override void ClearData()
		{
			PrinterTypes.Clear();
			Families.Clear();
			ClearParts();
			TapeColors.Clear();
			RibbonColors.Clear();
		}

		private void SaveStandardPartsAdjusments(string filePath)
		{
			if (String.IsNullOrEmpty(filePath)) throw new ArgumentNullException("filePath");
			var xmlDoc = new XmlDocument();
			xmlDoc.Load(filePath);
			var root = xmlDoc.DocumentElement ?? xmlDoc.CreateElement("PartsDatabase");
			var printerAdjustmentsNode = root.SelectSingleNode(PRINTER_ADJUSTMENTS_NODE);
			if (printerAdjustmentsNode == null)
			{
				printerAdjustmentsNode = xmlDoc.CreateElement(PRINTER_ADJUSTMENTS_NODE);
				root.AppendChild(printerAdjustmentsNode);
			}
			foreach (var item in StandardPartsAdjustments)
				item.SaveToXml(xmlDoc, printerAdjustmentsNode);
			xmlDoc.Save(filePath);
		}

		private void LoadStandardPartsAdjustments(string filePath)
		{
			var xmlDoc = GetXmlDocument(filePath);
			// Only PRINTER_PART_PAIR children are read; if the section is absent, the list is left
			// empty.
			var partNodes = xmlDoc.SelectNodes("./PartsDatabase/PrinterPartAdjustments/PRINTER_PART_PAIR");
			StandardPartsAdjustments.Clear();
			if (partNodes != null)
				foreach (XmlNode item in partNodes)
				{
					var pair = new PrinterPartAdjustment();
					pair.LoadFromXml(item);
					// Adds to the list, which was cleared above, so loading twice does not duplicate
					// entries.
					StandardPartsAdjustments.Add(pair);
				}
		}

		/// <summary>
		/// Saves the modification timestamp.
		/// </summary>
		private void SaveModificationTimestamp()
		{
			try
			{
				var fileInfo = new System.IO.FileInfo(FilePath);
				// Refresh makes the cached length and write time reflect the file as it is now; on
				// failure the null snapshot makes the change check fall back to a plain existence
				// test.
				fileInfo.Refresh();
				_customDatabaseFileInfo = fileInfo;
			}
			catch
			{
				_customDatabaseFileInfo = null;
			}
		}
	}
}
