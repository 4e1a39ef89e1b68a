/*
 * Handles a template-linked rich text field that is typed in by hand: when editing closes, the
 * edited value either goes into the shared template entity or stays on this label only. If
 * UdfRichText.IsUnique is false, the value is copied to the template entity, its mirror-linked
 * entities and the combined fields, and the last undo entry is swapped for a
 * ManuallyEnteredDuplicatedTextHistoryItem. If IsUnique is true, an
 * UnlinkFromTemplateEntityHistoryItem is recorded instead. Both paths need an EditorSurface, which
 * is fetched in the constructor and again on close if it was missing.
 */
using System.Windows;
using PrintEngine.LabelEditor;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.UDF;

namespace TORVOVO.Common.Components.Shapes
{
    public class ManualEnterTemplateRichTextShape : EditableTemplateRichTextShape
    {
        public static bool DrawBorderEditableColor = false;
        
        private EditorSurface _editorSurface;

        public ManualEnterTemplateRichTextShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {
            // Empty text is still drawn and multi-line input is allowed. The base does not refresh
            // related shapes on commit; CloseEditing does that itself at its end.
            DrawEmptyText = true;
            UdfRichText.DisableMultiLine = false;
            UpdateRelatedShapesOnCommitChanges = false;
            
            // Entities with a pick list cannot be opened for in-place editing.
            if (labelEntity.HasPickList())
            {
                CanOpenForEditing = false;
            }
            _editorSurface = GetEditorSurface();
        }

        public override void CloseEditing(bool commitChanges)
        {
            base.CloseEditing(commitChanges);

            // The surface may be missing at construction time, so it is looked up again. Without
            // one, the method stops right after the base close.
            if (_editorSurface == null)
            {
                _editorSurface = GetEditorSurface();
            }
            if (_editorSurface == null)
            {
                return;
            }

            RichTextEntity firstTemplateEntity = LabelEntity.GetTemplateEntity<RichTextEntity>();
            
            if (!UdfRichText.IsUnique)
            {
                if (firstTemplateEntity != null)
                {
                    // The snapshot is taken before the value is overwritten, so the undo item can
                    // restore it.
                    EntityBase previousTemplateEntityState = firstTemplateEntity.Clone();
                    firstTemplateEntity.Value = Value.Clone();
                    if (firstTemplateEntity.HasMirrorLinkedEntitiesKey())
                    {
                        firstTemplateEntity.UpdateValueForMirrorLinkedEntities();
                    }
                    _editorSurface.UpdateRichTextTemplateEntities(firstTemplateEntity);
                    _editorSurface.UpdateCombinedFields(this);
                    
                    // The top undo entry is discarded unless it is already a duplicated-text item,
                    // which is left in place.
                    if (_editorSurface.GetUndoCount() > 0 && !(_editorSurface.GetUndoHistory().UndoStack.Peek() is ManuallyEnteredDuplicatedTextHistoryItem))
                    {
                        _editorSurface.GetUndoHistory().UndoStack.Pop();
                    }

                    // An undo item is added only when the new Value compares unequal to the
                    // snapshot's Value.
                    if (firstTemplateEntity.Value != (previousTemplateEntityState as RichTextEntity).Value)
                    {
                        // Refernced on ManuallyEnteredDuplicatedTextHistoryItem.Undo when acting on combined groups
                        _editorSurface.PushUndoItem(new ManuallyEnteredDuplicatedTextHistoryItem(_editorSurface, firstTemplateEntity, previousTemplateEntityState));
                    }
                }
            }
            else if (firstTemplateEntity != null)
            {
                UdfRichText.IsUnique = true;
                if (LabelEntity.HasMirrorLinkedEntitiesKey())
                {
                    LabelEntity.UpdateValueForMirrorLinkedEntities();
                }
                _editorSurface.UpdateCurrentLabelCombinedFields(this);
                
                // The top undo entry is replaced by an unlink item tying UdfRichText to
                // firstTemplateEntity.
                if (_editorSurface.GetUndoCount() > 0)
                {
                    _editorSurface.GetUndoHistory().UndoStack.Pop();
                }

                _editorSurface.PushUndoItem(new UnlinkFromTemplateEntityHistoryItem(UdfRichText, firstTemplateEntity, _editorSurface));
            }
            // These refreshes run on both branches, and also when no template entity was found.
            _editorSurface.UpdateAllRelatedShapes(this, false);
            _editorSurface.LabelDesign.UpdateCombinedFields();
        }

        private void HandleRichTextEditBoxHeightPropertyChanged(object sender, System.EventArgs e)
        {
            // Only a parent StackedTextShape is repainted; any other parent is ignored.
            if (ParentGroup is StackedTextShape textShape)
            {
                textShape.InvalidateVisual();
            }
        }
    }
}
