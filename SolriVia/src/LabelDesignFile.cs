/*
 * Wraps a UDF Design together with its LabelPartInfo and a string-to-string header dictionary that
 * backs most of the properties. Load deserializes a file or stream and requires a non-empty header
 * containing "PartInfo". CreateFromTemplate builds a new design whose template regions are clones
 * of the source regions, each paired with a blank region made from the part info, and carries over
 * selected data schemes, images and a copy of the header. SetLabelCopyCount sets the print length,
 * and CheckSizeFitToLineModeContent lines up the length of auto-repeat labels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using PrintEngine.Common;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using TORVOVO.CommonData;
using TORVOVO.Common.Components;
using Region = PrintEngine.UDF.Region;

namespace SolriVia
{
    public class LabelDesignFile
    {
        public const string HeaderKeyIsDuplicateEnds = "IsDuplicateEnds";
        private const string HeaderKeyAllowFreeFormText = "AllowFreeFormText";
        private const string HeaderKeyIsAutoRepeatLength = "UseAutoRepeatLength";
        private static string HeaderKeyLabelDesignFileId = "LabelDesignFileId";
        protected const string HeaderKeyFileFormat = "FileFormat";
        private const string HeaderKeyPrinterName = "PrinterName";
        private const string HeaderKeyPrinterDriverName = "PrinterDriverName";
        private const string HeaderKeyName = "Name";

        // Older design files with data stores deserialize only once legacy data support is registered.
        static LabelDesignFile()
        {
#pragma warning disable 618
            PrintEngine.UDF.LegacyData.LegacyDataInitializer.InitializeLegacyDataSupport();
#pragma warning restore 618
        }

		/// <summary>
		/// The constructor leaves this unset; Load and CreateFromTemplate assign it. Most
		/// properties read it without a null check.
		/// </summary>
		public Dictionary<string, string> HeaderData { get; protected set; }

		public bool AllowFreeFormText
        {
            // A missing key gives false. Values are written as lowercase "true"/"false" because
            // XmlConvert.ToBoolean rejects "True".
            get { return HeaderData.ContainsKey(HeaderKeyAllowFreeFormText) && XmlConvert.ToBoolean(HeaderData[HeaderKeyAllowFreeFormText]); }
            set { HeaderData[HeaderKeyAllowFreeFormText] = value.ToString().ToLowerInvariant(); }
        }

        public virtual bool IsTemplate
        {
            get
            {
                string formatValue;
                HeaderData.TryGetValue(HeaderKeyFileFormat, out formatValue);
                // L6T, L5T and MWT all count as templates, compared ignoring case, but the setter
                // only ever writes MWT or TORVOVO.
                return (String.Compare(formatValue, "L6T", StringComparison.OrdinalIgnoreCase) == 0 ||
                        String.Compare(formatValue, "L5T", StringComparison.OrdinalIgnoreCase) == 0 ||
                        String.Compare(formatValue, "MWT", StringComparison.OrdinalIgnoreCase) == 0);
            }
            set
            {
                SetHeaderValue(HeaderKeyFileFormat, value ? "MWT" : "TORVOVO");
            }
        }

        public bool IsAutoRepeatLength
        {
            get
            {
                string value;
                bool autoLength;
                // Written with Convert.ToString, which gives "True"/"False"; Boolean.TryParse
                // ignores case, and a missing or unparsable value reads as false.
                return HeaderData.TryGetValue(HeaderKeyIsAutoRepeatLength, out value) && Boolean.TryParse(value, out autoLength) && autoLength;
            }
            set { HeaderData[HeaderKeyIsAutoRepeatLength] = Convert.ToString(value); }
        }

        public string PrinterName
        {
            get { return GetHeaderValue(HeaderKeyPrinterName); }
            set { SetHeaderValue(HeaderKeyPrinterName, value); }
        }

        public string PrinterDriverName
        {
            get
            {
                string driverName = GetHeaderValue(HeaderKeyPrinterDriverName);
                // Falls back to PrinterName when no driver name is stored or it is empty.
                return string.IsNullOrEmpty(driverName) ? PrinterName : driverName;
            }
            set { SetHeaderValue(HeaderKeyPrinterDriverName, value); }
        }

        public string Name
		{
            get { return GetHeaderValue(HeaderKeyName); }
            set { SetHeaderValue(HeaderKeyName, value); }
		}

        public string LabelDesignFileId
        {
            get
            {
                // Reading the id can change the header: the first read stores a new GUID, and
                // later reads return that same value.
                this.AddFileIDToHeaderDataIfMissing();
                return this.GetHeaderValue(LabelDesignFile.HeaderKeyLabelDesignFileId);
            }
        }

        public void AddFileIDToHeaderDataIfMissing()
        {
            // A file with no header yet gets no id.
            if (this.HeaderData == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(this.GetHeaderValue(LabelDesignFile.HeaderKeyLabelDesignFileId)))
            {
                this.SetHeaderValue(LabelDesignFile.HeaderKeyLabelDesignFileId, Guid.NewGuid().ToString());
            }
        }

		public Design UdfDesign { get; private set; }

		public LabelPartInfo PartInfo { get; private set; }

		public string Path { get; set; }

		/// <summary>
		/// Both arguments are required; either one being null throws through ExceptionHelper.
		/// </summary>
		public LabelDesignFile(Design udfDesign, LabelPartInfo partInfo)
		{
			ExceptionHelper.EnsureArgumentNotNull(udfDesign, "udfDesign");
            ExceptionHelper.EnsureArgumentNotNull(partInfo, "partInfo");

			UdfDesign = udfDesign;
			PartInfo = partInfo;
		}

        /// <summary>
        /// Sets the LabelCopies property on each LabelContent belonging to the label.
        /// This is the primary method used by channels to set the length of a label.
        /// </summary>
        /// <param name="copyCount">The number of copies to print.</param>
        /// <returns>The number of copies printed (in the case where there
        /// are multiple regions, the number will be higher than <paramref name="copyCount"/>).</returns>
        public int SetLabelCopyCount(int copyCount)
        {
            // 10,000 is the highest value allowed. If that value is exceeded,
            //    IPS will throw an exception.
            const int MaxCopiesAllowed = 10000;

            int contentLength = 0;
            // Checks the per-content count first; the combined check below comes after the
            // assignments, so an over-limit total throws with LabelCopies already changed.
            if (copyCount < 1 || copyCount > MaxCopiesAllowed)
            {
                // Channel is invalid
                throw new ArgumentException(string.Format(Properties.Resources.LabelCountOutsideOfAcceptedRangeError, copyCount));
            }

            foreach (LabelContent content in UdfDesign.Regions.SelectMany(region => region.LabelContents))
            {
                content.LabelCopies = copyCount;
                // The total counts every content in every region. For example, 3 copies over 4
                // contents returns 12, while 3000 copies over 4 contents gives 12000 and throws.
                contentLength += copyCount;
            }

            if (contentLength > MaxCopiesAllowed)
            {
                throw new ArgumentException(string.Format(Properties.Resources.LabelCountTotalOutsideOfAcceptedRangeError, copyCount));
            }

            return contentLength;
        }

		public static LabelDesignFile CreateFromTemplate(LabelDesignFile templateFile)
		{
			ExceptionHelper.EnsureArgumentNotNull(templateFile, "templateFile");
			ExceptionHelper.EnsureArgumentNotNull(templateFile.HeaderData, "templateFile.HeaderData");
			ExceptionHelper.EnsureArgumentNotNull(templateFile.UdfDesign, "templateFile.UdfDesign");

			// The duplicate-ends branch below edits this source design itself, not the output.
			Design udfDesign = templateFile.UdfDesign;
			LabelPartInfo partInfo = templateFile.PartInfo;

			Design outputDesign = new Design();

			//Copy Counter data and preserve their IDs
			foreach (UdfDataScheme dataScheme in templateFile.UdfDesign.GetDataSchemes(x => x.DataAdapter is PrintEngine.UDF.Databinding.SerializedData.SerializedCounterDataAdapter))
			{
				if (dataScheme == null)
				{
					continue;
				}
				// Counter and multi-scheme schemes are passed over as the objects obtained from
				// the template, while the date-time schemes further down go through Clone().
				outputDesign.AddDataScheme(dataScheme);
			}
            foreach (UdfDataScheme dataScheme in templateFile.UdfDesign.GetDataSchemes(x => x.DataAdapter is PrintEngine.UDF.Databinding.CombinedFields.MultiSchemeAdapter))
            {
                if (dataScheme == null)
                {
                    continue;
                }
                outputDesign.AddDataScheme(dataScheme);
            }

            // Runs before the regions are cloned, so the clones carry the emptied template text.
            // Each mirror-linked twin returned by the update is made read-only.
            if (templateFile.IsDuplicateEnds)
            {
                foreach (var region in udfDesign.Regions)
                {
                    foreach (var content in region.LabelContents)
                    {
                        foreach (var entity in content.LabelEntities.GetNonContainerEntities<RichTextEntity>())
                        {
                            if (entity.IsTemplate)
                            {
                                entity.Value.Text = string.Empty;
                                foreach (var twinEntity in entity.UpdateValueForMirrorLinkedEntities())
                                {
                                    twinEntity.IsReadOnly = true;
                                }
                            }
                        }
                    }
                }
            }

            // Each source region yields one cloned template region and one blank output region
            // built from partInfo, so both lists end up the same length and in the same order.
            foreach (Region templateRegion in udfDesign.Regions.Select(r => r.Clone(true)))
			{
				templateRegion.OwnerDesign = outputDesign;
				templateRegion.SetIsTemplateFlagOnAllObjects();
				outputDesign.TemplateRegions.Add(templateRegion);
				foreach (var regionText in templateRegion.LabelEntities.GetNonContainerEntities<RichTextEntity>())
				{
					regionText.IsFixedSize = true; // this will disable scaling variable text.
				}

				var outputRegion = partInfo.CreateRegion(outputDesign, false);
				outputDesign.Regions.Add(outputRegion);
			}
			// Images are taken from the source design; the cloned regions are already attached to
			// outputDesign by this point.
			outputDesign.CloneImageStorage(udfDesign);

            //Copy DateTimeData
            foreach (UdfDataScheme dateTimeData in udfDesign.GetDataSchemes(x => x.TypeId == BoundDataTypeGuids.DateTimeData))
            {
                outputDesign.AddDataScheme(dateTimeData.Clone());
            }

            var outputLabelFile = new LabelDesignFile(outputDesign, partInfo)
            {
		        HeaderData = new Dictionary<string, string>(templateFile.HeaderData)
		    };
		    return outputLabelFile;
		}

		private RichTextStack GetRichTextStackInstance(Region region, Guid zoneId, int labelIndex, UdfFont defaultFont)
        {
            // Returns the concrete type, so CheckSizeFitToLineModeContent can reach
            // GetMaxLengthInInchesNeeded and UpdateLength. The public overloads expose only the
            // interface.
            return new RichTextStack(this, region, zoneId, labelIndex, defaultFont);
        }

		public IRichTextStack GetRichTextStack(Region region, Guid zoneId, int labelIndex, UdfFont defaultFont)
        {
			return GetRichTextStackInstance(region, zoneId, labelIndex, defaultFont);
        }

		public IRichTextStack GetRichTextStack(Region region, Guid zoneId, int labelIndex)
        {
            // Passes a null default font.
            return this.GetRichTextStack(region, zoneId, labelIndex, null);
        }

        public void CheckSizeFitToLineModeContent(int minLineNumber, int labelNumber, UdfFont defaultFont, Action<PrintEngine.LabelEditor.CommandHistory.IHistoryItem> pushHistory)
        {
            // Does nothing unless the header marks the file as auto-repeat length.
            if (IsAutoRepeatLength)
            {
                List<RichTextStack> linkedRichTextStackCollection = new List<RichTextStack>();
                // A part with no zones still yields one default zone id, so each region still gets
                // a stack.
                var richTextZones = PartInfo.Zones.Select(x => x.Id).DefaultIfEmpty();
                // One stack per zone and region pair. For example, 2 zones and 3 regions give 6
                // stacks.
                foreach (var zoneId in richTextZones)
                {
                    foreach (Region region in UdfDesign.Regions)
                    {
                        linkedRichTextStackCollection.Add(this.GetRichTextStackInstance(region, zoneId, labelNumber, defaultFont));
                    }
                }
                double? maxLength = null;
                foreach (var linkedRichTextStack in linkedRichTextStackCollection)
                {
                    var currentLength = linkedRichTextStack.GetMaxLengthInInchesNeeded(minLineNumber);
                    if (currentLength.HasValue)
                    {
                        // Keeps the largest length any stack reports. If none reports one,
                        // maxLength stays null and null is passed to every stack.
                        maxLength = maxLength.HasValue ? Math.Max(maxLength.Value, currentLength.Value) : currentLength;
                    }
                }
                foreach (var linkedRichTextStack in linkedRichTextStackCollection)
                {
                    // Every stack gets the same length, so linked regions and zones stay equal in
                    // size.
                    linkedRichTextStack.UpdateLength(maxLength);
                }
            }
        }

		public static LabelDesignFile Load(string labelFilePathName)
		{
			// A missing file throws FileNotFoundException here, outside the try, so it is not
			// wrapped.
			if (! File.Exists(labelFilePathName))
			{
				throw new FileNotFoundException(string.Format(Properties.Resources.LabelFileNotFoundFormat, labelFilePathName));
			}

            try
            {
                using (var stream = new FileStream(labelFilePathName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    LabelDesignFile result = Load(stream);
                    // Only this overload sets Path; files loaded from a stream have none.
                    result.Path = labelFilePathName;
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Any other failure, including the ArgumentException from the stream overload,
                // becomes a FileLoadException whose message is the path and whose inner exception
                // is the cause.
                throw new FileLoadException(labelFilePathName, ex);
            }
		}

		public static LabelDesignFile Load(Stream stream)
		{
			UdfSerializer serializer = new UdfSerializer();
			// The stream is rewound first, so it must support seeking.
			stream.Seek(0, SeekOrigin.Begin);
			Dictionary<string, string> headerData;
			Design labelDesign;
			try
			{
				labelDesign = serializer.Deserialize(stream, out headerData);
			}
			catch (InvalidFileFormatException formatException)
			{
				// Only a format error is turned into ArgumentException; other deserialization
				// errors pass through unchanged.
				throw new ArgumentException(Properties.Resources.ErrorMessageBadTemplateFile, formatException);
			}
			if (headerData == null || headerData.Count < 1)
			{
				throw new FileLoadException(Properties.Resources.LabelFileAppearsInvalid);
			}
			string partInfoStr;
			if (!headerData.TryGetValue("PartInfo", out partInfoStr))
			{
				throw new FileLoadException(Properties.Resources.LabelFileHasNoHeader);
			}

			// The "PartInfo" header entry is the only source of the part definition.
			LabelPartInfo partInfo = LabelPartInfo.CreateFromBasicData(partInfoStr);
		    var labelDesignFile = new LabelDesignFile(labelDesign, partInfo)
		    {
		        HeaderData = headerData
		    };
		    return labelDesignFile;
		}

		public bool IsDuplicateEnds
        {
            // A missing key gives false; a stored value must be one that XmlConvert.ToBoolean
            // accepts.
            get { return HeaderData.ContainsKey(HeaderKeyIsDuplicateEnds) && XmlConvert.ToBoolean(HeaderData[HeaderKeyIsDuplicateEnds]); }
        }

        protected string GetHeaderValue(string key)
	    {
            string value = String.Empty;
	        // Returns null for a missing key, because TryGetValue overwrites the empty-string
	        // start value.
	        return HeaderData.TryGetValue(key, out value) ? value : null;
	    }

        protected void SetHeaderValue(string key, string value)
        {
            // Adds the key or overwrites it, so a null value is stored rather than removing the
            // key.
            if (!HeaderData.ContainsKey(key))
            {
                HeaderData.Add(key, value);
            }
            else
            {
                HeaderData[key] = value;
            }
        }
	}
}
