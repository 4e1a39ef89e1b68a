/*
 * Lists the identifiers of the shape and text tool types as GUID strings, one constant per kind.
 * These can be parsed into Guid values for matching, as EntityFactory.GetLabelObject expects.
 */
namespace PrintEngine.BuildUDF
{
    /// <summary>
    /// Constants are copied into each referencing assembly at compile time, so changing a value
    /// means rebuilding every caller.
    /// </summary>
    public class UDFGuids
    {
		public const string RichText = "CFBE4EB0-037B-11DE-8C30-0800200C9A66";

		public const string Image = "006A4243-C44E-47D3-86E4-690ADD99A87E";

		public const string Line = "013E87E5-604E-4E45-A7A4-F12DCC08DCA3";

        public const string Rectangle = "2B0AA1D3-9929-4DCA-8D3D-278440B6CAD6";

		/// <summary>
		/// Some values mix lower-case hex digits. Guid.Parse accepts either case, but an ordinal
		/// string comparison against upper-case text would not match them.
		/// </summary>
		public const string PolyPoly = "29B9DF15-31AE-48e3-8EC7-C8F2C914C8A5";

		public const string Triangle = "62A6B413-AABA-4BEB-AEDB-157C2D4FC92C";

		public const string Star = "91A6BE04-8A46-4D05-8F0B-D96724889881";

		public const string Seal = "7876E665-BDC8-402B-956E-E7C2B93F08B7";

		public const string AdvancedArrow = "DED16C30-0089-450D-A63A-9FFCB1DDE14E";

        public const string EuropeanArrow = "DB2F95AB-B60D-4708-A8B3-2D4D35C5429D";

		public const string Arrow = "1B5D2F3F-2967-4F5E-89E9-BCC2DEC25FCC";

		public const string Circle = "42E4C69D-05E6-4fa1-9935-E4B3BDCD35F6";
		
		public const string Cross = "E1C551BA-305D-4561-8DED-171ECCD97F23";
		
		public const string Diamond = "278185D4-8DD1-4630-A917-D7E67B726543";

		public const string Ellipse = "B189B123-0199-4ECA-9824-A3EB05D939B4";

		public const string ProhibitedCircle = "3DE89CB2-E954-4C73-B82B-6112C4E17824";

		public const string RoundedRectangle = "319EB7FC-6DF1-4B24-867E-E1A7C7209921";

		public const string Square = "C01BD149-5545-42E4-B1BA-F1D6A3F9286B";

		public const string RoundedTriangle = "77B2DA73-1FC1-4B19-BF01-D6AA30F42A6D";

		public const string TextArt = "B12C7FD5-363B-4ffb-88FC-DA3EBA36F919";

		public const string TextOnArc = "220D10C6-7113-4949-AE8E-EEB6ABA03A37";

		public const string TemplateText = "F69D13A3-48FB-4ABB-97D5-64414CC15B2B";

		public const string TemplateImage = "A01C2EE7-92DC-4E37-B440-D677516414B1";
    }
}
