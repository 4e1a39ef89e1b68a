/*
 * Swaps the monochromization settings of image entities between a before set and an after set of
 * key-value pairs. Only four keys are applied: the selected mode as a string, and the brightness,
 * contrast and binary threshold factors as doubles. Each direction first removes those of the four
 * its set does not keep, then writes the listed values, then clears the entity's MonoClass.
 * Entities that are not images are skipped. An optional callback then receives the first image's
 * name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor.CommandHistory
{
    public class MonochromizationPropertiesChangedHistoryItem : IHistoryItem, IHistoryItemEntities
    {
        #region Private Properties

        /// <summary>
        /// Copied into a list at construction, so later changes to the caller's sequence are not
        /// seen.
        /// </summary>
        private ReadOnlyCollection<EntityBase> _entities;
        /// <summary>
        /// Kept as given. A lazy sequence is enumerated again on every undo and redo.
        /// </summary>
        private IEnumerable<KeyValuePair<string, object>> _oldProperties;
        private IEnumerable<KeyValuePair<string, object>> _newProperties;
        private System.Action<string> _undoAction;
        private System.Action<string> _redoAction;
        #endregion

        public ReadOnlyCollection<EntityBase> Entities
        {
            get { return _entities; }
        }

        public MonochromizationPropertiesChangedHistoryItem(IEnumerable<EntityBase> entities,
            IEnumerable<KeyValuePair<string, object>> oldProperties,
            IEnumerable<KeyValuePair<string, object>> newProperties)
        {
            _entities = new ReadOnlyCollection<EntityBase>(entities.ToList());
            _oldProperties = oldProperties;
            _newProperties = newProperties;
        }

        public MonochromizationPropertiesChangedHistoryItem(IEnumerable<EntityBase> entities,
            IEnumerable<KeyValuePair<string, object>> oldProperties,
            IEnumerable<KeyValuePair<string, object>> newProperties, System.Action<string> undoAction,
            System.Action<string> redoAction)
            : this(entities, oldProperties, newProperties)
        {
            _undoAction = undoAction;
            _redoAction = redoAction;
        }

        #region IHistoryItem
        public void Redo()
        {
            string entityName = null;
            foreach (var entity in _entities)
            {
                var imageEnt=entity as ImageEntity;
                if (imageEnt != null)
                {
                    // Only the first image entity's name is kept, so the callback runs at most
                    // once however many images changed.
                    if (entityName == null)
                        entityName = entity.Name;

                    //remove items, that are not in the List
                    RemovePropertiesIfNeeded(imageEnt, _newProperties);
                    foreach (var entry in _newProperties)
                    {
                        SetDynamicProperty(entry, imageEnt);
                    }
                    // Cleared after the new values are in place. With no image among the entities
                    // nothing here runs, and neither does the callback.
                    imageEnt.MonoClass.Clear();                   
                }
            }

            if (entityName != null && _redoAction != null)
                _redoAction(entityName);
        }

        public void Undo()
        {
            string entityName = null;
            foreach (var entity in _entities)
            {
                var imageEnt = entity as ImageEntity;
                if (imageEnt != null)
                {
                    if (entityName == null)
                        entityName = entity.Name;

                    //remove items, that are not in the List
                    RemovePropertiesIfNeeded(imageEnt, _oldProperties);
                    foreach (var entry in _oldProperties)
                    {
                        SetDynamicProperty(entry, imageEnt);
                    }
                    // Mirrors Redo with the old set. An undo action that was never supplied is
                    // skipped.
                    imageEnt.MonoClass.Clear();                   
                }
            }

            if(entityName!=null && _undoAction!=null)
                _undoAction(entityName);
        }
        #endregion

        #region Helper

        private void SetDynamicProperty(KeyValuePair<string, object> entry, ImageEntity imageEnt)
        {
            var key = entry.Key;
            var val = entry.Value;
            // Keys other than the four are ignored, and so are values that are neither double nor
            // string. For example, a boxed int 2 for BrightnessFactor matches neither test and is
            // not written.
            if (!key.Equals("SelectedMonochromizationMode") &&
                !key.Equals("BrightnessFactor") &&
                !key.Equals("ContrastFactor") &&
                !key.Equals("BinaryThresholdFactor"))
                return;

            if (val is double)
            {
                imageEnt.SetProperty(key, (double) val);
            }
            else if (val is string)
            {
                imageEnt.SetProperty(key, (string) val);
            }
        }

        private void RemovePropertiesIfNeeded(ImageEntity entity, IEnumerable<KeyValuePair<string, object>> propertiesList)
        {
            // A property survives only when the list names its key and the entity already holds
            // it; in every other case the remove call runs. For a list holding only
            // BrightnessFactor, on an entity that has all four, the mode, contrast and threshold
            // entries are removed.
            if(!propertiesList.Any(kvp=>kvp.Key.Equals("SelectedMonochromizationMode") && entity.ContainsStringPropertyKey("SelectedMonochromizationMode")))
                entity.RemoveStringProperty("SelectedMonochromizationMode");
            if (!propertiesList.Any(kvp => kvp.Key.Equals("BrightnessFactor") && entity.ContainsDoublePropertyKey("BrightnessFactor")))
                entity.RemoveDoubleProperty("BrightnessFactor");
            if (!propertiesList.Any(kvp => kvp.Key.Equals("ContrastFactor") && entity.ContainsDoublePropertyKey("ContrastFactor")))
                entity.RemoveDoubleProperty("ContrastFactor");
            if (!propertiesList.Any(kvp => kvp.Key.Equals("BinaryThresholdFactor") && entity.ContainsDoublePropertyKey("BinaryThresholdFactor")))
                entity.RemoveDoubleProperty("BinaryThresholdFactor");
        }

        #endregion



       
    }
}
