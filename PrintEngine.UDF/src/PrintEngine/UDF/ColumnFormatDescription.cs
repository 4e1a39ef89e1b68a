/*
 * Identifies a column format by three values (data scheme ID, data column and format index) and
 * compares them with another instance or with a data-bound entity. Equals and GetHashCode use the
 * same three fields, so equal values hash alike and the struct can serve as a dictionary or set
 * key. FromDataBoundEntity copies the three values off an entity.
 */
using System;

namespace PrintEngine.UDF {
  public struct ColumnFormatDescription {
    public Guid DataSchemeId { get; set; }

    public int DataColumn { get; set; }

    public int ColumnFormatIndex { get; set; }

    public bool EqualsToEntity(EntityBase entity) {
      IDataBoundEntity dataBoundEntity = entity as IDataBoundEntity;

      return dataBoundEntity != null &&
          dataBoundEntity.DataSchemeId == this.DataSchemeId &&
          dataBoundEntity.DataColumn == this.DataColumn &&
          dataBoundEntity.ColumnFormatIndex == this.ColumnFormatIndex;
    }

    public override bool Equals(Object obj) {
      // Check for null values and compare run-time types.
      if (obj == null || !(obj is ColumnFormatDescription))
        return false;
      else {
        ColumnFormatDescription columnFormat = (ColumnFormatDescription)obj;
        return (DataSchemeId == columnFormat.DataSchemeId) && (DataColumn == columnFormat.DataColumn) 
          && (ColumnFormatIndex == columnFormat.ColumnFormatIndex);
      }
    }

    public override int GetHashCode() {
      // Starts from 172, then mixes in each field by multiplying the running hash by 397 and
      // XOR-ing in the field's hash, so the order of the fields changes the result.
      int hash = 172;
      hash = (hash * 397) ^ this.DataSchemeId.GetHashCode();
      hash = (hash * 397) ^ this.DataColumn.GetHashCode();
      hash = (hash * 397) ^ this.ColumnFormatIndex.GetHashCode();
      return hash;
    }

    public static ColumnFormatDescription FromDataBoundEntity(IDataBoundEntity entity) {
      return new ColumnFormatDescription {
        DataSchemeId = entity.DataSchemeId,
        DataColumn = entity.DataColumn,
        ColumnFormatIndex = entity.ColumnFormatIndex
      };
    }
  }
}
