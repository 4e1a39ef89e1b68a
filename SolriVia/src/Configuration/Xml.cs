namespace SolriVia.Configuration
{
	/// <summary>
	/// The tag and attribute names as the serializers name them; each points at its entry in Markup.
	/// </summary>
	internal static class Xml
	{
		/// <summary>
		/// Each constant takes its value from Markup, so a tag or attribute is renamed in Markup
		/// alone, while the serializers keep using these names. Being const, the value is fixed
		/// into every caller when the code is compiled.
		/// </summary>
		internal const string NameAttributeName = Markup.Attribute.Name;
		internal const string PathAttributeName = Markup.Attribute.Path;
		internal const string FilenameAttributeName = Markup.Attribute.FileName;
		internal const string FilepathAttributeName = Markup.Attribute.FilePath;
		internal const string ValueAttributeName = Markup.Attribute.Value;
		internal const string ColumnNameAttributeName = Markup.Attribute.ColumnName;
		internal const string DelimiterAttributeName = Markup.Attribute.Delimiter;
		internal const string EncapsulatorAttributeName = Markup.Attribute.Encapsulator;
		internal const string HasHeaderRowAttributeName = Markup.Attribute.HasHeaderRow;
		internal const string EnableTemplateOverrideByRowAttributeName = Markup.Attribute.EnableTemplateOverrideByRow;
		internal const string UseSelectedTemplateListAttributeName = Markup.Attribute.UseSelectedTemplateList;
		/// <summary>
		/// From here to VerifyInstalledPart the serializer name differs from the Markup name, for
		/// example FriendlyName for PrinterFriendlyName. The string written is still the Markup
		/// one.
		/// </summary>
		internal const string FriendlyNameAttributeName = Markup.Attribute.PrinterFriendlyName;
		internal const string DuplicateToSide2AttributeName = Markup.Attribute.PrinterDuplicateDataSide2;
		internal const string PrintSide2InReverseAttributeName = Markup.Attribute.PrinterSecondSideReverse;
		internal const string ReverseOrderAttributeName = Markup.Attribute.PrintReverse;
		internal const string SeparatorAtStartAttributeName = Markup.Attribute.PrintSeparatorAtStart;
		internal const string SeparatorAtEndAttributeName = Markup.Attribute.PrintSeparatorAtEnd;
		internal const string VerifyInstalledPartAttributeName = Markup.Attribute.VerifyInstalledPart;

		/// <summary>
		/// Element names, kept apart from the attribute names so that a tag and an attribute may
		/// share a word.
		/// </summary>
		internal static class TagName
		{
			internal const string Config = Markup.Tag.Config;
			internal const string PrintChannel = Markup.Tag.PrintChannel;
			internal const string ConvertChannel = Markup.Tag.ConvertChannel;
			internal const string ControlVariables = Markup.Tag.ControlVariables;
			internal const string LabelCountOverride = Markup.Tag.LabelCountOverride;
			internal const string PrinterOverride = Markup.Tag.PrinterOverride;
			internal const string TemplateOverride = Markup.Tag.TemplateOverride;
			internal const string AdapterSettings = Markup.Tag.AdapterSettings;
			internal const string FieldMap = Markup.Tag.FieldMap;
			internal const string TemplateOverrideFieldMaps = Markup.Tag.TemplateOverrideFieldMaps;
			internal const string OverrideFieldMap = Markup.Tag.OverrideFieldMap;
			internal const string OverrideTemplateFilepath = Markup.Tag.OverrideTemplateFilepath;
			internal const string Defaults = Markup.Tag.Defaults;
			internal const string Template = Markup.Tag.Template;
			internal const string SampleData = Markup.Tag.SampleData;
			internal const string LabelCount = Markup.Tag.LabelCount;
			internal const string Printer = Markup.Tag.Printer;
			/// <summary>
			/// TwoSidedInfo is the serializers' name for Markup.Tag.TwoSidedPrinting.
			/// </summary>
			internal const string TwoSidedInfo = Markup.Tag.TwoSidedPrinting;
		}
	}
}
