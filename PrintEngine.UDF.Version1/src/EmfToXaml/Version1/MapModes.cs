/*
 * Enumerates eight mapping modes that select coordinate units, numbered 1 through 8.
 */
namespace EmfToXaml.Version1
{
	public enum MapModes
	{
		Anisotropic = 8,
		HiEenglish = 5,
		HiMetric = 3,
		Isotropic = 7,
		LoEnglish = 4,
		LoMetric = 2,
		Text = 1,
		Twips = 6
	}
}
