using System;
using System.Windows.Media;
using PrintEngine.UDF;

namespace PrintEngine.LabelProperties
{
    /// <summary>
    /// Fore, back and border colour of an entity.
    /// </summary>
    [Serializable]
    public class LabelEntityProperties : EntityPropertiesBase
    {
        private Color? _foreColor;
        private Color? _backColor;
        private Color? _borderColor;

        public Color? ForeColor { get { return _foreColor; } set { Set(ref _foreColor, value, "ForeColor"); } }
        public Color? BackColor { get { return _backColor; } set { Set(ref _backColor, value, "BackColor"); } }
        public Color? BorderColor { get { return _borderColor; } set { Set(ref _borderColor, value, "BorderColor"); } }

        public override void ReadFrom(EntityBase entity)
        {
            // The entity must not be null, since there is no null check here.
            ForeColor = entity.ForeColor;
            BackColor = entity.BackColor;
            BorderColor = entity.BorderColor;
        }

        public override void ApplyTo(EntityBase entity)
        {
            // Only colours that are set are written.
            if (entity == null)
                return;
            if (ForeColor.HasValue) entity.ForeColor = ForeColor.Value;
            if (BackColor.HasValue) entity.BackColor = BackColor.Value;
            if (BorderColor.HasValue) entity.BorderColor = BorderColor.Value;
        }

        public new LabelEntityProperties Clone()
        {
            // A typed wrapper over the base clone. The cast throws if the base returns another
            // type.
            return (LabelEntityProperties)base.Clone();
        }
    }

    [Serializable]
    public class LabelEntityPropertyHolder : LabelEntityProperties, IPropertyHolder
    {
    }
}
