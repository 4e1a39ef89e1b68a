/*
 * Creates a text object bound to a date/time data source on a label. It starts from the editor's
 * last used date/time expression, or from a new one holding a single "d" command token. It wraps
 * that expression in a data scheme, refreshes the scheme and applies it to the design. It then
 * finds the entity that was produced, styles or names it, and returns the matching shape. All of
 * this runs inside a single change block. In line mode, the binding targets a zone and line of a
 * stacked text shape; otherwise it is placed at the first given point.
 */
using PrintEngine.LabelProperties;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.DateTimeData;
using PrintEngine.UDF.Logic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace PrintEngine.LabelEditor
{
    public class DateTimeObjectTool : FreeFormRichTextTool
    {
        public static readonly Guid ToolGuid = new Guid("B4B8AEF0-BBC7-4326-B3D2-952D9C973E9A");

        /// <summary>
        /// Called only in line mode to name the new rich text entity; when no method is assigned,
        /// the entity keeps its existing name.
        /// </summary>
        public delegate string GenerateDateTimeName();

        public GenerateDateTimeName GenerateDateTimeDelegateName;

        public DateTimeObjectTool() { }

        public override Cursor GetToolCursor() => Cursors.Cross;

        /// <summary>
        /// Builds the binding, applies it to the design, pushes undo items, then returns the shape
        /// whose entity carries the new scheme's id. Only points[0] is read, and only outside line
        /// mode.
        /// </summary>
        public override IShape CreateShapeFromPoints(Label label, IList<Point> points)
        {
            // At least one point is required because free-form placement reads points[0].
            if (points.Count < 1)
            {
                throw new ArgumentException("Argument 'points' must contain at least 1 Point objects", nameof(points));
            }

            // Groups the scheme creation, design changes, undo pushes and selection changes into
            // one change block on the editor surface.
            using (label.EditorSurfaceProperties.DeclareChangeBlock())
            {
                var editor = (EditorSurface)label.EditorSurfaceProperties;
                var lastUsedDateTimeExpression = editor.LastUsedDateTimeExpression;
                StackedTextShape stackedTextShape = null;

                if (lastUsedDateTimeExpression == null)
                {
                    lastUsedDateTimeExpression = new DateTimeExpression();
                    lastUsedDateTimeExpression.AddToken(new CommandToken("d", true));
                }

                // The adapter receives a clone of the expression rather than the editor's own
                // instance.
                var dataAdapter = new DateTimeDataAdapter
                {
                    Expression = lastUsedDateTimeExpression.Clone()
                };

                // Data placement starts at this surface's label number, with a step of 1 and one
                // copy.
                var udfDataScheme = new UdfDataScheme(BoundDataTypeGuids.DateTimeData, null)
                {
                    DataAdapter = dataAdapter,
                    DataPlacement = new DataPlacementInfo()
                    {
                        LabelStep = 1,
                        NumberOfCopies = 1,
                        StartLabelNumber = label.ParentLabelSurface.LabelSurfaceNumber
                    },
                    RefreshDataBeforePrinted = editor.RefreshDateTimeBeforePrinted,
                    RefreshDataWhenOpened = editor.RefreshDateTimeWhenOpened,
                    LayoutManager = new DateTimeLayoutManager()
                };

                // Data is refreshed before the table list is read, and the first table is used. If
                // there is none, TableToUse is null and the whole binding block below is skipped.
                udfDataScheme.RefreshData();
                udfDataScheme.TableToUse = udfDataScheme.DataAdapter.GetTablesInformation(udfDataScheme).FirstOrDefault();

                // When there is no table or no column, nothing is applied to the design and no
                // undo items are pushed; the entity search further down then runs without a newly
                // applied scheme.
                if (udfDataScheme.TableToUse != null && udfDataScheme.TableToUse.Columns.Any())
                {
                    // The first column gets a column format with a fixed entity type id and the
                    // label's region number as its side index, and that column is then registered
                    // on the scheme.
                    var columnMetadata = udfDataScheme.TableToUse.Columns.First();
                    columnMetadata.AddColumnFormat(new ColumnFormat()
                    {
                        EntityTypeId = new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"),
                        SideIndex = label.RegionNumber
                    });
                    udfDataScheme.AddUdfDataColumnInfo(columnMetadata);

                    // This is the first format of the first column, which is the format added
                    // above when the column had none before.
                    var columnFormat = udfDataScheme.TableToUse.Columns.FirstOrDefault().ColumnFormats.FirstOrDefault();

                    // Line mode picks a stacked text shape in two steps. It first takes the first
                    // stacked shape that has a selected child. Failing that, it takes the first
                    // shape that is neither a preprinted graphic nor a frame, cast directly to
                    // StackedTextShape.
                    if (editor.IsLineMode)
                    {
                        var shapes = label.GetShapes().Where(x => !x.LabelEntity.IsPreprintedGraphic() && !x.LabelEntity.IsFrame()).ToList();
                        foreach (var shape in shapes)
                        {
                            if (shape is StackedTextShape)
                            {
                                foreach (var textShape in ((StackedTextShape)shape).Shapes)
                                {
                                    if (textShape.IsSelected)
                                    {
                                        stackedTextShape = (StackedTextShape)shape;
                                        break;
                                    }
                                }
                            }

                            // Leaves the outer loop once a stacked shape with a selected line has
                            // been found.
                            if (stackedTextShape != null)
                                break;
                        }

                        if (stackedTextShape == null)
                        {
                            stackedTextShape = (StackedTextShape)shapes.FirstOrDefault();
                        }

                        if (stackedTextShape != null)
                        {
                            columnFormat.ZoneId = stackedTextShape.ZoneId;
                            if (stackedTextShape.SelectedLineNumbers.Count() == 0)
                            {
                                columnFormat.LineNumber = 0;
                            }
                            else
                            {
                                columnFormat.LineNumber = stackedTextShape.SelectedLineNumbers.FirstOrDefault();
                                columnFormat.EntityBounds = stackedTextShape.GetTextShape(stackedTextShape.SelectedLineNumbers.FirstOrDefault())?.UdfRichText.GetBounds();
                                // get the first one for getting prototype
                                udfDataScheme.LayoutManager.SetDefaultEntityProtoType(stackedTextShape.GetTextShape(stackedTextShape.SelectedLineNumbers.FirstOrDefault())?.UdfRichText);
                            }
                        }
                    }
                    else
                    {
                        // Outside line mode, the entity gets zero-size bounds anchored at the
                        // first point.
                        if (columnFormat != null)
                            columnFormat.EntityBounds = new Rect(points[0], new Size());
                    }
                    // Applies the scheme to every label number built from the part's columns per
                    // sheet. Entities that the scheme displaces come back here and are recorded in
                    // a delete history item, which is pushed before the data source history item.
                    var deletedEntities = udfDataScheme.ApplyDataSchemeToDesign(label.Region.OwnerDesign, udfDataScheme.BuildListOfAffectedLabelNumbers(label.PartInfo.ColumnsPerSheet));

                    if (deletedEntities != null && deletedEntities.Any())
                        editor.PushUndoItem(new CommandHistory.DeleteSelectionHistoryItem(deletedEntities));

                    label.EditorSurfaceProperties.PushUndoItem(new CommandHistory.AddDbDataSourceHistoryItem(label.Region.OwnerDesign, udfDataScheme, null));
                }

                // Finds the entity on this label whose DataSchemeId matches the new scheme; the
                // result is null if none matches.
                EntityBase entity = (EntityBase)label.Region.LabelContents.Find(label.LabelNumber).LabelEntities
                .GetNonContainerEntities<IDataBoundEntity>()
                .Where(e => e.DataSchemeId == udfDataScheme.SchemeId).FirstOrDefault();

                // Only rich text entities are styled. Line mode only renames them through the
                // delegate, while free-form mode applies the default properties. In both modes,
                // vertical input is turned off and cannot be toggled before the selection's rich
                // text properties are applied.
                if (entity is RichTextEntity)
                {
                    if (editor.IsLineMode)
                    {
                        if (GenerateDateTimeDelegateName != null)
                        {
                            entity.Name = GenerateDateTimeDelegateName();
                        }
                    }
                    else
                    {
                        label.EditorSurfaceProperties.DefaultProperties.Apply(entity);
                    }
                    label.EditorSurfaceProperties.SelectionProperties.RichTextProperties.IsVerticalInputEnabled = false;
                    label.EditorSurfaceProperties.SelectionProperties.RichTextProperties.CanToggleVerticalInput = false;
                    label.EditorSurfaceProperties.SelectionProperties.RichTextProperties.ApplyTo(entity);
                }

                // Synchronises this single label, with the same start and end number, before the
                // shape is searched for.
                label.EditorSurfaceProperties.UpdateLabelsToUdf(label.LabelNumber, label.LabelNumber);
                var createdShape = GetCreatedShape(label, entity);

                // In line mode, the new shape becomes the only selected shape.
                if (createdShape != null && label.EditorSurfaceProperties.IsLineMode)
                {
                    label.EditorSurfaceProperties.DeselectAllShapes();
                    editor.SelectShapeOnLabel(createdShape.LabelEntity.ID, label.LabelNumber);
                }

                return createdShape;
            }
        }

        /// <summary>
        /// Searches the label's shapes for the one whose entity id matches. A top-level match ends
        /// the search at once. A match inside a stacked text shape only ends the inner loop, so a
        /// later match can replace it. Returns null when nothing matches.
        /// </summary>
        private IShape GetCreatedShape(Label label, EntityBase entity)
        {
            var shapes = label.GetShapes();
            IShape createdShape = null;
            foreach (var shape in shapes)
            {
                var stackedTextShape = shape as StackedTextShape;

                if (shape.LabelEntity.ID == entity.ID)
                {
                    createdShape = shape;
                    break;
                }
                else if (stackedTextShape != null)
                {
                    foreach (var shapeText in stackedTextShape.Shapes)
                    {
                        if (shapeText.LabelEntity.ID == entity.ID)
                        {
                            createdShape = shapeText;
                            break;
                        }
                    }
                }
            }

            return createdShape;
        }
    }
}
