/*
 * Models one cell of a grid table, which either holds a single content entity or, as a parent
 * cell, an embedded GridStructure; the setters refuse to let it be both. Its rectangle comes from
 * its structure's column widths and row heights, widened when it roots a merge group, and is
 * offset by walking up through every enclosing structure. UpdateEntityBounds takes that rectangle,
 * removes the padding, turns it by the table's rotation and fits the content to it, either through
 * a wrapper or by resizing the content. Clone and the Serialize/Deserialize pair copy or stream
 * the same fields in a fixed order.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using static PrintEngine.UDF.Extensions.PointExtensions;

namespace PrintEngine.UDF
{
    public class GridCell
    {
        private GridStructure _parent;
        private EntityBase _labelEntity;
        private string _name;
        private Thickness _padding;
        /// <summary>
        /// Starts unlimited; within this class the value is only stored, cloned and streamed.
        /// </summary>
        private double _maxContentHeight = double.MaxValue;
        private Color _backColor = Colors.Transparent;
        private BorderColor _borderColor = new BorderColor();
        private NullableThickness _borderThickness = new NullableThickness();
        /// <summary>
        /// When true, a nested structure is scaled with the cell vertically as well as
        /// horizontally; see UpdateEntityBounds.
        /// </summary>
        private bool _updateEmbeddedStructureHeight = true;

        public GridCell()
        {
            // Every side starts with 0.05 padding, so content sits slightly inside the cell edges.
            _padding = new Thickness(0.05);
        }

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public EntityBase LabelEntity
        {
            get => _labelEntity;
            set
            {
                // A parent cell's area belongs to its nested structure, so it cannot also hold
                // content.
                if (IsParentCell)
                {
                    throw new NotSupportedException("Cell can not has content because of it is parent");
                }

                if (value == _labelEntity)
                {
                    return;
                }
                _labelEntity = value;
                // Parent and its ParentEntity must already be set, because the new entity takes
                // the table's region from them.
                SetParentRegion(Parent.ParentEntity.ParentRegion);
                if (_labelEntity != null)
                {
                    // The entity's own CanSelect is remembered so that SetCanSelect(true) can
                    // restore it later.
                    DefaultCanSelectEntityValue = _labelEntity.CanSelect;
                }
                // The new content is fitted into the cell straight away.
                UpdateEntityBounds();
            }
        }

        public double MaxContentHeight
        {
            get => _maxContentHeight;
            set => _maxContentHeight = value;
        }

        public GridStructure Parent
        {
            get => _parent;
            set
            {
                _parent = value;
                // A nested structure has its column and row dependency sources refreshed whenever
                // the cell is attached to a structure.
                if (IsParentCell)
                {
                    Structure.UpdateColumnsDependencySource();
                    Structure.UpdateRowsDependencySource();
                }
            }
        }

        /// <summary>
        /// Indexes are looked up in the parent on each read and are not cached, so they follow
        /// moves made by the structure.
        /// </summary>
        public int ColumnIndex => Parent.ColumnIndexOf(this);

        public int RowIndex => Parent.RowIndexOf(this);

        public Thickness Padding
        {
            get => _padding;
            set
            {
                _padding = value;
                UpdateEntityBounds();
            }
        }

        public Color BackColor
        {
            get => _backColor;
            set => _backColor = value;
        }

        public BorderColor BorderColor
        {
            get => _borderColor;
            set => _borderColor = value;
        }

        public NullableThickness BorderThickness
        {
            get => _borderThickness;
            set => _borderThickness = value;
        }

        public Rect Bounds
        {
            get
            {
                // A cell that roots a merge group covers every spanned column and row; for
                // example, widths 10, 20 and 30 with a group over columns 0 to 1 give a width of
                // 30.
                GridCellMergeGroup mergeGroup = Parent.MergeGroups.FirstOrDefault(lamEntity => lamEntity.RootCell == this);

                double width;
                double height;

                if (mergeGroup != null)
                {
                    width = Parent.ColumnWidths.Skip(mergeGroup.StartCol).Take(mergeGroup.EndCol - mergeGroup.StartCol + 1).Sum();
                    height = Parent.RowHeights.Skip(mergeGroup.StartRow).Take(mergeGroup.EndRow - mergeGroup.StartRow + 1).Sum();
                }
                else
                {
                    width = Parent.ColumnWidths[ColumnIndex];
                    height = Parent.RowHeights[RowIndex];
                }

                // The offset is measured from the top-level table, not from this cell's own
                // structure.
                Point offset = GetOffset();
                return new Rect(offset.X, offset.Y, width, height);
            }
        }

        public Rect EntityBounds
        {
            get
            {
                Rect result = Bounds;
                result.X = result.X + Padding.Left;
                result.Y = result.Y + Padding.Top;
                // Padding is removed and the size is clamped at zero; with the default 0.05
                // padding, a 10 by 4 cell gives 9.9 by 3.9, starting 0.05 in from the cell corner.
                result.Height = Math.Max(result.Height - (Padding.Top + Padding.Bottom), 0);
                result.Width = Math.Max(result.Width - (Padding.Left + Padding.Right), 0);
                return result;
            }
        }

        public bool IsParentCell
        {
            // A cell is a parent exactly when it owns a nested structure.
            get => Structure != null;
            set
            {
                if (value)
                {
                    if (LabelEntity != null)
                    {
                        throw new NotSupportedException("Cell can not be set as parent because of it has content object");
                    }
                    // The new structure is owned by this cell; turning the flag off drops it
                    // together with all its nested cells.
                    Structure = new GridStructure(this);
                }
                else
                {
                    Structure = null;
                }
            }
        }

        public bool UpdateEmbeddedStructureHeight
        {
            get => _updateEmbeddedStructureHeight;
            set => _updateEmbeddedStructureHeight = value;
        }

        public GridStructure Structure { get; private set; }

        public bool DefaultCanSelectEntityValue { get; set; }

        /// <summary>
        /// Called by the table's CanSelect setter: true brings back the content's remembered value,
        /// and false forces the content to be unselectable.
        /// </summary>
        public void SetCanSelect(bool canSelect)
        {
            if (canSelect)
            {
                RestoreDefaultCanSelectValueForEntity();
            }
            else
            {
                SetLabelEntityNonSelectable();
            }
        }
        public void SetCanShowOnScreen(bool canShowOnScreen)
        {
            if (LabelEntity != null) LabelEntity.CanShowOnScreen = canShowOnScreen;
        }
        public void SetParentRegion(Region region)
        {
            if (LabelEntity != null) LabelEntity.ParentRegion = region;
        }

        public void UpdateEntityBounds()
        {
            if (IsParentCell)
            {
                // A nested structure is scaled by factors, not sizes, so a 40-wide cell holding a
                // 20-wide structure gives a factor of 2. With the height flag off, the vertical
                // factor is 1 and only the widths follow the cell.
                Structure.Resize(Bounds.Width / Structure.Width, _updateEmbeddedStructureHeight ? Bounds.Height / Structure.Height : 1);
                return;
            }

            if(LabelEntity != null)
            {
                if (Parent.ParentEntity == null) return; //Unitialized GridStructure (no parent or parent set null and its normal)

                // Cell coordinates are relative to the table, so the table's position is added to
                // get the content's page position.
                Rect entityBounds = new Rect(Parent.ParentEntity.Position.X + EntityBounds.Left, Parent.ParentEntity.Position.Y + EntityBounds.Top, EntityBounds.Width, EntityBounds.Height);
                // The content is rotated about the table's centre. Only its centre is moved, and
                // the top-left corner is found again from the size the content gets.
                if (Parent.ParentEntity.Rotation != 0)
                {
                    GridEntity parentEntity = Parent.ParentEntity;
                    Point rotationCenter = new Point(parentEntity.Position.X + parentEntity.Width / 2.0,
                        parentEntity.Position.Y + parentEntity.Height / 2.0);
                    Point entityCenter = new Point(parentEntity.Position.X + EntityBounds.Left + EntityBounds.Width / 2.0,
                        parentEntity.Position.Y + EntityBounds.Top + EntityBounds.Height / 2.0);

                    entityCenter = entityCenter.Rotate(rotationCenter, parentEntity.Rotation);

                    // The new bounds' size is used here, so the content, once resized to it, has
                    // its centre on the rotated cell centre.
                    Point newEntityPoint = new Point(entityCenter.X - EntityBounds.Width / 2.0, entityCenter.Y - EntityBounds.Height / 2.0);
                    entityBounds = new Rect(newEntityPoint.X, newEntityPoint.Y, EntityBounds.Width, EntityBounds.Height);
                }

                // When the table's factory supplies a wrapper, the wrapper takes over fitting the
                // content.
                ICellContentWrapper contentWrapper = Parent.ParentEntity.GetCellContentWrapper(LabelEntity);
                if (contentWrapper != null)
                {
                    contentWrapper.UpdateBounds(entityBounds);
                }
                else
                {
                    // Resize takes factors, not sizes. A zero target uses 0.001 so the entity
                    // never collapses to nothing. For example, width 2 scaled to 1 gives a factor
                    // of 0.5. Resize scales the position too, so the position is set after it.
                    LabelEntity.Resize((entityBounds.Width > 0 ? entityBounds.Width : 0.001) / LabelEntity.Width, (entityBounds.Height > 0 ? entityBounds.Height : 0.001) / LabelEntity.Height);
                    LabelEntity.Position = entityBounds.TopLeft;
                }
            }
        }
        public bool ContainsEntity(EntityBase entity)
        {
            // Checks this cell's own content first and then, for a parent cell, searches every
            // nested level.
            if (LabelEntity == entity)
            {
                return true;
            }
            if (!IsParentCell)
            {
                return false;
            }
            return Structure.ContainsEntity(entity);
        }

        private Point GetOffset()
        {
            // Walks from this cell up through each enclosing cell, adding the widths of the
            // earlier columns and the heights of the earlier rows at every level. For example, a
            // cell in column 2 with widths 10 and 20 before it, inside a parent cell at X 5, ends
            // at X 35.
            Point result = default;
            GridCell currentCell = this;
            while (currentCell != null)
            {
                GridCellMergeGroup mergeGroup = currentCell.Parent.MergeGroups.FirstOrDefault(lamEntity => lamEntity.RootCell == currentCell);

                if (mergeGroup != null)
                {
                    result.X += currentCell.Parent.ColumnWidths.Take(mergeGroup.StartCol).Sum();
                    result.Y += currentCell.Parent.RowHeights.Take(mergeGroup.StartRow).Sum();
                }
                else
                {
                    result.X += currentCell.Parent.ColumnWidths.Take(currentCell.ColumnIndex).Sum();
                    result.Y += currentCell.Parent.RowHeights.Take(currentCell.RowIndex).Sum();
                }

                // The walk stops at the first structure that has no parent cell.
                currentCell = currentCell.Parent.ParentCell;
            }

            return result;
        }

        private void RestoreDefaultCanSelectValueForEntity()
        {
            if (LabelEntity != null && LabelEntity.CanSelect != DefaultCanSelectEntityValue)
            {
                LabelEntity.CanSelect = DefaultCanSelectEntityValue;
            }
        }

        private void SetLabelEntityNonSelectable()
        {
            if (LabelEntity != null)
            {
                LabelEntity.CanSelect = false;
            }
        }

        /// <summary>
        /// Builds a copy that belongs to the given structure; the content entity is cloned rather
        /// than shared.
        /// </summary>
        public GridCell Clone(GridStructure parent)
        {
            // The border colours are copied into the clone's own BorderColor instance, so the two
            // cells do not share colours. The border thickness sides are copied the same way.
            GridCell clonedCell = new GridCell
            {
                Parent = parent,
                _updateEmbeddedStructureHeight = UpdateEmbeddedStructureHeight,
                _padding = Padding,
                _maxContentHeight = MaxContentHeight,
                _backColor = BackColor,
                _borderColor =
                {
                    Left = BorderColor.Left,
                    Top = BorderColor.Top,
                    Right = BorderColor.Right,
                    Bottom = BorderColor.Bottom
                },
                _borderThickness =
                {
                    Left = BorderThickness.Left,
                    Top = BorderThickness.Top,
                    Right = BorderThickness.Right,
                    Bottom = BorderThickness.Bottom
                }
            };
            if (LabelEntity != null)
            {
                // Assigned to the field, not the property, so the setter's region lookup and
                // fitting are skipped for the clone.
                clonedCell._labelEntity = LabelEntity.Clone();
            }
            // For a parent source, this creates a fresh nested structure, which CloneFields then
            // fills.
            clonedCell.IsParentCell = IsParentCell;
            if (IsParentCell)
            {
                Structure.CloneFields(clonedCell.Structure, clonedCell);
            } // This must be executed at last
            return clonedCell;
        }

        /// <summary>
        /// Reads the fields in exactly the order Serialize writes them. Each optional value is
        /// preceded by a presence flag, and an absent value leaves the field as it was.
        /// </summary>
        public virtual void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            if (reader.ReadBoolean())
            {
                _name = reader.ReadString();
            }

            _updateEmbeddedStructureHeight = reader.ReadBoolean();
            _padding = new Thickness(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
            _maxContentHeight = reader.ReadDouble();
            _backColor = reader.ReadColor();

            if (reader.ReadBoolean())
            {
                _borderColor.Left = reader.ReadColor();
            }
            if (reader.ReadBoolean())
            {
                _borderColor.Top = reader.ReadColor();
            }
            if (reader.ReadBoolean())
            {
                _borderColor.Right = reader.ReadColor();
            }
            if (reader.ReadBoolean())
            {
                _borderColor.Bottom = reader.ReadColor();
            }
            if (reader.ReadBoolean())
            {
                _borderThickness.Left = reader.ReadDouble();
            }
            if (reader.ReadBoolean())
            {
                _borderThickness.Top = reader.ReadDouble();
            }
            if (reader.ReadBoolean())
            {
                _borderThickness.Right = reader.ReadDouble();
            }
            if (reader.ReadBoolean())
            {
                _borderThickness.Bottom = reader.ReadDouble();
            }

            // The content is stored by id. If the context has not produced that entity yet, a
            // callback fills the field once it is read.
            if (reader.ReadBoolean())
            {
                Guid labelEntityId = reader.ReadGuid();   
                EntityBase entity = context.GetEntity(labelEntityId);
                if(entity != null) { _labelEntity = entity; }
                else{
                    context.RegisterCallback(labelEntityId, x => _labelEntity = x);
                }
                    
                // The flag is read in either case so the stream stays aligned, but it is applied
                // to the entity only when the entity was found straight away.
                DefaultCanSelectEntityValue = reader.ReadBoolean();
                if (LabelEntity != null)
                {
                    LabelEntity.CanSelect = DefaultCanSelectEntityValue;
                }
            }

            // Setting the flag creates the nested structure that the next step reads into.
            IsParentCell = reader.ReadBoolean();
            if (IsParentCell)
            {
                Structure.Deserialize(reader, context, this);
            }
        }

        public virtual void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            // The name is written only when it is non-empty; otherwise a single false flag stands
            // for it.
            writer.Write(!string.IsNullOrEmpty(_name));
            if (!string.IsNullOrEmpty(_name))
            {
                writer.Write(_name);
            }
            writer.Write(_updateEmbeddedStructureHeight);
            writer.Write(_padding.Left);
            writer.Write(_padding.Top);
            writer.Write(_padding.Right);
            writer.Write(_padding.Bottom);
            writer.Write(_maxContentHeight);
            writer.Write(_backColor);

            // Each nullable side gets a presence flag, followed by its value only when it is set,
            // matching the per-side checks in Deserialize.
            writer.Write(BorderColor.Left != null);
            if (BorderColor.Left != null)
            {
                writer.Write(BorderColor.Left.Value);
            }
            writer.Write(BorderColor.Top != null);
            if (BorderColor.Top != null)
            {
                writer.Write(BorderColor.Top.Value);
            }
            writer.Write(BorderColor.Right != null);
            if (BorderColor.Right != null)
            {
                writer.Write(BorderColor.Right.Value);
            }
            writer.Write(BorderColor.Bottom != null);
            if (BorderColor.Bottom != null)
            {
                writer.Write(BorderColor.Bottom.Value);
            }

            writer.Write(BorderThickness.Left != null);
            if (BorderThickness.Left != null)
            {
                writer.Write(BorderThickness.Left.Value);
            }
            writer.Write(BorderThickness.Top != null);
            if (BorderThickness.Top != null)
            {
                writer.Write(BorderThickness.Top.Value);
            }
            writer.Write(BorderThickness.Right != null);
            if (BorderThickness.Right != null)
            {
                writer.Write(BorderThickness.Right.Value);
            }
            writer.Write(BorderThickness.Bottom != null);
            if (BorderThickness.Bottom != null)
            {
                writer.Write(BorderThickness.Bottom.Value);
            }

            writer.Write(LabelEntity != null);
            if (LabelEntity != null)
            {
                // Only the id is written inline; the entity itself is handed to the context
                // through WriteChildEntity.
                writer.Write(LabelEntity.ID);
                context.WriteChildEntity(LabelEntity);
                writer.Write(DefaultCanSelectEntityValue);
            }

            writer.Write(IsParentCell);
            if (IsParentCell)
            {
                // The nested structure comes last, after the flag that Deserialize uses to decide
                // whether to create it.
                Structure.Serialize(writer, context);
            }
        }
    }
}
