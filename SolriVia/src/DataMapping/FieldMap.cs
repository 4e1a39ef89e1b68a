/*
 * Holds a one-to-many mapping from data columns to bindable targets. It is stored as a dictionary
 * keyed by target, so each target has at most one source while one source may feed several
 * targets. Lookups work by target object, by case-insensitive target key, or in reverse by source.
 * Enumeration yields each pair as a new Binding.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleChannels.Utilities;

namespace SolriVia.DataMapping
{
	public class FieldMap : IEnumerable<Binding>, System.ICloneable
	{
		#region Data
		/// <summary>
		/// Because targets are the keys, a second Add for the same target throws, and
		/// Dictionary.Add rejects a null target with ArgumentNullException.
		/// </summary>
		private readonly Dictionary<BindableTarget, ColumnSource> _mappings = new Dictionary<BindableTarget, ColumnSource>();
		#endregion


		#region Properties
		public int Count
		{
			get { return _mappings.Count; }
		}

		public IEnumerable<BindableTarget> Targets
		{
			get { return _mappings.Keys; }
		}

		public IEnumerable<ColumnSource> Sources
		{
			// Distinct collapses shared sources: if targets A and B are both bound to column X, X
			// is yielded once.
			get { return _mappings.Values.Distinct(); }
		}

		public ColumnSource this[BindableTarget target]
		{
			get { return GetSource(target); }
		}

		public ColumnSource this[string targetKey]
		{
			get
			{
				// When no key matches, FirstOrDefault returns null, and GetSource turns that into
				// a null result.
				return GetSource(_mappings.Keys
					.FirstOrDefault(target => string.Equals(target.Key, targetKey, System.StringComparison.InvariantCultureIgnoreCase)));
			}
		}

		public IEnumerable<BindableTarget> this[ColumnSource source]
		{
			get { return GetTargets(source); }
		}
		#endregion


		#region IEnumerable implementation
		public IEnumerator<Binding> GetEnumerator()
		{
			return _mappings.Select(b => new Binding(b.Value, b.Key)).GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion


		#region Methods
		public void Add(ColumnSource source, BindableTarget target)
		{
			ThrowIf.Argument.IsNull(source, "source");
			_mappings.Add(target, source);
		}

		public ColumnSource RemoveTarget(BindableTarget target)
		{
			ThrowIf.Argument.IsNull(target, "target");
			var source = this[target];
			if (source != null)
			{
				_mappings.Remove(target);
			}
			return source;
		}

		public IEnumerable<BindableTarget> RemoveSource(ColumnSource source)
		{
			ThrowIf.Argument.IsNull(source, "source");
			var targets = GetTargets(source).ToList();
			// The targets are copied to a list first, because removing entries while the lazy
			// GetTargets query is still walking the dictionary would throw.
			targets.ForEach(target => RemoveTarget(target));
			return targets.AsEnumerable();
		}

		public IEnumerable<BindableTarget> GetTargets(ColumnSource source)
		{
			return _mappings.Where(pair => pair.Value == source)
				.Select(pair => pair.Key);
		}

		public ColumnSource GetSource(BindableTarget target)
		{
			return (target != null && _mappings.ContainsKey(target))
				? _mappings[target]
				: null;
		}

		public void Clear()
		{
			_mappings.Clear();
		}

		public FieldMap Clone()
		{
			var copy = new FieldMap();
			foreach (var b in this.Select(b => b.Clone()))
			{
				copy.Add(b.Source, b.Target);
			}
			return copy;
		}

		object System.ICloneable.Clone()
		{
			return Clone();
		}
		#endregion
	}
}
