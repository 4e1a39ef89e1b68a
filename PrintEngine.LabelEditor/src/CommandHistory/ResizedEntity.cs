/*
 * Stores the before and after geometry of one entity for resize undo, and applies either snapshot
 * back to it. The entity is held directly when built in memory and by its ID for serialization;
 * after deserialization it is resolved through the Design passed in the streaming context.
 * ToNewSize and ToPreviousSize mirror each other: they set the position, then either write barcode
 * dimensions and density directly or scale other entities by the ratio of target to current size,
 * then replace rich text when a text snapshot exists. HasChanges tells whether anything differs
 * within a 0.01 tolerance.
 */
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using System;
using System.Runtime.Serialization;
using System.Windows;

namespace PrintEngine.LabelEditor.CommandHistory
{
    [Serializable]
    public class ResizedEntity : ISerializable
    {
        #region Class members
        private readonly Guid _labelEntityId;
        private readonly Design _design;
        /// <summary>
        /// Not serialized; rebuilt from _labelEntityId, either eagerly in the deserialization
        /// constructor or lazily in LabelEntity.
        /// </summary>
        [NonSerialized] private EntityBase _labelEntity;
        #endregion

        /// <summary>
        /// Looks the entity up through _design only when the cached field is null; instances built
        /// by the public constructors already hold the entity and have no design.
        /// </summary>
        public EntityBase LabelEntity 
        {
            get
            {
                if (_labelEntity == null)
                {
                    _labelEntity = _design.Find(_labelEntityId); 
                }
                return _labelEntity; 
            }
        }
        public Size PreviousSize { get; private set; }
        public Point PreviousPosition { get; private set; }
        private Size NewSize { get; set; }
        private Point NewPosition { get; set; }
        private Point PreviousPoint1 { get; set; }
        private Point NewPoint1 { get; set; }
        private Point PreviousPoint2 { get; set; }
        private Point NewPoint2 { get; set; }
        private double PreviousDensity { get; set; }
        private double NewDensity { get; set; }
        /// <summary>
        /// Text snapshots are set only by the longer constructor; when they are null the apply
        /// methods leave the entity's text untouched.
        /// </summary>
        private RichTextDocument PreviousText { get; set; }
        private RichTextDocument NewText { get; set; }

        public ResizedEntity(EntityBase labelEntity, Size previousSize, Size newSize,
            Point previousPosition, Point newPosition,
            Point previousPoint1, Point newPoint1,
            Point previousPoint2, Point newPoint2,
            double previousDensity, double newDensity)
        {
            _labelEntity = labelEntity;
            _labelEntityId = labelEntity.ID;
            PreviousSize = previousSize;
            NewSize = newSize;
            PreviousPosition = previousPosition;
            NewPosition = newPosition;
            PreviousPoint1 = previousPoint1;
            NewPoint1 = newPoint1;
            PreviousPoint2 = previousPoint2;
            NewPoint2 = newPoint2;
            PreviousDensity = previousDensity;
            NewDensity = newDensity;
        }

        public ResizedEntity(EntityBase labelEntity, Size previousSize, Size newSize,
            Point previousPosition, Point newPosition,
            Point previousPoint1, Point newPoint1,
            Point previousPoint2, Point newPoint2,
            double previousDensity, double newDensity,
            RichTextDocument previousText, RichTextDocument newText)
        {
            _labelEntity = labelEntity;
            _labelEntityId = labelEntity.ID;
            PreviousSize = previousSize;
            NewSize = newSize;
            PreviousPosition = previousPosition;
            NewPosition = newPosition;
            PreviousPoint1 = previousPoint1;
            NewPoint1 = newPoint1;
            PreviousPoint2 = previousPoint2;
            NewPoint2 = newPoint2;
            PreviousDensity = previousDensity;
            NewDensity = newDensity;
            PreviousText = previousText;
            NewText = newText;
        }

        /// <summary>
        /// Expects context.Context to be an object array with the owning Design at index 1.
        /// PreviousPosition is read only when the stream has that entry, so a stream without it
        /// leaves the default point (0,0). Every other key is read unconditionally, and a missing
        /// one makes GetValue throw.
        /// </summary>
        public ResizedEntity(SerializationInfo info, StreamingContext context) 
        {
            _design = (Design)((object[])context.Context)[1];
            _labelEntityId = (Guid)info.GetValue("LabelEntityID", typeof(Guid));
            NewPosition = (Point)info.GetValue("NewPosition", typeof(Point));
            foreach (SerializationEntry entry in info)
            {
                if (entry.Name == "PreviousPosition")
                {
                    PreviousPosition = (Point)info.GetValue("PreviousPosition", typeof(Point));
                }
            }
            PreviousPoint1 = (Point)info.GetValue("PreviousPoint1", typeof(Point));
            NewPoint1 = (Point)info.GetValue("NewPoint1", typeof(Point));
            PreviousPoint2 = (Point)info.GetValue("PreviousPoint2", typeof(Point));
            NewPoint2 = (Point)info.GetValue("NewPoint2", typeof(Point));
            PreviousDensity = (double)info.GetValue("PreviousDensity", typeof(double));
            NewDensity = (double)info.GetValue("NewDensity", typeof(double));
            PreviousSize = (Size)info.GetValue("PreviousSize", typeof(Size));
            NewSize = (Size)info.GetValue("NewSize", typeof(Size));
            PreviousText = (RichTextDocument)info.GetValue("PreviousText", typeof (RichTextDocument));
            NewText = (RichTextDocument)info.GetValue("NewText", typeof (RichTextDocument));
            // Resolved eagerly here; if Find returns null, the LabelEntity getter tries again on
            // first access.
            _labelEntity = _design.Find(_labelEntityId);
        }

        /// <summary>
        /// Keys must match those read by the deserialization constructor; the entity itself is
        /// stored only as its ID.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("LabelEntityID", _labelEntityId);
            info.AddValue("PreviousSize", PreviousSize);
            info.AddValue("NewSize", NewSize);
            info.AddValue("PreviousPosition", PreviousPosition);
            info.AddValue("NewPosition", NewPosition);
            info.AddValue("PreviousPoint1", PreviousPoint1);
            info.AddValue("NewPoint1", NewPoint1);
            info.AddValue("PreviousPoint2", PreviousPoint2);
            info.AddValue("NewPoint2", NewPoint2);
            info.AddValue("PreviousDensity", PreviousDensity);
            info.AddValue("NewDensity", NewDensity);
            info.AddValue("PreviousText", PreviousText);
            info.AddValue("NewText", NewText);
        }

        /// <summary>
        /// The position is set before sizing. For non-barcode entities the factor is target over
        /// current size, so an entity 50 wide with a NewSize width of 100 gets an xRatio of 2
        /// passed to Resize.
        /// </summary>
        public void ToNewSize()
        {
            LabelEntity.Position = NewPosition;
            double xRatio = NewSize.Width / LabelEntity.Width;
            double yRatio = NewSize.Height / LabelEntity.Height;

            // Barcodes skip ratio scaling and take the stored height, density and width as
            // absolute values.
            var barcode = LabelEntity as BarcodeEntity;
            if (barcode != null)
            {
                barcode.Height = NewSize.Height;
                barcode.Density = NewDensity;
                barcode.Width = NewSize.Width;
            }
            else
            {
                LabelEntity.Resize(xRatio, yRatio);
            }

            // Rich text is replaced after resizing, and only when a text snapshot was captured.
            var richText = LabelEntity as RichTextEntity;
            if (richText != null && NewText != null)
            {
                richText.Value = NewText;
            }
        }

        /// <summary>
        /// Mirror of ToNewSize using the Previous snapshot; for example, a current height of 40 and
        /// a PreviousSize height of 20 give a yRatio of 0.5.
        /// </summary>
        public void ToPreviousSize()
        {
            LabelEntity.Position = PreviousPosition;
            double xRatio = PreviousSize.Width / LabelEntity.Width;
            double yRatio = PreviousSize.Height / LabelEntity.Height;

            var barcode = LabelEntity as BarcodeEntity;
            if (barcode != null)
            {
                barcode.Height = PreviousSize.Height;
                barcode.Density = PreviousDensity;
                barcode.Width = PreviousSize.Width;
            }
            else
            {
                LabelEntity.Resize(xRatio, yRatio);
            }

            var richText = LabelEntity as RichTextEntity;
            if (richText != null && PreviousText != null)
            {
                richText.Value = PreviousText;
            }
        }

        /// <summary>
        /// Returns true at the first pair whose X, Y, width, height or value differs by at least
        /// 0.01. Any non-null text snapshot counts as a change without its contents being compared.
        /// </summary>
        public bool HasChanges()
        {
            if (HasChanges(NewSize, PreviousSize))
            {
                return true;
            }
            if (HasChanges(NewPosition, PreviousPosition))
            {
                return true;
            }
            if (HasChanges(NewPoint1, PreviousPoint1))
            {
                return true;
            }
            if (HasChanges(NewPoint2, PreviousPoint2))
            {
                return true;
            }
            if (HasChanges(NewDensity, PreviousDensity))
            {
                return true;
            }
            if (NewText != null || PreviousText != null)
            {
                return true;
            }
            return false;
        }

        private bool HasChanges(Size sz1, Size sz2)
        {
            return HasChanges(sz1.Height, sz2.Height) || HasChanges(sz1.Width, sz2.Width);
        }

        private bool HasChanges(Point pt1, Point pt2)
        {
            return HasChanges(pt1.X, pt2.X) || HasChanges(pt1.Y, pt2.Y);
        }

        /// <summary>
        /// Example: 100.004 against 100 gives a delta of 0.004, below the 0.01 tolerance, so no
        /// change; 100.02 against 100 counts as a change.
        /// </summary>
        private bool HasChanges(double val1, double val2)
        {
            double delta = val1 - val2;
            return !IsEffectivelyZero(delta);
        }

        private bool IsEffectivelyZero(double delta)
        {
            return IsEffectivelyZero(delta, 0.01);
        }

        /// <summary>
        /// The tolerance is absolute and the comparison strict, so a delta of exactly 0.01 counts
        /// as a change.
        /// </summary>
        private bool IsEffectivelyZero(double delta, double tolerance)
        {
            // Simple optimization
            // If we have the case of 0.0 and 0.0, we can quickly say that they are effectively the same
            if (delta == 0.0)
            {
                return true;
            }
            // Use an absolute tolerance, so 0.002 is effectively the same as 0.0049 if the tolerance is 0.01
            if (Math.Abs(delta) < tolerance)
            {
                return true;
            }
            return false;
        }
    }
}
