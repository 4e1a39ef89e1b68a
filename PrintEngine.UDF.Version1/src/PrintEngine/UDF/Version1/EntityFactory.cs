/*
 * Creates the label entity for a tool type id from its config entry. It loads the named assembly,
 * creates the named class through its parameterless constructor and sets its ShapeTypeId property
 * to the entry's TypeId by reflection.
 */
namespace PrintEngine.UDF.Version1
{
	using System;
	using System.Globalization;
	using System.Reflection;

	public static class EntityFactory
	{
		/// <summary>
		/// Returns null when the entry or its entity info is missing or the assembly or class name
		/// is empty. Any failure, including the NotSupportedException from the private overload, is
		/// wrapped again, so callers see "Error processing assembly" with the cause as inner
		/// exception.
		/// </summary>
		public static EntityBase GetLabelObject(Guid toolTypeId)
		{
			try
			{
				ConfigEntry entry = ConfigUtility.GetConfigEntry(toolTypeId);
				if (null != entry && null != entry.EntityInfo)
				{
					if (!string.IsNullOrEmpty(entry.EntityInfo.Assembly) &&
						!string.IsNullOrEmpty(entry.EntityInfo.ClassName))
					{
						return GetLabelObject(entry);
					}
				}
			}
			catch (Exception ex)
			{
				throw new NotSupportedException("Error processing assembly", ex);
			}

			return null;
		}

		private static EntityBase GetLabelObject(ConfigEntry config)
		{
			try
			{
				Assembly assembly = Assembly.Load(config.EntityInfo.Assembly);
				// throwOnError true makes an unknown class name throw instead of returning null.
				Type type = assembly.GetType(config.EntityInfo.ClassName, true);
				EntityBase entityProducer = (EntityBase)Activator.CreateInstance(type);
				if (null != entityProducer)
				{
					// A class without a ShapeTypeId property leaves property null, and the failing
					// SetValue call ends in the catch below.
					PropertyInfo property = type.GetProperty("ShapeTypeId");
					property.SetValue(entityProducer, config.TypeId, null);
				}

				return entityProducer;
			}
			catch (Exception ex)
			{
				throw new NotSupportedException(string.Format(
					CultureInfo.InvariantCulture,
					"Configuration file has invalid format. '{0}'.",
					config.EntityInfo.Assembly
					), ex);
			}
		}
	}
}
