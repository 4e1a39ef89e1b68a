/*
 * Turns each incoming work item into a fresh, editable label design and stores it on the item
 * under "GeneratedLabelFile". Init loads the channel's configured template once and records its
 * last write time. ProcessWorkItem then passes parent items through untouched, builds per-entry
 * designs when the item carries a DefaultTemplateOverride, and otherwise copies the cached
 * template after checking that the file on disk has not changed. All density updates and template
 * copies run under one static lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SimpleChannels;
using SimpleChannels.Exceptions;
using PrintEngine.BarcodeLibrary.Renderer;
using PrintEngine.LabelPartsDB;

namespace SolriVia
{
	public class GenerateDesignFileStep : ChannelStepBase
	{
		public GenerateDesignFileStep(string name, IWorkQueue inq, IWorkQueue outq)
			: base(name, Properties.Resources.DesignFileStepReportName, inq, outq)
		{
		}

		/// <summary>
		/// Static, so it serialises density updates and template copies across every instance of
		/// this step, not only within one channel.
		/// </summary>
		static readonly object GenerateLock = new object();
		string _templatePathName;
		string _channelName;
		LabelDesignFile _sourceTemplate;
		/// <summary>
		/// UTC write time captured in Init; ProcessWorkItem compares it with the file on disk to
		/// detect edits made after the channel was configured.
		/// </summary>
		DateTime _sourceTemplateModifiedDate;

		public override void Init(ChannelConfigBase configBase)
		{
			// Throws InvalidCastException if a configuration of another type is passed.
			ChannelConfig conf = (ChannelConfig)configBase;
			_templatePathName = conf.TemplateFullPath;
			_channelName = configBase.ChannelName;
			try
			{
				// A blank or whitespace path skips loading, leaving _sourceTemplate unset.
				if (!String.IsNullOrWhiteSpace(_templatePathName))
				{
					_sourceTemplate = LabelDesignFile.Load(_templatePathName);
					_sourceTemplateModifiedDate = File.GetLastWriteTimeUtc(_templatePathName);
				}
			}
			catch (Exception ex)
			{
				// Any load or file-time failure is rethrown as a configuration error that names
				// the template path and the channel, with the original as inner exception.
				throw new ChannelConfigurationException(
					String.Format(Properties.Resources.CannotLoadTemplateForChannelFormat, _templatePathName, conf.ChannelName), ex);
			}
		}

		protected override WorkItem ProcessWorkItem(WorkItem incomingItem)
		{
			// Allow parent work items to pass through this step (No-op)
			WorkItemType workItemType;
			// Parent items skip generation and go on to the next queue unchanged.
			if (incomingItem.TryGetField<WorkItemType>("WorkItemType", out workItemType) &&
			    workItemType == WorkItemType.Parent)
			{
				return incomingItem;
			}

			// Check for a template override parameter.
			DefaultTemplateOverride templateOverride;
			// An override replaces the configured template entirely; the cached _sourceTemplate is
			// not used on this path.
			if (incomingItem.TryGetField("DefaultTemplateOverride", out templateOverride))
			{
				GenerateDesignFiles(incomingItem, templateOverride);
				return incomingItem;
			}

			// If the template was edited after Init, processing stops rather than printing from a
			// stale copy. A deleted file does not trigger this, because File.Exists is checked
			// first.
			if (File.Exists(_templatePathName) && File.GetLastWriteTimeUtc(_templatePathName) != _sourceTemplateModifiedDate)
			{
				throw new ChannelConfigurationException(string.Format(Properties.Resources.TemplateFileChangedErrorFormat, _templatePathName, _channelName, _sourceTemplateModifiedDate, File.GetLastWriteTimeUtc(_templatePathName)));
			}

			// Create blank label for copying
			lock (GenerateLock)
			{
				DensityCalculatorHelper.UpdateBarcodesToOptimumDensity(
					_sourceTemplate.PrinterDriverName,
					_sourceTemplate.UdfDesign,
					0);

				// The copy holds the template regions plus blank part regions, so later steps can
				// fill it without touching the cached template.
				LabelDesignFile labelFile = LabelDesignFile.CreateFromTemplate(_sourceTemplate);
				incomingItem.SetField("GeneratedLabelFile", labelFile, true);
			}
            return incomingItem;
		}

		private void GenerateDesignFiles(WorkItem incomingItem, DefaultTemplateOverride templateOverride)
		{
			lock (GenerateLock)
			{
				LabelPartInfo partInfo = null;
				foreach (KeyValuePair<string, TemplateOverrideItem> overrideItem in templateOverride)
				{
					TemplateOverrideItem item = overrideItem.Value;
					// Each entry gets its own design, loaded from disk through
					// ValidateTemplateFilePath, so a path without the right extension can still
					// resolve.
					LabelDesignFile sourceTemplate = LabelDesignFile.Load(ValidateTemplateFilePath(item.TemplateFile));
					if (partInfo != null)
					{
						// Every override template must use the same part as the first one loaded.
						// For example, entries "A" and "B" on different part ids throw, naming
						// "B".
						if (!sourceTemplate.PartInfo.Id.Equals(partInfo.Id))
						{
							throw new ChannelConfigurationException(
								string.Format(
									Properties.Resources.GenerateDesignFileStep_TemplateOverridePartInfoMismatchErrorMessage,
									overrideItem.Key, _channelName));
						}
					}
					partInfo = sourceTemplate.PartInfo;
					DensityCalculatorHelper.UpdateBarcodesToOptimumDensity(
						sourceTemplate.PrinterDriverName,
						sourceTemplate.UdfDesign,
						0);
					LabelDesignFile labelFile = LabelDesignFile.CreateFromTemplate(sourceTemplate);
					item.DesignFile = labelFile;
				}
				// As a fallback the system expects there will always be a value for the default
				// So since we don't pass in a default template file / content when doing an override, just use
				// the first value in the list
				TemplateOverrideItem firstOverrideItem = templateOverride.GetFirstOrDefault();
				// The first entry's template is loaded and copied a second time, so the item's
				// GeneratedLabelFile is a separate object from that entry's DesignFile.
				LabelDesignFile defaultSourceTemplate = LabelDesignFile.Load(ValidateTemplateFilePath(firstOverrideItem.TemplateFile));
				DensityCalculatorHelper.UpdateBarcodesToOptimumDensity(
					defaultSourceTemplate.PrinterDriverName,
					defaultSourceTemplate.UdfDesign,
					0);
				LabelDesignFile defaultLabelFile = LabelDesignFile.CreateFromTemplate(defaultSourceTemplate);
				incomingItem.SetField("GeneratedLabelFile", defaultLabelFile, true);
			}
		}

		/// <summary>
		/// Resolves a template path by trying the path as given, then the same name with ".bwt",
		/// then with ".l6t".
		/// </summary>
		private string ValidateTemplateFilePath(string filePath)
		{
			string updatedfilePath = filePath;
			if (File.Exists(filePath))
			{
				return updatedfilePath;
			}
			if (File.Exists(updatedfilePath = Path.ChangeExtension(filePath,".bwt")))
			{
				return updatedfilePath;
			}
			if (File.Exists(updatedfilePath = Path.ChangeExtension(filePath,".l6t")))
			{
				return updatedfilePath;
			}
			// When no candidate exists, returns the path with its extension lowercased. For
			// example, a missing "a.L6T" with no "a.bwt" or "a.l6t" beside it returns "a.l6t", and
			// LabelDesignFile.Load later throws FileNotFoundException for it.
			return Path.ChangeExtension(filePath, Path.GetExtension(filePath).ToLower());
		}
	}
}
