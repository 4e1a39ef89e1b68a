/*
 * Applies a data scheme to a design's given label numbers and returns the entities deleted along
 * the way.
 */
using System;
using System.Collections.Generic;

namespace PrintEngine.UDF.Databinding
{
	public interface IUdfDataLayoutManager
	{
		IEnumerable<DeletedEntity> Apply(UdfDataScheme udfDataScheme, Design design, int[] affectedLabelNumbers);

		void SetDefaultEntityProtoType(EntityBase entityBase);

		Guid Id { get; }
	}
}
