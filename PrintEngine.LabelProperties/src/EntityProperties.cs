using System;
using System.Windows;
using PrintEngine.UDF;

namespace PrintEngine.LabelProperties
{
    /// <summary>
    /// Position, size, rotation, name and the editing flags shared by every entity.
    /// </summary>
    [Serializable]
    public class EntityProperties : EntityPropertiesBase
    {
        private Point? _position;
        private double? _width;
        private double? _height;
        private double? _rotation;
        private string _name;
        private bool? _isLocked;
        private bool? _canPrint;
        private bool? _canCut;

        public Point? Position { get { return _position; } set { Set(ref _position, value, "Position"); } }
        public double? Width { get { return _width; } set { Set(ref _width, value, "Width"); } }
        public double? Height { get { return _height; } set { Set(ref _height, value, "Height"); } }
        public double? Rotation { get { return _rotation; } set { Set(ref _rotation, value, "Rotation"); } }
        public string Name { get { return _name; } set { Set(ref _name, value, "Name"); } }
        public bool? IsLocked { get { return _isLocked; } set { Set(ref _isLocked, value, "IsLocked"); } }
        public bool? CanPrint { get { return _canPrint; } set { Set(ref _canPrint, value, "CanPrint"); } }
        public bool? CanCut { get { return _canCut; } set { Set(ref _canCut, value, "CanCut"); } }

        /// <summary>
        /// Left edge, in inches; null while the position is mixed.
        /// </summary>
        [NotASnapshotValue]
        public double? Left
        {
            get { return Position?.X; }
            // A null Left is ignored, so clearing it never clears Position. With no position, Y
            // falls back to 0, for example Left = 2 gives (2, 0).
            set { if (value.HasValue) Position = new Point(value.Value, Position?.Y ?? 0); }
        }

        [NotASnapshotValue]
        public double? Top
        {
            get { return Position?.Y; }
            // Same rules as Left: a null is ignored, and a missing X becomes 0.
            set { if (value.HasValue) Position = new Point(Position?.X ?? 0, value.Value); }
        }

        /// <summary>
        /// Unlike ApplyTo, this does not check for null, so the entity must not be null.
        /// </summary>
        public override void ReadFrom(EntityBase entity)
        {
            Position = entity.Position;
            Width = entity.Width;
            Height = entity.Height;
            Rotation = entity.Rotation;
            Name = entity.Name;
            IsLocked = entity.IsLocked;
            CanPrint = entity.CanPrint;
            CanCut = entity.CanCut;
        }

        /// <summary>
        /// A null Name keeps the entity's name, but an empty string replaces it.
        /// </summary>
        public override void ApplyTo(EntityBase entity)
        {
            if (entity == null)
                return;
            if (Position.HasValue) entity.Position = Position.Value;
            if (Width.HasValue) entity.Width = Width.Value;
            if (Height.HasValue) entity.Height = Height.Value;
            if (Rotation.HasValue) entity.Rotation = Rotation.Value;
            if (Name != null) entity.Name = Name;
            if (IsLocked.HasValue) entity.IsLocked = IsLocked.Value;
            if (CanPrint.HasValue) entity.CanPrint = CanPrint.Value;
            if (CanCut.HasValue) entity.CanCut = CanCut.Value;
        }
    }

    /// <summary>
    /// Holds the entity properties of the selected entities.
    /// </summary>
    [Serializable]
    public class EntityPropertyHolder : EntityProperties, IPropertyHolder
    {
    }
}
