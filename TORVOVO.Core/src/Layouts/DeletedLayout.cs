/*
 * Holds a layout's ID and file name as two settable strings.
 */
namespace TORVOVO.Core.Layouts
{
    public class DeletedLayout
    {
        public string LayoutID { get; set; }
        public string FileName { get; set; }
    }
}
