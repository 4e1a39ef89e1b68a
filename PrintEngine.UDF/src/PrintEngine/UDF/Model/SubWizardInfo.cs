using System;
using System.ComponentModel;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Base of the data of an old sub-wizard (e.g. the datacomm wizard) kept on a region; read by
    /// the legacy SubWizardStore.
    /// </summary>
    [Serializable]
    [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    public abstract class SubWizardInfo : IUdfSerializable, INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        public abstract SubWizardType SubWizardType { get; }

        public abstract void Deserialize(UdfBinaryReader reader, UdfSerializationContext context);

        public abstract void Serialize(UdfBinaryWriter writer, UdfSerializationContext context);

        public abstract SubWizardInfo Clone();
    }
}
