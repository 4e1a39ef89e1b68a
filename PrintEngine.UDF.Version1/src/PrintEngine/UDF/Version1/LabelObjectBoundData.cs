using System;

namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// The value bound to one property (such as "Value") of an entity on one label of a version-1 design.
    /// </summary>
    [Serializable]
    public class LabelObjectBoundData : IUdfSerializable
    {
        public string PropertyName { get; set; } = string.Empty;

        /// <summary>The bound value: a rich-text document or a plain value.</summary>
        public object Data { get; set; }

        public LabelObjectBoundData Clone()
        {
            var cloneable = Data as ICloneable;
            return new LabelObjectBoundData { PropertyName = PropertyName, Data = cloneable != null ? cloneable.Clone() : Data };
        }

        /// <summary>The property name, then the data: its class and contents when it serializes itself, else its value.</summary>
        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(PropertyName ?? string.Empty);
            var serializable = Data as IUdfSerializable;
            writer.Write(serializable != null);
            if (serializable != null)
            {
                writer.WriteObjectType(serializable);
                serializable.Serialize(writer, context);
            }
            else
            {
                writer.WriteObject(Data);
            }
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            PropertyName = reader.ReadString();
            if (reader.ReadBoolean())
            {
                var serializable = (IUdfSerializable)reader.CreateObject();
                serializable.Deserialize(reader, context);
                Data = serializable;
            }
            else
            {
                Data = reader.ReadObject();
            }
        }
    }
}
