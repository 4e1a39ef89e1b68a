/*
 * String constants for analytics: an application name, an action category, and one label for each
 * print-page event. Every print-page label begins with the same Print page. prefix followed by the
 * field it describes.
 */
namespace SolriVia
{
	public static class GoogleAnalyticsConstants
	{
		//general
		public const string DataAutomationNameAppName = "DataAutomation";
		public const string ActionCategoryDataAutomation = "Data Automation";

		//printing events
		public const string DateTimePrintEvent = "Print page. Date Time";
		public const string ChannelNumberPrintEvent = "Print page. Channel Number";
		public const string TemplateNamePrintEvent = "Print page. Template Name";
		public const string FileIDPrintEvent = "Print page. File ID";
		public const string NumberofLabelsPrintEvent = "Print page. Number of Labels";
		public const string PrinterNamePrintEvent = "Print page. Printer Name";
        public const string EPlanUserEvent = "Print page. EPlan User";
        public const string EPlanCategory = "Print page. EPlan Category";
    }
}
