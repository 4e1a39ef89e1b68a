/*
 * Exposes a grid shape to UI Automation as a data grid that supports the Grid pattern. Its
 * children are peers built on demand from the grid's child shapes, with specific peer types for
 * rich text, image and nested grid shapes and a generic shape peer otherwise. Row and column
 * counts are read straight from the grid structure, and GetItem wraps the structure's cell at that
 * position in a cell provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// This class is Grid specific automation peer.
    /// </summary>
    public class GridShapeAutomationPeer : ShapeAutomationPeer, IGridProvider
    {
        public GridShapeAutomationPeer(GridShape shape)
            : base(shape)
        {
        }

        private GridShape Shape
        {
            get
            {
                return (GridShape)Owner;
            }
        }

        #region Object

        protected override List<AutomationPeer> GetChildrenCore()
        {
            // New peers are built on every call. Shapes in the list that are not ShapeBase are
            // dropped by OfType.
            return Shape.Shapes.OfType<ShapeBase>().Select<ShapeBase, AutomationPeer>
                (s =>
                    {
                        if (s is RichTextShape)
                        {
                            return new RichTextShapeAutomationPeer((RichTextShape)s);
                        }
                        if (s is ImageShape)
                        {
                            return new ImageShapeAutomationPeer((ImageShape)s);
                        }
                        if (s is GridShape)
                        {
                            return new GridShapeAutomationPeer((GridShape)s);
                        }
                        return new ShapeAutomationPeer(s);
                    }
                    
                ).ToList();            
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.DataGrid;
        }

        protected override string GetNameCore()
        {
            // The name and the class name are fixed strings, so every grid shape reports the same
            // name.
            return "GridShape";
        }

        protected override string GetClassNameCore()
        {
            return "GridShape";
        }

        protected override string GetLocalizedControlTypeCore()
        {
            return "grid";
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.Grid)
            {
                // Returning this for the Grid pattern makes the IGridProvider members below the
                // pattern's implementation.
                return this;
            }
            return base.GetPattern(patternInterface);
        }

        #endregion

        #region IGridProvider Membres

        public int RowCount
        {
            get
            {
                return this.Shape.Grid.Structure.RowCount;
            }
        }

        public int ColumnCount
        {
            get
            {
                return this.Shape.Grid.Structure.ColumnCount;
            }
        }

        public IRawElementProviderSimple GetItem(int row, int column)
        {
            // Returns null for any row or column outside the grid instead of throwing.
            if (row < 0 || row >= this.RowCount || column < 0 || column >= this.ColumnCount)
            {
                return null;
            }
            // Automation passes the row first, but the structure's indexer takes the column first:
            // row 1, column 3 reads structure[3, 1].
            return new GridCellAutomationProvider(this.Shape.Grid.Structure[column, row]); 
        }

        #endregion
    }
}
