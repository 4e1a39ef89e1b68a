/*
 * Declares the handler signature for events raised after a record is converted.
 */
namespace EmfToXaml.Version1
{
	public delegate void AfterConvertRecordEventHandler(object sender, AfterConvertRecordEventArgs e);
}
