using TORVOVO.Core.Application;
using PrintEngine.LabelEditor;
using PrintEngine.LabelEditor.OpenXmlImport.TextboxExtensions;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.SerializedData;
using PrintEngine.UDF.DataAdapters;
using System;
using System.Linq;

namespace TORVOVO.Common.Components.Helpers
{
    /// <summary>
    /// Result of choosing an editor: editor id, optional sequence subtype, whether binding is
    /// allowed and whether the shape counts as bound.
    /// </summary>
    public class EditorAndDataBound
    {
        public String Editor { get; set; }
        public String SubType { get; set; }
        public Boolean AllowDataBound { get; set; }
        public Boolean? IsDataBoundObject { get; set; }
    }

    public static class CurrentEditorAndDataBoundHelper
    {
        static DataSourceControlViewModel _dataSourceControlViewModel;

        /// <summary>
        /// True only for the three named applications.
        /// </summary>
        public static Boolean IsCustomOrTextlabelsApp(String appName)
        {
            Boolean result = false;

            if (appName == ApplicationConstants.CUSTOM_LITE_APP_NAME)
            {
                result = true;
            }
            if (appName == ApplicationConstants.CUSTOM_PRO_APP_NAME)
            {
                result = true;
            }
            if (appName == ApplicationConstants.TEXTLABELS)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Picks the editor for a shape and whether it may be bound; a null shape gives empty
        /// editor and no binding.
        /// </summary>
        public static EditorAndDataBound GetCurrentEditorAndAllowDataBound(ShapeBase controlledShape,
            Boolean isTemplate = false, Boolean entityIsDataBoundToExistingScheme = false)
        {
            var result = new EditorAndDataBound()
            {
                Editor = String.Empty,
                SubType = String.Empty,
                AllowDataBound = false,
                IsDataBoundObject = null
            };

            if (controlledShape == null)
            {
                return result;
            }

            // The application is identified by the process's app domain name.
            String appName = AppDomain.CurrentDomain.FriendlyName;

            //if the app is custom, all placeholders should use the TemplateEditor
            Boolean tmpIsPlaceholder = controlledShape.LabelEntity.IsPlaceholder() || controlledShape.LabelEntity.HasPickList();
            Boolean tmpIsNotDataBoundTemplate = isTemplate && !entityIsDataBoundToExistingScheme;

            if (IsCustomOrTextlabelsApp(appName) && (tmpIsPlaceholder || tmpIsNotDataBoundTemplate))
            {
                result.Editor = "TemplateEditor";
                result.AllowDataBound = true;
                return result;
            }

            //Define is it should be possible to bind the shape to a data scheme
            result.AllowDataBound = controlledShape.IsValidDataBoundObject || controlledShape.IsLinkedObject;

            //Early exit if it is an unbound object
            if (!result.AllowDataBound)
            {
                return result;
            }

            //DateTime objects only allow data binding when they have more than one content
            if (controlledShape.LabelEntity.ParentRegion != null && controlledShape.IsDateTimeObject(controlledShape.LabelEntity.ParentRegion.OwnerDesign))
            {
                if (controlledShape.LabelEntity.Contents.Count() > 1)
                {
                    result.AllowDataBound = true;
                }
                else
                {
                    //remove the option = databinding except replacements which has more than one line
                    result.AllowDataBound = false;
                }
            }

            IDataBoundEntity entityDataBoudn = controlledShape.LabelEntity as IDataBoundEntity;

            if (entityDataBoudn == null)
            {
                result.AllowDataBound = false;
                return result;
            }

            //the following checks look for data based objects to know what the type of editor to use is
            if (controlledShape.LabelEntity.ParentRegion == null)
            {
                result.AllowDataBound = false;
                return result;
            }

            Guid schemeId = entityDataBoudn.DataSchemeId;

            // Assumes ParentRegion has an OwnerDesign; a scheme that isn't found leaves the editor
            // empty.
            UdfDataScheme udfScheme = controlledShape.LabelEntity.ParentRegion.OwnerDesign.GetDataScheme(schemeId);

            if (udfScheme != null)
            {
                if (!String.IsNullOrEmpty(udfScheme.EditorId))
                {
                    //in UDF H40 advanced sequences are displayed as sequence
                    if (udfScheme.EditorId == "AdvancedSequence")
                    {
                        // This rewrites the scheme's own EditorId, not just the returned value.
                        udfScheme.EditorId = "Sequence";
                    }

                    if (udfScheme.EditorId == "Sequence")
                    {
                        _dataSourceControlViewModel = new DataSourceControlViewModel();
                        String sequenceType = _dataSourceControlViewModel.GetSequenceTypeFromScheme(udfScheme);

                        if (sequenceType == "Sequence")
                        {
                            result.SubType = "Sequence";
                        }
                        else if (sequenceType == "Counter")
                        {
                            result.SubType = "Counter";
                        }
                    }
                    result.Editor = udfScheme.EditorId;
                }
                else
                {
                    // With no editor id, the adapter type decides; if it is neither type, the
                    // editor stays empty.
                    if (udfScheme.DataAdapter is SerializedDataAdapter)
                    {
                        //in UDF H40 schedule sequence are displayed as sequence
                        result.Editor = "AdvancedSequence";
                    }

                    if (udfScheme.DataAdapter is ExcelAdapter)
                    {
                        result.Editor = "ExcelImport";
                    }
                }
            }

            //gs1 barcodes and 2d codes are not supported for data binding
            var barcodeShape = controlledShape as BarcodeShape;
            // Runs after the editor is chosen, so a GS1 barcode keeps its editor but cannot be
            // bound.
            if (barcodeShape != null && barcodeShape.BarcodeType.IsGs1TypeBarcode())
            {
                result.AllowDataBound = false;
            }

            //the placeholder does not have any data bound values
            //it should be linked to an OpenXmlElementShape
            if (controlledShape.IsLinkedObject)
            {
                result.Editor = "Custom";
                result.IsDataBoundObject = true;
                return result;
            }

            return result;
        }

        public static String GetEditorId(this IShape controlledShape)
        {
            return GetCurrentEditorAndAllowDataBound(controlledShape as ShapeBase).Editor;
        }
    }
}
