/*
 * Exposes an application's named settings as typed properties over the base class's string-keyed
 * dictionary, so each read and write touches one entry. The four nullable getters check for their
 * key and return null when it is absent. The first two properties read their entry directly.
 * Editor contexts are stored as a list of per-editor dictionaries under one key and are wrapped
 * only when asked for.
 */
namespace TORVOVO.Common.Components.CustomApp
{
	using System.Collections.Generic;

	public class ApplicationContext : ApplicationContextBase
	{
		/// <summary>
		/// No key check here: reading before any value is stored throws KeyNotFoundException from
		/// the dictionary indexer.
		/// </summary>
		public byte[] LastUserInterfaceSnapshot
		{
			get { return GetProperty<byte[]>(nameof(LastUserInterfaceSnapshot)); }
			set { SetProperty(nameof(LastUserInterfaceSnapshot), value); }
		}

		/// <summary>
		/// The entry must hold a boxed int; null or another numeric type fails the unboxing cast.
		/// </summary>
		public int SelectedEditorIndex
		{
			get { return GetProperty<int>(nameof(SelectedEditorIndex)); }
			set { SetProperty(nameof(SelectedEditorIndex), value); }
		}

		public string ParentApplicationExtensionService
		{
			get
			{
				if (this.Properties.ContainsKey(nameof(this.ParentApplicationExtensionService)))
				{
					return GetProperty<string>(nameof(this.ParentApplicationExtensionService));
				}

				return null;
			}

			set { SetProperty(nameof(this.ParentApplicationExtensionService), value); }
		}

		public string ParentApplicationId
		{
			get
			{
				if (this.Properties.ContainsKey(nameof(this.ParentApplicationId)))
				{
					return GetProperty<string>(nameof(this.ParentApplicationId));
				}

				return null;
			}

			set { SetProperty(nameof(this.ParentApplicationId), value); }
		}

		public bool? IsTemplateMode
		{
			get
			{
				if (this.Properties.ContainsKey(nameof(this.IsTemplateMode)))
				{
					return GetProperty<bool?>(nameof(this.IsTemplateMode));
				}

				return null;
			}

			set { SetProperty(nameof(this.IsTemplateMode), value); }
		}

		public bool? CanParentAppSaveTemplateFiles
		{
			get
			{
				if (this.Properties.ContainsKey(nameof(this.CanParentAppSaveTemplateFiles)))
				{
					return GetProperty<bool?>(nameof(this.CanParentAppSaveTemplateFiles));
				}

				return null;
			}

			set { SetProperty(nameof(this.CanParentAppSaveTemplateFiles), value); }
		}

		public List<Dictionary<string, object>> EditorsContextsProperties
		{
			get
			{
				// Stores an empty list on first read, so the getter never returns null. The key is
				// "EditorsContexts", not the property name, and with no setter the list is only
				// changed in place.
				if (!this.Properties.ContainsKey("EditorsContexts"))
				{
					SetProperty("EditorsContexts", new List<Dictionary<string, object>>());
				}

				return GetProperty<List<Dictionary<string, object>>>("EditorsContexts");
			}
		}

		public ApplicationContext()
			: base(new Dictionary<string, object>())
		{
		}

		/// <summary>
		/// The given dictionary becomes the backing store by reference, so later writes through
		/// this object are visible to its other holders.
		/// </summary>
		public ApplicationContext(Dictionary<string, object> properties)
			: base(properties)
		{
		}

		/// <summary>
		/// Builds a new list on every call, wrapping each stored dictionary in its own
		/// EditorContext in stored order. With no contexts, the result is empty.
		/// </summary>
		public List<EditorContext> GetEditorContexts()
		{
			var contexts = new List<EditorContext>();
			foreach (var item in EditorsContextsProperties)
			{
				EditorContext context = new EditorContext(item);
				contexts.Add(context);
			}
			return contexts;
		}
	}
}
