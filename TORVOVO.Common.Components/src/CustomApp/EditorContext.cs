using TORVOVO.Common.Application.Core;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters.Utilities;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TORVOVO.Common.Components.CustomApp
{
    /* Anytime we add a new property just make sure it is added to the Properties window where it is marked as [Browsable(false)] as well
     * as making it serializable by adding the getter/setter to this class. Outside of that, nothing else should need to be edited and
     * everything else will work automatically. */
    public class EditorContext : ApplicationContextBase
    {
        /// <summary>
        /// Missing key reads as false, so contexts saved before this property existed still load
        /// without it.
        /// </summary>
        public bool ShowLabelSpinners
        {
            get
            {
                return Properties.ContainsKey("ShowLabelSpinners") && GetProperty<bool>("ShowLabelSpinners");
            }
            set
            {
                SetProperty("ShowLabelSpinners", value);
            }
        }

        public string FileName
        {
            get
            {
                return GetProperty<string>("FileName");
            }
            set
            {
                SetProperty("FileName", value);
            }
        }

        public string FilePath
        {
            get
            {
                return GetProperty<string>("FilePath");
            }
            set
            {
                SetProperty("FilePath", value);
            }
        }

        public byte[] LabelDesignFile
        {
            get
            {
                return GetProperty<byte[]>("LabelDesignFile");
            }
            set
            {
                SetProperty("LabelDesignFile", value);
            }
        }

        public bool IsDirty
        {
            get
            {
                return GetProperty<bool>("IsDirty");
            }
            set
            {
                SetProperty("IsDirty", value);
            }
        }

        //The type of view that should be applied to the label surface.
        public EditorSurfaceViewType ViewType
        {
            get
            {
                return GetEnumProperty<EditorSurfaceViewType>("ViewType");
            }
            set
            {
                SetEnumProperty("ViewType", value);
            }
        }

        //Whether to show the grid or not
        public bool ShowGrid
        {
            get
            {
                return GetProperty<bool>("ShowGrid");
            }
            set
            {
                SetProperty("ShowGrid", value);
            }
        }

        //Whether to snap objects to the grid
        public bool SnapToGrid
        {
            get
            {
                return GetProperty<bool>("SnapToGrid");
            }
            set
            {
                SetProperty("SnapToGrid", value);
            }
        }

        //How far apart the snap spacing is, must be a double
        public double SnapSpacing
        {
            get
            {
                return GetProperty<double>("SnapSpacing");
            }
            set
            {
                SetProperty("SnapSpacing", value);
            }
        }

        //Whether to snap to the edges of nearby objects or not
        public bool SnapToObjects
        {
            get
            {
                return GetProperty<bool>("SnapToObjects");
            }
            set
            {
                SetProperty("SnapToObjects", value);
            }
        }

        //Horizontal scroll offset of the view
        public double HorizontalScrollOffset
        {
            get { return GetProperty<double>("HorizontalScrollOffset"); }
            set { SetProperty("HorizontalScrollOffset", value); }
        }

        //Vertical scroll offset of the view
        public double VerticalScrollOffset
        {
            get { return GetProperty<double>("VerticalScrollOffset"); }
            set { SetProperty("VerticalScrollOffset", value); }
        }

        //The current zoom factor on the view
        public int ZoomFactor
        {
            get { return GetProperty<int>("ZoomFactor"); }
            set { SetProperty("ZoomFactor", value); }
        }

        //The labels that are currently selected on the surface, by number
        public int[] SelectedLabelSurfaces
        {
            get { return GetProperty<int[]>("SelectedLabelSurfaces"); }
            set { SetProperty("SelectedLabelSurfaces", value); }
        }

        //Whether to show the unprintable margins or not
        public bool ShowUnprintableMargins
        {
            get
            {
                return GetProperty<bool>("ShowUnprintableMargins");
            }
            set
            {
                SetProperty("ShowUnprintableMargins", value);
            }
        }

        //Whether to allow the label to resize automatically to fit it's contents, this is mainly applicable to continuous labels.
        public bool AutoSizeLabel
        {
            get { return GetProperty<bool>("AutoSizeLabel"); }
            set { SetProperty("AutoSizeLabel", value); }
        }

        //The current rotation of the label, i.e. rotate 90 degrees.
        public double Rotation
        {
            get { return GetProperty<double>("Rotation"); }
            set { SetProperty("Rotation", value); }
        }

        //The maximum amount of labels the editor will support, this is defaulted to 10000
        public int MaximumSupportedLabels
        {
            // An absent entry falls back to 10000 rather than zero, so an older context never caps
            // the surface at no labels.
            get
            {
                object propertyValue;
                Properties.TryGetValue("MaximumSupportedLabels", out propertyValue);
                return (propertyValue == null) ? 10000 : (int)propertyValue;
            }
            set { SetProperty("MaximumSupportedLabels", value); }
        }

        //The maximum amount of undo operations that can be performed at a time. Must be a valid positive integer.
        public int MaximumUndoCapacity
        {
            // Same fallback as MaximumSupportedLabels: a missing value gives 10000 undo steps
            // instead of zero.
            get
            {
                object propertyValue;
                Properties.TryGetValue("MaximumUndoCapacity", out propertyValue);
                return (propertyValue == null) ? 10000 : (int)propertyValue;
            }
            set { SetProperty("MaximumUndoCapacity", value); }
        }

        //Sets the barcodes that the application supports
        public BarcodeType[] SupportedBarcodes
        {
            // Write-only; nothing in this class reads it back or copies it to or from the surface.
            set { SetProperty("SupportedBarcodes", value); }
        }

        /// <summary>
        /// Like ShowLabelSpinners, a missing key reads as false instead of going through
        /// GetProperty.
        /// </summary>
        public bool IsFromCustomLite
        {
            get => this.Properties.ContainsKey("IsFromCustomLite") && this.GetProperty<bool>("IsFromCustomLite");
            set => this.SetProperty("IsFromCustomLite", value);
        }

        //The shapes that are selected on the label when clicking off the design.
        public IDictionary<System.Guid, int> SelectedItems
        {
            get { return GetProperty<IDictionary<System.Guid, int>>("SelectedItems"); }
            set { SetProperty("SelectedItems", value); }
        }

        //The height of the properties panel from the Grid component.
        public GridLength PropertiesPanelHeight
        {
            // Stored as an invariant string rather than a GridLength, so a value like "2*" or
            // "Auto" round-trips regardless of UI culture. Reading before any value was set
            // indexes a missing key and throws.
            get
            {
                GridLengthConverter converter = new GridLengthConverter();
                return (GridLength)converter.ConvertFromInvariantString((string)Properties["PropertiesPanelHeight"]);
            }
            set
            {
                GridLengthConverter converter = new GridLengthConverter();
                string gridLength = converter.ConvertToInvariantString(value);
                Properties["PropertiesPanelHeight"] = gridLength;
            }
        }

        //The undo history of the current labels
        public List<byte[]> UndoHistory
        {
            get { return GetProperty<List<byte[]>>("UndoHistory"); }
            set { SetProperty("UndoHistory", value); }
        }

        //The redo history of the current labels
        public List<byte[]> RedoHistory
        {
            get { return GetProperty<List<byte[]>>("RedoHistory"); }
            set { SetProperty("RedoHistory", value); }
        }

        //The default properties to be used when creating new shapes
        public byte[] DefaultProperties
        {
            get { return GetProperty<byte[]>("DefaultProperties"); }
            set { SetProperty("DefaultProperties", value); }
        }

        public EditorContext() : base(new Dictionary<string, object>()) { }
        public EditorContext(Dictionary<string, object> properties) : base(properties) { }

        /// <summary>Prepares the current context data in preparation for serialization.</summary> 
        /// <param name="surface">The instance of EditorSurface that is used to load data from.</param> 
        public void LoadContextFromSurface(EditorSurface surface)
        {
            this.ViewType = surface.ViewType;
            this.ShowGrid = surface.ShowGrid;
            this.SnapToGrid = surface.SnapToGrid;
            this.SnapSpacing = surface.SnapSpacing;
            this.SnapToObjects = surface.SnapToObjects;
            this.HorizontalScrollOffset = surface.HorizontalOffset;
            this.VerticalScrollOffset = surface.VerticalOffset;
            this.ZoomFactor = surface.ZoomFactor;
            this.AutoSizeLabel = surface.AutoSizeLabel;
            this.ShowUnprintableMargins = surface.ShowUnprintableMargins;
            this.Rotation = surface.LabelViewRotation;
            this.MaximumSupportedLabels = surface.MaximumSupportedLabels;
            this.MaximumUndoCapacity = surface.MaximumUndoCapacity;
            this.ShowLabelSpinners = surface.LabelCopiesSpinControlVisible;

            // Copied to an array so the stored selection does not change if the surface selection
            // changes later.
            int[] selectedSurfaces = surface.SelectedLabelSurfaceNumbers.ToArray();
            this.SelectedLabelSurfaces = selectedSurfaces;

            IList<IShape> selectedItems = surface.GetSelectedShapes();
            // ToDictionary throws on a duplicate shape ID, so each selected shape must have a
            // distinct LabelEntity ID.
            this.SelectedItems = selectedItems.ToDictionary(x => x.LabelEntity.ID, y => y.OwnerLabelNumber);

            this.UndoHistory = surface.SerializeUndoHistory();
            this.RedoHistory = surface.SerializeRedoHistory();
            this.DefaultProperties = surface.SerializeDefaultProperties();
        }

        /// <summary>Loads a specific EditorContext into the label surface.</summary> 
        /// <param name="surface">The instance of EditorSurface that is used to load data into.</param> 
        public void ApplyContextToSurface(EditorSurface surface)
        {
            // Only ever sets the dirty bit; a clean context leaves an already dirty surface dirty.
            if (this.IsDirty)
            {
                surface.SetDirtyBit();
            }

            surface.ViewType = this.ViewType;
            // Normal view hides the label copy spinner and shows the liner only for continuous
            // parts; other views show the spinner. ShowLabelSpinners below then overrides the
            // spinner visibility either way.
            if (this.ViewType == EditorSurfaceViewType.Normal)
            {
                if (surface.PartInfo.IsContinuous)
                {
                    surface.ShowLiner = true;
                }
                else
                {
                    surface.ShowLiner = false;
                }

                surface.LabelCopiesSpinControlVisible = false;
                surface.UpdateSpinControlOnLabelSurface();
            }
            else
            {
                surface.ShowLiner = false;
                surface.LabelCopiesSpinControlVisible = true;
            }

            surface.ShowGrid = this.ShowGrid;
            surface.SnapToGrid = this.SnapToGrid;
            surface.SnapSpacing = this.SnapSpacing;
            surface.SnapToObjects = this.SnapToObjects;
            surface.AutoSizeLabel = this.AutoSizeLabel;
            surface.LabelViewRotation = this.Rotation;
            surface.MaximumUndoCapacity = this.MaximumUndoCapacity;
            surface.ShowUnprintableMargins = this.ShowUnprintableMargins;
            surface.LabelCopiesSpinControlVisible = this.ShowLabelSpinners;
            surface.ZoomFactor = this.ZoomFactor;
            surface.View.ScrollOffset = new Point(this.HorizontalScrollOffset, this.VerticalScrollOffset);

            // Autosize labels that may not resize are first stretched to the maximum length before
            // positions are recalculated.
            if (this.AutoSizeLabel)
            {
                if (!surface.AllowResizeLabelOnAutoSize)
                {
                    surface.SetPageLength(surface.MaxLabelLength);
                }
                surface.RecalculateAutosizePositions();
            }

            // Clears first so only the saved label numbers stay selected; saved numbers at or
            // beyond TotalNumberOfLabels are ignored.
            surface.DeselectAllLabelSurfaces();
            for (int i = 0; i < surface.TotalNumberOfLabels; i++)
            {
                if (this.SelectedLabelSurfaces.Contains(i))
                {
                    surface.SelectLabelSurface(i);
                }
            }
     
            // Runs before UpdateLayout and shape selection, keeping the order in which the surface
            // state is rebuilt.
            surface.DeserializeDefaultProperties(this.DefaultProperties);

            //Need to update the layout, this fixes reverting a change not applying to the image.
            surface.UpdateLayout();
            
            // Shapes are reselected after layout so each lands on its owning label number; undo
            // and redo history are restored last.
            foreach (var selectedItem in this.SelectedItems)
            {
                surface.SelectShapeOnLabel(selectedItem.Key, selectedItem.Value);
            }

            surface.DeserializeUndoHistory(this.UndoHistory);
            surface.DeserializeRedoHistory(this.RedoHistory);
        }
    }
}
