using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Link360.Common;

namespace TORVOVO.Core.Application
{
    /// <summary>
    /// Key/value settings kept in memory and persisted as one XML file at StoragePath. Values may be
    /// of any XML-serializable type; a missing key reads as null.
    /// </summary>
    public abstract class SettingsBase
    {
        protected XmlSerializableDictionary<string, object> _settingsDictionary = new XmlSerializableDictionary<string, object>();

        protected SettingsBase(string applicationId)
        {
            ApplicationId = applicationId;
        }

        /// <summary>The id of the application these settings belong to, e.g. "Shell".</summary>
        public string ApplicationId { get; }

        protected string StoragePath { get; set; }

        protected object GetByKey(string key)
        {
            object value;
            return _settingsDictionary.TryGetValue(key, out value) ? value : null;
        }

        protected void SetByKey(string key, object value)
        {
            _settingsDictionary[key] = value;
        }

        protected void RemoveByKey(string key)
        {
            _settingsDictionary.Remove(key);
        }

        /// <summary>A missing or non-bool value reads as false.</summary>
        protected bool GetByKeyBool(string key)
        {
            return GetByKey(key) as bool? ?? false;
        }

        /// <summary>
        /// Merges the stored values over the ones in memory, so defaults set before the call stay
        /// for keys the file lacks. A missing file changes nothing; an unreadable one is ignored
        /// and overwritten by the next save.
        /// </summary>
        public virtual void LoadFromStorage()
        {
            if (string.IsNullOrEmpty(StoragePath) || !File.Exists(StoragePath)) return;

            XmlSerializableDictionary<string, object> stored;
            try
            {
                using (var stream = new FileStream(StoragePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    stored = (XmlSerializableDictionary<string, object>)new XmlSerializer(typeof(XmlSerializableDictionary<string, object>)).Deserialize(stream);
                }
            }
            catch (InvalidOperationException)
            {
                return;
            }
            catch (XmlException)
            {
                return;
            }

            foreach (var pair in stored)
            {
                _settingsDictionary[pair.Key] = pair.Value;
            }
        }

        /// <summary>Writes every value to StoragePath, creating its folder when needed.</summary>
        public virtual void SaveToStorage()
        {
            if (string.IsNullOrEmpty(StoragePath)) return;

            var folder = Path.GetDirectoryName(StoragePath);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);

            using (var stream = new FileStream(StoragePath, FileMode.Create, FileAccess.Write))
            {
                new XmlSerializer(typeof(XmlSerializableDictionary<string, object>)).Serialize(stream, _settingsDictionary);
            }
        }
    }
}
