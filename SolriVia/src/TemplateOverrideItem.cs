using System.Collections.Generic;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;

namespace SolriVia
{
	/// <summary>
	/// One template of a template override: its file, the rows that use it (written to InputFile),
	/// their printer and copy counts, and the data scheme and design built from them by later steps.
	/// </summary>
	public class TemplateOverrideItem
	{
		public string TemplateFile { get; set; }
		public string InputFile { get; set; }
		public string Printer { get; set; }
		public List<string> LabelCopiesList { get; set; }
		public UdfDataScheme DataScheme { get; set; }
		public LabelDesignFile DesignFile { get; set; }
	}
}
