/*
 * Turns a grid table into a drawable entity whose size comes entirely from its GridStructure, so
 * width and height cannot be set and resizing is passed to the structure. Changes to the table's
 * position, region, selectability, visibility, label state and label-dependent values are passed
 * on to every cell's content. Column and row changes in the structure are raised as Width and
 * Height notifications. Cloning and streaming carry the two zone flags along with the structure,
 * and image hashes are gathered from all the content.
 */
using PrintEngine.UDF.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace PrintEngine.UDF
{
    public class GridEntity : EntityWithDynamicProperties, ICloneable, IImageStorageReferences
    {
        private bool _resizeTopZoneSeparately;
        private bool _resizeBottomZoneSeparately;

        private const string HandlesAvailabilityKey = "HandlesAvailability";
        private const string HandlesVisibilityKey = "HandlesVisibility";
        /// <summary>
        /// Parsed into both the type id and the shape type id in the constructor.
        /// </summary>
        private const string GridTypeId = "7BB12F74-4844-4647-AE77-96D3B6259092";

        public GridStructure Structure { get; private set; }

        public bool ResizeTopZoneSeparately
        {
            get => _resizeTopZoneSeparately;
            set
            {
                // The change notification is raised only when the value actually changes; the
                // other zone flag works the same way.
                if (value != _resizeTopZoneSeparately)
                {
                    _resizeTopZoneSeparately = value;
                    NotifyPropertyChanged("ResizeTopZoneSeparately");
                }
            }
        }

        public bool ResizeBottomZoneSeparately
        {
            get => _resizeBottomZoneSeparately;
            set
            {
                if (value != _resizeBottomZoneSeparately)
                {
                    _resizeBottomZoneSeparately = value;
                    NotifyPropertyChanged("ResizeBottomZoneSeparately");
                }
            }
        }

        public int PageIndex => ParentRegion.LabelContents.FindLabelEntity(this).FindFirstLabelNbr();

        /// <summary>
        /// Optional; without it, GetCellContentWrapper returns null and cells fit their content by
        /// resizing it directly.
        /// </summary>
        public ICellContentWrapperFactory CellContentWrapperFactory { get; set; }

        public GridEntity(ICellContentWrapperFactory cellContentWrapperFactory)
        {
            m_typeId = new Guid(GridTypeId);
            m_shapeTypeId = new Guid(GridTypeId);
            Structure = new GridStructure(this);
            CellContentWrapperFactory = cellContentWrapperFactory;
            // Lets column and row changes in the structure raise Width and Height notifications on
            // the table.
            Structure.PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Creates a table with no wrapper factory; Clone sets the factory afterwards through
        /// CopyFields.
        /// </summary>
        public GridEntity() : this(null)
        { 
        }

        public override double Width
        {
            get => Structure.Width;
            set
            {
                // Size comes from the structure; change it through Resize instead.
                throw new NotSupportedException("Can not set width directly");
            }
        }

        public override double Height
        {
            get => Structure.Height;
            set
            {
                throw new NotSupportedException("Can not set height directly");
            }
        }

        public override Region ParentRegion
        {
            set
            {
                base.ParentRegion = value;
                // Each content entity takes the same region as the table.
                Structure.ProcessContentObjects(cell => cell.SetParentRegion(value));
            }
        }

        public override void UpdateEntityState(int currentLabelNbr)
        {
            base.UpdateEntityState(currentLabelNbr);
            Structure.ProcessContentObjects(cell =>
            {
                if(cell.LabelEntity != null) cell.LabelEntity.UpdateEntityState(currentLabelNbr);
            });
        }
        public override Point Position
        {
            get => base.Position;
            set
            {
                // The base position is stored first, because each cell reads it when refitting its
                // content.
                base.Position = value;
                for (int columnIndex = 0; columnIndex < Structure.ColumnCount; columnIndex++)
                {
                    for (int rowIndex = 0; rowIndex < Structure.RowCount; rowIndex++)
                    {
                        Structure[columnIndex, rowIndex].UpdateEntityBounds();
                    }
                }
            }
        }
        public GridHandlesVisibility HandlesVisibility
        {
            // Stored as an int among the dynamic properties; with no stored value, the property
            // reads as All. HandlesAvailability works the same way.
            get =>
                ContainsIntPropertyKey(HandlesVisibilityKey)
                    ? (GridHandlesVisibility)GetIntProperty(HandlesVisibilityKey)
                    : GridHandlesVisibility.All;
            set => SetProperty(HandlesVisibilityKey, (int)value);
        }

        public GridHandlesVisibility HandlesAvailability
        {
            get =>
                ContainsIntPropertyKey(HandlesAvailabilityKey)
                    ? (GridHandlesVisibility)GetIntProperty(HandlesAvailabilityKey)
                    : GridHandlesVisibility.All;
            set => SetProperty(HandlesAvailabilityKey, (int)value);
        }

        public override void SetLabelDependentValue(int labelNumer, string property, object value)
        {
            // The table's own value is set first. Each cell's content then receives it through its
            // wrapper, together with the cell's content rectangle, and content with no wrapper is
            // skipped.
            base.SetLabelDependentValue(labelNumer, property, value);
            Structure.ProcessContentObjects(cell =>
            {
                if(cell.LabelEntity != null)
                {
                    ICellContentWrapper contentWrapper = GetCellContentWrapper(cell.LabelEntity);
                    if (contentWrapper != null)
                    {
                        contentWrapper.SetLabelDependentValue(cell.EntityBounds, labelNumer, property, value);
                    }
                }
            });
        }

        public override void ClearLabelDependentValues(string property)
        {
            base.ClearLabelDependentValues(property);
            Structure.ProcessContentObjects(cell =>
            {
                if(cell.LabelEntity != null)
                {
                    ICellContentWrapper contentWrapper = GetCellContentWrapper(cell.LabelEntity);
                    if (contentWrapper != null)
                    {
                        contentWrapper.ClearLabelDependentValues(property);
                    }
                }
            });
        }

        /// <summary>
        /// Changes only the table's own flag, unlike the CanSelect setter, which also updates every
        /// cell's content.
        /// </summary>
        public void SetBaseCanSelect(bool canSelect)
        {
            base.CanSelect = canSelect;
        }
        object ICloneable.Clone()
        {
            return Clone();
        }

        public override EntityBase Clone()
        {
            // The lock is held while the new table is filled from this one.
            lock (m_lockObj)
            {
                GridEntity result = new GridEntity();
                CopyFields(result);
                return result;
            }
        }

        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            base.Deserialize(reader, context);
            _resizeTopZoneSeparately = reader.ReadBoolean();
            _resizeBottomZoneSeparately = reader.ReadBoolean();
            // Reads the top-level structure with no owning cell, unlike nested structures, which
            // GridCell reads with itself as the owner.
            Structure.Deserialize(reader, context, null);
        }

        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            base.Serialize(writer, context);
            // Written in the same order that Deserialize reads them: base fields, both zone flags,
            // then the structure.
            writer.Write(_resizeTopZoneSeparately);
            writer.Write(_resizeBottomZoneSeparately);
            Structure.Serialize(writer, context);
        }
        public override void Resize(double horizontalFactor, double verticalFactor)
        {
            Structure.Resize(horizontalFactor, verticalFactor);
        }

        protected override void CopyFields(EntityBase destination)
        {
            base.CopyFields(destination);
            GridEntity dst = (GridEntity)destination;
            // The copy's structure, built by its constructor, is filled from this one, with null
            // as the owning cell.
            Structure.CloneFields(dst.Structure, null);
            dst._resizeBottomZoneSeparately = _resizeBottomZoneSeparately;
            dst._resizeTopZoneSeparately = _resizeTopZoneSeparately;
            dst.CellContentWrapperFactory = CellContentWrapperFactory;
        }
        public override bool CanShowOnScreen
        {
            set
            {
                base.CanShowOnScreen = value;
                Structure.ProcessContentObjects(cell => cell.SetCanShowOnScreen(value));
            }
        }
        public override bool CanSelect
        {
            set
            {
                base.CanSelect = value;
                // The value goes to every cell: false makes content unselectable, and true
                // restores each content's remembered value.
                Structure.ProcessContentObjects(cell => cell.SetCanSelect(value));
            }
        }
        internal ICellContentWrapper GetCellContentWrapper(EntityBase entity)
        {
            if (CellContentWrapperFactory == null)
            {
                return null;
            }
            return CellContentWrapperFactory.WrapEntity(entity);
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Structure changes are forwarded as size notifications, because Width and Height are
            // read from the structure.
            if (e.PropertyName == "ColumnWidths")
            {
                NotifyPropertyChanged("Width");
            }
            if (e.PropertyName == "RowHeights")
            {
                NotifyPropertyChanged("Height");
            }
        }

        public IEnumerable<string> GetHashes()
        {
            // Flattens the image hashes of every content object that keeps image references.
            foreach (var child in Structure.GetTotalContentObjects().OfType<IImageStorageReferences>())
            {
                foreach(var hash in child.GetHashes())
                {
                    yield return hash;
                }
            }
        }
    }
}
