using PrintEngine.UDF.Obsolete.DataStore;
using System;
using System.Collections.Generic;
using System.IO;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Provides access to the underlying file structure (eg.: pageproperties
    /// in the case of 1D/2D or DataStore in case of UDF version 2.6)
    /// </summary>
    public class UdfSerializationContext
    {
        /// <summary>
        /// File structure
        /// </summary>
        internal FileIndex FileIndex { get; private set; }
        /// <summary>
        /// One store per file section; Serialize writes them in a fixed order that Deserialize
        /// reads back.
        /// </summary>
        internal DesignStore DesignStore { get; private set; }
        internal RegionStore RegionStore { get; private set; }
        internal LabelStore LabelStore { get; private set; }
        internal PagePropertiesStore PagePropertiesStore { get; private set; }
        internal ObjectStore ObjectStore { get; private set; }
        internal AppDataStore AppDataStore { get; private set; }

        /// <summary>
        /// Gets or sets the version of the UDF schema.
        /// </summary>
        /// <value>
        /// The UDF schema version.
        /// </value>
        public int UdfSchemaVersion { get; set; }

        /// <summary>The UDF schema version, under the name the version-1 data objects read it.</summary>
        public int SchemaVersion
        {
            get { return UdfSchemaVersion; }
        }

        /// <summary>
        /// Provides mapping between entity ids and the deserialized entities.
        /// </summary>
        private Dictionary<Guid, EntityBase> m_entityList = new Dictionary<Guid, EntityBase>();
        /// <summary>
        /// Callbacks waiting for an entity ID that has not been deserialized yet.
        /// </summary>
        private Dictionary<Guid, List<Action<EntityBase>>> m_deserializationCallbacks = new Dictionary<Guid, List<Action<EntityBase>>>();

        public UdfSerializationContext()
        {
            FileIndex = new FileIndex();
            DesignStore = new DesignStore();
            RegionStore = new RegionStore();
            LabelStore = new LabelStore();
            PagePropertiesStore = new PagePropertiesStore();
            ObjectStore = new ObjectStore();

            AppDataStore = new AppDataStore();
        }
        /// <summary>
        /// A duplicate ID throws from Dictionary.Add. Pending callbacks for this ID run once and
        /// are then removed.
        /// </summary>
        internal void AddEntity(EntityBase entity)
        {
            m_entityList.Add(entity.ID, entity);

            if (m_deserializationCallbacks.ContainsKey(entity.ID))
            {
                var callbacks = m_deserializationCallbacks[entity.ID];

                foreach (var callback in callbacks)
                {
                    callback(entity);
                }

                m_deserializationCallbacks.Remove(entity.ID);
            }
        }
        /// <summary>
        /// Returns null for an unknown ID, so callers must handle entities not yet read.
        /// </summary>
        public EntityBase GetEntity(Guid guid)
        {
            if (!m_entityList.ContainsKey(guid))
                return null;

            return m_entityList[guid];
        }

        /// <summary>
        /// Clib art deserialized from the binary str, can contain child object, which references
        /// a parent not yet created. This function handles these situations.
        /// </summary>
        /// <param name="entityId">Id for the not yet created parent object.</param>
        /// <param name="callback">Action to be called when the parent is created.</param>
        public void RegisterCallback(Guid entityId, Action<EntityBase> callback)
        {
            if (m_deserializationCallbacks.ContainsKey(entityId))
            {
                var actions = m_deserializationCallbacks[entityId];
                actions.Add(callback);
            }
            else
            {
                var actions = new List<Action<EntityBase>>();
                actions.Add(callback);

                m_deserializationCallbacks.Add(entityId, actions);
            }
        }

        /// <summary>
        /// Any callback still pending after loading means a referenced entity never appeared in the
        /// file.
        /// </summary>
        internal bool AreAllCallbacksHandled
        {
            get
            {
                return m_deserializationCallbacks.Keys.Count == 0;
            }
        }

        public void WriteChildEntity(EntityBase entity)
        {
            ObjectStore.WriteChildEntity(entity);
        }        
    }
}
