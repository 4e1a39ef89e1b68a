/*
 * Enums for work-item role, definition option and sample category; the first member of each is its
 * default.
 */
using System.Xml.Serialization;

namespace SolriVia
{
	public enum WorkItemType
	{
		Regular,
		Parent,
		Child
	}

	public enum DefinitionOption
	{
		None,
		IPAddress,
		LocalWatchFolder
	}
	public enum EPlanSampleCategory
	{
		None,
		RailsDucts,
		Components,
		Connections,
		Cables,
		Other
	}
}
