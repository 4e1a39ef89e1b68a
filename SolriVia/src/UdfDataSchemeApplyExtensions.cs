// Written for the build: applies a data scheme to one of this part's label files (LabelDesignExtensions
// refreshes data and counters through it), in the steps of the common components' Apply for their own
// LabelDesignFile: the entities that lose their data are deleted, then the data source and the auto-fit
// changes are handed to the history.
using System;
using System.Linq;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;

namespace SolriVia
{
	internal static class UdfDataSchemeApplyExtensions
	{
		internal static void Apply(this UdfDataScheme udfDataScheme, LabelDesignFile designFile, int[] affectedLabelNumbers, Action<IHistoryItem> pushHistory, out int[] labelsWithRemovedEntities)
		{
			var scheme = designFile.UdfDesign.GetDataScheme(udfDataScheme.SchemeId);
			var deletedEntities = udfDataScheme.ApplyDataSchemeToDesign(designFile.UdfDesign, affectedLabelNumbers).ToArray();
			labelsWithRemovedEntities = deletedEntities.SelectMany(x => x.GetLabelNumbers()).Distinct().ToArray();

			pushHistory(new DeleteSelectionHistoryItem(deletedEntities));
			pushHistory(new AddDbDataSourceHistoryItem(designFile.UdfDesign, udfDataScheme, scheme));
			designFile.EnsureAutoFit(udfDataScheme, affectedLabelNumbers).ForEach(pushHistory);
		}
	}
}
