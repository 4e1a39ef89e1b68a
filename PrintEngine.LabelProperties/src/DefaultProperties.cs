using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using PrintEngine.UDF;

namespace PrintEngine.LabelProperties
{
    /// <summary>
    /// The properties that the editor gives to each new object: font, text, barcode, stacked
    /// text, line and colour settings, plus any other sets added to AppliableProperties.
    /// </summary>
    [Serializable]
    public class DefaultProperties : IPropertiesStorage
    {
        public DefaultProperties()
        {
            LabelEntityProperties = new LabelEntityProperties { ForeColor = Colors.Black, BackColor = Colors.Transparent };
            FontProperties = new FontProperties { FontFamily = UdfFont.DefaultFontFamily, FontSize = UdfFont.DefaultSize, Bold = false, Italic = false, Underline = false, Color = Colors.Black };
            RichTextProperties = new RichTextProperties();
            BarcodeProperties = new BarcodeProperties();
            StackedTextProperties = new StackedTextProperties();
            PolyLineProperties = new PolyLineProperties();
            AppliableProperties = new List<IEntityProperties>();
        }

        public LabelEntityProperties LabelEntityProperties { get; set; }
        public FontProperties FontProperties { get; set; }
        public RichTextProperties RichTextProperties { get; set; }
        public BarcodeProperties BarcodeProperties { get; set; }
        public StackedTextProperties StackedTextProperties { get; set; }
        public PolyLineProperties PolyLineProperties { get; set; }

        /// <summary>
        /// Further property sets (of other object kinds) that Apply writes to new objects.
        /// </summary>
        public List<IEntityProperties> AppliableProperties { get; private set; }

        private IEnumerable<IEntityProperties> AllProperties
        {
            get
            {
                return new IEntityProperties[] { LabelEntityProperties, FontProperties, RichTextProperties, BarcodeProperties, StackedTextProperties, PolyLineProperties }
                    .Where(p => p != null)
                    .Concat(AppliableProperties);
            }
        }

        /// <summary>
        /// Writes the defaults to a new object (each set writes only what applies to it).
        /// </summary>
        public void Apply(EntityBase entity)
        {
            if (entity == null)
                return;
            foreach (var properties in AllProperties)
                properties.ApplyTo(entity);
            if (entity is ZoneContainerEntity zone)
            {
                foreach (var child in zone.LabelEntities.ToList())
                    Apply(child);
            }
        }

        public void ApplyTo(EntityBase entity)
        {
            Apply(entity);
        }

        /// <summary>
        /// Takes the defaults from an existing object: the sets that do not apply to it are kept.
        /// </summary>
        public void LoadFrom(EntityBase entity)
        {
            if (entity == null)
                return;
            foreach (var properties in AllProperties.OfType<EntityPropertiesBase>())
            {
                if (!properties.IsAcceptableEntity(entity))
                    continue;
                var read = (EntityPropertiesBase)properties.Clone();
                read.Clear();
                read.ReadFrom(entity);
                read.CopyValuesTo(properties);
            }
        }

        /// <summary>
        /// The zone (line mode) settings of these defaults, as one object; setting a value
        /// changes these defaults.
        /// </summary>
        public DocumentZonePropertiesWrapper DocumentZonePropertiesWrapper()
        {
            return new DocumentZonePropertiesWrapper(this);
        }

        public void LoadFrom(IEnumerable<EntityBase> entities)
        {
            foreach (var entity in entities)
                LoadFrom(entity);
        }
    }
}
