/*
 * Creates a shape entity from its tool type id by reading a configuration entry that names an
 * assembly and a class. It loads that class by reflection, instantiates it, and stamps the
 * configured type id onto the new object.
 */
namespace PrintEngine.BuildUDF
{
	using System;
	using System.CodeDom.Compiler;
	using System.Globalization;
	using System.Reflection;
	using PrintEngine.UDF;

	public static class EntityFactory
	{
		public static EntityBase GetLabelObject(Guid toolTypeId)
		{
			try
			{
				var config = ConfigUtility.GetConfigEntry(toolTypeId);
				// The entry must give both an assembly and a class name; otherwise no entity is
				// built and null is returned.
				if (config != null && config.EntityInfo != null && !string.IsNullOrEmpty(config.EntityInfo.Assembly) && !string.IsNullOrEmpty(config.EntityInfo.ClassName))
				{
					return GetLabelObject(config);
				}
			}
			catch (Exception ex)
			{
				// Any failure, including the inner NotSupportedException, is wrapped again here,
				// so callers see a NotSupportedException whose inner exception holds the cause.
				throw new NotSupportedException("Error processing assembly", ex);
			}

			return null;
		}

		private static EntityBase GetLabelObject(ConfigEntry config)
		{
			try
			{
				var assembly = Assembly.Load(config.EntityInfo.Assembly);
				// Passing true makes an unknown class name throw instead of returning null, which
				// the catch below turns into a format error.
				var labelClass = assembly.GetType(config.EntityInfo.ClassName, true);
				var entity = (EntityBase)Activator.CreateInstance(labelClass);
				if (entity != null)
				{
					// The class must expose a settable public ShapeTypeId property; without one,
					// GetProperty returns null and this line throws.
					labelClass.GetProperty("ShapeTypeId").SetValue(entity, config.TypeId, null);
				}

				return entity;
			}
			catch (Exception ex)
			{
				throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Configuration file has invalid format. '{0}'.", config.EntityInfo.Assembly), ex);
			}
		}
	}
}
