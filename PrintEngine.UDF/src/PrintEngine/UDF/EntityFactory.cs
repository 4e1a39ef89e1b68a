using System;
using System.Globalization;
using System.Runtime.Remoting;
using System.Reflection;
using PrintEngine.UDF;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Provides methods to create instances for the <see cref="EntityBase"/> class.
    /// </summary>
    public static class EntityFactory
    {
        /// <summary>
        /// Creates a label entity.
        /// </summary>
        /// <param name="toolTypeId">The tool type id.</param>
        /// <returns>Label entity instance</returns>
        public static EntityBase GetLabelObject(System.Guid toolTypeId)
        {
            try
            {
                ConfigEntry entry = ConfigUtility.GetConfigEntry(toolTypeId);

                // A missing entry, missing entity info, or empty assembly or class name gives null
                // instead of an exception.
                if (entry != null && entry.EntityInfo != null)
                {
                    if (!string.IsNullOrEmpty(entry.EntityInfo.Assembly) && !string.IsNullOrEmpty(entry.EntityInfo.ClassName))
                    {
                        return GetLabelObject(entry);
                    }   
                }
            }
            catch (Exception exception)
            {
                // Every failure, including lookup errors, is wrapped in NotSupportedException.
                throw new NotSupportedException("Error processing assembly", exception);
            }

            return null;
        }

		/// <summary>
		/// Creates a label entity using the specified config entry.
		/// </summary>
		/// <param name="entry">The config entry associated with a label entity.</param>
		/// <returns>Label entity instance.</returns>
        private static EntityBase GetLabelObject(ConfigEntry entry)
        {
            try
            {
                Assembly asm = Assembly.Load(entry.EntityInfo.Assembly);
                // Passing true makes a missing class throw instead of returning null.
                Type labelClass = asm.GetType(entry.EntityInfo.ClassName, true);
                EntityBase result = (EntityBase)Activator.CreateInstance(labelClass);

				if (result != null)
				{
					//Set ShapeTypeId property with tool type id
					PropertyInfo prop = labelClass.GetProperty("ShapeTypeId");
					prop.SetValue(result, entry.TypeId, null);
				}

                return result;
            }
            catch (Exception exception)
            {
                throw new NotSupportedException(
                    string.Format(CultureInfo.InvariantCulture, "Configuration file has invalid format. '{0}'.", entry.EntityInfo.Assembly),
                    exception);
            }
        }
    }
}
