/*
 * Builds grid label objects for the label editor and hands each one to a label as a finished
 * shape. Every creation method follows the same path: get an entity from EntityFactory by
 * ToolGuid, attach it to the label's region, initialize it, place it, fill its GridStructure with
 * one of five fixed layouts, wrap it in a GridShape from ShapeFactory under the same ToolGuid, and
 * pass that shape to the label. Layouts are built only through GridStructure calls (columns, rows,
 * merge groups, row groups, nested parent cells, colours) and the MakeGridEntity helpers that put
 * text or images into cells. Cell coordinates are given column first, then row. The helpers for
 * the third layout locate their rows from the structure's current RowCount, so their calls must
 * run in the order shown.
 */
using System;
using System.Windows;
using System.Windows.Resources;
using PrintEngine.UDF;
using Media = System.Windows.Media;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Drawing tool for grids. The creation methods differ only in how the entity is placed and
    /// sized, which zone resize flags they set, and which layout fills the grid.
    /// </summary>
    public class GridTool : ToolBase
    {
        /// <summary>
        /// Key passed to both EntityFactory and ShapeFactory, so the entity and the shape belong to
        /// the same grid kind; the casts to GridEntity and GridShape in every creation method rely
        /// on that pairing.
        /// </summary>
        public static readonly Guid ToolGuid = new Guid("7BB12F74-4844-4647-AE77-96D3B6259092");

        /// <summary>
        /// Called with a dragged rectangle: the grid takes the rectangle's top-left corner as its
        /// position and the rectangle's width and height as its size. It is always filled with the
        /// first layout, whatever the rectangle's size, and the shape is returned after it has been
        /// handed to the label.
        /// </summary>
        public override IShape CreateShapeFromRect(Label label, Rect bounds)
        {
            var grid = (GridEntity)EntityFactory.GetLabelObject(ToolGuid);
            // The region is attached before Initialize, the order every creation method in this
            // class uses.
            grid.ParentRegion = label.Region;
            grid.Initialize();

            grid.Position = bounds.TopLeft;
            grid.Height = bounds.Height;
            grid.Width = bounds.Width;

            // The structure is filled before the shape is requested, so ShapeFactory receives a
            // complete entity.
            BuildFirstTestGrid(grid);

            var shape = (GridShape)ShapeFactory.GetShape(ToolGuid, grid, label.LabelNumber);

            // Called once, after the entity and its structure are complete.
            shape.OnLabelEntityPropertyChanged();

            // Hands the new shape to the label; every creation method passes null as the first
            // argument.
            label.FinishShapePreview(null, shape);
                        
            return shape;
        }

        /// <summary>
        /// Places the first layout at a point instead of a rectangle. Width and height are not
        /// assigned here, and unlike CreateShapeFromRect the shape is not returned.
        /// </summary>
        public void CreateFirstTestGridByPosition(Label label, Point position)
        {
            var grid = (GridEntity)EntityFactory.GetLabelObject(ToolGuid);
            grid.ParentRegion = label.Region;
            grid.Initialize();

            grid.Position = position;

            BuildFirstTestGrid(grid);

            var shape = (GridShape)ShapeFactory.GetShape(ToolGuid, grid, label.LabelNumber);

            shape.OnLabelEntityPropertyChanged();

            label.FinishShapePreview(null, shape);
        }

        /// <summary>
        /// Same path as the point-based first-layout method, but filled with the second layout.
        /// </summary>
        public void CreateSecondTestGridByPosition(Label label, Point position)
        {
            var grid = (GridEntity)EntityFactory.GetLabelObject(ToolGuid);
            grid.ParentRegion = label.Region;
            grid.Initialize();

            grid.Position = position;

            BuildSecondTestGrid(grid);

            var shape = (GridShape)ShapeFactory.GetShape(ToolGuid, grid, label.LabelNumber);

            shape.OnLabelEntityPropertyChanged();

            label.FinishShapePreview(null, shape);
        }

        /// <summary>
        /// Same path, filled with the task-table layout built by BuildThirdTestGrid.
        /// </summary>
        public void CreateThirdTestGridByPosition(Label label, Point position)
        {
            var grid = (GridEntity)EntityFactory.GetLabelObject(ToolGuid);
            grid.ParentRegion = label.Region;
            grid.Initialize();

            grid.Position = position;
            // Both zone resize flags are set before the layout is built; the third, fourth and
            // fifth layouts set them, the first two do not.
            grid.ResizeBottomZoneSeparately = true;
            grid.ResizeTopZoneSeparately = true;

            BuildThirdTestGrid(grid);

            var shape = (GridShape)ShapeFactory.GetShape(ToolGuid, grid, label.LabelNumber);

            shape.OnLabelEntityPropertyChanged();

            label.FinishShapePreview(null, shape);
        }

        /// <summary>
        /// Same path, filled with the 4×4 border-colour layout.
        /// </summary>
        public void CreateFourthTestGridByPosition(Label label, Point position)
        {
            var grid = (GridEntity)EntityFactory.GetLabelObject(ToolGuid);
            grid.ParentRegion = label.Region;
            grid.Initialize();

            grid.Position = position;
            grid.ResizeBottomZoneSeparately = true;
            grid.ResizeTopZoneSeparately = true;

            BuildFourthTestGrid(grid);

            var shape = (GridShape)ShapeFactory.GetShape(ToolGuid, grid, label.LabelNumber);

            shape.OnLabelEntityPropertyChanged();

            label.FinishShapePreview(null, shape);
        }

        /// <summary>
        /// Same path, filled with the nested version of the border-colour layout.
        /// </summary>
        public void CreateFifthTestGridByPosition(Label label, Point position)
        {
            var grid = (GridEntity)EntityFactory.GetLabelObject(ToolGuid);
            grid.ParentRegion = label.Region;
            grid.Initialize();

            grid.Position = position;
            grid.ResizeBottomZoneSeparately = true;
            grid.ResizeTopZoneSeparately = true;

            BuildFifthTestGrid(grid);

            var shape = (GridShape)ShapeFactory.GetShape(ToolGuid, grid, label.LabelNumber);

            shape.OnLabelEntityPropertyChanged();

            label.FinishShapePreview(null, shape);
        }

        /// <summary>
        /// Six 0.6 columns by five 0.6 rows with four merge groups. Each merged area gets its
        /// content at its top-left cell, and the remaining cells are numbered 1 to 16 in row order,
        /// with images in place of 4, 7, 11 and 14.
        /// </summary>
        private static void BuildFirstTestGrid(GridEntity grid)
        {
            // One font object is shared by every text cell in this layout.
            var font = new UdfFont("Arial", 12d);

            grid.Structure.AddColumn(0.6);
            grid.Structure.AddColumn(0.6);
            grid.Structure.AddColumn(0.6);
            grid.Structure.AddColumn(0.6);
            grid.Structure.AddColumn(0.6);
            grid.Structure.AddColumn(0.6);
            grid.Structure.AddRow(0.6);
            grid.Structure.AddRow(0.6);
            grid.Structure.AddRow(0.6);
            grid.Structure.AddRow(0.6);
            grid.Structure.AddRow(0.6);
            // Arguments are the column range, then the row range: (3, 4, 0, 1) covers columns 3–4
            // of rows 0–1, and (0, 5, 4, 4) spans the whole bottom row.
            grid.Structure.AddMergeGroup(0, 1, 0, 0);
            grid.Structure.AddMergeGroup(3, 4, 0, 1);
            grid.Structure.AddMergeGroup(1, 1, 1, 2);
            grid.Structure.AddMergeGroup(0, 5, 4, 4);

            // The resource is fetched once, and its Stream object is passed to every image cell
            // below.
            var imageResource = Application.GetResourceStream(new Uri("TORVOVO.Custom.App;component/Images/AlignBottom.png", UriKind.RelativeOrAbsolute));
            
            // Content for the merged areas goes to their top-left cells: (0,0), (3,0), (1,1) and
            // (0,4).
            MakeGridEntity.AddImage(grid.Structure, imageResource.Stream, false, 0, 0);
            MakeGridEntity.AddText(grid.Structure, "Простой текст на русском", font, 3, 0);

            MakeGridEntity.AddText(grid.Structure, "Simple text in English", font, 1, 1);

            MakeGridEntity.AddImage(grid.Structure, imageResource.Stream, false, 0, 4);

            // Numbering skips cells covered by merges: row 0 yields only (2,0) as 1 and (5,0) as
            // 2, because (1,0) and (4,0) are covered and (0,0) and (3,0) hold merged content.
            MakeGridEntity.AddText(grid.Structure, "1", font, 2, 0);
            MakeGridEntity.AddText(grid.Structure, "2", font, 5, 0);
            MakeGridEntity.AddText(grid.Structure, "3", font, 0, 1);
            MakeGridEntity.AddImage(grid.Structure, imageResource.Stream, false, 2, 1);
            MakeGridEntity.AddText(grid.Structure, "5", font, 5, 1);
            MakeGridEntity.AddText(grid.Structure, "6", font, 0, 2);
            MakeGridEntity.AddImage(grid.Structure, imageResource.Stream, false, 2, 2);
            MakeGridEntity.AddText(grid.Structure, "8", font, 3, 2);
            MakeGridEntity.AddText(grid.Structure, "9", font, 4, 2);
            MakeGridEntity.AddText(grid.Structure, "10", font, 5, 2);
            MakeGridEntity.AddImage(grid.Structure, imageResource.Stream, false, 0, 3);
            MakeGridEntity.AddText(grid.Structure, "12", font, 1, 3);
            MakeGridEntity.AddText(grid.Structure, "13", font, 2, 3);
            MakeGridEntity.AddImage(grid.Structure, imageResource.Stream, false, 3, 3);
            MakeGridEntity.AddText(grid.Structure, "15", font, 4, 3);
            MakeGridEntity.AddText(grid.Structure, "16", font, 5, 3);

            // Set after the content is added; [0,0] is the anchor of the first merge group.
            grid.Structure[0, 0].BackColor = Media.Colors.Green;
        }

        /// <summary>
        /// Ten 0.4 columns by six 0.4 rows, grouped into three two-row groups, with seven merge
        /// groups. Merge anchors hold "Simple text" or an image, except (6,0) and (3,3), which get
        /// no content here; most other cells hold "Text" or an image.
        /// </summary>
        private static void BuildSecondTestGrid(GridEntity grid)
        {
            var font = new UdfFont("Arial", 12d);

            var imageResource = Application.GetResourceStream(new Uri("TORVOVO.Custom.App;component/Images/ic_currently_installed.png", UriKind.RelativeOrAbsolute));

            grid.Structure.AddColumn(0.4);
            grid.Structure.AddColumn(0.4);
            grid.Structure.AddColumn(0.4);
            grid.Structure.AddColumn(0.4);
            grid.Structure.AddColumn(0.4);
            grid.Structure.AddColumn(0.4);
            grid.Structure.AddColumn(0.4);
            grid.Structure.AddColumn(0.4);
            grid.Structure.AddColumn(0.4);
            grid.Structure.AddColumn(0.4);
            grid.Structure.AddRow(0.4);
            grid.Structure.AddRow(0.4);
            grid.Structure.AddRow(0.4);
            grid.Structure.AddRow(0.4);
            grid.Structure.AddRow(0.4);
            grid.Structure.AddRow(0.4);

            // Every multi-row merge stays inside one row group: (6,7,0,1) in rows 0–1, (2,2,2,3)
            // in rows 2–3, and (9,9,4,5) in rows 4–5.
            grid.Structure.AddMergeGroup(0, 1, 0, 0);
            grid.Structure.AddMergeGroup(3, 4, 0, 0);
            grid.Structure.AddMergeGroup(6, 7, 0, 1);
            grid.Structure.AddMergeGroup(2, 2, 2, 3);
            grid.Structure.AddMergeGroup(3, 4, 3, 3);
            grid.Structure.AddMergeGroup(0, 8, 4, 4);
            grid.Structure.AddMergeGroup(9, 9, 4, 5);

            // Pairs rows 0–1, 2–3 and 4–5; all six rows must already exist because these calls
            // name absolute indices.
            grid.Structure.DefineRowGroup(0, 1);
            grid.Structure.DefineRowGroup(2, 3);
            grid.Structure.DefineRowGroup(4, 5);

            MakeGridEntity.AddText(grid.Structure, "Simple text", font, 0, 0);
            MakeGridEntity.AddImage(grid.Structure, imageResource.Stream, false, 3, 0);
            MakeGridEntity.AddText(grid.Structure, "Simple text", font, 2, 2);
            MakeGridEntity.AddImage(grid.Structure, imageResource.Stream, false, 0, 4);
            MakeGridEntity.AddText(grid.Structure, "Simple text", font, 9, 4);

            MakeGridEntity.AddText(grid.Structure, "Text", font, 2, 0);
            MakeGridEntity.AddText(grid.Structure, "Text", font, 5, 0);
            MakeGridEntity.AddText(grid.Structure, "Text", font, 1, 1);
            MakeGridEntity.AddImage(grid.Structure, imageResource.Stream, false, 2, 1);
            MakeGridEntity.AddText(grid.Structure, "Text", font, 3, 1);
            MakeGridEntity.AddText(grid.Structure, "Text", font, 4, 1);
            MakeGridEntity.AddImage(grid.Structure, imageResource.Stream, false, 9, 1);
            MakeGridEntity.AddText(grid.Structure, "Text", font, 0, 2);
            MakeGridEntity.AddText(grid.Structure, "Text", font, 1, 2);
            MakeGridEntity.AddText(grid.Structure, "Text", font, 5, 2);
            MakeGridEntity.AddImage(grid.Structure, imageResource.Stream, false, 6, 2);
            MakeGridEntity.AddText(grid.Structure, "Text", font, 7, 2);
            MakeGridEntity.AddText(grid.Structure, "Text", font, 0, 3);
            MakeGridEntity.AddText(grid.Structure, "Text", font, 1, 3);
            MakeGridEntity.AddImage(grid.Structure, imageResource.Stream, false, 5, 3);
            MakeGridEntity.AddText(grid.Structure, "Text", font, 8, 3);
            MakeGridEntity.AddText(grid.Structure, "Text", font, 9, 3);
            MakeGridEntity.AddText(grid.Structure, "Text", font, 0, 5);
            MakeGridEntity.AddText(grid.Structure, "Text", font, 1, 5);
            MakeGridEntity.AddImage(grid.Structure, imageResource.Stream, false, 4, 5);
            MakeGridEntity.AddText(grid.Structure, "Text", font, 5, 5);
            MakeGridEntity.AddText(grid.Structure, "Text", font, 7, 5);
            MakeGridEntity.AddText(grid.Structure, "Text", font, 8, 5);
        }

        /// <summary>
        /// Task table: a header row over five columns, followed by two task blocks appended by
        /// AddTask. The first two columns are 0.75 wide and merge under the "Task" heading; the
        /// other three are 1.5 wide and carry Target, Location and Actions/Comments.
        /// </summary>
        private void BuildThirdTestGrid(GridEntity grid)
        {
            var font = new UdfFont("Arial", 12d);

            // This stream is passed down to each AddTask call for its image cells.
            var imageResource = Application.GetResourceStream(new Uri("TORVOVO.Custom.App;component/Images/ic_favorites.png", UriKind.RelativeOrAbsolute));
                        
            grid.Structure.AddColumn(0.75);
            grid.Structure.AddColumn(0.75);
            grid.Structure.AddColumn(1.5);
            grid.Structure.AddColumn(1.5);
            grid.Structure.AddColumn(1.5);
            grid.Structure.AddRow(0.5);
            // The header forms its own one-row group, so each task block's group starts after it.
            grid.Structure.DefineRowGroup(0, 0);
            grid.Structure.AddMergeGroup(0, 1, 0, 0);

            MakeGridEntity.AddText(grid.Structure, "Task", font, 0, 0);
            MakeGridEntity.AddText(grid.Structure, "Target", font, 2, 0);
            MakeGridEntity.AddText(grid.Structure, "Location", font, 3, 0);
            MakeGridEntity.AddText(grid.Structure, "Actions/Comments", font, 4, 0);

            // Each call appends three rows. With only the header present, the first call fills
            // rows 1–3 and the second fills rows 4–6.
            AddTask(grid.Structure, font, imageResource);
            AddTask(grid.Structure, font, imageResource);
        }

        /// <summary>
        /// A 4×4 grid of 0.4 cells, all light gray, with a colour on each cell edge. Every cell
        /// sets its left and top edge, only column 3 sets a right edge and only row 3 a bottom
        /// edge, so each inner edge is assigned through a single cell.
        /// </summary>
        private static void BuildFourthTestGrid(GridEntity grid)
        {
            grid.Structure.AddColumn(0.4);
            grid.Structure.AddColumn(0.4);
            grid.Structure.AddColumn(0.4);
            grid.Structure.AddColumn(0.4);
            grid.Structure.AddRow(0.4);
            grid.Structure.AddRow(0.4);
            grid.Structure.AddRow(0.4);
            grid.Structure.AddRow(0.4);

            // The loops read ColumnCount and RowCount, so they cover exactly the four columns and
            // four rows added above.
            for (var columnIndex = 0; columnIndex < grid.Structure.ColumnCount; columnIndex++)
            {
                for (var rowIndex = 0; rowIndex < grid.Structure.RowCount; rowIndex++)
                {
                    grid.Structure[columnIndex, rowIndex].BackColor = Media.Colors.LightGray;
                }
            }

            // This block walks row by row, setting Left on each cell and Right on the last column.
            grid.Structure[0, 0].BorderColor.Left = Media.Colors.Green;
            grid.Structure[1, 0].BorderColor.Left = Media.Colors.Green;
            grid.Structure[2, 0].BorderColor.Left = Media.Colors.Red;
            grid.Structure[3, 0].BorderColor.Left = Media.Colors.Red;
            grid.Structure[3, 0].BorderColor.Right = Media.Colors.BlueViolet;

            grid.Structure[0, 1].BorderColor.Left = Media.Colors.Green;
            grid.Structure[1, 1].BorderColor.Left = Media.Colors.BlueViolet;
            grid.Structure[2, 1].BorderColor.Left = Media.Colors.Orange;
            grid.Structure[3, 1].BorderColor.Left = Media.Colors.Blue;
            grid.Structure[3, 1].BorderColor.Right = Media.Colors.Green;

            grid.Structure[0, 2].BorderColor.Left = Media.Colors.Blue;
            grid.Structure[1, 2].BorderColor.Left = Media.Colors.Green;
            grid.Structure[2, 2].BorderColor.Left = Media.Colors.Yellow;
            grid.Structure[3, 2].BorderColor.Left = Media.Colors.Yellow;
            grid.Structure[3, 2].BorderColor.Right = Media.Colors.Blue;

            grid.Structure[0, 3].BorderColor.Left = Media.Colors.Orange;
            grid.Structure[1, 3].BorderColor.Left = Media.Colors.Blue;
            grid.Structure[2, 3].BorderColor.Left = Media.Colors.Green;
            grid.Structure[3, 3].BorderColor.Left = Media.Colors.Blue;
            grid.Structure[3, 3].BorderColor.Right = Media.Colors.Blue;

            // This block walks column by column instead, setting Top on each cell and Bottom on
            // the last row; the indexer is still [column, row].
            grid.Structure[0, 0].BorderColor.Top = Media.Colors.Green;
            grid.Structure[0, 1].BorderColor.Top = Media.Colors.Green;
            grid.Structure[0, 2].BorderColor.Top = Media.Colors.Blue;
            grid.Structure[0, 3].BorderColor.Top = Media.Colors.Green;
            grid.Structure[0, 3].BorderColor.Bottom = Media.Colors.BlueViolet;

            grid.Structure[1, 0].BorderColor.Top = Media.Colors.Green;
            grid.Structure[1, 1].BorderColor.Top = Media.Colors.BlueViolet;
            grid.Structure[1, 2].BorderColor.Top = Media.Colors.Orange;
            grid.Structure[1, 3].BorderColor.Top = Media.Colors.Blue;
            grid.Structure[1, 3].BorderColor.Bottom = Media.Colors.Green;

            grid.Structure[2, 0].BorderColor.Top = Media.Colors.Red;
            grid.Structure[2, 1].BorderColor.Top = Media.Colors.Red;
            grid.Structure[2, 2].BorderColor.Top = Media.Colors.Yellow;
            grid.Structure[2, 3].BorderColor.Top = Media.Colors.Yellow;
            grid.Structure[2, 3].BorderColor.Bottom = Media.Colors.Blue;

            grid.Structure[3, 0].BorderColor.Top = Media.Colors.Orange;
            grid.Structure[3, 1].BorderColor.Top = Media.Colors.Blue;
            grid.Structure[3, 2].BorderColor.Top = Media.Colors.Green;
            grid.Structure[3, 3].BorderColor.Top = Media.Colors.Blue;
            grid.Structure[3, 3].BorderColor.Bottom = Media.Colors.Blue;
        }

        /// <summary>
        /// Same colour pattern as the fourth layout, but nested: the outer grid has a single 1.6
        /// cell that becomes a parent cell holding a 4×4 structure of 0.4 cells, which matches 4 ×
        /// 0.4 = 1.6.
        /// </summary>
        private static void BuildFifthTestGrid(GridEntity grid)
        {
            grid.Structure.AddColumn(1.6);
            grid.Structure.AddRow(1.6);

            // Marked as a parent before its nested Structure is filled, the same order AddTargets
            // uses.
            grid.Structure[0, 0].IsParentCell = true;

            grid.Structure[0, 0].Structure.AddColumn(0.4);
            grid.Structure[0, 0].Structure.AddColumn(0.4);
            grid.Structure[0, 0].Structure.AddColumn(0.4);
            grid.Structure[0, 0].Structure.AddColumn(0.4);
            grid.Structure[0, 0].Structure.AddRow(0.4);
            grid.Structure[0, 0].Structure.AddRow(0.4);
            grid.Structure[0, 0].Structure.AddRow(0.4);
            grid.Structure[0, 0].Structure.AddRow(0.4);

            // The loops use the nested structure's counts, not the outer grid's single column and
            // row.
            for (var columnIndex = 0; columnIndex < grid.Structure[0, 0].Structure.ColumnCount; columnIndex++)
            {
                for (var rowIndex = 0; rowIndex < grid.Structure[0, 0].Structure.RowCount; rowIndex++)
                {
                    grid.Structure[0, 0].Structure[columnIndex, rowIndex].BackColor = Media.Colors.LightGray;
                }
            }

            // Left and Right edges of the nested cells, row by row, as in the fourth layout.
            grid.Structure[0, 0].Structure[0, 0].BorderColor.Left = Media.Colors.Green;
            grid.Structure[0, 0].Structure[1, 0].BorderColor.Left = Media.Colors.Green;
            grid.Structure[0, 0].Structure[2, 0].BorderColor.Left = Media.Colors.Red;
            grid.Structure[0, 0].Structure[3, 0].BorderColor.Left = Media.Colors.Red;
            grid.Structure[0, 0].Structure[3, 0].BorderColor.Right = Media.Colors.BlueViolet;

            grid.Structure[0, 0].Structure[0, 1].BorderColor.Left = Media.Colors.Green;
            grid.Structure[0, 0].Structure[1, 1].BorderColor.Left = Media.Colors.BlueViolet;
            grid.Structure[0, 0].Structure[2, 1].BorderColor.Left = Media.Colors.Orange;
            grid.Structure[0, 0].Structure[3, 1].BorderColor.Left = Media.Colors.Blue;
            grid.Structure[0, 0].Structure[3, 1].BorderColor.Right = Media.Colors.Green;

            grid.Structure[0, 0].Structure[0, 2].BorderColor.Left = Media.Colors.Blue;
            grid.Structure[0, 0].Structure[1, 2].BorderColor.Left = Media.Colors.Green;
            grid.Structure[0, 0].Structure[2, 2].BorderColor.Left = Media.Colors.Yellow;
            grid.Structure[0, 0].Structure[3, 2].BorderColor.Left = Media.Colors.Yellow;
            grid.Structure[0, 0].Structure[3, 2].BorderColor.Right = Media.Colors.Blue;

            grid.Structure[0, 0].Structure[0, 3].BorderColor.Left = Media.Colors.Orange;
            grid.Structure[0, 0].Structure[1, 3].BorderColor.Left = Media.Colors.Blue;
            grid.Structure[0, 0].Structure[2, 3].BorderColor.Left = Media.Colors.Green;
            grid.Structure[0, 0].Structure[3, 3].BorderColor.Left = Media.Colors.Blue;
            grid.Structure[0, 0].Structure[3, 3].BorderColor.Right = Media.Colors.Blue;

            // Top and Bottom edges of the nested cells, column by column, as in the fourth layout.
            grid.Structure[0, 0].Structure[0, 0].BorderColor.Top = Media.Colors.Green;
            grid.Structure[0, 0].Structure[0, 1].BorderColor.Top = Media.Colors.Green;
            grid.Structure[0, 0].Structure[0, 2].BorderColor.Top = Media.Colors.Blue;
            grid.Structure[0, 0].Structure[0, 3].BorderColor.Top = Media.Colors.Green;
            grid.Structure[0, 0].Structure[0, 3].BorderColor.Bottom = Media.Colors.BlueViolet;

            grid.Structure[0, 0].Structure[1, 0].BorderColor.Top = Media.Colors.Green;
            grid.Structure[0, 0].Structure[1, 1].BorderColor.Top = Media.Colors.BlueViolet;
            grid.Structure[0, 0].Structure[1, 2].BorderColor.Top = Media.Colors.Orange;
            grid.Structure[0, 0].Structure[1, 3].BorderColor.Top = Media.Colors.Blue;
            grid.Structure[0, 0].Structure[1, 3].BorderColor.Bottom = Media.Colors.Green;

            grid.Structure[0, 0].Structure[2, 0].BorderColor.Top = Media.Colors.Red;
            grid.Structure[0, 0].Structure[2, 1].BorderColor.Top = Media.Colors.Red;
            grid.Structure[0, 0].Structure[2, 2].BorderColor.Top = Media.Colors.Yellow;
            grid.Structure[0, 0].Structure[2, 3].BorderColor.Top = Media.Colors.Yellow;
            grid.Structure[0, 0].Structure[2, 3].BorderColor.Bottom = Media.Colors.Blue;

            grid.Structure[0, 0].Structure[3, 0].BorderColor.Top = Media.Colors.Orange;
            grid.Structure[0, 0].Structure[3, 1].BorderColor.Top = Media.Colors.Blue;
            grid.Structure[0, 0].Structure[3, 2].BorderColor.Top = Media.Colors.Green;
            grid.Structure[0, 0].Structure[3, 3].BorderColor.Top = Media.Colors.Blue;
            grid.Structure[0, 0].Structure[3, 3].BorderColor.Bottom = Media.Colors.Blue;
        }

        /// <summary>
        /// Appends one task block of three 0.4 rows. The first row holds an image in column 0 and
        /// text in column 1. The next two rows merge columns 0–1, one holding an image and the
        /// other text. AddTargets then fills columns 2–4.
        /// </summary>
        private void AddTask(GridStructure structure, UdfFont font, StreamResourceInfo streamResourceInfo)
        {
            structure.AddRow(0.4);
            structure.AddRow(0.4);
            structure.AddRow(0.4);
            // Indices are taken from RowCount after the three AddRow calls, so RowCount-3 to
            // RowCount-1 are exactly the new rows: with 4 rows before the call, RowCount becomes 7
            // and the group covers rows 4–6.
            structure.DefineRowGroup(structure.RowCount - 3, structure.RowCount - 1);

            structure.AddMergeGroup(0, 1, structure.RowCount - 2, structure.RowCount - 2);
            structure.AddMergeGroup(0, 1, structure.RowCount - 1, structure.RowCount - 1);

            MakeGridEntity.AddImage(structure, streamResourceInfo.Stream, false, 0, structure.RowCount - 3);
            MakeGridEntity.AddText(structure, "Add text here", font, 1, structure.RowCount - 3);
            MakeGridEntity.AddImage(structure, streamResourceInfo.Stream, false, 0, structure.RowCount - 2);
            MakeGridEntity.AddText(structure, "Add text here", font, 0, structure.RowCount - 1);

            // Called last, with no rows added in between, because AddTargets also locates the
            // block from RowCount.
            AddTargets(structure, font);
        }

        /// <summary>
        /// Merges columns 2–4 over the three newest rows and turns the top-left cell of that area
        /// into a parent cell that holds three target entries.
        /// </summary>
        private void AddTargets(GridStructure structure, UdfFont font)
        {
            structure.AddMergeGroup(2, 4, structure.RowCount - 3, structure.RowCount - 1);
            
            // The anchor is read after the merge, at column 2 of the block's first row.
            var targetsCell = structure[2, structure.RowCount - 3];

            targetsCell.IsParentCell = true;
            // Column dependence is switched on and row dependence off for the nested structure;
            // AddTarget adds only rows to it and addresses columns 0, 1 and 2.
            targetsCell.Structure.AreColumnsDepended = true;
            targetsCell.Structure.AreRowsDepended = false;

            AddTarget(targetsCell.Structure, font);
            AddTarget(targetsCell.Structure, font);
            AddTarget(targetsCell.Structure, font);
        }

        /// <summary>
        /// Appends two 0.2 rows to the nested structure. Column 0 gets text in each row, while
        /// columns 1 and 2 are each merged over both rows, with text at their upper cell. Three
        /// calls give six rows; if the structure started empty, the second call works on rows 2 and
        /// 3.
        /// </summary>
        private void AddTarget(GridStructure targetCellStructure, UdfFont font)
        {
            targetCellStructure.AddRow(0.2);
            targetCellStructure.AddRow(0.2);

            // Row indices come from RowCount after both AddRow calls, so they name the pair just
            // added.
            targetCellStructure.AddMergeGroup(1, 1, targetCellStructure.RowCount - 2, targetCellStructure.RowCount - 1);
            targetCellStructure.AddMergeGroup(2, 2, targetCellStructure.RowCount - 2, targetCellStructure.RowCount - 1);

            // Column 0 is not merged, so each of the two new rows gets its own text cell.
            MakeGridEntity.AddText(targetCellStructure, "Add text here", font, 0, targetCellStructure.RowCount - 2);
            MakeGridEntity.AddText(targetCellStructure, "Add text here", font, 0, targetCellStructure.RowCount - 1);

            MakeGridEntity.AddText(targetCellStructure, "Add text here", font, 1, targetCellStructure.RowCount - 2);
            MakeGridEntity.AddText(targetCellStructure, "Add text here", font, 2, targetCellStructure.RowCount - 2);
        }
    }
}
