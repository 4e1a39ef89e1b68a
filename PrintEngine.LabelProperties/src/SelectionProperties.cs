using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.Common;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;

namespace PrintEngine.LabelProperties
{
    /// <summary>
    /// Label-wide settings shown beside the selection: the part and its colour type.
    /// </summary>
    public class LabelPropertiesClass
    {
        public LabelPartInfo PartInfo { get; set; }
        public ColorType ColorType { get; set; }
    }

    /// <summary>
    /// The property sets of the entities selected in the editor. The property panel edits the
    /// holders; ApplyChanges writes the edits to the entities and reports them (for undo).
    /// </summary>
    public class SelectionProperties
    {
        /// <summary>
        /// Each entity is kept once, even when several labels select it. The extra label numbers go
        /// into its Labels list.
        /// </summary>
        private readonly Dictionary<EntityBase, SelectedEntity> _selectedEntities = new Dictionary<EntityBase, SelectedEntity>();

        public SelectionProperties()
        {
            EntityProperties = new EntityPropertyHolder();
            LabelEntityProperties = new LabelEntityPropertyHolder();
            // The font and rich-text holders get a back reference to this selection.
            FontProperties = new FontPropertyHolder { SelectionProperties = this };
            RichTextProperties = new RichTextPropertyHolder { SelectionProperties = this };
            BarcodeProperties = new BarcodePropertyHolder();
            StackedTextProperties = new StackedTextPropertyHolder();
            PolyLineProperties = new PolyLinePropertyHolder();
            LabelProperties = new LabelPropertiesClass();
            ConstrainToLabel = true;
        }

        public event EventHandler<AppChangedPropertiesEventArgs> ValidateChangingPropertiesEvent;
        public event EventHandler<AppChangedPropertiesEventArgs> AppChangedPropertiesEvent;
        public event EventHandler<SelectionChangedPropertiesEventArgs> SelectionChangedPropertiesEvent;

        public EntityPropertyHolder EntityProperties { get; private set; }
        public LabelEntityPropertyHolder LabelEntityProperties { get; private set; }
        public FontPropertyHolder FontProperties { get; private set; }
        public RichTextPropertyHolder RichTextProperties { get; private set; }
        public BarcodePropertyHolder BarcodeProperties { get; private set; }
        public StackedTextPropertyHolder StackedTextProperties { get; private set; }
        public PolyLinePropertyHolder PolyLineProperties { get; private set; }
        public LabelPropertiesClass LabelProperties { get; set; }

        /// <summary>
        /// Objects are kept on the label while moved or resized.
        /// </summary>
        public bool ConstrainToLabel { get; set; }

        /// <summary>
        /// Share of an object (percent) that may hang off the label.
        /// </summary>
        public double PercentageAllowedOffLabel { get; set; }

        /// <summary>
        /// Set while the editor changes text itself, so the rich text box ignores the change.
        /// </summary>
        public bool SuppressOnTextChanged { get; set; }

        public IDictionary<EntityBase, SelectedEntity> SelectedEntityDictionary
        {
            get { return _selectedEntities; }
        }

        public int SelectedEntitiesCount
        {
            get { return _selectedEntities.Count; }
        }

        private IEnumerable<EntityPropertiesBase> Holders
        {
            // A new array is built on each call. The order here is the order in which holders load
            // and apply.
            get { return new EntityPropertiesBase[] { EntityProperties, LabelEntityProperties, FontProperties, RichTextProperties, BarcodeProperties, StackedTextProperties, PolyLineProperties }; }
        }

        public IEnumerable<EntityBase> GetAllSelectedEntities()
        {
            // Returns a snapshot list, so callers are not affected by later selection changes.
            return _selectedEntities.Keys.ToList();
        }

        /// <summary>
        /// Replaces the selection and reloads every holder from it.
        /// </summary>
        public void SetSelection(IEnumerable<SelectedLabel> selectedLabels)
        {
            _selectedEntities.Clear();
            // A null selection just clears everything.
            foreach (var label in selectedLabels ?? Enumerable.Empty<SelectedLabel>())
            {
                foreach (var entity in label.SelectedEntities.Where(e => e != null))
                {
                    // For an entity selected in several labels, the first label's number, width
                    // and height are kept.
                    if (!_selectedEntities.ContainsKey(entity))
                        _selectedEntities.Add(entity, new SelectedEntity(entity, label.LabelNumber, label.LabelWidth, label.LabelHeight));
                    else if (!_selectedEntities[entity].Labels.Contains(label.LabelNumber))
                        _selectedEntities[entity].Labels.Add(label.LabelNumber);
                }
            }
            foreach (var holder in Holders)
                holder.LoadFromEntities(_selectedEntities.Keys);
            // Raised only after every holder has reloaded, so handlers see the new values.
            SelectionChangedPropertiesEvent?.Invoke(this, new SelectionChangedPropertiesEventArgs(_selectedEntities));
        }

        /// <summary>
        /// Reads the values of the selected entities again (after they were changed elsewhere).
        /// </summary>
        public void Reload()
        {
            foreach (var holder in Holders)
                holder.LoadFromEntities(_selectedEntities.Keys);
        }

        public bool IsChanged()
        {
            return Holders.Any(h => h.IsChanged());
        }

        public void ApplyChanges()
        {
            ApplyChanges(false, false);
        }

        /// <summary>
        /// Writes the edited values to the selected entities. ValidateChangingPropertiesEvent may
        /// cancel; AppChangedPropertiesEvent reports the states before and after.
        /// </summary>
        public void ApplyChanges(bool alwaysConvert, bool isDispose)
        {
            var entities = _selectedEntities.Keys.ToList();
            // With nothing selected, or with no edits while alwaysConvert is false, nothing is
            // written and no event is raised.
            if (entities.Count == 0 || (!alwaysConvert && !IsChanged()))
                return;

            var previous = CaptureState(entities);
            var expected = new Dictionary<EntityBase, IEntityProperties>();
            foreach (var entity in entities)
            {
                // The previous state is cloned before edits are merged, so the state reported as
                // before stays unmodified.
                var state = (CompositeLabelEntityProperties)((CompositeLabelEntityProperties)previous[entity]).Clone();
                foreach (var holder in Holders.Where(h => h.IsChanged()))
                    MergeChange(state, holder);
                expected[entity] = state;
            }

            var validateArgs = new AppChangedPropertiesEventArgs(entities, previous, expected);
            // Handlers see the expected state per entity before anything is written and may set
            // Cancel.
            ValidateChangingPropertiesEvent?.Invoke(this, validateArgs);
            if (validateArgs.Cancel)
            {
                // On cancel the holders reload from the untouched entities, which drops the
                // pending edits.
                Reload();
                return;
            }

            foreach (var holder in Holders)
                holder.ApplyChangesToEntities();

            // The after state is read from the entities themselves, not from the expected states.
            // When disposing, the holders are not reloaded.
            var newState = CaptureState(entities);
            if (!isDispose)
                Reload();
            AppChangedPropertiesEvent?.Invoke(this, new AppChangedPropertiesEventArgs(entities, previous, newState));
        }

        private static void MergeChange(CompositeLabelEntityProperties state, EntityPropertiesBase holder)
        {
            // The property set is looked up by the holder's runtime type. If the state has none of
            // that type, the holder's edits are skipped.
            var current = state.Get(holder.CloneNewState().GetType()) as EntityPropertiesBase;
            if (current == null)
                return;
            var edited = (EntityPropertiesBase)holder.CloneNewState();
            var original = (EntityPropertiesBase)holder.CloneOriginalState();
            // Only public read/write non-indexer properties are compared. Those marked
            // NotASnapshotValue (Height, Left, Top, Tag, RichTextBox, SelectionProperties) are
            // skipped.
            foreach (var property in edited.GetType().GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                if (property.GetCustomAttributes(typeof(NotASnapshotValueAttribute), true).Length > 0)
                    continue;
                var value = property.GetValue(edited);
                // Only values that differ from the holder's original are copied. For example, with
                // sizes 8 and 10 the original FontSize is null. Setting 12 writes 12 into each
                // entity's state, while an unedited Bold keeps each entity's own value.
                if (!Equals(value, property.GetValue(original)))
                    property.SetValue(current, value);
            }
        }

        private static Dictionary<EntityBase, IEntityProperties> CaptureState(IEnumerable<EntityBase> entities)
        {
            var result = new Dictionary<EntityBase, IEntityProperties>();
            foreach (var entity in entities)
            {
                // Each entity is captured separately, so shared references between entities are
                // not assumed.
                var storage = new PropertiesStorage();
                storage.LoadFrom(entity);
                result[entity] = storage.ToCompositeProperties();
            }
            return result;
        }
    }
}
