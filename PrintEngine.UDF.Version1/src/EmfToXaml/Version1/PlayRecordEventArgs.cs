/*
 * Declares a callback that takes a record index and returns a boolean.
 */
namespace EmfToXaml.Version1
{
	public delegate bool PlayRecordEventHandler(int metaRecordIndex);
}
