/*
 * Holds the editable rectangle gauge properties for the selected label entities and validates them
 * for data binding. ReloadNewValues gathers the gauge entities, wraps each one in an adapter and
 * fills Current from them. The three range properties instead read and write the separate
 * Verifiable object. They raise change notifications so that bound views query the IDataErrorInfo
 * indexer again, and the indexer in turn announces IsValid.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EquipmentVisuals.RectangleGauge;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    public class RectangleGaugePropertyHolder : GaugePropertyHolder<RectangleGaugeProperties, RectangleGaugePropertyAdapter>, IDataErrorInfo
    {
        /// <summary>
        /// Kept apart from Current: only the range property setters change this object, and
        /// ReloadNewValues does not touch it.
        /// </summary>
        public readonly RectangleGaugeProperties Verifiable = new RectangleGaugeProperties();

        public double? InRangeAreaAngle
        {
            get { return Verifiable.InRangeAreaAngle; }
            set
            {
                Verifiable.InRangeAreaAngle = value;
                OnPropertyChanged("InRangeAreaAngle");
            }
        }
        public double? InRangeAreaStart
        {
            get { return Verifiable.InRangeAreaStart; }
            set
            {
                Verifiable.InRangeAreaStart = value;
                OnPropertyChanged("InRangeAreaStart");
            }
        }
        public double? InRangeAreaLength
        {
            get { return Verifiable.InRangeAreaLength; }
            set
            {
                Verifiable.InRangeAreaLength = value;
                OnPropertyChanged("InRangeAreaLength");
            }
        }

        /// <summary>
        /// Children of groups with the matching shape type id are added ahead of the group itself,
        /// so gauges inside those groups are found as well as top-level ones. The filter then keeps
        /// only the entities that RectangleGaugeProperties accepts.
        /// </summary>
        public override void ReloadNewValues(IEnumerable<EntityBase> labelEntities)
        {
            var labEntities = new List<EntityBase>();

            foreach (var labEntity in labelEntities) {
                if (labEntity is GroupEntity && labEntity.ShapeTypeId == new System.Guid("EF59408D-0228-430D-80D1-301CE9B3AD45")) {
                    var groupEntity = (GroupEntity)labEntity;
                    foreach (var entChild in groupEntity.EntityList) {
                        labEntities.Add(entChild);
                    }
                }
                labEntities.Add(labEntity);
            }
            
            Adapters = labEntities
                    .Where(RectangleGaugeProperties.IsAcceptableEntity)
                    .Select(lamEntity => new RectangleGaugePropertyAdapter(lamEntity as GroupEntity)).ToList();

            // Each Current value is computed by GetPropertyValue from the adapters just built, so
            // these lines must run after Adapters is assigned.
            this.Current.IsFillObject = GetPropertyValue(e => e.IsFillObject);
            this.Current.InRangeAreaAngle = GetPropertyValue(e => e.InRangeAreaAngle);
            this.Current.InRangeAreaStart = GetPropertyValue(e => e.InRangeAreaStart);
            this.Current.InRangeAreaLength = GetPropertyValue(e => e.InRangeAreaLength);
            this.Current.CautionRangeAreaOneStart = GetPropertyValue(e => e.CautionRangeAreaOneStart);
            this.Current.CautionRangeAreaTwoStart = GetPropertyValue(e => e.CautionRangeAreaTwoStart);
            this.Current.CautionRangeAreaOneLength = GetPropertyValue(e => e.CautionRangeAreaOneLength);
            this.Current.CautionRangeAreaTwoLength = GetPropertyValue(e => e.CautionRangeAreaTwoLength);
            this.Current.OutRangeAreaOneStart = GetPropertyValue(e => e.OutRangeAreaOneStart);
            this.Current.OutRangeAreaTwoStart = GetPropertyValue(e => e.OutRangeAreaTwoStart);
            this.Current.OutRangeAreaOneLength = GetPropertyValue(e => e.OutRangeAreaOneLength);
            this.Current.OutRangeAreaTwoLength = GetPropertyValue(e => e.OutRangeAreaTwoLength);
        }


        //
        // Validation methods to check if the current instance of the holder is a valid instance.
        //
        public string this[string columnName]
        {
            get
            {
                // Validates only the named property, then raises IsValid so bindings recompute the
                // whole-holder result after each field check.
                var holderError = RectangleGaugePropertyHolderValidator.ValidateHolderProperty(columnName, this, false);
                OnPropertyChanged("IsValid");
                return holderError;
            }
        }
        public string Error
        {
            // Message from whole-holder validation; a null or empty message means the holder is
            // valid.
            get { return RectangleGaugePropertyHolderValidator.ValidateHolder(this); }
        }
        /// <summary>
        /// Reruns the full validation through Error on every read.
        /// </summary>
        public bool IsValid
        {
            get
            {
                var validationMessage = Error;
                return string.IsNullOrEmpty(validationMessage);
            }
        }
    }
}
