/*
 * Describes a label-editor error and the way to correct it, for one entity on one label, by
 * pairing an EntityErrorState with the EditorSurface that holds the entity. Label number and
 * entity id come from the error state, and the object-type and error texts are looked up in two
 * static resource maps. Fix runs the subclass's FixError inside one change block on the surface.
 * In line mode it writes the label back to the UDF after a successful run, and it always reloads
 * the selection properties. Subclasses supply FixCaption, CanFix and FixError, and call
 * NotifyFixStatusChanged to raise FixStatusChanged.
 */
using PrintEngine.Common.Enumerations;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;
using System;
using System.Collections.Generic;

namespace SolriVia
{
  public abstract class AbstractEditorError
  {
    // Constructor

    protected AbstractEditorError(EditorSurface editorSurface, EntityErrorState entityErrorState)
    {
      this.EditorSurface = editorSurface;
      this.EntityErrorState = entityErrorState;
    }

    // Properties

    protected EditorSurface EditorSurface { get; private set; }

    public EntityErrorState EntityErrorState { get; private set; }

    public int LabelNumber
    {
      get { return this.EntityErrorState.LabelNumber; }
    }

    public Guid EntityId
    {
      get { return this.EntityErrorState.EntityId; }
    }

    public string LabelObjectType
    {
      get
      {
        // An empty string is returned when the type id is neither in the map nor one of the two
        // ids tested below.
        var labelObjectType = string.Empty;

        Guid typeId = this.EntityErrorState.EntityTypeId;
        // The static map is checked first, so an id listed there never reaches the poly-line name
        // branch.
        if (EntityTypeToDescriptionMap.TryGetValue(typeId, out string description))
        {
          labelObjectType = description;
        }
        else if (typeId == new Guid("3ED3AD31-8011-4D20-B127-51BC56A0BED3") || typeId == new Guid("71240D61-B38D-4DC4-92BB-25AA34E9F5ED"))
        {
          // For these two type ids the display name comes from the error state itself rather than
          // from resources.
          labelObjectType = this.EntityErrorState.UserFriendlyPolyPolyLineName;
        }

        return labelObjectType;
      }
    }

    public string ErrorDescription
    {
      get
      {
        string errorDesc;

        // Several states share one resource string; for example NotInPrintableArea shows the same
        // text as NotInPrintableZone. States absent from the map give an empty description.
        if (ErrorStateToDescriptionMap.TryGetValue(this.EntityErrorState.ErrorState, out errorDesc) == true)
          return errorDesc;

        return string.Empty;
      }
    }

    public abstract string FixCaption { get; }

    public abstract bool CanFix { get; }

    public bool Fix(bool batchFix)
    {
      // The change block wraps the entity edit, the UDF update and the reload, so they are grouped
      // as one change on the surface.
      using (this.EditorSurface.DeclareChangeBlock())
      {
        // Fix the error
        bool fixed_error_result = this.FixError(batchFix);
        // Labels are written back to the UDF only when FixError reports success and the surface is
        // in line mode; otherwise only the selection is refreshed.
        if (fixed_error_result == true && this.EditorSurface.IsLineMode == true)
        {
          // Update the label
          this.EditorSurface.UpdateLabelsToUdf(this.LabelNumber, this.LabelNumber);
        }

        // This runs whether or not the error was corrected, so property panels show any changes
        // FixError made even on failure.
        this.EditorSurface.SelectionProperties.Reload();
        return fixed_error_result;
      }
    }

    /// <summary>
    /// Return true when the entity was brought into a valid state; batchFix is passed through
    /// unchanged from Fix.
    /// </summary>
    protected abstract bool FixError(bool batchFix);

    public event EventHandler FixStatusChanged;

    protected void NotifyFixStatusChanged()
    {
      if (this.FixStatusChanged != null)
      {
        this.FixStatusChanged(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// This is a public delegate field, not an event. It stays null until a caller assigns it, and
    /// this class never invokes it.
    /// </summary>
    public Action<string> RequestWarning;

    private static readonly Dictionary<Guid, string> EntityTypeToDescriptionMap = new Dictionary<Guid, string>
    {
      { new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"), Properties.Resources.EditorError_Text},
      { new Guid("013E87E5-604E-4E45-A7A4-F12DCC08DCA3"), Properties.Resources.EditorError_Line},
      { new Guid("2B0AA1D3-9929-4DCA-8D3D-278440B6CAD6"), Properties.Resources.EditorError_Rectangle},
      { new Guid("006A4243-C44E-47D3-86E4-690ADD99A87E"), Properties.Resources.EditorError_Image},
      { new Guid("9CA4BBBE-7CF5-441B-984D-BF378F122262"), Properties.Resources.EditorError_Barcode},
    };

    private static readonly Dictionary<ErrorState, string> ErrorStateToDescriptionMap = new Dictionary<ErrorState, string>
    {
      { ErrorState.NotInPrintableZone, Properties.Resources.EditorError_NotInPrintableZone },
      { ErrorState.InvalidBarcodeData, Properties.Resources.EditorError_InvalidBarcodeData },
      { ErrorState.NotInPrintableArea, Properties.Resources.EditorError_NotInPrintableZone },
      { ErrorState.FilePathIsAbsolute, Properties.Resources.EditorError_FilePathNotFoundOrInvalid },
      { ErrorState.FileNameInvalid, Properties.Resources.EditorError_FilePathNotFoundOrInvalid },
      { ErrorState.GraphicNotFound, Properties.Resources.EditorError_GraphicNotFound },
      { ErrorState.CorruptOrInvalid, Properties.Resources.EditorError_GraphicCorruptOrInvalid },
      { ErrorState.ObjectNotSupported, Properties.Resources.UnsupportedObjects_ObjectNotSupported_Error },
      { ErrorState.FontNotSupported, Properties.Resources.UnsupportedObjects_FontNotSupported_Error },
    };
  }
}
