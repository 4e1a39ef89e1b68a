/*
 * Declares the handler signature for events raised before a record is converted.
 */
namespace EmfToXaml.Version1
{
	public delegate void BeforeConvertRecordEventHandler(object sender, BeforeConvertRecordEventArgs e);
}
