/*
 * Samples the screen pixel under a click on the label and applies that color to the current
 * selection, then restores the pointer tool. Shared static state holds the cached cursor and the
 * last sampled color. Protected helpers map a label point to physical screen pixels under zoom,
 * DPI and view rotation, and read one pixel there. EyedropperFrameTool reuses them through its
 * base call and its own handler.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;

using PrintEngine.Common;
using PrintEngine.LabelProperties;
using PrintEngine.UDF;
using System.IO;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Eyedropper Tool for selecting color within Label Editor
    /// </summary>
    public class EyedropperTool : ToolBase
    {
        #region Private/Protected Fields

        /// <summary>
        /// Built lazily by GetEyedropperCursor and shared by this tool and its subclass.
        /// </summary>
        static protected Cursor _eyedropperCursor = null;

        static public readonly Guid ToolGuid = new Guid( "E2E9fC0E-EEAE-4ECB-AFD9-D59307960DD5" );

        /// <summary>
        /// Last sampled color, written by both eyedropper tools on each pick inside the label.
        /// </summary>
        public static System.Drawing.Color EyedropperColor = new System.Drawing.Color();
        #endregion

        #region Cosntructor Methods
        //Determine if logged in this execution, helps to catch duplicate calls
        public static bool AnalyticsLogged { get; set; } = false;
        static EyedropperTool()
        {
            EyedropperTool.CurrentDrawColor = Colors.Black;
        }
        #endregion

        #region Public Properties

        public bool ExecutedFromToolbar { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns cursor representing current tool
        /// </summary>
        /// <returns>Cursor</returns>
        public override System.Windows.Input.Cursor GetToolCursor()
        {
            return GetEyedropperCursor();
        }

        /// <summary>
        /// Handles OnMouseUp event from EditorSurface
        /// </summary>
        /// <param name="e">MouseButtonEventArgs</param>
        public override void OnMouseUp( System.Windows.Input.MouseButtonEventArgs e )
        {
            base.OnMouseUp( e );

            // Without a label and surface the method returns before restoring the pointer tool.
            if ( CurrentLabel == null || CurrentEditorSurface == null ) return;

            Point position = e.GetPosition(CurrentLabel);
            // The frame tool recolors the frame itself, so the selection is left alone for it.
            if ( CurrentLabel.Contains( position ) && !( this is EyedropperFrameTool ) )
            {
                DpiScale dpi = VisualTreeHelper.GetDpi( CurrentLabel );
                Point topLeftClickPoint = CurrentLabel.PointToScreen(new Point(0, 0));
                // ZoomFactor is a percentage, so 200 at DPI scale 1.0 gives 2 screen pixels per
                // label unit.
                double zoom = CurrentEditorSurface.ZoomFactor / 100;
                double scaleX = zoom * dpi.DpiScaleX;
                double scaleY = zoom * dpi.DpiScaleY;
                GetScaledAndOffsetPoint( scaleX, scaleY, position, topLeftClickPoint, out double scaledAndOffsetX, out double scaledAndOffsetY );

                EyedropperColor = GetColorAt((int)scaledAndOffsetX, (int)scaledAndOffsetY);

                //Convert the drawing color and get all selected entities
                var color = Color.FromArgb(EyedropperColor.A, EyedropperColor.R, EyedropperColor.G, EyedropperColor.B);
                SelectionProperties selectionProps = CurrentEditorSurface.SelectionProperties;

                // ColorPickerSourceList is removed from each selected entity before the new colors
                // are assigned.
                IEnumerable<EntityBase> selectedEntities = selectionProps.GetAllSelectedEntities();
                foreach ( EntityBase baseEntity in selectedEntities )
                {
                    if ( baseEntity is EntityWithDynamicProperties withDynamicProperties )
                        withDynamicProperties.RemoveStringProperty( "ColorPickerSourceList" );
                }

                //Assign color
                selectionProps.FontProperties.Color = color;
                selectionProps.LabelEntityProperties.BackColor = color;
                selectionProps.LabelEntityProperties.ForeColor = color;
                selectionProps.ApplyChanges(false, false);

                //Reset the analytics flag, helps with duplicate clicks
                AnalyticsLogged = false;
            }

            // Reached whether or not the click was inside the label, so a click outside cancels
            // the pick and returns to the pointer tool.
            Label.CurrentTool = ToolFactory.GetTool( PointerTool.ToolGuid );
            CurrentEditorSurfaceView.Cursor = Label.CurrentTool.GetToolCursor( e );
            EditorSurfaceView.DisableShapeAndHandleHitTesting = false;
        }

        /// <summary>
        /// Loads eyedropper cursor
        /// </summary>
        /// <returns>Cursor</returns>
        protected static Cursor GetEyedropperCursor()
        {
            // The cursor is read from resource bytes on first use only; later calls return the
            // cached instance.
            if ( _eyedropperCursor == null )
            {
                using (MemoryStream cursorStream = new MemoryStream(Properties.Resources.EyedropperCursor))
                {
                    _eyedropperCursor = new System.Windows.Input.Cursor(cursorStream);
                }
            }

            return _eyedropperCursor;
        }


        /// <summary>
        /// Copies the 1×1 screen rectangle at physical pixel (x, y) into a bitmap and returns that
        /// pixel, i.e. whatever is drawn there.
        /// </summary>
        protected System.Drawing.Color GetColorAt(int x, int y)
        {
            System.Drawing.Bitmap colorBitmap = new System.Drawing.Bitmap(1, 1);
            System.Drawing.Rectangle bounds = new System.Drawing.Rectangle(x, y, 1, 1);
            using (System.Drawing.Graphics gScreen = System.Drawing.Graphics.FromImage(colorBitmap))
                gScreen.CopyFromScreen(bounds.Location, System.Drawing.Point.Empty, bounds.Size);
            return colorBitmap.GetPixel(0, 0);
        }


        /// <summary>
        /// Maps a label-local point to screen pixels. labelOffsetPoint is the screen position of
        /// the label's local origin, and the view rotation decides which label axis runs along each
        /// screen axis.
        /// </summary>
        protected void GetScaledAndOffsetPoint(double totalScaleFactorX, double totalScaleFactorY, Point labelClickPoint, Point labelOffsetPoint, out double scaledAndOffsetX, out double scaledAndOffsetY)
        {
            scaledAndOffsetX = 0;
            scaledAndOffsetY = 0;

            switch (CurrentEditorSurface.LabelViewRotation)
            {
                // For 90 the ActualHeight terms cancel, leaving X = offsetX − sx·y and Y = offsetY
                // + sy·x. With scale 2, click (10,5) and offset (400,100), that gives (390,120).
                case 90:
                    scaledAndOffsetX = totalScaleFactorX * (CurrentLabel.ActualHeight - labelClickPoint.Y) + (labelOffsetPoint.X - totalScaleFactorX * CurrentLabel.ActualHeight);
                    scaledAndOffsetY = totalScaleFactorY * labelClickPoint.X + labelOffsetPoint.Y;
                    break;
                // Here both sizes cancel: X = offsetX − sx·x and Y = offsetY − sy·y, so the same
                // example gives (380,90).
                case 180:
                    scaledAndOffsetX = totalScaleFactorX * (CurrentLabel.ActualWidth - labelClickPoint.X) + (labelOffsetPoint.X - totalScaleFactorX * CurrentLabel.ActualWidth);
                    scaledAndOffsetY = totalScaleFactorY * (CurrentLabel.ActualHeight - labelClickPoint.Y) + (labelOffsetPoint.Y - totalScaleFactorY * CurrentLabel.ActualHeight);
                    break;
                // Width cancels: X = offsetX + sx·y and Y = offsetY − sy·x, giving (410,80) for
                // the example.
                case 270:
                    scaledAndOffsetX = totalScaleFactorX * labelClickPoint.Y + labelOffsetPoint.X;
                    scaledAndOffsetY = totalScaleFactorY * (CurrentLabel.ActualWidth - labelClickPoint.X) + (labelOffsetPoint.Y - totalScaleFactorY * CurrentLabel.ActualWidth);
                    break;
                // Rotation 0 and any value other than 90, 180 or 270 use the unrotated mapping,
                // giving (420,110) for the example.
                default:
                    scaledAndOffsetX = totalScaleFactorX * labelClickPoint.X + labelOffsetPoint.X;
                    scaledAndOffsetY = totalScaleFactorY * labelClickPoint.Y + labelOffsetPoint.Y;
                    break;
            }

        }

        #endregion
    }
}
