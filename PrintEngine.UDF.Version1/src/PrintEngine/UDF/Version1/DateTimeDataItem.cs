using System;
using System.Collections.Generic;
using PrintEngine.UDF.Databinding.DateTimeData;

namespace PrintEngine.UDF.Version1
{
    [Serializable()]
    class DateTimeDataItem : DataItem, IDateTimeDataItem
    {
        private DateTimeExpression m_DateTimeExpression;

        public DateTimeExpression Expression
        {
            get { return m_DateTimeExpression; }
            set { m_DateTimeExpression = value; }
        }

        /// <summary>
        /// The DateTime value if UseCustomDateTimeValue is true. The Labelling Program can set this
        /// property
        /// </summary>
        public DateTime DateTimeValue { get; set; }

        public bool UseCustomFormat { get; set; }

        public bool UseCustomDateTimeValue { get; set; }


        public DateTimeDataItem()
        {
            m_typeId = DataSourceTypeId.DateTime;
            m_DateTimeExpression = new DateTimeExpression();
        }
        /// <summary>
        /// Deeply clones the item.
        /// </summary>
        /// <returns>Cloned instance of the item</returns>
        public override object Clone()
        {
            lock (m_lockObj)
            {
                DateTimeDataItem dateTimeDataItem = new DateTimeDataItem();
                CopyFields(dateTimeDataItem);

                if (Expression != null)
                    dateTimeDataItem.Expression = (DateTimeExpression) Expression.Clone();

                return dateTimeDataItem;
            }
        }

        /// <summary>
        /// Deeply clones the item.
        /// </summary>
        /// <param name="oldNewMapping">old new mapping</param>
        /// <returns>Cloned instance of the item</returns>
        public override IDataEntity Clone(Dictionary<IDataEntity, IDataEntity> oldNewMapping)
        {
            lock (m_lockObj)
            {
                DateTimeDataItem dateTimeDataItem = new DateTimeDataItem();
                oldNewMapping[this] = dateTimeDataItem;
                CopyFields(dateTimeDataItem, oldNewMapping);

                if (Expression != null)
                    dateTimeDataItem.Expression = (DateTimeExpression)Expression.Clone();
                return dateTimeDataItem;
            }
        }

        #region  IUdfSerializable implementation

        /// <summary>
        /// Deserialize the item.
        /// </summary>
        /// <param name="reader">Serialization store reader.</param>
        /// <param name="context">Context information regarding the serialization process.</param>
        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            base.Deserialize(reader, context);
            DateTimeValue = reader.ReadDateTime();
            UseCustomFormat = reader.ReadBoolean();
            UseCustomDateTimeValue = reader.ReadBoolean();
            m_DateTimeExpression.Deserialize(reader, context);
        }

        /// <summary>
        /// Serialize the item
        /// </summary>
        /// <param name="writer">Serialization store writer.</param>
        /// <param name="context">Context information regarding the serialization process.</param>
        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            base.Serialize(writer, context);
            writer.Write(DateTimeValue);
            writer.Write(UseCustomFormat);
            writer.Write(UseCustomDateTimeValue);

            m_DateTimeExpression.Serialize(writer, context);
        }
        #endregion
    }
}
