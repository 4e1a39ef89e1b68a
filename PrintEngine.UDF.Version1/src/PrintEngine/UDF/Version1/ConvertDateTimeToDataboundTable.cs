/*
 * Turns an entity bound to a date-time data item into a databound table of its own. Settings are
 * copied from the item into a new DateTimeSchemeObject. The table has one column named
 * DateTimeDataColumnName and one row per label holding that label's rich-text value. Unlike the
 * data import conversion, nothing is shared: every call adds a new table to the region.
 */
using System;
using System.Collections.Generic;
using PrintEngine.UDF.Version1.LinkedData;
using PrintEngine.UDF.Version1.LinkedData.SchemeObjects;
using System.Linq;

namespace PrintEngine.UDF.Version1
{  
    // Handles DateTime...
    class ConvertDateTimeToDataboundTable
    {
        internal static void Run(Region region, EntityBase entity)
        {
            DataBoundPropertyInfo info = entity.DataBoundPropertyInfoCollection.Find("Value");

            if (info != null)
            {
                // The cast throws if the bound item is not a date-time item.
                IDateTimeDataItem dataItem = (IDateTimeDataItem)info.DataItem;

                DateTimeSchemeObject scheme = new DateTimeSchemeObject();

                scheme.Expression = dataItem.Expression;
                scheme.DateTimeValue = dataItem.DateTimeValue;
                scheme.UseCustomFormat = dataItem.UseCustomFormat;
                scheme.UseCustomDateTimeValue = dataItem.UseCustomDateTimeValue;
                scheme.NumberOfCopies = dataItem.NumberOfTimesToRepeat;
                scheme.LabelStep = dataItem.LabelStep;

                DataboundTable databoundTable = new DataboundTable();

                // This scheme is not bound to a region.
                databoundTable.Scheme = scheme;

                string field = DateTimeDataColumnName; // Will lead to duplicate databoundColumns for non unique entities on a label...
              
                DataboundColumn databoundColumn = new DataboundColumn(field, typeof(RichTextDocument));
                databoundTable.Table.Columns.Add(databoundColumn);


                foreach (KeyValuePair<int, LabelEntityData> lData in entity.LabelEntityDataCollection)
                {
                    LabelObjectBoundDataCollection collection = ((LabelObjectBoundDataCollection)lData.Value);
                    // The value must already be a RichTextDocument; plain strings are not wrapped
                    // as in the data import conversion, so this cast throws for them.
                    RichTextDocument data = (RichTextDocument)collection.Find("Value").Data;

                    // Each row holds the label number followed by that label's value.
                    databoundTable.UpdateOrCreateRowData(new object[] { lData.Key, data });
                }

                // The start label is the lowest label number found in the new column.
                scheme.StartLabelNumber = databoundColumn.LabelNumbers.Min();

                region.DataboundTables.Add(databoundTable);

                entity.DataboundColumnID = databoundColumn.ColumnId;
            }
        }

        public static readonly string DateTimeDataColumnName = "DateTimeData";

    }
}
