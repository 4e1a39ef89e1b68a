using System;
using System.Collections;
using System.Collections.Generic;

namespace SolriVia.DataMapping
{
    /// <summary>
    /// Class to hold a list of template override maps
    /// </summary>
    public class TemplateOverrideFieldMaps : ICloneable, IEnumerable
    {
        /// <summary>
        /// Keyed by template file path; the dictionary compares keys case-sensitively, so paths
        /// differing only in case are separate entries.
        /// </summary>
        private readonly Dictionary<string,FieldMap> _templateOverrideMappings = new Dictionary<string, FieldMap>();

        public int Count => _templateOverrideMappings.Count;

        /// <summary>
        /// Method to clear the template override maps
        /// </summary>
        public void Clear( )
        {
            _templateOverrideMappings.Clear();
        }
        
        /// <summary>
        /// Clone method
        /// </summary>
        /// <returns></returns>
        public TemplateOverrideFieldMaps Clone()
        {
            // Deep copy: each FieldMap is cloned so edits to the copy never reach this instance's
            // maps, while the path keys are shared strings.
            var clone = new TemplateOverrideFieldMaps();

            foreach (KeyValuePair<string, FieldMap> templateMapping in _templateOverrideMappings)
            {
                var clonedMap = templateMapping.Value.Clone();
                clone.Add(templateMapping.Key, clonedMap);
            }

            return clone;
        }

        /// <summary>
        /// Accessor for template overrides
        /// </summary>
        public Dictionary<string,FieldMap> TemplateOverrideMappings => _templateOverrideMappings;

        /// <summary>
        /// Add a template
        /// </summary>
        /// <param name="templateFilePath"></param>
        /// <param name="fieldMap"></param>
        public void Add( string templateFilePath , FieldMap fieldMap )
        {
            // Throws if the template path is already present; callers replacing a map must remove
            // or clear first.
            _templateOverrideMappings.Add( templateFilePath , fieldMap );
        }

        /// <summary>
        /// Clone Interface
        /// </summary>
        /// <returns></returns>
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Returns a basic enumerator of this collection
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            // Items are KeyValuePair<string, FieldMap>, in dictionary enumeration order.
            return _templateOverrideMappings.GetEnumerator();
        }
    }
}
