/*
 * Handles keyboard navigation and small keyboard edits on the editor surface, and recolors
 * entities recursively. Each directional move tries three levels in turn: the active label's own
 * shapes, then the other labels on the same label surface, then a neighbouring label surface. A
 * neighbouring surface is created with RealizeAndLayoutLabelSurface when the lookup does not find
 * it, then scrolled into view and made the only selected surface. SelectedLabelSurfaces and
 * ActiveRegion are the shared state: moves read them to find the starting label and update them on
 * arrival. Nudge and height commands run inside DeclareChangeBlock, keep the shape inside the
 * active label, then update databound entities and related shapes.
 */
using PrintEngine.BarcodeLibrary;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.Logic;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;

namespace PrintEngine.LabelEditor
{
    public partial class EditorSurface : VirtualizingPanel, IScrollInfo, INotifyPropertyChanged, IEditorSurface, IDisposable
    {
        /// <summary>
        /// Changes the color of the Entity and all the children of the Entity.  Returns the original color 
        /// that was there.
        /// </summary>
        public Color changeEntityColor(EntityBase eb, Color colorToChangeTo, IEnumerable<Color> colorsToNotChange = null)
        {
            // Captured before any change. For every entity that is not rich text, this is the
            // value returned, including when the entity is skipped.
            var oldEntityColor = eb.ForeColor;

            if (eb is RichTextEntity)
            {
                // Rich text checks exclusion against the font color of its first paragraph rather
                // than ForeColor, so it needs at least one paragraph because First() throws on an
                // empty sequence. For example, if the exclusion list holds white and the first
                // paragraph is white, that white is returned and nothing is changed. Unprintable
                // rich text is also left alone.
                if ((colorsToNotChange != null && colorsToNotChange.Contains(((RichTextEntity) eb).Value.Paragraphs.First().Font.Color)) || !eb.CanPrint)
                {
                    //return the original color - do not change it
                    return ((RichTextEntity)eb).Value.Paragraphs.First().Font.Color;
                }
                // Rich text gets both its ForeColor and its value's font color set, but its
                // BackColor is not touched.
                eb.ForeColor = colorToChangeTo;
                ((RichTextEntity) eb).Value.Font.Color = colorToChangeTo; 
            }
            else if (colorsToNotChange == null || (!colorsToNotChange.Contains(eb.ForeColor)))
            {
                // Entities that cannot print keep their colors, but the method still returns their
                // previous ForeColor.
                if (eb.CanPrint)
                {
                    // Barcodes change their ForeColor and their font color only. Their BackColor
                    // is kept, unlike groups and plain entities.
                    if (eb is BarcodeEntity)
                    {
                        // The assignment happens only when the color actually differs, so an
                        // entity that already has the target color receives no property set.
                        if (eb.ForeColor != colorToChangeTo)
                        {
                            eb.ForeColor = colorToChangeTo;
                        }
                        ((BarcodeEntity) eb).Font.Color = colorToChangeTo;
                    }
                    else if (eb is GroupEntity)
                    {
                        // Each child is recolored with the same target and exclusion list, and the
                        // children's return values are discarded. The group's own colors are set
                        // afterwards whether or not any child was excluded.
                        foreach (var entity in ((GroupEntity)eb as GroupEntity).EntityList)
                        {
                            changeEntityColor(entity, colorToChangeTo, colorsToNotChange);
                        }
                        if (eb.ForeColor != colorToChangeTo)
                        {
                            eb.ForeColor = colorToChangeTo;
                        }
                        // Groups and plain entities get BackColor set to the same color as
                        // ForeColor, so after the call both colors match.
                        if (eb.BackColor != colorToChangeTo)
                        {
                            eb.BackColor = colorToChangeTo;
                        }
                    }
                    else
                    {
                        if (eb.ForeColor != colorToChangeTo)
                        {
                            eb.ForeColor = colorToChangeTo;
                        }
                        if (eb.BackColor != colorToChangeTo)
                        {
                            eb.BackColor = colorToChangeTo;
                        }
                    }
                }
            }
            // For example, with ForeColor black and a target of red, the entity becomes red and
            // black is returned.
            return oldEntityColor;
        }

        #region Keyboard handling

        /// <summary>
        /// Reports whether a step backwards is possible. An existing surface just below the lowest
        /// selected one is enough. Otherwise the lowest selected surface is asked, and then its
        /// selected label is asked. This check consults the surface before the label, while
        /// MoveToPreviousElement tries the label first.
        /// </summary>
        public bool CanMoveToPreviousElement()
        {
            bool returnValue = false;

            LabelSurface labelSurface = null;
            Label label = null;
            IShape shape = null;

            // Starts at int.MaxValue so that Math.Min picks the lowest selected number. For
            // example, with surfaces 3 and 5 selected the low number is 3, and surface 2 is looked
            // up. With nothing selected the value stays at int.MaxValue.
            var lowLabelSurfaceNum = int.MaxValue;
            foreach (LabelSurface ls in SelectedLabelSurfaces)
            {
                lowLabelSurfaceNum = Math.Min(lowLabelSurfaceNum, ls.LabelSurfaceNumber);
            }

            var nextLabelSurface = GetLabelSurfaceFromLabelNumberInternal(lowLabelSurfaceNum - 1);
            if (nextLabelSurface != null)
            {
                returnValue = true;
            }

            if (!returnValue)
            {
                // There is no earlier surface, so the lowest selected surface must be able to move
                // within itself. A null result means there is nothing to move within.
                labelSurface = GetLabelSurfaceFromLabelNumberInternal(lowLabelSurfaceNum);
                if (labelSurface == null)
                {
                    return returnValue;
                }
                // first, find the selected label
                for (int i = 0; i < labelSurface.Labels.Count; i++)
                {
                    // The forward scan picks the first selected label on the surface. label stays
                    // null when no label is selected.
                    Label l = labelSurface.Labels[i];
                    if (l.IsSelected)
                    {
                        label = l;
                        break;
                    }
                }

                // The surface is asked with the label, which may be null.
                returnValue = labelSurface.CanMoveToPreviousElement(label);

                if (!returnValue)
                {
                    if ((label != null) && (label.SelectionGroup.Shapes.Count > 0))
                    {
                        // The label-level check starts from the first shape of the selection
                        // group.
                        shape = label.SelectionGroup.Shapes[0];
                    }

                    returnValue = label != null && label.CanMoveToPreviousElement(shape);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Moves the selection one element backwards. It tries the selected label's shapes first,
        /// then the labels of the lowest selected surface, then the last label and last shape of
        /// the surface numbered one lower.
        /// </summary>
        public void MoveToPreviousElement()
        {
            LabelSurface labelSurface = null;
            Label label = null;
            IShape shape = null;

            var lowLabelSurfaceNum = int.MaxValue;
            foreach (LabelSurface ls in SelectedLabelSurfaces)
            {
                lowLabelSurfaceNum = Math.Min(lowLabelSurfaceNum, ls.LabelSurfaceNumber);
            }

            // Starts from the lowest selected surface, found the same way as in
            // CanMoveToPreviousElement.
            labelSurface = GetLabelSurfaceFromLabelNumberInternal(lowLabelSurfaceNum);
            // first, find the selected label
            for (int i = 0; i < labelSurface.Labels.Count; i++)
            {
                Label l = labelSurface.Labels[i];
                if (l.IsSelected)
                {
                    label = l;
                    break;
                }
            }

            if ((label != null) && (label.SelectionGroup.Shapes.Count > 0))
            {
                // The move starts from the last shape of the selection group, while the Can check
                // uses the first one.
                shape = label.SelectionGroup.Shapes[label.SelectionGroup.Shapes.Count - 1];
            }

            // label.MoveToPreviousElement is called only when a selected label was found. A false
            // result passes the move up to the surface level.
            var returnValue = label != null && label.MoveToPreviousElement(shape);

            if (!returnValue)
            {
                returnValue = labelSurface.MoveToPreviousElement(label);
            }

            if (!returnValue)
            {
                // previous label surface
                int labelSurfaceNum = labelSurface.LabelSurfaceNumber - 1;

                // The surface lookup may return null. In that case the surface is realized and
                // laid out on demand, so navigation can reach surfaces that have not been
                // generated yet.
                LabelSurface nextLabelSurface = GetLabelSurfaceFromLabelNumberInternal(labelSurfaceNum);
                if (nextLabelSurface == null)
                {
                    nextLabelSurface = RealizeAndLayoutLabelSurface(labelSurfaceNum);
                }

                if (nextLabelSurface != null)
                {
                    // Scrolls the whole surface into view before the selection moves to it.
                    MakeVisible(nextLabelSurface, new Rect(0, 0, nextLabelSurface.ActualWidth, nextLabelSurface.ActualHeight));
                    // Deselecting first leaves the new surface as the only selected one, which the
                    // next keyboard move relies on when it reads SelectedLabelSurfaces.
                    DeselectAllLabelSurfaces();
                    SelectLabelSurface(nextLabelSurface);

                    if (nextLabelSurface.Labels.Count > 0)
                    {
                        // Backwards navigation enters at the end: the last label and its last
                        // shape are selected.
                        Label l = nextLabelSurface.Labels[nextLabelSurface.Labels.Count - 1];
                        l.SelectLabel();
                        l.SelectTheShape(ShapeDirection.Last);
                        // ActiveRegion follows the new label, so later region-based lookups such
                        // as GetLabelForRegion resolve to it.
                        ActiveRegion = l.Region;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of CanMoveToPreviousElement. It looks for a surface just above the highest
        /// selected one, then asks the highest selected surface, then its selected label.
        /// </summary>
        public bool CanMoveToNextElement()
        {
            bool returnValue = false;

            LabelSurface labelSurface = null;
            Label label = null;
            IShape shape = null;

            // Starts at -1 so that Math.Max picks the highest selected number. For example, with
            // surfaces 3 and 5 selected, surface 6 is looked up. With nothing selected, surface 0
            // is looked up.
            var highLabelSurfaceNum = -1;
            foreach (LabelSurface ls in SelectedLabelSurfaces)
            {
                highLabelSurfaceNum = Math.Max(highLabelSurfaceNum, ls.LabelSurfaceNumber);
            }

            var nextLabelSurface = GetLabelSurfaceFromLabelNumberInternal(highLabelSurfaceNum + 1);
            if (nextLabelSurface != null)
            {
                returnValue = true;
            }

            if (!returnValue)
            {
                labelSurface = GetLabelSurfaceFromLabelNumberInternal(highLabelSurfaceNum);
                if (labelSurface == null)
                {
                    return returnValue;
                }
                // first, find the selected label
                for (int i = labelSurface.Labels.Count - 1; i >= 0; i--)
                {
                    // Scanning from the end picks the last selected label on the surface.
                    Label l = labelSurface.Labels[i];
                    if (l.IsSelected)
                    {
                        label = l;
                        break;
                    }
                }

                returnValue = labelSurface.CanMoveToNextElement(label);

                if (!returnValue)
                {
                    if ((label != null) && (label.SelectionGroup.Shapes.Count > 0))
                    {
                        // The label-level check starts from the last shape of the selection group.
                        shape = label.SelectionGroup.Shapes[label.SelectionGroup.Shapes.Count - 1];
                    }

                    returnValue = label != null && label.CanMoveToNextElement(shape);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Moves the selection one element forwards. It tries the label's shapes first, then the
        /// labels of the highest selected surface, then the first label and first shape of the next
        /// surface.
        /// </summary>
        public void MoveToNextElement()
        {
            LabelSurface labelSurface = null;
            Label label = null;
            IShape shape = null;

            var highLabelSurfaceNum = -1;
            foreach (LabelSurface ls in SelectedLabelSurfaces)
            {
                highLabelSurfaceNum = Math.Max(highLabelSurfaceNum, ls.LabelSurfaceNumber);
            }

            labelSurface = GetLabelSurfaceFromLabelNumberInternal(highLabelSurfaceNum);
            // When the highest selected surface cannot be found, nothing happens.
            if (labelSurface == null)
            {
                return;
            }
            // first, find the selected label
            for (int i = labelSurface.Labels.Count - 1; i >= 0; i--)
            {
                Label l = labelSurface.Labels[i];
                if (l.IsSelected)
                {
                    label = l;
                    break;
                }
            }

            if ((label != null) && (label.SelectionGroup.Shapes.Count > 0))
            {
                // The forward move starts from the last selected shape, so it continues past the
                // whole selection.
                shape = label.SelectionGroup.Shapes[label.SelectionGroup.Shapes.Count - 1];
            }

            var returnValue = label != null && label.MoveToNextElement(shape);

            if (!returnValue)
            {
                returnValue = labelSurface.MoveToNextElement(label);
            }

            if (!returnValue)
            {
                // next label surface
                int labelSurfaceNum = labelSurface.LabelSurfaceNumber + 1;

                // The next surface number may not be in the lookup yet. When it is not, it is
                // realized and laid out; if that also returns null, the selection stays where it
                // is.
                LabelSurface nextLabelSurface = GetLabelSurfaceFromLabelNumberInternal(labelSurfaceNum);
                if (nextLabelSurface == null)
                {
                    nextLabelSurface = RealizeAndLayoutLabelSurface(labelSurfaceNum);
                }

                if (nextLabelSurface != null)
                {
                    MakeVisible(nextLabelSurface, new Rect(0, 0, nextLabelSurface.ActualWidth, nextLabelSurface.ActualHeight));
                    DeselectAllLabelSurfaces();
                    SelectLabelSurface(nextLabelSurface);

                    if (nextLabelSurface.Labels.Count > 0)
                    {
                        // Forward navigation enters at the start: the first label and its first
                        // shape are selected.
                        Label l = nextLabelSurface.Labels[0];
                        l.SelectLabel();
                        l.SelectTheShape(ShapeDirection.First);
                        ActiveRegion = l.Region;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the selection upward. It works from the last selected surface and the label under
        /// ActiveRegion, trying that label's shapes, then the surface's labels, then the surface
        /// one sheet row above. Wherever it lands, a template rich-text shape is opened for editing
        /// when quick-open applies.
        /// </summary>
        public void MoveToElementAbove()
        {
            if (SelectedLabelSurfaceNumbers.Count > 0)
            {
                IShape shape = null;
                var handled = false;
                LabelSurface labelSurface = SelectedLabelSurfaces.Last();
                Label label = labelSurface.GetLabelForRegion(ActiveRegion);

                if (label != null)
                {
                    if (label.SelectionGroup.Shapes.Count > 0)
                    {
                        // The upward move starts from the last shape of the selection group.
                        shape = label.SelectionGroup.Shapes[label.SelectionGroup.Shapes.Count - 1];   
                    }

                    if (!handled)
                    {
                        handled = label.MoveToElementAbove(shape);
                    }

                    // Quick-open applies only outside line mode and template editing, and only
                    // when DoQuickOpenTemplateTextBoxes is set.
                    if (handled && !IsLineMode && !IsEditingTemplate && DoQuickOpenTemplateTextBoxes)
                    {
                        if (label.SelectionGroup.Shapes.Count > 0)
                        {
                            // The shape opened is the first one in the selection after the move,
                            // and it must be a template rich-text shape.
                            IShape s = label.SelectionGroup.Shapes.FirstOrDefault();
                            if (s != null && s.LabelEntity.IsTemplate && s is IRichTextShape)
                                s.OpenForEditing(new Point(0, Double.MaxValue));
                        //distance from LEFT = 0, distance from TOP = Max Value (go to bottom)
                        }
                    }
                }
                if (!handled)
                {
                    handled = labelSurface.MoveToElementAbove(label);
                    if (handled)
                    {
                        // After a surface-level move, ActiveRegion is set from the first label of
                        // the first selected surface.
                        ActiveRegion = SelectedLabelSurfaces.First().Labels[0].Region;
                    }

                    if (handled && !IsLineMode && !IsEditingTemplate && DoQuickOpenTemplateTextBoxes)
                    {
                        // Only labels that are selected after the move are searched. The first
                        // template rich-text shape found is opened, and the loop then stops.
                        foreach (var l in labelSurface.Labels)
                        {
                            if (l.IsSelected)
                            {
                                IShape s = l.SelectionGroup.Shapes.FirstOrDefault();
                                if (s != null && s.LabelEntity.IsTemplate && s is IRichTextShape)
                                {
                                    s.OpenForEditing(new Point(0, Double.MaxValue));
                                    break;
                                }
                            }
                        }
                    }
                }
                if (!handled)
                {
                    // In the sheet grid, the surface above is one full row back. For example, with
                    // 3 columns per sheet, surface 7 moves to surface 4. In SingleRow view the
                    // step is 1 instead.
                    int labelSurfaceNum = labelSurface.LabelSurfaceNumber - PartInfo.ColumnsPerSheet;
                    if (ViewType == EditorSurfaceViewType.SingleRow)
                    {
                        labelSurfaceNum = labelSurface.LabelSurfaceNumber - 1;
                    }
                    // A negative number means the surface is already in the top row or is the
                    // first one, so the selection stays.
                    if (labelSurfaceNum >= 0)
                    {
                        LabelSurface newLabelSurface = GetLabelSurfaceFromLabelNumberInternal(labelSurfaceNum);
                        if (newLabelSurface == null)
                        {
                            newLabelSurface = RealizeAndLayoutLabelSurface(labelSurfaceNum);
                        }

                        if (newLabelSurface != null)
                        {
                            MakeVisible(newLabelSurface, new Rect(0, 0, newLabelSurface.ActualWidth, newLabelSurface.ActualHeight));
                            DeselectAllLabelSurfaces();
                            SelectLabelSurface(newLabelSurface);

                            if (newLabelSurface.Labels.Count > 0)
                            {
                                // Entering from below lands on the last label and its bottom-most
                                // shape.
                                Label l = newLabelSurface.Labels[newLabelSurface.Labels.Count - 1];
                                l.SelectLabel();
                                l.SelectTheShape(ShapeDirection.Bottom);
                                handled = true;
                                ActiveRegion = l.Region;

                                if (handled && !IsLineMode && !IsEditingTemplate && DoQuickOpenTemplateTextBoxes)
                                {
                                    if (l.SelectionGroup.Shapes.Count > 0)
                                    {
                                        IShape s = l.SelectionGroup.Shapes.FirstOrDefault();
                                        if (s != null && s.LabelEntity.IsTemplate && s is IRichTextShape)
                                            s.OpenForEditing(new Point(0, Double.MaxValue));
                                    //distance from LEFT = 0, distance from TOP = Max Value (go to bottom)
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only when exactly one surface is selected and it has an object open for
        /// editing, so with no selection or several selected surfaces it returns true.
        /// Short-circuit evaluation means First() runs only when the count is exactly one.
        /// </summary>
        public bool CanMoveToElementBelow()
        {
            return !(SelectedLabelSurfaceNumbers.Count == 1 && SelectedLabelSurfaces.First().HasObjectOpenForEditing());
        }

        /// <summary>
        /// Moves the selection downward. It works from the first selected surface and the label
        /// under ActiveRegion, trying the label's shapes, then the surface's labels, then the
        /// surface one sheet row below.
        /// </summary>
        public void MoveToElementBelow()
        {
            if (SelectedLabelSurfaceNumbers.Count > 0)
            {
                IShape shape = null;
                var handled = false;

                LabelSurface labelSurface = SelectedLabelSurfaces.First();
                Label label = labelSurface.GetLabelForRegion(ActiveRegion);
                if (label != null)
                {
                    if (label.SelectionGroup.Shapes.Count > 0)
                    {
                        // The downward move starts from the first shape of the selection group.
                        shape = label.SelectionGroup.Shapes[0];   
                    }

                    handled = label.MoveToElementBelow(shape);

                    if (handled && !IsLineMode && !IsEditingTemplate && DoQuickOpenTemplateTextBoxes)
                    {
                        if (label.SelectionGroup.Shapes.Count > 0)
                        {
                            // Downward moves open the template text box without a position hint,
                            // unlike the upward move, which asks for the bottom.
                            IShape s = label.SelectionGroup.Shapes.FirstOrDefault();
                            if (s != null && s.LabelEntity.IsTemplate && s is IRichTextShape)
                                s.OpenForEditing();
                        }
                    }
                }
                if (!handled)
                {
                    handled = labelSurface.MoveToElementBelow(label);
                    if (handled)
                    {
                        // After a surface-level move, ActiveRegion becomes the second label's
                        // region, but only when the first selected surface has more than one
                        // label. Otherwise ActiveRegion is left as it was.
                        if (SelectedLabelSurfaces.First().Labels.Count > 1)
                        {
                            ActiveRegion = SelectedLabelSurfaces.First().Labels[1].Region;
                        }
                    }

                    if (handled && !IsLineMode && !IsEditingTemplate && DoQuickOpenTemplateTextBoxes)
                    {
                        foreach (var l in labelSurface.Labels)
                        {
                            if (l.IsSelected)
                            {
                                IShape s = l.SelectionGroup.Shapes.FirstOrDefault();
                                if (s != null && s.LabelEntity.IsTemplate && s is IRichTextShape)
                                {
                                    s.OpenForEditing();
                                    break;
                                }
                            }
                        }
                    }
                }
                if (!handled)
                {
                    // One sheet row ahead, or one surface ahead in SingleRow view. For example,
                    // with 3 columns per sheet, surface 4 moves to surface 7. There is no
                    // upper-bound check here: a number the lookup and realization cannot produce
                    // leaves the selection unchanged.
                    int labelSurfaceNum = labelSurface.LabelSurfaceNumber + PartInfo.ColumnsPerSheet;
                    if (ViewType == EditorSurfaceViewType.SingleRow)
                    {
                        labelSurfaceNum = labelSurface.LabelSurfaceNumber + 1;
                    }
                    LabelSurface nextLabelSurface = GetLabelSurfaceFromLabelNumberInternal(labelSurfaceNum);
                    if (nextLabelSurface == null)
                    {
                        nextLabelSurface = RealizeAndLayoutLabelSurface(labelSurfaceNum);
                    }

                    if (nextLabelSurface != null)
                    {
                        MakeVisible(nextLabelSurface, new Rect(0, 0, nextLabelSurface.ActualWidth, nextLabelSurface.ActualHeight));
                        DeselectAllLabelSurfaces();
                        SelectLabelSurface(nextLabelSurface);

                        if (nextLabelSurface.Labels.Count > 0)
                        {
                            // Entering from above lands on the first label and its top-most shape.
                            Label l = nextLabelSurface.Labels[0];
                            l.SelectLabel();
                            l.SelectTheShape(ShapeDirection.Top);
                            handled = true;
                            ActiveRegion = l.Region;

                            if (handled && !IsLineMode && !IsEditingTemplate && DoQuickOpenTemplateTextBoxes)
                            {
                                if (l.SelectionGroup.Shapes.Count > 0)
                                {
                                    IShape s = l.SelectionGroup.Shapes.FirstOrDefault();
                                    if (s != null && s.LabelEntity.IsTemplate && s is IRichTextShape)
                                        s.OpenForEditing();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same condition as CanMoveToElementBelow.
        /// </summary>
        public bool CanMoveToElementAtLeft()
        {
            return !(SelectedLabelSurfaceNumbers.Count == 1 && SelectedLabelSurfaces.First().HasObjectOpenForEditing());
        }

        /// <summary>
        /// Moves the selection left, with the same three levels. The neighbouring surface is the
        /// previous number, and only numbers of zero or more are tried.
        /// </summary>
        public void MoveToElementAtLeft()
        {
            if (SelectedLabelSurfaceNumbers.Count > 0)
            {
                IShape shape = null;
                var handled = false;

                LabelSurface labelSurface = SelectedLabelSurfaces.First();
                Label label = labelSurface.GetLabelForRegion(ActiveRegion);
                if (label != null)
                {
                    if (label.SelectionGroup.Shapes.Count > 0)
                    {
                        // The leftward move starts from the first shape of the selection group.
                        shape = label.SelectionGroup.Shapes[0];   
                    }

                    handled = label.MoveToElementAtLeft(shape);

                    if (handled && !IsLineMode && !IsEditingTemplate && DoQuickOpenTemplateTextBoxes)
                    {
                        if (label.SelectionGroup.Shapes.Count > 0)
                        {
                            IShape s = label.SelectionGroup.Shapes.FirstOrDefault();
                            if (s != null && s.LabelEntity.IsTemplate && s is IRichTextShape)
                                s.OpenForEditing(new Point(Double.MaxValue, Double.MaxValue)); //distance from LEFT = none, TOP = Max Value (go to end of element)
                        }
                    }
                }
                if (!handled)
                {
                    // Leftward moves that change label open the text box with both coordinates at
                    // Double.MaxValue, the same hint used within a label.
                    handled = labelSurface.MoveToElementAtLeft(label);

                    if (handled && !IsLineMode && !IsEditingTemplate && DoQuickOpenTemplateTextBoxes)
                    {
                        foreach (var l in labelSurface.Labels)
                        {
                            if (l.IsSelected)
                            {
                                IShape s = l.SelectionGroup.Shapes.FirstOrDefault();
                                if (s != null && s.LabelEntity.IsTemplate && s is IRichTextShape)
                                {
                                    s.OpenForEditing(new Point(Double.MaxValue, Double.MaxValue)); //distance from LEFT = none, TOP = Max Value (go to end of element)
                                    break;
                                }
                            }
                        }
                    }
                }
                if (!handled)
                {
                    // The left neighbour is one surface back in every view type.
                    int labelSurfaceNum = labelSurface.LabelSurfaceNumber - 1;
                    if (labelSurfaceNum >= 0)
                    {
                        LabelSurface newLabelSurface = GetLabelSurfaceFromLabelNumberInternal(labelSurfaceNum);
                        if (newLabelSurface == null)
                        {
                            newLabelSurface = RealizeAndLayoutLabelSurface(labelSurfaceNum);
                        }

                        if (newLabelSurface != null)
                        {
                            MakeVisible(newLabelSurface, new Rect(0, 0, newLabelSurface.ActualWidth, newLabelSurface.ActualHeight));
                            DeselectAllLabelSurfaces();
                            SelectLabelSurface(newLabelSurface);

                            // The shape is selected in the label that has the same region on the
                            // neighbouring sheet. Nothing matches when no label was found on the
                            // starting sheet.
                            foreach (Label t in newLabelSurface.Labels)
                            {
                                if (label != null && t.Region == label.Region)
                                {
                                    // Arriving from the right side, the right-most shape of the
                                    // matching label is selected.
                                    t.SelectTheShape(ShapeDirection.Right);
                                    handled = true;
                                }
                            }

                            // This loop compares regions with label.Region directly. It is reached
                            // only when handled is true, which the previous loop sets only when
                            // label is not null.
                            if (handled && !IsLineMode && !IsEditingTemplate && DoQuickOpenTemplateTextBoxes)
                            {
                                foreach (Label t in newLabelSurface.Labels)
                                {
                                    if (t.Region == label.Region)
                                    {
                                        IShape s = t.SelectionGroup.Shapes.FirstOrDefault();
                                        if (s != null && s.LabelEntity.IsTemplate && s is IRichTextShape)
                                        {
                                            s.OpenForEditing(new Point(Double.MaxValue, Double.MaxValue));
                                            // Returning right away stops after the first shape
                                            // that was opened.
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same condition as CanMoveToElementBelow.
        /// </summary>
        public bool CanMoveToElementAtRight()
        {
            return !(SelectedLabelSurfaceNumbers.Count == 1 && SelectedLabelSurfaces.First().HasObjectOpenForEditing());
        }

        /// <summary>
        /// Moves the selection right, with the same three levels. The neighbouring surface is the
        /// next number, with no bounds check before the lookup.
        /// </summary>
        public void MoveToElementAtRight()
        {
            if (SelectedLabelSurfaceNumbers.Count > 0)
            {
                IShape shape = null;
                var handled = false;

                LabelSurface labelSurface = SelectedLabelSurfaces.First();
                Label label = labelSurface.GetLabelForRegion(ActiveRegion);
                if (label != null)
                {
                    if (label.SelectionGroup.Shapes.Count > 0)
                    {
                        // The rightward move starts from the first shape of the selection group.
                        shape = label.SelectionGroup.Shapes[0];   
                    }

                    handled = label.MoveToElementAtRight(shape);

                    if (handled && !IsLineMode && !IsEditingTemplate && DoQuickOpenTemplateTextBoxes)
                    {
                        if (label.SelectionGroup.Shapes.Count > 0)
                        {
                            IShape s = label.SelectionGroup.Shapes.FirstOrDefault();
                            if (s != null && s.LabelEntity.IsTemplate && s is IRichTextShape)
                                s.OpenForEditing();
                        }
                    }
                }
                if (!handled)
                {
                    handled = labelSurface.MoveToElementAtRight(label);

                    if (handled && !IsLineMode && !IsEditingTemplate && DoQuickOpenTemplateTextBoxes)
                    {
                        foreach (var l in labelSurface.Labels)
                        {
                            if (l.IsSelected)
                            {
                                IShape s = l.SelectionGroup.Shapes.FirstOrDefault();
                                if (s != null && s.LabelEntity.IsTemplate && s is IRichTextShape)
                                {
                                    s.OpenForEditing();
                                    break;
                                }
                            }
                        }
                    }
                }
                if (!handled)
                {
                    // The right neighbour is one surface ahead in every view type.
                    int labelSurfaceNum = labelSurface.LabelSurfaceNumber + 1;

                    LabelSurface newLabelSurface = GetLabelSurfaceFromLabelNumberInternal(labelSurfaceNum);
                    if (newLabelSurface == null)
                    {
                        newLabelSurface = RealizeAndLayoutLabelSurface(labelSurfaceNum);
                    }

                    if (newLabelSurface != null)
                    {
                        MakeVisible(newLabelSurface, new Rect(0, 0, newLabelSurface.ActualWidth, newLabelSurface.ActualHeight));
                        DeselectAllLabelSurfaces();
                        SelectLabelSurface(newLabelSurface);

                        // The new surface first gets to choose its own entry point, since it is
                        // called with a null label. Only if it declines is the label with the same
                        // region as the starting label used, with its left-most shape selected.
                        handled = newLabelSurface.MoveToElementAtRight(null);
                        if (!handled)
                        {
                            foreach (Label l in newLabelSurface.Labels)
                            {
                                if (label != null && l.Region == label.Region)
                                {
                                    l.SelectTheShape(ShapeDirection.Left);
                                    handled = true;
                                }
                            }
                        }

                        if (handled && !IsLineMode && !IsEditingTemplate && DoQuickOpenTemplateTextBoxes)
                        {
                            foreach (Label l in newLabelSurface.Labels)
                            {
                                // The null check skips the match entirely when no label was found
                                // on the starting surface.
                                if (label != null && l.Region == label.Region)
                                {
                                    IShape s = l.SelectionGroup.Shapes.FirstOrDefault();
                                    if (s != null && s.LabelEntity.IsTemplate && s is IRichTextShape)
                                    {
                                        s.OpenForEditing();
                                        // Returning right away stops after the first shape that
                                        // was opened.
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same condition as CanMoveToElementBelow.
        /// </summary>
        public bool CanMoveToHome()
        {
            return !(SelectedLabelSurfaceNumbers.Count == 1 && SelectedLabelSurfaces.First().HasObjectOpenForEditing());
        }
        /// <summary>
        /// Clears every surface selection and then lets GoToLabel handle the first label.
        /// </summary>
        public void MoveToHome()
        {
            DeselectAllLabelSurfaces();

            GoToLabel(0);
        }
        /// <summary>
        /// Same condition as CanMoveToElementBelow.
        /// </summary>
        public bool CanMoveToEnd()
        {
            return !(SelectedLabelSurfaceNumbers.Count == 1 && SelectedLabelSurfaces.First().HasObjectOpenForEditing());
        }

        /// <summary>
        /// Clears every surface selection and goes to the last label by index, which is one less
        /// than TotalNumberOfLabels.
        /// </summary>
        public void MoveToEnd()
        {
            DeselectAllLabelSurfaces();

            GoToLabel(TotalNumberOfLabels - 1);
        }

        /// <summary>
        /// Nudging is refused while any object is open for editing or when GetShapeToMove finds no
        /// shape.
        /// </summary>
        public bool CanNudgesShape()
        {
            if (HasObjectOpenForEditing())
                return false;
            if (GetShapeToMove() == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The parameterless nudges all use ShapeNudgeDelta as the step.
        /// </summary>
        public void NudgeShapeUp()
        {
            NudgeShapeUp(ShapeNudgeDelta);
        }

        public void NudgeShapeDown()
        {
            NudgeShapeDown(ShapeNudgeDelta);
        }

        public void NudgeShapeLeft()
        {
            NudgeShapeLeft(ShapeNudgeDelta);
        }

        public void NudgeShapeRight()
        {
            NudgeShapeRight(ShapeNudgeDelta);
        }

        /// <summary>
        /// The offset is in inches, because NudgeShape adds it to BoundsInInches.TopLeft. Up is
        /// negative Y, since Y grows downward. The vector passes through
        /// RecalculateShapeNudgeOffset, and the vector it returns is the one applied.
        /// </summary>
        public void NudgeShapeUp(double delta)
        {
            Vector offset = new Vector(0, -delta);
            offset = RecalculateShapeNudgeOffset(offset);
            NudgeShape(offset);
        }

        /// <summary>
        /// Down is positive Y.
        /// </summary>
        public void NudgeShapeDown(double delta)
        {
            Vector offset = new Vector(0, delta);
            offset = RecalculateShapeNudgeOffset(offset);
            NudgeShape(offset);
        }

        /// <summary>
        /// Left is negative X.
        /// </summary>
        public void NudgeShapeLeft(double delta)
        {
            Vector offset = new Vector(-delta, 0);
            offset = RecalculateShapeNudgeOffset(offset);
            NudgeShape(offset);
        }

        /// <summary>
        /// Right is positive X.
        /// </summary>
        public void NudgeShapeRight(double delta)
        {
            Vector offset = new Vector(delta, 0);
            offset = RecalculateShapeNudgeOffset(offset);
            NudgeShape(offset);
        }

        /// <summary>
        /// Moves the shape by the offset, pulls it back inside the active label, then updates the
        /// databound entities from the old and new positions.
        /// </summary>
        private void NudgeShape(Vector nudgeOffset)
        {
            IShape shape = GetShapeToMove();
            if (shape != null)
            {
                using (DeclareChangeBlock())
                {
                    // check the position - the shape may be at the right, and off the shape, so need to keep an eye on this
                    var position = GetPositionOfFirstCrossZoneShapeEntity(shape);
                    // position is read before any move, because
                    // CalculateCrossZoneDataBoundEntityOffset compares it with the shape's final
                    // location.
                    Point? dataBoundEntityOffset = null;

                    // figure out our new point based on the nudge
                    var newPoint = shape.BoundsInInches.TopLeft;
                    // For example, a TopLeft of (1.0, 2.0) with an offset of (0, -0.1) becomes
                    // (1.0, 1.9) inches, and is converted to dots for MoveShape.
                    newPoint.Offset(nudgeOffset.X, nudgeOffset.Y);

                    // position this shape, do not create undo/redo history
                    shape.MoveShape(newPoint.InchesToDots(), false);

                    // if the shape is not completely inside the label, then constrain it
                    var translation = SelectedLabelSurfaces.First().GetLabelForRegion(ActiveRegion).ConstrainRectToLabel(shape.RotatedBoundsInDots);
                    // ConstrainRectToLabel works on the rotated bounds in dots and returns a
                    // transform. Applying it to the unrotated TopLeft shifts the shape back inside
                    // the label. A shape already inside is moved to the same place.
                    shape.MoveShape(translation.Transform(shape.BoundsInDots.TopLeft), false);

                    // now, update the databound entity
                    dataBoundEntityOffset = CalculateCrossZoneDataBoundEntityOffset(position, shape);
                    // Runs after the constraint, so databound entities and related shapes see the
                    // final, constrained position.
                    UpdateAllDatboundEntitiesFromShape(shape, dataBoundEntityOffset);
                    UpdateAllRelatedShapes(shape);
                }
            }
        }

        /// <summary>
        /// Resizing is refused while any object is open for editing or when GetShapeToResize finds
        /// no shape.
        /// </summary>
        public bool CanIncreaseDecreaseHeight()
        {
            if (HasObjectOpenForEditing())
                return false;
            if (GetShapeToResize() == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Grows the shape's height by ShapeNudgeDelta inches, keeps it inside the label, and
        /// reports the before-and-after state of each changed entity through
        /// RaiseSelectionResizedEvent.
        /// </summary>
        public void IncreaseShapeHeight()
        {
            IShape shape = GetShapeToResize();
            if (shape != null)
            {
                var originalSizes = new Dictionary<EntityBase, Size>();
                var originalPositions = new Dictionary<EntityBase, Point>();
                var originalLine1Points = new Dictionary<EntityBase, Point>();
                var originalLine2Points = new Dictionary<EntityBase, Point>();
                var originalDensities = new Dictionary<EntityBase, double>();

                // Records each entity's state before the resize. Entities that are not lines store
                // a default Point, and entities that are not barcodes store a density of 0, so the
                // before and after values line up in ResizedEntity.
                foreach (EntityBase entity in shape.GetLabelObjects())
                {
                    LineEntity line = entity as LineEntity;
                    BarcodeEntity barcode = entity as BarcodeEntity;

                    // Dictionary.Add throws on a duplicate key, so GetLabelObjects must yield each
                    // entity only once.
                    originalSizes.Add(entity, new Size(entity.Width, entity.Height));
                    originalPositions.Add(entity, entity.Position);
                    originalLine1Points.Add(entity, line == null ? new Point() : line.Point1);
                    originalLine2Points.Add(entity, line == null ? new Point() : line.Point2);
                    originalDensities.Add(entity, barcode == null ? 0 : barcode.Density);
                }

                var label = SelectedLabelSurfaces.First().GetLabelForRegion(ActiveRegion);
                // The new height in inches. For example, a 1.0-inch shape with a 0.1 delta in a
                // 2.0-inch label gives 1.1, which passes the check and gives a vertical scale
                // factor of 1.1.
                var height = (shape.BoundsInInches.Height + ShapeNudgeDelta); 
                // When the grown shape would be taller than the label, nothing is changed and no
                // event is raised.
                if ((height <= label.Height.DotsToInches()))
                {
                    using (DeclareChangeBlock())
                    {
                        using (DeclareChangeBlock())
                        {
                            // The horizontal scale stays at 1 and the vertical scale is the ratio
                            // of new to old height, anchored at the shape's top-left.
                            shape.ResizeShape(1, height / shape.BoundsInInches.Height, shape.BoundsInInches.TopLeft, ResizeType.UseVertical);
                            // The shape may now extend past the label edge, so it is pulled back
                            // inside the same way a nudge is.
                            var translation = label.ConstrainRectToLabel(shape.RotatedBoundsInDots);
                            shape.MoveShape(translation.Transform(shape.BoundsInDots.TopLeft), false);
                            UpdateAllDatboundEntitiesFromShape(shape);
                            UpdateAllRelatedShapes(shape);
                            List<ResizedEntity> resizedEntities = new List<ResizedEntity>();
                            // Reads each entity's state again after the resize and pairs it with
                            // the recorded values.
                            foreach (EntityBase entity in shape.GetLabelObjects())
                            {
                                LineEntity line = entity as LineEntity;
                                BarcodeEntity barcode = entity as BarcodeEntity;
                                Size newSize = new Size(entity.Width, entity.Height);
                                Point newPosition = entity.Position;
                                Point newLine1Point = line == null ? new Point() : line.Point1;
                                Point newLine2Point = line == null ? new Point() : line.Point2;
                                double newDensity = barcode == null ? 0 : barcode.Density;

                                ResizedEntity resizedEntity = new ResizedEntity(entity,
                                    originalSizes[entity],
                                    newSize,
                                    originalPositions[entity],
                                    newPosition,
                                    originalLine1Points[entity],
                                    newLine1Point,
                                    originalLine2Points[entity],
                                    newLine2Point,
                                    originalDensities[entity],
                                    newDensity);
                                // Only entities whose recorded state actually changed are
                                // reported.
                                if (resizedEntity.HasChanges())
                                {
                                    resizedEntities.Add(resizedEntity);
                                }
                            }

                            if (resizedEntities.Count > 0)
                            {
                                // The event is raised only when at least one entity changed.
                                label.RaiseSelectionResizedEvent(resizedEntities);
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
