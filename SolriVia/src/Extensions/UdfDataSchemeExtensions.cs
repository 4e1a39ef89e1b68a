/*
 * Pushes a data scheme's refreshed result table into the design's entities bound to that scheme,
 * region by region. Each entity takes the cell at its row and column, auto-fit text is refitted to
 * its frame, and linked human-readable text is updated. Entities whose row or column lies outside
 * the result table are removed from their region.
 */
using System.Linq;
using System.Windows;
using PrintEngine.Common;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.DateTimeData;

namespace SolriVia.Extensions
{
    /// <summary>
    /// Some handy routines borrowed from the LabelPrintService's implementation of the processing of label designs
    /// </summary>
    public static  class UdfDataSchemeExtensions
    {
        public static void RefreshDesignData(this UdfDataScheme udfDataScheme, Design design)
        {
            RefreshDesignData(udfDataScheme, design, false);
        }

        public static void RefreshDesignData(this UdfDataScheme udfDataScheme, Design design, bool isLayoutAcrossTerminalStripZones)
        {
            ExceptionHelper.EnsureArgumentNotNull(udfDataScheme, "udfDataScheme");
            ExceptionHelper.EnsureArgumentNotNull(design, "design");

            // Refreshing first means the bounds checks below see the current result table size.
            udfDataScheme.RefreshData();

            RichTextEntity currentTextEntity = null;
            foreach (Region region in design.Regions)
            {
                var dataBoundEntities = region.GetDataAllBoundEntites(udfDataScheme.SchemeId).Cast<IDataBoundEntity>();
                if (udfDataScheme.DataAdapter is DateTimeDataAdapter)
                {
                    // For date-time schemes only rich text entities with non-empty text are
                    // processed; other bound entities are neither updated nor removed.
                    dataBoundEntities = dataBoundEntities.Where(x => x as RichTextEntity != null && ((RichTextEntity)x).Value.Text != string.Empty);
                }

                foreach (IDataBoundEntity entity in dataBoundEntities)
                {
                    currentTextEntity = entity as RichTextEntity;
                    // Indexes are zero-based: with 3 rows, DataRow 2 is filled while DataRow 3
                    // goes to the removal branch.
                    if (entity.DataRow < udfDataScheme.ResultTable.RowCount && entity.DataColumn < udfDataScheme.ResultTable.ColumnCount)
                    {
                        RichTextDocument data = null;
                        data = udfDataScheme.ResultTable.GetRow(entity.DataRow).GetData(entity.DataColumn);
                        // A null cell keeps the entity's current value, but auto-fit and the
                        // human-readable update still run.
                        if (data != null)
                        {
                            entity.SetValueFromData(data);
                        }

                        if (currentTextEntity != null && currentTextEntity.AutoFit)
                        {
                            var renderer = RendererFactory.GetRenderer(currentTextEntity.TypeId) as ITextRenderer;
                            if (renderer != null)
                            {
                                // The frame size is converted through InchesToDots before the
                                // renderer fits text to it.
                                Size bounds = new Size(currentTextEntity.Width.InchesToDots(), currentTextEntity.Height.InchesToDots());
                                renderer.AutoFitTextToBounds(currentTextEntity, bounds);
                            }
                        }

                        entity.UpdateValueForHumanReadableEntities(); // update human readable entities
                    }
                    else
                    {
                        // remove the entity from the label if the database does not have enough columns or rows
                        region.RemoveLabelEntity((EntityBase)entity);
                        // The entity leaves the region first, then its linked human-readable text
                        // is cleared.
                        entity.RemoveHumanReadableText(); // remove human readable entities
                    }
                }
            }
        }
    }
}
