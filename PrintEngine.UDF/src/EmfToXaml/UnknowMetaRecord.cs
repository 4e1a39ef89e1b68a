	
namespace EmfToXaml
{
    /// <summary>
    /// A unknown meta record.
    /// </summary>
    public class UnknowMetaRecord : EmfMetaRecord
    {
    }
}
