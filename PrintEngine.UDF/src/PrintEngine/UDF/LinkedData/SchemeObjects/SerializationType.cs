/*
 * Obsolete serialization modes, marked serializable and kept only so older design files can be
 * deserialized.
 */
using System;

namespace PrintEngine.UDF.LinkedData.SchemeObjects
{
	[Serializable]
	[Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
	public enum SerializationType
	{
		QuickSerialization,
		AdvancedSerialization,
		Do110BlockSerialization
	}
}
