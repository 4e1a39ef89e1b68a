namespace HotShapes
{
	/// <summary>
	/// HotShape item is a FactoryItem. To avoid adding a circular reference from the Hotlink project to the HotShapes 
	/// project, the guids are listed.
	/// </summary>
	public class HotShapeGuids
	{
		/// <summary>
		/// These strings must match the tools' ToolGuid values, as ProhibitedCircleTool,
		/// SquareTool, RoundedRectangleTool, TriangleTool, StarTool and SealTool do; factory
		/// lookups go by GUID.
		/// </summary>
		public const string Circle = "42E4C69D-05E6-4fa1-9935-E4B3BDCD35F6";
		public const string Arrow = "1B5D2F3F-2967-4F5E-89E9-BCC2DEC25FCC";
		public const string ProhibitedCircleTool = "3DE89CB2-E954-4C73-B82B-6112C4E17824";
		public const string EllipseTool = "B189B123-0199-4ECA-9824-A3EB05D939B4";
		public const string SquareTool = "C01BD149-5545-42E4-B1BA-F1D6A3F9286B";
		public const string DiamondTool = "278185D4-8DD1-4630-A917-D7E67B726543";
		public const string Arc3PtTool = "9995D501-3380-401e-8478-51D97DA015FC";
		public const string CrossTool = "E1C551BA-305D-4561-8DED-171ECCD97F23";
		public const string RectangleHotShapeTool = "AD6D44DE-5C29-437D-9D1F-8351EC5454DB";
        public const string RoundedRectangleTool = "319EB7FC-6DF1-4B24-867E-E1A7C7209921";
		public const string TriangleTool = "62A6B413-AABA-4BEB-AEDB-157C2D4FC92C";
		public const string StarTool = "91A6BE04-8A46-4D05-8F0B-D96724889881";
		public const string SealTool = "7876E665-BDC8-402B-956E-E7C2B93F08B7";
        public const string PolygonTool = "8AEEC083-B35F-4C2C-8045-579CAD1D234E";
	}
}
