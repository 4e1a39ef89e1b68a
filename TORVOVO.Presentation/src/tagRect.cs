using System.Runtime.InteropServices;


namespace TORVOVO.Presentation
{
	/// <summary>
	/// Struct with four integers, which representing the coordinates of the left, top, right, and bottom edges of the rectangle.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct tagRECT
	{
		/// <summary>
		/// Sequential layout keeps these four ints in declared order, so the struct can be passed
		/// to native calls expecting a RECT. Right and bottom are end coordinates, not sizes: width
		/// is right minus left, e.g. left 10 and right 110 give 100.
		/// </summary>
		public int left;   //where it starts on x-axis
		public int top;    //where it starts on y-axis
		public int right;  //where it ends on x-axis
		public int bottom; //where it ends on y-axis

	}
}
