using System;
using System.Collections.Generic;


namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// No matter whether this is a label or a variable, some common elements need to 
    /// be attached to objects regardless of what they are.
    /// </summary>
    public interface IDataEntity : ICloneable
    {
        IDataEntity Parent { get; set; }
        string Name { get; set; }
        Guid TypeId { get; }
        int LabelStep { get; set; }
        int VerticalLabelsDown { get; set; }
        bool IsDistinctData { get; set; }
        DataEntityCollection DataEntityCollection { get; } 
        DataEntityCollection DependentDataEntities { get; }       
        Design OwnerDesign { get; set; }

        bool RemoveDataEntity(IDataEntity dataEntity);
        bool ReplaceDataEntity(IDataEntity existingDataEntity, IDataEntity newDataEntity);

        /// <summary>
        /// The mapping holds the originals already copied, so that a shared entity is cloned only
        /// once.
        /// </summary>
        IDataEntity Clone(Dictionary<IDataEntity, IDataEntity> oldNewMapping);
        IDataEntity FindContainingDataEntity(IDataEntity dataEntity);

        /// <summary>
        /// These are called around a save, before it starts and after it ends.
        /// </summary>
        void PreSaveProcessing();
        void PostSaveProcessing();
    }
}
