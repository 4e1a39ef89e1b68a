using System;
using System.Collections.Generic;
using System.Data;
using PrintEngine.UDF.LinkedData;
using System.IO;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using PrintEngine.UDF.LinkedData.SchemeObjects;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.Databinding.DateTimeData;
using System.Linq;
using PrintEngine.UDF.Obsolete.DataStore;
using PrintEngine.UDF.Obsolete.LinkedData;

namespace PrintEngine.UDF.LegacyData
{
	/// <summary>
  /// Duplicate of file in PE.LabelEditor.Object Creation Helper Classes.Database Datasources.  Used for opening LM 5.0 - LM 5.11 files.
  /// </summary>
  [Obsolete("Duplicate of file in PE.LabelEditor.Object Creation Helper Classes.Database Datasources.  " +
            "Used for opening LM 5.0 - LM 5.11 files.")]
  public static class TextFileDataParser
  {
    /// <summary>
    /// Splits the delimited data. Method will find correct delimiter even though data is surrounded with quotes or apostrophes.
    /// </summary>
    /// <param name="p_Line">The p_ line.</param>
    /// <param name="p_Delimiters">The p_ delimiters.</param>
    /// <returns>List of strings representing delimited data from a line</returns>
    public static List<string> SplitDelimitedData(string p_Line, IEnumerable<char> p_Delimiters)
    {
      bool quotedData = false;
      bool openSmartQuote = false;
      bool openQuote = false;
      bool openSingle = false;
      bool fStart = true;

      string field = String.Empty;
      List<string> lineItems = new List<string>();

      // The parser is a single pass with state flags. Quote characters that open or close a field
      // at its start are dropped, and quotes inside a field are kept. For example, a line of
      // `"a,b", c` split on commas gives the two fields `a,b` and `c`.
      for (int itr = 0; itr < p_Line.Length; ++itr)
      {
        bool addField = false;

        char current = p_Line[itr];

        //space don't matter only consider outside of quote or apostrophe
        if (current == ' ')
        {
          //if we are opening a new field, ignore leading white space.
          if (fStart)
            addField = true;
        }
        else if (current == '"')    //double quote
        {
          // A double quote inside an open single-quoted field is copied as text, and likewise a
          // single quote inside a double-quoted field.
          if (!openQuote && !openSingle)      //don't have any open parens.
          {
            openQuote = true;     //open quote
            // Only a quote at the start of a field marks it as quoted data. Its closing quote is
            // then dropped too.
            if (fStart)
            {
              addField = true;    //trim data.
              quotedData = true;
            }
          }
          else if (openQuote)     //closing parens found
          {
            openQuote = false;      //close quote
            openSmartQuote = false;
            if (quotedData)
            {
              addField = true;
              quotedData = false;
            }
          }
        }
        else if (current == '\x201c')      //double left smart quote
        {
          // Smart quotes are copied into the field and only suppress delimiters between them. A
          // straight closing quote also clears this state.
          openSmartQuote = true;
        }
        else if (current == '\x201d')       //double right smart quote
        {
          openSmartQuote = false;
        }
        else if (current=='\'')
        {
          if(!openQuote && !openSingle) 		//don't have any open parens.
          {
            openSingle = true;	//open quote
            if(fStart) 
            {
              addField = true;	//trim data.
              quotedData = true;
            }
          }
          else if(openSingle)	//closing parens found
          {
            openSingle = false;		//close quote
            openSmartQuote = false;

            if(quotedData)
            {
              addField = true;
              quotedData = false;
            }
          }
        }
        else if(!openQuote && !openSingle && !openSmartQuote && Enumerable.Contains(p_Delimiters, current))	//if the current character denotes the end of field
        {
          lineItems.Add(field);
          addField = true;
          field=String.Empty;
          quotedData = false;		//start over with the next field if there's any.
          openSingle = false;
          openQuote = false;
          openSmartQuote = false;
          fStart = true;		//need new field
        }

        //don't copy quote data.
        if(!addField)
          field += current.ToString();

        //If the current character is not a space, denote that the field is no longer empty
        if(current!=' ')
          fStart = false;
      }
      //Some files do not have a last field preceded by a delimiter, so we must account for this case here.
      if (!String.IsNullOrEmpty(field))
      {
        if(openSingle && quotedData)
          field = "'" + field;
        if(openQuote && quotedData)
          field = "\"" + field;

        lineItems.Add(field);
      }
      return lineItems;
    }
  }

  /// <summary>
  /// Endable collection for databound tables
  /// </summary>
  /// <remarks>
  /// This class is intended to group together the data tables of a region and
  /// provide additional lookup functions
  /// </remarks>
  [Serializable]
  public class DataboundTableCollection : DataboundTableCollectionBase
  {
    /// <summary>
    /// Finds a table by the scheme id assoicated with it.
    /// </summary>
    /// <param name="schemeId">Table schemeId</param>
    /// <returns>Table associated with scheme</returns>
    [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    public override IDataboundTable FindDataboundTableBySchemeID(Guid schemeId)
    {
      // The outer range variable is never used, so each match is produced once per item;
      // FirstOrDefault still returns the first table whose scheme id matches.
      return (from item in Items
              from i in Items.Cast<DataboundTable>()
              where i.Scheme.SchemeId.Equals(schemeId)
              select i).FirstOrDefault();
    }

    /// <summary>
    /// Returns the column object by column ID.
    /// </summary>
    /// <param name="columnId">the column id to search for</param>
    /// <returns></returns>
    public override IDataboundColumn FindDataboundColumnByID(Guid columnId)
    {
      foreach (IDataboundTable item in this.Items)
      {
        // Every column is assumed to be a DataboundColumn; any other column type makes this cast
        // throw.
        foreach (DataboundColumn i in ((DataTable)item.Table).Columns)
        {
          if (i.ColumnId.Equals(columnId))
            return i;
        }
      }

      return null;
    }

    /// <summary>
    /// Finds the table associated with the specified column from its ID.
    /// </summary>
    /// <param name="columnRefID">Column reference ID</param>
    /// <returns>Table or null</returns>
    public override IDataboundTable FindTableByColumnId(Guid columnRefID)
    {
      return (from table in Items
              from column in ((DataTable)table.Table).Columns.Cast<DataboundColumn>()
              where column.ColumnId.Equals(columnRefID)
              select table).FirstOrDefault();
    }

    /// <summary>
    /// Clone this object and it's children.
    /// </summary>
    /// <returns></returns>
    public override object Clone()
    {
      // Each table is cloned, so the new collection does not share tables with this one.
      DataboundTableCollection dtc = new DataboundTableCollection();
      foreach (DataboundTable dt in this.Items)
        dtc.Add((DataboundTable)dt.Clone());

      return dtc;
    }
  }

  /// <summary>
  /// Collection factory to create the DataboundTableCollection for the windows forms application.
  /// </summary>
  public class DataboundTableCollectionFactory : IDataboundTableCollectionFactory
  {
    /// <summary>
    /// Create the collection for databoud tables
    /// </summary>
    /// <returns></returns>
    public DataboundTableCollectionBase Create()
    {
      return new DataboundTableCollection();
    }
  }

  #region Legacy Data Scheme and Data Store
  /// <summary>
  /// Class obsolete - do not use.  Class is saved for the deserialization of older design files.
  /// </summary>
  [Serializable]
  [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
  public class DataImportSchemeObject : SchemeObjectBase
  {
    /// <summary>
    /// Type ID
    /// </summary>
    public override Guid TypeId
    {
      get { return BoundDataType.DataImportBoundDataType; }
    }

    /// <summary>
    /// Data Source Info
    /// </summary>
    public DataSourceInfo DataSource { get; set; }

    /// <summary>
    /// Selected table
    /// </summary>
    public Table SelectedTable { get; set; }

    /// <summary>
    /// Query definition
    /// </summary>
    public QueryDefinition Query { get; set; }

    /// <summary>
    /// Row ranges to import
    /// </summary>
    public List<DataRowRange> RowRanges { get; set; }

    /// <summary>
    /// Row mode vs column mode
    /// </summary>
    public bool RowMode { get; set; }

    /// <summary>
    /// Create data import scheme.
    /// </summary>
    public DataImportSchemeObject()
    {
      this.DataSource = new DataSourceInfo();
      this.Query = new QueryDefinition();
    }

    /// <summary>
    /// Creates a new copy of the data import scheme.
    /// </summary>
    /// <returns></returns>
    public override SchemeObjectBase Clone()
    {
      DataImportSchemeObject newScheme = new DataImportSchemeObject();
      this.CopyFields(newScheme);
      return newScheme;
    }
 
    /// <summary>
    /// Copy fields to the new DataScheme Object.
    /// </summary>
    /// <param name="destination"></param>
    protected override void CopyFields(SchemeObjectBase destination)
    {
      //copy the base class fields.
      base.CopyFields(destination);

      // A destination of another type gets only the base fields copied.
      DataImportSchemeObject dest = destination as DataImportSchemeObject;

      if (dest != null)
      {
        //copy datasource and selected table.
        dest.DataSource = this.DataSource.Clone() as DataSourceInfo;

        //clone includes data tables.
        dest.SelectedTable = SelectedTable.Clone() as Table;

        dest.Query = this.Query.Clone() as QueryDefinition;

        //copy the row ranges.
        if (this.RowRanges != null && RowRanges.Count > 0)
        {
          dest.RowRanges = new List<DataRowRange>();
          foreach (DataRowRange dr in this.RowRanges)
            dest.RowRanges.Add(dr.Clone() as DataRowRange);
        }

        dest.RowMode = this.RowMode;
      }
    }

    /// <summary>
    /// Serializes the object. Must be deserialized in the same order.
    /// </summary>
    /// <param name="writer">The writer.</param>
    /// <param name="fileContext">The file context.</param>
    public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
    {
      base.Serialize(writer, fileContext);
      DataSource.Serialize(writer, fileContext);

      //serialize selected table. See new Data Scheme for reason why this is duplicated here.
      writer.Write(SelectedTable.Schema);
      writer.Write(SelectedTable.Name);

      //write out columns and type info about them if needed.
      writer.Write(SelectedTable.Columns.Count);
      foreach (ColumnInfo col in SelectedTable.Columns)
      {
        writer.Write(col.ColumnName);
        writer.Write(col.ColumnDataType);

        // A null format expression is written as zero tokens, and Deserialize turns that back into
        // null.
        int tokenCount = col.ColumnDataFormatExpression != null ? col.ColumnDataFormatExpression.Tokens.Count : 0;
        writer.Write(tokenCount);
        for (int i = 0; i < tokenCount; ++i)
        {
          writer.Write(col.ColumnDataFormatExpression.Tokens[i].TypeId);
          col.ColumnDataFormatExpression.Tokens[i].Serialize(writer, fileContext);
        }

        // Each entity is written as a type byte, a label index and a side index, the same order
        // Deserialize reads for schema 35 and later.
        writer.Write(col.Entities.Count());

        foreach (IColumnEntity ie in col.Entities)
        {
          writer.Write((byte)ie.ElementType);
          writer.Write(ie.LabelIndex);
          writer.Write(ie.SideIndex);
        }
      }

      //write queries.
      Query.Serialize(writer, fileContext);

      //write out row ranges
      int rangeCount = RowRanges == null ? 0 : RowRanges.Count;
      writer.Write(rangeCount);
      for (int i = 0; i < rangeCount; ++i)
      {
        writer.Write(RowRanges[i].StartRow);
        writer.Write(RowRanges[i].EndRow);
      }

      writer.Write(this.RowMode);
    }

    /// <summary>
    /// Deserializes the object. Must be serialized in the same order.
    /// </summary>
    /// <param name="reader">The reader.</param>
    /// <param name="fileContext">The file context.</param>
    public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
    {
      base.Deserialize(reader, fileContext);
      DataSource = new DataSourceInfo();
      DataSource.Deserialize(reader, fileContext);

      string schemaName = string.Empty;
      // The schema name is written only by schema versions above 15. Older files leave it empty.
      if (fileContext.UdfSchemaVersion > 15)
      {
        schemaName = reader.ReadString();
      }
      // Before schema 35 a column holds exactly one element. A new instance is made for each
      // column, so no two columns share an entity object.
      ColumnEntity legacyInitialScheme = null;

      //read table name schema if we load pre 16.
      SelectedTable = new Table(reader.ReadString(), schemaName);
      int colCount = reader.ReadInt32();
      for (int i = 0; i < colCount; ++i)
      {
        ColumnInfo col = new ColumnInfo();
        col.ColumnName = reader.ReadString();
        // Pre-35 files store the element type byte right after the column name, before the data
        // type. From 35 on it moves into the per-entity records read below.
        if (fileContext.UdfSchemaVersion < 35)
        {
          legacyInitialScheme = new ColumnEntity() { ElementType = (VisualElementType)reader.ReadByte() };
        }

        col.ColumnDataType = reader.ReadString();
        int tokenCount = reader.ReadInt32();
        // The expression is created only when tokens follow, so a column without a format keeps a
        // null expression, matching what Serialize writes.
        col.ColumnDataFormatExpression = tokenCount > 0 ? new DateTimeExpression() : null;

        for (int j = 0; j < tokenCount; ++j)
        {
          DateTimeToken dateTimeToken = null;
          Guid tokenId = reader.ReadGuid();
          // Each token is placed at the running sum of the lengths of the tokens read before it.
          // Tokens must be added in file order for these positions to hold.
          if (tokenId == CommandToken.TokenGuid)
            dateTimeToken = new CommandToken(string.Empty,
              false, col.ColumnDataFormatExpression.Sum(token => token.Length));
          else if (tokenId == LiteralToken.TokenGuid)
            dateTimeToken = new LiteralToken(string.Empty,
              col.ColumnDataFormatExpression.Sum(token => token.Length));

          // An unknown token id throws because its payload length is unknown and the rest of the
          // stream could not be read.
          if (dateTimeToken == null)
            throw new InvalidFileFormatException("invalid command token id: " + tokenId);

          dateTimeToken.Deserialize(reader, fileContext);
          col.ColumnDataFormatExpression.AddToken(dateTimeToken);
        }

        // When schema is 35 or later, there can be one or more elements per databound column.
        if (fileContext.UdfSchemaVersion >= 35)
        {
          int entityCount = reader.ReadInt32();
          for (int j = 0; j < entityCount; ++j)
          {
            ColumnEntity entity = new ColumnEntity { ElementType = (VisualElementType)reader.ReadByte(), LabelIndex = reader.ReadInt32(), SideIndex = reader.ReadInt32() };
            col.AddEntity(entity);
          }
        }
        else
        {
          // Read SideIndex.
          legacyInitialScheme.SideIndex = reader.ReadInt32();

          // The label index was added after schema 25, and the row mode flag appeared at the same
          // point.
          if (fileContext.UdfSchemaVersion > 25)
          {
            // Also read the Label index.
            legacyInitialScheme.LabelIndex = reader.ReadInt32();
          }

          col.AddEntity(legacyInitialScheme);
        }

        SelectedTable.Columns.Add(col);
      }

      this.Query = new QueryDefinition();
      this.Query.Deserialize(reader, fileContext);

      // A zero count leaves RowRanges null rather than empty, the same way Serialize treats a null
      // list as zero ranges.
      int rowRangeCount = reader.ReadInt32();
      if (rowRangeCount > 0)
      {
        RowRanges = new List<DataRowRange>();
        for (int i = 0; i < rowRangeCount; ++i)
        {
          int startRow = reader.ReadInt32();
          int endRow = reader.ReadInt32();

          RowRanges.Add(new DataRowRange(startRow, endRow));
        }
      }

      if (fileContext.UdfSchemaVersion > 25)
        RowMode = reader.ReadBoolean();
   }
  }

  /// <summary>
  /// Legacy data store.
  /// </summary>
  [Obsolete(@"This construct has been replaced by the new Data scheme.
                Class is saved for the deserialization of older design files.")]
  public class DataStore : StoreBase
  {
    /// <summary>
    /// Creates databound tables from the binary representation of the store
    /// </summary>
    /// <param name="fileContext">The file context.</param>
    /// <param name="design">The design.</param>
    public override void BuildFromStore(UdfSerializationContext fileContext, Design design)
    {     
      UdfBinaryReader reader = new UdfBinaryReader(StoreStream);
      // The store must be read from its start whatever the stream's current position is.
      StoreStream.Seek(0, SeekOrigin.Begin);
      uint totalStoreLen = reader.ReadUInt32();
      Dictionary<byte, Guid> regionMap = new Dictionary<byte, Guid>();
      byte regionIdx = 0;

      //read regions.
      int regionCount = reader.ReadInt32();
      for (int i = 0; i < regionCount; ++i)
      {
        Guid regionId = reader.ReadGuid();
        regionMap.Add(regionIdx, regionId);
        ++regionIdx;
      }

      // Tables are read until the position reaches the stored total length, which includes the
      // four-byte length prefix.
      while (reader.BaseStream.Position < totalStoreLen)
      {
        //read table first
        byte regionIndex = reader.ReadByte();
        uint dataLen = reader.ReadUInt32();
        // Union drops a region that appears in both lists. The lookup matches on ID, so the region
        // found is the same as with Concat on the writing side. An index missing from the map
        // throws KeyNotFoundException.
        Region region = (from x in design.Regions.Union(design.TemplateRegions)
                         where x.ID == regionMap[regionIndex]
                         select x).FirstOrDefault();

        if (region == null)
          throw new InvalidOperationException();

        DataboundTable table = new DataboundTable();
        table.Deserialize(reader, fileContext);

        // The table has already been read at this point, so the stream stays aligned even when
        // this throws.
        if (region.DataboundTables == null)
          throw new Exception("You must initialize the property DataboundTableCollectionFactory before deserializing a file with legacy data.");

        region.DataboundTables.Add(table);
      }
    }

    /// <summary>
    /// Serializes the design databinding to a stream
    /// </summary>
    /// <param name="design">The design.</param>
    /// <param name="fileContext">The file context.</param>
    public override void WriteToStream(Design design, UdfSerializationContext fileContext)
    {     
      StoreStream = new MemoryStream();
      UdfBinaryWriter storeFunc = new UdfBinaryWriter(StoreStream);
      // Reserve four bytes for the store length, which is only known after every table is written;
      // it is filled in at the end.
      storeFunc.Seek(4, SeekOrigin.Begin);     //skip first 4 bytes, for length 

      Dictionary<Guid, byte> regionMap = new Dictionary<Guid, byte>();
      byte regionIndex = 0;
      // Regions come before template regions in the index order, and BuildFromStore maps the
      // indexes back in the same order.
      IEnumerable<Region> allRegions = design.Regions.Concat(design.TemplateRegions);
      //write out all regions
      storeFunc.Write(allRegions.Count());
      foreach (Region region in allRegions)
      {
        storeFunc.Write(region.ID);
        // Region indexes are stored as one byte, so the index wraps after 256 regions. A duplicate
        // region ID would make this Add throw.
        regionMap.Add(region.ID, regionIndex);
        ++regionIndex;
      }

      //write tables.
      foreach (Region region in allRegions)
      {
        byte regionColId = regionMap[region.ID];

        foreach(DataboundTable dbTable in region.DataboundTables)
        {
          // Each table is serialized into its own buffer first so its byte length can be written
          // ahead of its data.
          using (UdfBinaryWriter tableWriter = new UdfBinaryWriter(new MemoryStream()))
          {            
            dbTable.Serialize(tableWriter, fileContext);

            storeFunc.Write(regionColId);
            // The table length is written even though BuildFromStore reads it and does not use it
            // to skip; the table's own Deserialize must consume exactly these bytes or the next
            // region index is misread.
            storeFunc.Write((uint)tableWriter.BaseStream.Length);

            tableWriter.Seek(0, SeekOrigin.Begin);
            storeFunc.WriteRawData(tableWriter.BaseStream);
          }
        }
      }

      // The first four bytes hold the total store length, stream position included, so the value
      // written here counts the prefix itself. BuildFromStore compares its read position against
      // this value to know when the last table has been read.
      uint FileOffset = (uint)storeFunc.BaseStream.Length;
      storeFunc.BaseStream.Seek(0, SeekOrigin.Begin);
      storeFunc.Write(FileOffset);
    }
  }

  /// <summary>
  /// Legacy data store factory
  /// </summary>
  public class DataStoreFactory : IDataStoreFactory
  {
    /// <summary>
    /// Create databound store.
    /// </summary>
    /// <returns></returns>
    public StoreBase Create()
    {
      return new DataStore();
    }
  }
  #endregion
}
