/*
 * Enumerates background modes: Transparent is 1 and Opaque is 2.
 */
namespace EmfToXaml.Version1
{
	public enum BackModes
	{
		Opaque = 2,
		Transparent = 1
	}
}
