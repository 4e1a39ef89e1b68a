using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Template label entity with custom, dynamically created properties
    /// </summary>
    [Serializable]
    public class EntityWithDynamicProperties : EntityBase
    {
        /// <summary>
        /// Guid representing type of this object
        /// </summary>
        private static readonly Guid Id = new Guid("68238AAD-B9E3-4C07-85A7-1D1465214486");

        /// <summary>String property key holding the copy-set ID of an object copy.</summary>
        public const string ObjectCopiedIdKey = "ObjectCopiedSetIdKey";

        /// <summary>String property key holding the copy ID of an object copied across zones.</summary>
        public const string AcrossZonesObjectCopiedIdKey = "AcrossZonesObjectCopyIdKey";

        /// <summary>
        /// Int properties
        /// </summary>
        private SortedDictionary<string, int> _propIntColl = new SortedDictionary<string, int>();

        /// <summary>
        /// String properties
        /// </summary>
        private SortedDictionary<string, string> _propStringColl = new SortedDictionary<string, string>();

        /// <summary>
        /// Double properties
        /// </summary>
        private SortedDictionary<string, double> _propDoubleColl = new SortedDictionary<string, double>();

        /// <summary>
        /// Boolean properties
        /// </summary>
        private SortedDictionary<string, bool> _propBoolColl = new SortedDictionary<string, bool>();

        /// <summary>
        /// Color properties
        /// </summary>
        private SortedDictionary<string, Color> _propColorColl = new SortedDictionary<string, Color>();

        /// <summary>
        /// Point properties
        /// </summary>
        private SortedDictionary<string, Point> _propPointColl = new SortedDictionary<string, Point>();

        /// <summary>
        /// Updates the entity state based on its current label number. Copies the dynamic properties that have label dependent value to object themselves.
        /// </summary>
        public override void UpdateEntityState(int currentLabelNbr)
        {
            // The base state is applied first so the label-dependent values below override
            // whatever it sets for the same properties.
            base.UpdateEntityState(currentLabelNbr);

            // Properties with no stored value for this label keep their current value, because
            // only a successful lookup writes anything.
            foreach (var propertyName in GetLabelDependentProperties())
            {
                // The class name stored at registration picks which typed collection the value is
                // read from.
                var propertyClassName = GetLabelDependentPropertyClassName(propertyName);
                // For property "Font.Size" and label 3 the key is "Font.Size_3_Value".
                var propertyValueKey = GetPropertyValueKey(propertyName, currentLabelNbr);

                object propertyValue;
                // An unknown class name throws NotSupportedException, so every registered property
                // must use one of the six supported types.
                if (TryGetLabelDependentValue(propertyValueKey, propertyClassName, out propertyValue))
                {
                    // A dotted property name is resolved as a path on this object, such as
                    // "Font.Size".
                    SetPropertyPathValue(this, propertyName, propertyValue);
                }
            }
        }

        /// <summary>
        /// Removes all dynamic properties from this object.
        /// </summary>
        public void RemoveAllProperties()
        {
            // This clears the bookkeeping strings (the "LabelDependentProperties" list, the
            // "_Keys" lists and the "_Type" names) along with the values, because they are stored
            // in the same collections.
            _propIntColl.Clear();
            _propStringColl.Clear();
            _propDoubleColl.Clear();
            _propBoolColl.Clear();
            _propColorColl.Clear();
            _propPointColl.Clear();
        }

        /// <summary>
        /// Sets dynamic property value to a specific label. Also takes care of saving which property has label dependent value.
        /// </summary>
        public virtual void SetLabelDependentValue(int labelNumer, string property, object value)
        {
            // Save the property value
            var key = GetPropertyValueKey(property, labelNumer);
            // The class name is saved only on the first registration. A later value of a different
            // type goes into another collection, but reads still use the first type.
            RegisterLabelDependentProperty(property, value.GetType().Name);
            // This records the key so that ClearLabelDependentValues can find and remove every
            // per-label value.
            RegisterPropertyValueKey(property, key);
            // A null value throws before this point, because value.GetType() is called first.
            SetLabelDependentValue(key, value);
        }

        /// <summary>
        /// Removes all label dependent values and all property relation data for specific property.
        /// </summary>
        public virtual void ClearLabelDependentValues(string property)
        {
            // Remove all dependent values
            var valueKeys = GetPropertyValueKeys(property);
            // The class name is read here, before the unregister call below removes it. Reversing
            // the order would make the lookup fail.
            foreach(var key in valueKeys)
                RemoveLabelDependentValue(key, GetLabelDependentPropertyClassName(property));

            // Unregister property as label dependent
            UnRegisterLabelDependentProperty(property);
            // This drops the comma-joined key list last, once the values it lists have been
            // removed.
            RemovePropertyValueKeys(property);
        }

        /// <summary>
        /// A duplicate key is ignored, so setting the same label twice keeps one entry in the list.
        /// </summary>
        private void RegisterPropertyValueKey(string property, string valueKey)
        {
            var keys = GetPropertyValueKeys(property);
            if (keys.Contains(valueKey))
                return;
            keys.Add(valueKey);
            SetPropertyValueKeys(property, keys);
        }

        private void RemovePropertyValueKeys(string property)
        {
            string propKeysKey = GetPropertyKeysKey(property);
            RemoveStringProperty(propKeysKey);
        }

        private List<string> GetPropertyValueKeys(string property)
        {
            string propKeysKey = GetPropertyKeysKey(property);
            // The list is stored as one comma-joined string property. A property name or key that
            // contains a comma would be split apart on read.
            return ContainsStringPropertyKey(propKeysKey) ? GetStringProperty(propKeysKey).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList() : new List<string>();
        }

        private void SetPropertyValueKeys(string property, List<string> valueKeys)
        {
            string propKeysKey = GetPropertyKeysKey(property);
            SetProperty(propKeysKey, string.Join(",", valueKeys));
        }

        private void RegisterLabelDependentProperty(string property, string className)
        {
            var properties = GetLabelDependentProperties();
            if (properties.Contains(property))
                return;

            properties.Add(property);
            SetLabelDependentProperties(properties);

            // Save class name of this property
            string sKey = GetPropertyClassNameKey(property);
            SetProperty(sKey, className);
        }

        private void UnRegisterLabelDependentProperty(string property)
        {
            var properties = GetLabelDependentProperties();
            properties.Remove(property);
            SetLabelDependentProperties(properties);

            // Remove class name of this property
            string sKey = GetPropertyClassNameKey(property);
            RemoveStringProperty(sKey);
        }

        private string GetLabelDependentPropertyClassName(string property)
        {
            var key = GetPropertyClassNameKey(property);
            return GetStringProperty(key);
        }

        private List<string> GetLabelDependentProperties()
        {
            // A missing or empty list yields an empty list, and RemoveEmptyEntries drops the
            // blanks left by the join.
            return ContainsStringPropertyKey("LabelDependentProperties") ? GetStringProperty("LabelDependentProperties").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList() : new List<string>();
        }

        private void SetLabelDependentProperties(List<string> properties)
        {
            // With no properties left this stores an empty string rather than removing the key.
            SetProperty("LabelDependentProperties", string.Join(",", properties));
        }

        /// <summary>
        /// Each step of the path is resolved on the value the previous step returned. A struct
        /// value is boxed, so it must be written back up the chain after the change.
        /// </summary>
        private void SetPropertyPathValue(object owner, string propertyPath, object value)
        {
            // An empty path leaves the list empty, so indexing element 0 below throws.
            var properties = propertyPath.Split(new []{'.'}, StringSplitOptions.RemoveEmptyEntries).Select(propertyName => new PropertyOwner(){ PropertyName = propertyName}).ToList();
            properties[0].Owner = owner;
            properties[0].PropertyInfo = owner.GetType().GetProperty(properties[0].PropertyName);
            for (int i = 1; i < properties.Count; i++)
            {
                // A null intermediate value makes the next GetType call throw.
                properties[i].Owner = properties[i - 1].PropertyInfo.GetValue(properties[i-1].Owner, null);
                properties[i].PropertyInfo = properties[i].Owner.GetType().GetProperty(properties[i].PropertyName);
            }

            properties[properties.Count - 1].PropertyInfo.SetValue(properties[properties.Count - 1].Owner, value, null);
            // This walks back up the chain. Each struct owner, such as a Thickness or Point, is
            // assigned to its parent so the change to the boxed copy is kept.
            for (int i = properties.Count - 1; i >= 1; i--)
            {
                var ownerType = properties[i].Owner.GetType();
                // Classes are changed in place, so only value types need to be written back.
                if (ownerType.IsClass || ownerType.IsPrimitive)
                    continue;
                properties[i - 1].PropertyInfo.SetValue(properties[i - 1].Owner, properties[i].Owner, null);
            }
        }
        
        private bool TryGetLabelDependentValue(string propertyValueKey, string className, out object value)
        {
            // Names are compared by short Type.Name, such as "String" and "Double", which matches
            // what SetLabelDependentValue registers through value.GetType().Name.
            if (className == typeof (string).Name)
            {
                string v;
                var result = _propStringColl.TryGetValue(propertyValueKey, out v);
                value = v;
                return result;
            }
            
            if (className == typeof(double).Name)
            {
                double v;
                var result = _propDoubleColl.TryGetValue(propertyValueKey, out v);
                value = v;
                return result;
            }
            
            if (className == typeof(int).Name)
            {
                int v;
                var result = _propIntColl.TryGetValue(propertyValueKey, out v);
                value = v;
                return result;
            }
            
            if (className == typeof(bool).Name)
            {
                bool v;
                var result = _propBoolColl.TryGetValue(propertyValueKey, out v);
                value = v;
                return result;
            }
            
            if (className == typeof(Color).Name)
            {
                Color v;
                var result = _propColorColl.TryGetValue(propertyValueKey, out v);
                value = v;
                return result;
            }
            
            if (className == typeof(Point).Name)
            {
                Point v;
                var result = _propPointColl.TryGetValue(propertyValueKey, out v);
                value = v;
                return result;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// The value's runtime type picks the collection. Any type outside the six supported ones
        /// throws.
        /// </summary>
        private void SetLabelDependentValue(string propertyValueKey, object value)
        {
            if (value is string)
                SetProperty(propertyValueKey, (string)value);
            else if (value is double)
                SetProperty(propertyValueKey, (double)value);
            else if (value is int)
                SetProperty(propertyValueKey, (int)value);
            else if (value is bool)
                SetProperty(propertyValueKey, (bool)value);
            else if (value is Color)
                SetProperty(propertyValueKey, (Color)value);
            else if (value is Point)
                SetProperty(propertyValueKey, (Point)value);
            else
                throw new NotSupportedException();
        }

        private void RemoveLabelDependentValue(string propertyValueKey, string className)
        {
            if (className == typeof (string).Name)
                RemoveStringProperty(propertyValueKey);
            else if (className == typeof(double).Name)
                RemoveDoubleProperty(propertyValueKey);
            else if (className == typeof(int).Name)
                RemoveIntProperty(propertyValueKey);
            else if (className == typeof(bool).Name)
                RemoveBoolProperty(propertyValueKey);
            else if (className == typeof(Color).Name)
                RemoveColorProperty(propertyValueKey);
            else if (className == typeof(Point).Name)
                RemovePointProperty(propertyValueKey);
            else
                throw new NotSupportedException();
        }

        private string GetPropertyKeysKey(string property)
        {
            // For property "Color" this gives "Color_Keys".
            return string.Format("{0}_Keys", property);
        }

        private string GetPropertyValueKey(string property, int labelNumer)
        {
            return string.Format("{0}_{1}_Value", property, labelNumer);
        }

        private string GetPropertyClassNameKey(string property)
        {
            return string.Format("{0}_Type", property);
        }

        /// <summary>
        /// Class used to store properties to allow their late binding setting.
        /// </summary>
        private class PropertyOwner
        {
            /// <summary>
            /// Owner object
            /// </summary>
            public object Owner { get; set; }

            /// <summary>
            /// Property name
            /// </summary>
            public string PropertyName { get; set; }

            /// <summary>
            /// Property information
            /// </summary>
            public PropertyInfo PropertyInfo { get; set; }
        }

        #region Constructor

        public EntityWithDynamicProperties()
        {
            // Both type ids are set to this class's fixed Guid, so a new instance is identified as
            // this entity type.
            m_typeId = Id;
            m_shapeTypeId = Id;
        }

        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            // Only the type id is restored after runtime deserialization. The shape type id keeps
            // whatever was deserialized.
            m_typeId = Id;
        }

        #endregion

        #region Dynamic property collection methods

        /// <summary>
        /// Checks presence of specified int key
        /// </summary>
        /// <param name="key">Key to search for</param>
        /// <returns>True if key is present</returns>
        public bool ContainsIntPropertyKey(string key)
        {
            return _propIntColl.ContainsKey(key);
        }

        /// <summary>
        /// Gets the int property by passed key. No check if key is present is done. If key is not present, an exception will be raised.
        /// </summary>
        /// <param name="key">Key of the int property to get</param>
        /// <returns>Return int value of the int property with specified key</returns>
        public virtual int GetIntProperty(string key)
        {
            return _propIntColl[key];
        }

        /// <summary>
        /// Checks presence of specified string key
        /// </summary>
        /// <param name="key">Key to search for</param>
        /// <returns>True if key is present</returns>
        public bool ContainsStringPropertyKey(string key)
        {
            return _propStringColl.ContainsKey(key);
        }

        /// <summary>
        /// Gets the string property by passed key. No check if key is present is done. If key is not present, an exception will be raised.
        /// </summary>
        /// <param name="key">Key of the string property to get</param>
        /// <returns>Return string value of the string property with specified key</returns>
        public virtual string GetStringProperty(string key)
        {
            return _propStringColl[key];
        }

        /// <summary>
        /// Checks presence of specified double key
        /// </summary>
        /// <param name="key">Key to search for</param>
        /// <returns>True if key is present</returns>
        public bool ContainsDoublePropertyKey(string key)
        {
            return _propDoubleColl.ContainsKey(key);
        }

        /// <summary>
        /// Gets the double property by passed key. No check if key is present is done. If key is not present, an exception will be raised.
        /// </summary>
        /// <param name="key">Key of the double property to get</param>
        /// <returns>Return double value of the double property with specified key</returns>
        public virtual double GetDoubleProperty(string key)
        {
            return _propDoubleColl[key];
        }

        /// <summary>
        /// Checks presence of specified boolean key
        /// </summary>
        /// <param name="key">Key to search for</param>
        /// <returns>True if key is present</returns>
        public bool ContainsBooleanPropertyKey(string key)
        {
            return _propBoolColl.ContainsKey(key);
        }

        /// <summary>
        /// Gets the boolean property by passed key. No check if key is present is done. If key is not present, an exception will be raised.
        /// </summary>
        /// <param name="key">Key of the boolean property to get</param>
        /// <returns>Return boolean value of the boolean property with specified key</returns>
        public virtual bool GetBoolProperty(string key)
        {
            return _propBoolColl[key];
        }
        
        /// <summary>
        /// Checks presence of specified color key
        /// </summary>
        /// <param name="key">Key to search for</param>
        /// <returns>True if key is present</returns>
        public bool ContainsColorPropertyKey(string key)
        {
            return _propColorColl.ContainsKey(key);
        }


        /// <summary>
        /// Gets the color property by passed key. No check if key is present is done. If key is not present, an exception will be raised.
        /// </summary>
        /// <param name="key">Key of the color property to get</param>
        /// <returns>Return color value of the color property with specified key</returns>
        public virtual Color GetColorProperty(string key)
        {
            return _propColorColl[key];
        }

        /// <summary>
        /// Checks presence of specified point key
        /// </summary>
        /// <param name="key">Key to search for</param>
        /// <returns>True if key is present</returns>
        public bool ContainsPointPropertyKey(string key)
        {
            return _propPointColl.ContainsKey(key);
        }

        /// <summary>
        /// Gets the point property by passed key. No check if key is present is done. If key is not present, an exception will be raised.
        /// </summary>
        /// <param name="key">Key of the point property to get</param>
        /// <returns>Return Point value of the Point property with specified key</returns>
        public virtual Point GetPointProperty(string key)
        {
            return _propPointColl[key];
        }

        /// <summary>
        /// Sets the dynamic (new) property
        /// </summary>
        /// <param name="property">Dynamic Property to set</param>
        public void SetDynamicProperty(KeyValuePair<string, object> property)
        {
            // This switch uses the short CLR type name. Any other type, such as Int64 or Single,
            // is silently ignored, and a null value throws.
            switch (property.Value.GetType().Name)
            {
                case "Int32":
                    SetProperty(property.Key, (int) property.Value);
                    break;
                case "Double":
                    SetProperty(property.Key, (double) property.Value);
                    break;
                case "String":
                    SetProperty(property.Key, (string) property.Value);
                    break;
                case "Boolean":
                    SetProperty(property.Key, (bool) property.Value);
                    break;
                case "Color":
                    SetProperty(property.Key, (Color) property.Value);
                    break;
                case "Point":
                    SetProperty(property.Key, (Point) property.Value);
                    break;
            }
        }

        /// <summary>
        /// The dynamic property with the key when there is one, else the entity's own property.
        /// </summary>
        public override object GetPropertyValue(string propertyName)
        {
            object value;
            if (TryGetDynamicProperty(propertyName, out value))
                return value;
            return base.GetPropertyValue(propertyName);
        }

        /// <summary>
        /// Updates the dynamic property with the key (converted to its stored type) when there is
        /// one, else the entity's own property.
        /// </summary>
        public override void UpdatePropertyValue(object source, string propertyName, object data, string dataFormatString)
        {
            object current;
            if (!TryGetDynamicProperty(propertyName, out current))
            {
                base.UpdatePropertyValue(source, propertyName, data, dataFormatString);
                return;
            }

            if (current is string)
                SetProperty(propertyName, string.IsNullOrEmpty(dataFormatString) ? Convert.ToString(data) : string.Format(dataFormatString, data));
            else if (current is int || current is double || current is bool)
                SetDynamicProperty(new KeyValuePair<string, object>(propertyName, Convert.ChangeType(data, current.GetType(), System.Globalization.CultureInfo.InvariantCulture)));
            else if (data != null)
                SetDynamicProperty(new KeyValuePair<string, object>(propertyName, data));
        }

        private bool TryGetDynamicProperty(string key, out object value)
        {
            value = null;
            if (_propIntColl.ContainsKey(key)) value = _propIntColl[key];
            else if (_propStringColl.ContainsKey(key)) value = _propStringColl[key];
            else if (_propDoubleColl.ContainsKey(key)) value = _propDoubleColl[key];
            else if (_propBoolColl.ContainsKey(key)) value = _propBoolColl[key];
            else if (_propColorColl.ContainsKey(key)) value = _propColorColl[key];
            else if (_propPointColl.ContainsKey(key)) value = _propPointColl[key];
            return value != null;
        }

        /// <summary>
        /// Adds or updates a property of any type
        /// </summary>
        /// <typeparam name="T">Type of value to add or update</typeparam>
        /// <param name="sortedDictionary">Dictionary type collection where value is added or updated</param>
        /// <param name="key">Key of the value to add / update</param>
        /// <param name="value">Value of the dynamic property. Type should not be 'System.Object' but value type instead (int, double...)</param>
        private void SetProperty<T>(IDictionary<string, T> sortedDictionary, string key, T value)
        {
            // Notification fires on both add and update, using the raw key as the property name.
            if (sortedDictionary.ContainsKey(key))
                sortedDictionary[key] = value;
            else
                sortedDictionary.Add(key, value);

            NotifyPropertyChanged(key);
        }

        /// <summary>
        /// Adds or updates an int property
        /// </summary>
        /// <param name="key">Key of the int property to add / update</param>
        /// <param name="value">Int value of the int property to add</param>
        public virtual void SetProperty(string key, int value)
        {
            SetProperty<int>(_propIntColl, key, value);
        }

        /// <summary>
        /// Adds or updates a property of one of the stored types (int, string, double, bool,
        /// Color, Point), through the typed setter.
        /// </summary>
        public void SetProperty<T>(string key, T value)
        {
            object boxed = value;
            if (boxed is int) SetProperty(key, (int)boxed);
            else if (boxed is string || boxed == null) SetProperty(key, (string)boxed);
            else if (boxed is double) SetProperty(key, (double)boxed);
            else if (boxed is bool) SetProperty(key, (bool)boxed);
            else if (boxed is Color) SetProperty(key, (Color)boxed);
            else if (boxed is Point) SetProperty(key, (Point)boxed);
            // Smaller integers are kept as int, other numbers as double, as the typed overloads
            // take them.
            else if (boxed is byte || boxed is sbyte || boxed is short || boxed is ushort || boxed is char) SetProperty(key, Convert.ToInt32(boxed));
            else if (boxed is float || boxed is long || boxed is uint || boxed is ulong || boxed is decimal) SetProperty(key, Convert.ToDouble(boxed));
            else throw new NotSupportedException(typeof(T).Name);
        }

        /// <summary>
        /// Adds or updates a string property
        /// </summary>
        /// <param name="key">Key of the string property to add / update</param>
        /// <param name="value">String value of the string property to add</param>
        public virtual void SetProperty(string key, string value)
        {
            SetProperty<string>(_propStringColl, key, value);
        }

        /// <summary>
        /// Adds or updates a double property
        /// </summary>
        /// <param name="key">Key of the double property to add / update</param>
        /// <param name="value">Double value of the double property to add</param>
        public virtual void SetProperty(string key, double value)
        {
            SetProperty<double>(_propDoubleColl, key, value);
        }

        /// <summary>
        /// Adds or updates a boolean property
        /// </summary>
        /// <param name="key">Key of the boolean property to add / update</param>
        /// <param name="value">Boolean value of the boolean property to add</param>
        public virtual void SetProperty(string key, bool value)
        {
            SetProperty<bool>(_propBoolColl, key, value);
        }

        /// <summary>
        /// Adds or updates a color property
        /// </summary>
        /// <param name="key">Key of the color property to add / update</param>
        /// <param name="value">Color value of the color property to add</param>
        public virtual void SetProperty(string key, Color value)
        {
            SetProperty<Color>(_propColorColl, key, value);
        }

        /// <summary>
        /// Adds or updates a point property
        /// </summary>
        /// <param name="key">Key of the point property to add / update</param>
        /// <param name="value">Point value of the point property to add</param>
        public virtual void SetProperty(string key, Point value)
        {
            SetProperty<Point>(_propPointColl, key, value);
        }
        
        /// <summary>
        /// Removes int property by passed key, no exception is raised even if key is not present in the collection
        /// </summary>
        /// <param name="key">Key of the int property to remove</param>
        public void RemoveIntProperty(string key)
        {
            _propIntColl.Remove(key);
        }

        /// <summary>
        /// Removes string property by passed key, no exception is raised even if key is not present in the collection
        /// </summary>
        /// <param name="key">Key of the string property to remove</param>
        public void RemoveStringProperty(string key)
        {
            _propStringColl.Remove(key);
        }

        /// <summary>
        /// Removes double property by passed key, no exception is raised even if key is not present in the collection
        /// </summary>
        /// <param name="key">Key of the double property to remove</param>
        public void RemoveDoubleProperty(string key)
        {
            _propDoubleColl.Remove(key);
        }

        /// <summary>
        /// Removes boolean property by passed key, no exception is raised even if key is not present in the collection
        /// </summary>
        /// <param name="key">Key of the boolean property to remove</param>
        public void RemoveBoolProperty(string key)
        {
            _propBoolColl.Remove(key);
        }

        /// <summary>
        /// Removes color property by passed key, no exception is raised even if key is not present in the collection
        /// </summary>
        /// <param name="key">Key of the color property to remove</param>
        public void RemoveColorProperty(string key)
        {
            _propColorColl.Remove(key);
        }

        /// <summary>
        /// Removes point property by passed key, no exception is raised even if key is not present in the collection
        /// </summary>
        /// <param name="key">Key of the point property to remove</param>
        public void RemovePointProperty(string key)
        {
            _propPointColl.Remove(key);
        }

        /// <summary>
        /// Clears all property collections
        /// </summary>
        public void ClearAllPropertyCollections()
        {
            _propBoolColl.Clear();
            _propDoubleColl.Clear();
            _propColorColl.Clear();
            _propIntColl.Clear();
            _propPointColl.Clear();
            _propStringColl.Clear();
        }
        #endregion

        /// <summary>
        /// Clones this EntityDynamicProperties instance
        /// </summary>
        /// <returns>Cloned instance</returns>
        public override EntityBase Clone()
        {
            // The lock keeps other threads that lock m_lockObj from changing the entity while
            // fields are copied.
            lock (m_lockObj)
            {
                EntityWithDynamicProperties clonedEntity = new EntityWithDynamicProperties();

                CopyFields(clonedEntity);

                return clonedEntity;
            }
        }

        #region Properties

        /// <summary>
        /// Gets or sets dynamic properties collection
        /// </summary>
        public IEnumerable<KeyValuePair<string, object>> DynamicProperties
        {
            get
            {
                // Keys are unique only within each typed collection. The same key in two
                // collections makes dict.Add throw.
                Dictionary<string, object> dict = new Dictionary<string, object>();

                foreach (string key in _propBoolColl.Keys)
                    dict.Add(key, _propBoolColl[key]);
                foreach (string key in _propDoubleColl.Keys)
                    dict.Add(key, _propDoubleColl[key]);
                foreach (string key in _propColorColl.Keys)
                    dict.Add(key, _propColorColl[key]);
                foreach (string key in _propIntColl.Keys)
                    dict.Add(key, _propIntColl[key]);
                foreach (string key in _propPointColl.Keys)
                    dict.Add(key, _propPointColl[key]);
                foreach (string key in _propStringColl.Keys)
                    dict.Add(key, _propStringColl[key]);

                return dict;
            }
            // The collections are written directly here, so no property-change notifications are
            // raised, unlike SetProperty.
            set
            {
                //purge collections
                _propBoolColl.Clear();
                _propDoubleColl.Clear();
                _propColorColl.Clear();
                _propIntColl.Clear();
                _propPointColl.Clear();
                _propStringColl.Clear();

                // A null value clears all properties. Values of unsupported types are silently
                // dropped.
                if (value == null)
                    return;
                foreach (var keyValuePair in value)
                {
                    if (keyValuePair.Value is Boolean)
                        _propBoolColl[keyValuePair.Key] = (Boolean)keyValuePair.Value;
                    else if (keyValuePair.Value is Double)
                        _propDoubleColl[keyValuePair.Key] = (Double)keyValuePair.Value;
                    else if (keyValuePair.Value is Color)
                        _propColorColl[keyValuePair.Key] = (Color)keyValuePair.Value;
                    else if (keyValuePair.Value is Int32)
                        _propIntColl[keyValuePair.Key] = (Int32)keyValuePair.Value;
                    else if (keyValuePair.Value is Point)
                        _propPointColl[keyValuePair.Key] = (Point)keyValuePair.Value;
                    else if (keyValuePair.Value is String)
                        _propStringColl[keyValuePair.Key] = (String)keyValuePair.Value;
                }
            }
        }
        #endregion

        #region Export

        /// <summary>
        ///  Clones fields of the specified entity with the fields of this entity.
        /// </summary>
        /// <param name="destination">Entity to copy fields to.</param>
        protected override void CopyFields(EntityBase destination)
        {
            // The destination keeps any keys this entity lacks, because matching keys are
            // overwritten and nothing is removed.
            base.CopyFields(destination);

            EntityWithDynamicProperties destinationEntity = destination as EntityWithDynamicProperties;
            if (destinationEntity != null)
            {
                foreach (string key in _propBoolColl.Keys)
                {
                    if (destinationEntity._propBoolColl.ContainsKey(key))
                        destinationEntity._propBoolColl[key] = _propBoolColl[key];
                    else
                        destinationEntity._propBoolColl.Add(key, _propBoolColl[key]);
                }
                foreach (string key in _propDoubleColl.Keys)
                {
                    if (destinationEntity._propDoubleColl.ContainsKey(key))
                        destinationEntity._propDoubleColl[key] = _propDoubleColl[key];
                    else
                        destinationEntity._propDoubleColl.Add(key, _propDoubleColl[key]);
                }
                foreach (string key in _propColorColl.Keys)
                {
                    if (destinationEntity._propColorColl.ContainsKey(key))
                        destinationEntity._propColorColl[key] = _propColorColl[key];
                    else
                        destinationEntity._propColorColl.Add(key, _propColorColl[key]);
                }
                foreach (string key in _propIntColl.Keys)
                {
                    if (destinationEntity._propIntColl.ContainsKey(key))
                        destinationEntity._propIntColl[key] = _propIntColl[key];
                    else
                        destinationEntity._propIntColl.Add(key, _propIntColl[key]);
                }
                foreach (string key in _propPointColl.Keys)
                {
                    if (destinationEntity._propPointColl.ContainsKey(key))
                        destinationEntity._propPointColl[key] = _propPointColl[key];
                    else
                        destinationEntity._propPointColl.Add(key, _propPointColl[key]);
                }
                foreach (string key in _propStringColl.Keys)
                {
                    if (destinationEntity._propStringColl.ContainsKey(key))
                        destinationEntity._propStringColl[key] = _propStringColl[key];
                    else
                        destinationEntity._propStringColl.Add(key, _propStringColl[key]);
                }
            }
        }

        /// <summary>
        /// Loads object from UdfBinaryReader
        /// </summary>
        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            base.Deserialize(reader, fileContext);
            // Each section starts with its count (see ReadCount). The section order must match
            // Serialize exactly.
            int count = ReadCount(reader, fileContext);
            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                int value = reader.ReadInt32();
                // Add throws on a duplicate key, including a key already present before loading.
                _propIntColl.Add(key, value);
            }
   
            count = ReadCount(reader, fileContext);
            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                string value = reader.ReadString();
                _propStringColl.Add(key, value);
            }
             
            count = ReadCount(reader, fileContext);
            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                double value = reader.ReadDouble();
                _propDoubleColl.Add(key, value);
            }

            count = ReadCount(reader, fileContext);
            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                bool value = reader.ReadBoolean();
                _propBoolColl.Add(key, value);
            }
             
            count = ReadCount(reader, fileContext);
            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                Color value = reader.ReadColor();
                _propColorColl.Add(key, value);
            }

            count = ReadCount(reader, fileContext);
            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                Point value = reader.ReadPoint();
                _propPointColl.Add(key, value);
            }

        }

        /// <summary>
        /// Saves object to UdfBinaryWriter
        /// </summary>
        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
        {
            base.Serialize(writer, fileContext);
            WriteDynamicProperties(writer);
        }

        /// <summary>
        /// Store layout (version-1 writers): the common entity block, then the dynamic properties.
        /// </summary>
        public override void Serialize(UdfBinaryWriter writer, UdfStoreSerializationContext fileContext)
        {
            base.Serialize(writer, fileContext);
            WriteDynamicProperties(writer);
        }

        /// <summary>
        /// Reads a section's count: an Int32 from schema 61 on, one byte in older files.
        /// </summary>
        private static int ReadCount(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            return fileContext.UdfSchemaVersion >= 61 ? reader.ReadInt32() : reader.ReadByte();
        }

        private void WriteDynamicProperties(UdfBinaryWriter writer)
        {
            // Each count is written as an Int32 (schema 61), so more than 255 entries of a type
            // are read back whole.
            writer.Write(_propIntColl.Count);
            foreach (string key in _propIntColl.Keys)
            {
                writer.Write(key);
                writer.Write(_propIntColl[key]);
            } 
            
            writer.Write(_propStringColl.Count);
            foreach (string key in _propStringColl.Keys)
            {
                writer.Write(key);
                writer.Write(_propStringColl[key]);
            }

            writer.Write(_propDoubleColl.Count);
            foreach (string key in _propDoubleColl.Keys)
            {
                writer.Write(key);
                writer.Write(_propDoubleColl[key]);
            }

            writer.Write(_propBoolColl.Count);
            foreach (string key in _propBoolColl.Keys)
            {
                writer.Write(key);
                writer.Write(_propBoolColl[key]);
            }

            writer.Write(_propColorColl.Count);
            foreach (string key in _propColorColl.Keys)
            {
                writer.Write(key);
                writer.Write(_propColorColl[key]);
            }

            writer.Write(_propPointColl.Count);
            foreach (string key in _propPointColl.Keys)
            {
                writer.Write(key);
                writer.Write(_propPointColl[key]);
            }
        }
        #endregion
    }
}
