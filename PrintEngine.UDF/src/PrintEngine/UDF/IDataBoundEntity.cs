/*
 * Contract for an entity bound to a data scheme cell by id, column and row, able to load, store
 * and unbind its value.
 */
using System;

namespace PrintEngine.UDF
{
    public interface IDataBoundEntity
    {
        bool IsDataBound { get; }

        int ColumnFormatIndex { get; set; }

        Guid DataSchemeId { get; set; }

        int DataColumn { get; set; }

        int DataRow { get; set; }

        bool IsUnique { get; set; }

        void SetValueFromData(RichTextDocument data);

        void SetValueToData();

        void Unbind();

        Region ParentRegion { get; }
    }
}
