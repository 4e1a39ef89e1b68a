/*
 * Obsolete, cloneable collection of bound tables, with lookups of a table by scheme id or column
 * id, and of a column by id.
 */
using PrintEngine.UDF.LinkedData;
using System;
using System.Collections.Generic;

namespace PrintEngine.UDF.Obsolete.LinkedData
{
	public interface IDataboundTableCollection : ICollection<IDataboundTable>, ICloneable
	{
		[Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
		IDataboundTable FindDataboundTableBySchemeID(Guid schemeId);
		IDataboundColumn FindDataboundColumnByID(Guid columnId);
		IDataboundTable FindTableByColumnId(Guid columnRefID);
	}
}
