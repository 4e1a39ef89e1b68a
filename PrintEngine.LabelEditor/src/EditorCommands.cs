using System;
using System.Windows.Input;

namespace PrintEngine.LabelEditor
{

    /// <summary>
    /// Provides standard commands for use by applications that make use of the
    /// label editor control.
    /// </summary>
    public static class EditorCommands
    {
        /// <summary>
        /// Routed command used to insert a new <see cref="ILabel"/> into the
        /// <see cref="LabelEditorControl"/> instance.
        /// </summary>
        public static readonly RoutedCommand InsertLabel = new RoutedCommand("InsertLabel", typeof(EditorCommands));

        /// <summary>
        /// Routed command used to remove an <see cref="ILabel"/> from the
        /// <see cref="LabelEditorControl"/>.
        /// </summary>
        public static readonly RoutedCommand DeleteLabel = new RoutedCommand("DeleteLabel", typeof(EditorCommands));

        /// <summary>
        /// Routed command used to change the <see cref="ILabelPart"/> used by the
        /// <see cref="LabelEditorControl"/>.
        /// </summary>
        public static readonly RoutedCommand ChangeLabelPart = new RoutedCommand("ChangeLabelPart", typeof(EditorCommands));

        /// <summary>
        /// Routed command used to lock all <see cref="ILabel"/> objects.
        /// </summary>
        public static readonly RoutedCommand LockAllObjectsCommand = new RoutedCommand();

        /// <summary>
        /// Routed command used to unlock all <see cref="ILabel"/> objects.
        /// </summary>
        public static readonly RoutedCommand UnlockAllObjectsCommand = new RoutedCommand();

        /// <summary>
        /// Routed command used to lock selected objects.
        /// </summary>
        public static readonly RoutedCommand LockSelectionCommand = new RoutedCommand();

        /// <summary>
        /// Routed command used to unlock selected objects.
        /// </summary>
        public static readonly RoutedCommand UnlockSelectionCommand = new RoutedCommand();

        /// <summary>
        /// Routed command used to split objects.
        /// </summary>
        public static readonly RoutedCommand SplitObjectsCommand = new RoutedCommand();

        /// <summary>
        /// Routed command used to update label surface by style.
        /// </summary>
        public static readonly RoutedCommand UpdateLabelSurfaceStyleCommand = new RoutedCommand();

        /// <summary>
        /// Routed command to used to create a rectangle on the label design surface
        /// </summary>
        public static readonly RoutedCommand DrawRectangle = new RoutedCommand();

        /// <summary>
        /// Routed command to used to create a line on the label design surface
        /// </summary>
        public static readonly RoutedCommand DrawLine = new RoutedCommand();

        /// <summary>
        /// Routed command to used to create a image on the label design surface
        /// </summary>
        public static readonly RoutedCommand DrawImage = new RoutedCommand();

        /// <summary>
        /// Routed command to used to create a text on the label design surface
        /// </summary>
        public static readonly RoutedCommand DrawText = new RoutedCommand();

        /// <summary>
        /// Routed command to used to create a barcode on the label design surface
        /// </summary>
        public static readonly RoutedCommand DrawBarcode = new RoutedCommand();


        /// <summary>
        /// Routed command to used to set the current tool as a pointer or default hand
        /// </summary>
        public static readonly RoutedCommand PointerTool = new RoutedCommand();


        /// <summary>
        /// Routed command to View Single Label
        /// </summary>
        public static readonly RoutedCommand ViewSingleLabelLayout = new RoutedCommand();

        /// <summary>
        /// Routed command to View Multiple Labels
        /// </summary>
        public static readonly RoutedCommand ViewMultipleLabelLayout = new RoutedCommand();

        /// <summary>
        /// Routed command to View Side 1 Only
        /// </summary>
        public static readonly RoutedCommand ViewSide1LabelLayout = new RoutedCommand();

        /// <summary>
        /// Routed command to View Side 2 Only
        /// </summary>
        public static readonly RoutedCommand ViewSide2LabelLayout = new RoutedCommand();

        /// <summary>
        /// Routed command to View Side 1 and 2 Always
        /// </summary>
        public static readonly RoutedCommand ViewSide1And2LabelLayout = new RoutedCommand();


        /// <summary>
        /// Routed command to View All Design Elements From All Copies
        /// </summary>
        public static readonly RoutedCommand ToggleLabelCopiesVisibilityCommand = new RoutedCommand();

        /// <summary>
        /// Routed command to Rotate Object Clockwise
        /// </summary>
        public static readonly RoutedCommand RotateObjectClockwise = new RoutedCommand();

        /// <summary>
        /// Routed command to Rotate Object Counter Clockwise
        /// </summary>
        public static readonly RoutedCommand RotateObjectCounterClockwise = new RoutedCommand();


        /// <summary>
        /// Routed command to align bottom part of the shapes
        /// </summary>
        public static readonly RoutedCommand AlignBottomCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to align middle part of the shapes
        /// </summary>
        public static readonly RoutedCommand AlignMiddleCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to align top part of the shapes
        /// </summary>
        public static readonly RoutedCommand AlignTopCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to align left part of the shapes
        /// </summary>
        public static readonly RoutedCommand AlignLeftCommand = new RoutedCommand();

        
        /// <summary>
        /// Routed command to align center part of the shapes
        /// </summary>
        public static readonly RoutedCommand AlignCenterCommand = new RoutedCommand();

        
        /// <summary>
        /// Routed command to align right part of the shapes
        /// </summary>
        public static readonly RoutedCommand AlignRightCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to set individual horizontal justification level of text shapes to left
        /// </summary>
        public static readonly RoutedCommand HorizontalJustificationLeft = new RoutedCommand();


        /// <summary>
        /// Routed command to set individual horizontal justification level of text shapes to center
        /// </summary>
        public static readonly RoutedCommand HorizontalJustificationCenter = new RoutedCommand();


        /// <summary>
        /// Routed command to set individual horizontal justification level of text shapes to right
        /// </summary>
        public static readonly RoutedCommand HorizontalJustificationRight = new RoutedCommand();


        /// <summary>
        /// Routed command to set individual vertical justification level of text shapes to top
        /// </summary>
        public static readonly RoutedCommand VerticalJustificationTop = new RoutedCommand();


        /// <summary>
        /// Routed command to set individual vertical justification level of text shapes to middle
        /// </summary>
        public static readonly RoutedCommand VerticalJustificationMiddle = new RoutedCommand();


        /// <summary>
        /// Routed command to set individual vertical justification level of text shapes to bottom
        /// </summary>
        public static readonly RoutedCommand VerticalJustificationBottom = new RoutedCommand();


        /// <summary>
        /// Routed command to move to the next element
        /// </summary>
        public static readonly RoutedCommand MoveToNextElementCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to move to the previous element
        /// </summary>
        public static readonly RoutedCommand MoveToPreviousElementCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to move to the element at the right
        /// </summary>
        public static readonly RoutedCommand MoveToElementAtRightCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to move to the element at the left
        /// </summary>
        public static readonly RoutedCommand MoveToElementAtLeftElementCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to move to the element above
        /// </summary>
        public static readonly RoutedCommand MoveToElementAboveCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to move to the element below
        /// </summary>
        public static readonly RoutedCommand MoveToElementBelowCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to move to the previous line
        /// </summary>
        public static readonly RoutedCommand MoveToPreviousLineCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to move to the next line
        /// </summary>
        public static readonly RoutedCommand MoveToNextLineCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to move to the first label
        /// </summary>
        public static readonly RoutedCommand MoveToFirstLabelCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to move to the previous label
        /// </summary>
        public static readonly RoutedCommand MoveToPreviousLabelCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to move to the next label
        /// </summary>
        public static readonly RoutedCommand MoveToNextLabelCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to move to the last label
        /// </summary>
        public static readonly RoutedCommand MoveToLastLabelCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to nudge the shape up
        /// </summary>
        public static readonly RoutedCommand NudgeShapeUpCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to nudge the shape down
        /// </summary>
        public static readonly RoutedCommand NudgeShapeDownCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to nudge the shape left
        /// </summary>
        public static readonly RoutedCommand NudgeShapeLeftCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to nudge the shape right
        /// </summary>
        public static readonly RoutedCommand NudgeShapeRightCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to increase the shape width
        /// </summary>
        public static readonly RoutedCommand IncreaseShapeWidthCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to increase the shape height
        /// </summary>
        public static readonly RoutedCommand IncreaseShapeHeightCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to decrease the shape width
        /// </summary>
        public static readonly RoutedCommand DecreaseShapeWidthCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to decrease the shape height
        /// </summary>
        public static readonly RoutedCommand DecreaseShapeHeightCommand = new RoutedCommand();


        /// <summary>
        /// Send shape to back command.
        /// </summary>
        public static readonly RoutedCommand SendToBackCommand = new RoutedCommand();


        /// <summary>
        /// Bring shape to front command.
        /// </summary>
        public static readonly RoutedCommand BringToFrontCommand = new RoutedCommand();


        /// <summary>
        /// Center selected shapes vertically.
        /// </summary>
        public static readonly RoutedCommand CenterVerticallyCommand = new RoutedCommand();


        /// <summary>
        /// Center selected shapes horizontally.
        /// </summary>
        public static readonly RoutedCommand CenterHorizontallyCommand = new RoutedCommand();


        /// <summary>
        /// Select all side 1 shapes on the selected labels
        /// </summary>
        public static readonly RoutedCommand SelectAllSide1ShapesOnSelectedLabelsCommand = new RoutedCommand();


        /// <summary>
        /// Select all side 2 shapes on the selected labels
        /// </summary>
        public static readonly RoutedCommand SelectAllSide2ShapesOnSelectedLabelsCommand = new RoutedCommand();


        /// <summary>
        /// Select all shapes on the selected labels
        /// </summary>
        public static readonly RoutedCommand SelectAllShapesOnSelectedLabelsCommand = new RoutedCommand();


        /// <summary>
        /// Select all labels (Side 1 and Side 2)
        /// </summary>
        public static readonly RoutedCommand SelectAllLabelsCommand = new RoutedCommand();


        /// <summary>
        /// Routed command to undo the last editor action
        /// </summary>
        public static readonly RoutedCommand EditorUndo = new RoutedCommand();


        /// <summary>
        /// Routed command to redo the last undone editor action
        /// </summary>
        public static readonly RoutedCommand EditorRedo = new RoutedCommand();
    }
}
