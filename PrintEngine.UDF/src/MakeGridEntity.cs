/*
 * Builds grid entities and fills their cells with text, image or grouped-image content. CreateGrid
 * makes a GridEntity bound to a region and a wrapper factory, initializes it, then appends columns
 * and rows, and the overload with padding and border then styles every cell. Each Add method
 * creates an entity on a placeholder 1x1 rectangle in the grid's parent region and makes it the
 * LabelEntity of the cell at (column, row), so a later call on the same cell replaces the earlier
 * content. Cell indexers take the column index first, then the row.
 */
using System.Windows;
using System.Windows.Media;

namespace PrintEngine.UDF;

using System;
using System.Collections.Generic;
using System.IO;

public static class MakeGridEntity
{
    #region static member functions

    /// <summary>
    /// Fixes the image in place with no resize handles and relative sizing, applies any wrapper
    /// properties as string key/value pairs, then puts it into the cell; null properties are
    /// skipped.
    /// </summary>
    public static void InitImage(ImageEntity imageEntity, GridStructure gridStructure, int columnIndex, int rowIndex, Dictionary<string, string>? wrapperProperties)
    {
        imageEntity.CanMove = false;
        imageEntity.ResizePattern = ResizeHandleType.None;
        imageEntity.SizeType = SizingType.Relative;

        if (wrapperProperties != null)
        {
            foreach (var item in wrapperProperties)
                imageEntity.SetProperty(item.Key, item.Value);
        }

        gridStructure[columnIndex, rowIndex].LabelEntity = imageEntity;
    }

    public static GridEntity CreateGrid(Region region, Point topLeftPoint, IEnumerable<double> columnWidthes,
        IEnumerable<double> rowHeights, ICellContentWrapperFactory cellContentWrapperFactory)
    {
        var result = new GridEntity(cellContentWrapperFactory)
        {
            ParentRegion = region,
            Position = topLeftPoint
        };

        result.Initialize();

        // Columns and rows are appended in the order the sequences yield them.
        foreach (var width in columnWidthes)
            result.Structure.AddColumn(width);

        foreach (var height in rowHeights)
            result.Structure.AddRow(height);

        return result;
    }

    public static GridEntity CreateGrid(Region region, Point topLeftPoint, IEnumerable<double> columnWidthes,
        IEnumerable<double> rowHeights, ICellContentWrapperFactory cellContentWrapperFactory,
        double defaultCellPadding, NullableThickness defaultCellBorderThickness)
    {
        var result = CreateGrid(region, topLeftPoint, columnWidthes, rowHeights, cellContentWrapperFactory);

        // Rows form the outer loop and columns the inner one, while the indexer takes the column
        // first; for example, a grid with 2 columns and 3 rows gets six cells styled.
        for (int i = 0; i < result.Structure.RowCount; i++)
        {
            for (int j = 0; j < result.Structure.ColumnCount; j++)
            {
                // A single-value Thickness gives the same padding on all four sides.
                result.Structure[j, i].Padding = new Thickness(defaultCellPadding);
                result.Structure[j, i].BorderThickness = defaultCellBorderThickness;
                result.Structure[j, i].BackColor = Colors.Transparent;
            }
        }

        return result;
    }

    public static void AddText(this GridStructure gridStructure, string text, UdfFont font, int columnIndex, int rowIndex)
    {
        // The text starts on a 1x1 placeholder rectangle and is centered both vertically and
        // horizontally. The horizontal centering is applied to the first paragraph, which requires
        // the created text to have at least one paragraph.
        var textEntity = MakeCoreEntities.CreateWrapRichText(gridStructure.ParentEntity.ParentRegion, new Rect(0, 0, 1, 1), font, text);
        textEntity.VerticalTextAlignment = VerticalAlignment.Center;
        textEntity.Value.Paragraphs[0].TextAlignment = TextAlignment.Center;
        gridStructure[columnIndex, rowIndex].LabelEntity = textEntity;
    }

    /// <summary>
    /// Same as the overload below, with no wrapper properties and the created entity discarded.
    /// </summary>
    public static void AddImage(this GridStructure gridStructure, Stream? stream, bool isMetafile, int columnIndex, int rowIndex)
    {
        AddImage(gridStructure, stream, isMetafile, columnIndex, rowIndex, null);
    }

    public static ImageEntity AddImage(this GridStructure gridStructure, Stream? stream, bool isMetafile, int columnIndex, int rowIndex, Dictionary<string, string>? wrapperProperties)
    {
        ImageEntity imageEntity;

        if (stream != null)
        {
            // Rewinds the stream so the image is read from its first byte even if the caller has
            // already read from it.
            stream.Seek(0, SeekOrigin.Begin);
            imageEntity = MakeCoreEntities.CreateImage(gridStructure.ParentEntity.ParentRegion, new Rect(0, 0, 1, 1), stream, isMetafile, true);
        }
        else
        {
            // With no stream, the image entity is created with a null source string.
            imageEntity = MakeCoreEntities.CreateImage(gridStructure.ParentEntity.ParentRegion, new Rect(0, 0, 1, 1), (string?)null, true);
        }

        imageEntity.MonochormizeImage = false;

        InitImage(imageEntity, gridStructure, columnIndex, rowIndex, wrapperProperties);

        return imageEntity;
    }

    public static GroupEntity AddLabeledImage(this GridStructure gridStructure, Stream? stream, bool isMetafile, int columnIndex, int rowIndex, Dictionary<string, string>? wrapperProperties)
    {
        // The image is wrapped in a group, so the wrapper properties go to the group rather than
        // to the image, and the image takes the group's size.
        var groupEntity = MakeCoreEntities.CreateGroupEntity(gridStructure.ParentEntity.ParentRegion, new Rect(0, 0, 1, 1), false);

        // The cast throws InvalidCastException if the factory returns an object that is not an
        // ImageEntity.
        var imageEntity = (ImageEntity)EntityFactory.GetLabelObject(new Guid("006A4243-C44E-47D3-86E4-690ADD99A87E"));
        imageEntity.Initialize();
        imageEntity.Width = groupEntity.Width;
        imageEntity.Height = groupEntity.Height;

        // Without a stream the image stays empty and keeps whatever MonochormizeImage value it
        // already had.
        if (stream != null)
        {
            stream.Seek(0, SeekOrigin.Begin);
            MakeCoreEntities.LoadImage(imageEntity, stream, isMetafile, true);
            imageEntity.MonochormizeImage = false;
        }

        groupEntity.AddEntityAsLocal(imageEntity);

        if (wrapperProperties != null)
        {
            foreach (var item in wrapperProperties)
                groupEntity.SetProperty(item.Key, item.Value);
        }

        gridStructure[columnIndex, rowIndex].LabelEntity = groupEntity;

        return groupEntity;
    }

    #endregion
}
