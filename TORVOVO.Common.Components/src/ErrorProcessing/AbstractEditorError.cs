/*
 * Describes one problem on one entity of one label, and may offer an automatic repair for it. The
 * EntityErrorState given at construction supplies the label number, entity id, entity type and
 * error state, and the static maps below turn the type and state into display text. Callers use
 * Fix, which opens a change block on the editor surface, runs the subclass's FixError and then
 * refreshes the surface. Subclasses raise FixStatusChanged when a fix attempt changes what they
 * report, and ask the owner for a user warning through RequestWarning.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using TORVOVO.Common.Components.Properties;
using PrintEngine.LabelEditor;

namespace TORVOVO.Common.Components.ErrorProcessing
{
    public abstract class AbstractEditorError
    {
        /// <summary>
        /// Set by the owner. Subclasses pass it a message when a fix cannot be made, and they check
        /// it for null before calling.
        /// </summary>
        public Action<string> RequestWarning;

        protected AbstractEditorError(EditorSurface editorSurface, EntityErrorState entityErrorState)
        {
            EditorSurface = editorSurface;
            EntityErrorState = entityErrorState;
        }

        protected EditorSurface EditorSurface { get; private set; }

        public EntityErrorState EntityErrorState { get; private set; }

        /// <summary>
        /// LabelNumber and EntityId are read from EntityErrorState on every access rather than
        /// being stored here.
        /// </summary>
        public int LabelNumber => EntityErrorState.LabelNumber;

        public Guid EntityId => EntityErrorState.EntityId;

        public string LabelObjectType
        {
            get
            {
                // Known entity types take their resource text from EntityTypeToDescriptionMap. Two
                // further type ids return the state's UserFriendlyPolyPolyLineName instead, and
                // any other type gives an empty string.
                if (EntityTypeToDescriptionMap.TryGetValue(EntityErrorState.EntityTypeId, out string typeDescription))
                    return typeDescription;
                
                if (EntityErrorState.EntityTypeId == new Guid("3ED3AD31-8011-4D20-B127-51BC56A0BED3") || EntityErrorState.EntityTypeId == new Guid("71240D61-B38D-4DC4-92BB-25AA34E9F5ED"))
                    return EntityErrorState.UserFriendlyPolyPolyLineName;

                return string.Empty;
            }
        }

        public virtual string ErrorDescription
        {
            get
            {
                // An error state missing from ErrorStateToDescriptionMap gives an empty string.
                // Overrides can add text after this base value.
                if (ErrorStateToDescriptionMap.TryGetValue(EntityErrorState.ErrorState, out string errorDescription))
                    return errorDescription;

                return string.Empty;
            }
        }

        /// <summary>
        /// Raised through NotifyFixStatusChanged after a subclass's fix attempt, so listeners can
        /// read CanFix and FixCaption again.
        /// </summary>
        public event EventHandler FixStatusChanged;

        /// <summary>
        /// batchFix is passed straight to FixError, and subclasses use it to suppress the user
        /// warning during a batch. Every edit FixError makes happens inside one change block, and
        /// the using statement disposes that block even if FixError throws.
        /// </summary>
        public bool Fix(bool batchFix)
        {
            using (EditorSurface.DeclareChangeBlock())
            {
                bool result = FixError(batchFix);
                // Only a successful fix in line mode writes the label back to the UDF, with
                // LabelNumber passed as both arguments.
                if (result && EditorSurface.IsLineMode)
                {
                    EditorSurface.UpdateLabelsToUdf(LabelNumber, LabelNumber);
                }

                // Selection properties are reloaded whether or not the fix succeeded.
                EditorSurface.SelectionProperties.Reload();
                return result;
            }
        }

        public abstract string FixCaption { get; }

        public abstract bool CanFix { get; }

        protected abstract bool FixError(bool batchFix);

        protected void NotifyFixStatusChanged()
        {
            if (FixStatusChanged != null)
                FixStatusChanged(this, EventArgs.Empty);
        }

        private static readonly Dictionary<Guid, string> EntityTypeToDescriptionMap = new Dictionary<Guid, string>
                                                                                      {
                                                                                          {
                                                                                              new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"),
                                                                                              Resources
                                                                                                  .EditorError_Text
                                                                                          },
                                                                                          {
                                                                                              new Guid("013E87E5-604E-4E45-A7A4-F12DCC08DCA3"),
                                                                                              Resources
                                                                                                  .EditorError_Line
                                                                                          },
                                                                                          {
                                                                                              new Guid("2B0AA1D3-9929-4DCA-8D3D-278440B6CAD6"),
                                                                                              Resources
                                                                                                  .EditorError_Rectangle
                                                                                          },
                                                                                          {
                                                                                              new Guid("006A4243-C44E-47D3-86E4-690ADD99A87E"),
                                                                                              Resources
                                                                                                  .EditorError_Image
                                                                                          },
                                                                                          {
                                                                                              new Guid("9CA4BBBE-7CF5-441B-984D-BF378F122262"),
                                                                                              Resources
                                                                                                  .EditorError_Barcode
                                                                                          }
                                                                                      };

        /// <summary>
        /// OutOfPrintZone shares its text with NotInPrintableZone, and LogoPathInvalid shares its
        /// text with ImagePathInvalid.
        /// </summary>
        private static readonly Dictionary<ErrorState, string> ErrorStateToDescriptionMap =
            new Dictionary<ErrorState, string>
            {
                { ErrorState.NotInPrintableZone, Resources.EditorError_NotInPrintableZone },
                { ErrorState.InvalidBarcodeData, Resources.EditorError_InvalidBarcodeData },
                { ErrorState.OutOfPrintZone, Resources.EditorError_NotInPrintableZone },
                { ErrorState.LogoPathInvalid, Resources.EditorError_FilePathNotFoundOrInvalid },
                { ErrorState.ImagePathInvalid, Resources.EditorError_FilePathNotFoundOrInvalid },
                { ErrorState.NoImageFound, Resources.EditorError_GraphicNotFound },
                { ErrorState.ParsingImageFailed, Resources.EditorError_GraphicCorruptOrInvalid },
                { ErrorState.UnsupportedObject, Resources.UnsupportedObjects_ObjectNotSupported_Error },
                {
                    ErrorState.UnsupportedFont, Resources.UnsupportedObjects_FontNotSupported_Error
                }
            };
    }
}
