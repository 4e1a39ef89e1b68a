using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PrintEngine.LabelEditor;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.UDF;

namespace TORVOVO.Common.Components.Shapes
{
    /// <summary>
    /// Barcode shape for a template field typed in by hand; on close it copies the typed value to
    /// the matching template barcode on the front and back regions, or records an unlink when the
    /// barcode is unique.
    /// </summary>
    public class ManualEnterTemplateBarcodeShape : EditableTemplateBarcodeShape
    {
        public static bool DrawBorderEditableColor = false;
        private static double EditableBorderThickness = 1;
        private static Brush EditableRichTextObjectBorderColor = Brushes.Blue;

        private EditorSurface _editorSurface;
        
        public ManualEnterTemplateBarcodeShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {
            _editorSurface = GetEditorSurface();
        }

        public override bool OpenForEditing(Point openPosition)
        {
            base.OpenForEditing(openPosition);
            return true;
        }

        public override void CloseEditing(bool commitChanges)
        {
            base.CloseEditing(commitChanges);
            // Data-bound barcodes get their value from data, so nothing is copied to the template
            // and no undo entry is changed.
            if (UdfBarcode.IsDataBound)
            {
                return;
            }
            
            // The surface may not exist yet when the constructor runs, so it is looked up again
            // here.
            if (_editorSurface == null)
            {
                _editorSurface = GetEditorSurface();
            }
            
            List<BarcodeEntity> templateEntities = GetTemplateEntities();
            BarcodeEntity firstTemplateEntity = null;
            if (templateEntities != null)
            {
                firstTemplateEntity = templateEntities.FirstOrDefault();
            }
            
            if (!UdfBarcode.IsUnique)
            {
                if (firstTemplateEntity != null)
                {
                    // The snapshot is taken before any value is copied, so the undo item holds the
                    // old template state; only the first entity is captured.
                    EntityBase previousTemplateEntityState = firstTemplateEntity.Clone();
                    foreach (BarcodeEntity templateEntity in templateEntities)
                    {
                        templateEntity.Value = Value;
                        BarcodeHumanReadableEntitiesHelper.UpdateValueForHumanReadableEntities(templateEntity);
                    }
                    // For an unknown reason updating the barcode data does not trigger the encoding, so we do it explicitly here
                    _editorSurface?.UpdateBarcodeTemplateEntities(firstTemplateEntity);
                    _editorSurface?.UpdateCombinedFields(this);
                    
                    // Replaces the undo entry pushed during the edit with one item that restores
                    // the template entity's earlier state, so one undo reverts the whole copy.
                    if (_editorSurface?.GetUndoCount() > 0)
                    {
                        _editorSurface.GetUndoHistory().UndoStack.Pop();
                    }
                    _editorSurface?.PushUndoItem(new ManuallyEnteredDuplicatedTextHistoryItem(_editorSurface, firstTemplateEntity, previousTemplateEntityState));
                }
                _editorSurface?.UpdateAllRelatedShapes(this, false);
            }
            else if (firstTemplateEntity != null)
            {
                // Keeps the barcode marked unique and pushes an unlink entry, so an undo can link
                // it back to the template entity.
                UdfBarcode.IsUnique = true;
                _editorSurface.UpdateCurrentLabelCombinedFields(this);
                if (_editorSurface.GetUndoCount() > 0)
                {
                    _editorSurface.GetUndoHistory().UndoStack.Pop();
                }
                _editorSurface.PushUndoItem(new UnlinkFromTemplateEntityHistoryItem(UdfBarcode, firstTemplateEntity, _editorSurface));
            }
            // Runs on every path that is not data bound, so combined fields on the whole design
            // show the new value.
            _editorSurface.LabelDesign.UpdateCombinedFields();
        }

        public override void Deselect()
        {
            if (IsSelected)
            {
                IsSelected = false;
                DeleteHandles();
                CloseEditing();
                // This is a hack to allow data bound text objects to work with the drag area functionality.
                // On barcode elements we want to keep them bound without serializing
                // But when we allow the user to drag the element outside the label area we need the element to appear unbound.
                // This means that we essentially want to unlink the element when the user drags it outside the label area but not commit that to our data.
                // Sadly, there isn't a good way to know when a shape moves outside the label area without some major refactoring
                // because of coupling between events for shape changes and other events happening that we don't manage.
                // So, instead the workaround we chose was to notify a property that the label area will listen for and will then
                // check if the shape is outside the label area. This way we can simulate an unlinking of the text without serializing it.
                NotifyProperty(FakeUnselectedBarcodePropertyName);
            }
        }
        
        /// <summary>
        /// Returns the front and back label barcode entities in the template corresponding
        /// to this barcode. Returns null if the barcode is not a template entity or the template region is empty
        /// </summary>
        /// <returns></returns>
        public List<BarcodeEntity> GetTemplateEntities()
        {
            // Only template barcodes have template entities; for others the result is null, not an
            // empty list.
            if (UdfBarcode.IsTemplate)
            {
                Design barcodeDesign = UdfBarcode.ParentRegion.OwnerDesign;

                if (barcodeDesign.TemplateRegions.Count == 0)
                {
                    return null;
                }

                // Region 0 is taken as the front label and region 1, when present, as the back;
                // matching is by TemplateObjectId.
                BarcodeEntity frontTemplateEntity = barcodeDesign.TemplateRegions[0].LabelEntities.GetNonContainerEntities<BarcodeEntity>().FirstOrDefault(x => x.ID == UdfBarcode.TemplateObjectId);
                BarcodeEntity backTemplateEntity = null;
                if (barcodeDesign.TemplateRegions.Count > 1)
                {
                    backTemplateEntity = barcodeDesign.TemplateRegions[1].LabelEntities.GetNonContainerEntities<BarcodeEntity>().FirstOrDefault(x => x.ID == UdfBarcode.TemplateObjectId);
                }

                // Can be empty when no region holds an entity with that id, so callers must handle
                // both null and empty.
                List<BarcodeEntity> templateEntities = new List<BarcodeEntity>();
                if (frontTemplateEntity != null)
                {
                    templateEntities.Add(frontTemplateEntity);
                }
                if (backTemplateEntity != null)
                {
                    templateEntities.Add(backTemplateEntity);
                }

                return templateEntities;
            }
            return null;
        }

    }
}
