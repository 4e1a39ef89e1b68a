/*
 * Recolors a design's template frame with a screen color picked under a click on the label. After
 * the base eyedropper handler runs, the click is mapped to screen pixels with inherited helpers
 * and that pixel is read. The color then goes to the frame in the template region paired with the
 * active region, and to the label entities linked to that frame. The UDF is then updated, the
 * surface raises a frame color event, and the pointer tool returns.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;

using PrintEngine.LabelProperties;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Eyedropper Frame Tool for selecting color within Label Editor
    /// </summary>
    public class EyedropperFrameTool : EyedropperTool
    {
        #region Private/Protected Fields

        /// <summary>
        /// Its own identifier, hiding EyedropperTool.ToolGuid; the pointer tool is fetched from
        /// ToolFactory by such a value.
        /// </summary>
        static public readonly Guid ToolGuid = new Guid( "3044BC36-344A-4580-B9A2-BD818D08B0CC" );
        #endregion

        #region Cosntructor Methods
        //Determine if logged in this execution, helps to catch duplicate calls
        public static bool AnalyticsLogged { get; set; } = false;
        static EyedropperFrameTool()
        {
            EyedropperFrameTool.CurrentDrawColor = Colors.Black;
        }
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
            // For this type the base handler leaves the selection alone. When a label and surface
            // exist, it has already switched back to the pointer tool.
            base.OnMouseUp( e );

            if ( CurrentLabel == null || CurrentEditorSurface?.ActiveRegion?.OwnerDesign == null ) return;

            Point position = e.GetPosition(CurrentLabel);
            if ( CurrentLabel.Contains( position ) )
            {
                DpiScale dpi = VisualTreeHelper.GetDpi( CurrentLabel );
                Point topLeftClickPoint = CurrentLabel.PointToScreen(new Point(0, 0));
                // ZoomFactor is a percentage; e.g. 150 with DPI scale 1.25 gives 1.875 screen
                // pixels per label unit on each axis.
                double zoom = CurrentEditorSurface.ZoomFactor / 100;
                double scaleX = zoom * dpi.DpiScaleX;
                double scaleY = zoom * dpi.DpiScaleY;
                GetScaledAndOffsetPoint( scaleX, scaleY, position, topLeftClickPoint, out double scaledAndOffsetX, out double scaledAndOffsetY );

                EyedropperTool.EyedropperColor = GetColorAt((int)scaledAndOffsetX, (int)scaledAndOffsetY);

                var color = Color.FromArgb(EyedropperTool.EyedropperColor.A, EyedropperTool.EyedropperColor.R, EyedropperTool.EyedropperColor.G, EyedropperTool.EyedropperColor.B);

                Region region = CurrentEditorSurface.ActiveRegion;
                Design design = region.OwnerDesign;
                // Regions and TemplateRegions are paired by position, so the active region's index
                // picks its template.
                int regionIndex = design.Regions.IndexOf( region );

                EntityBase templateFrameEntity = null;
                // There can be fewer template regions than regions, e.g. when no background image
                // created one; then no frame is recolored.
                if ( design.TemplateRegions.Count > regionIndex )
                {
                    Region templateRegion = design.TemplateRegions[regionIndex];
                    // The frame is the first template entity named after either rectangle frame
                    // type; with none, nothing is recolored.
                    templateFrameEntity = templateRegion.LabelEntities.GetAllEntities().FirstOrDefault(ent => ent.Name == FrameTypes.RectangleFrame.ToString() || ent.Name == FrameTypes.RoundedRectangleFrame.ToString());

                    if ( templateFrameEntity != null )
                    {
                        templateFrameEntity.BorderColor = color;
                        templateFrameEntity.BackColor = color;
                        templateFrameEntity.ForeColor = color;

                        if ( templateFrameEntity is EntityWithDynamicProperties withDynamicProperties )
                            withDynamicProperties.RemoveStringProperty( "ColorPickerSourceList" );

                        // Label entities created from the template frame carry its ID as
                        // TemplateObjectId and receive the same colors.
                        foreach ( EntityBase baseEntity in region.LabelEntities.GetAllEntities().Where( ent => ent.TemplateObjectId == templateFrameEntity.ID ) )
                        {
                            baseEntity.BorderColor = color;
                            baseEntity.BackColor = color;
                            baseEntity.ForeColor = color;

                            if ( baseEntity is EntityWithDynamicProperties baseEntityWithProperties )
                                baseEntityWithProperties.RemoveStringProperty( "ColorPickerSourceList" );
                        }

                        CurrentEditorSurface.UpdateLabelsToUdf();

                        //Trigger Frame color changed, to update UI on right
                        if ( CurrentEditorSurface is EditorSurface editorSurface )
                            editorSurface.RaiseFrameEntityColorChangedEvent( color );
                    }
                }

                //Reset the analytics flag, helps with duplicate clicks
                AnalyticsLogged = false;
            }

            // Every path that gets this far ends by restoring the pointer tool, its cursor and hit
            // testing of shapes and handles.
            Label.CurrentTool = ToolFactory.GetTool( PointerTool.ToolGuid );
            CurrentEditorSurfaceView.Cursor = Label.CurrentTool.GetToolCursor( e );
            EditorSurfaceView.DisableShapeAndHandleHitTesting = false;
        }
        #endregion
    }
}
