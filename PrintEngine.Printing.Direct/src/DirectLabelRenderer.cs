using System;
using System.Linq;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using PrintEngine.UDF;
using PrintEngine.LabelEditor;
using PrintEngine.Renderers;
using PrintEngine.Common;
using PrintEngine.LabelPartsDB;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Region = PrintEngine.UDF.Region;

namespace PrintEngine.Printing.Direct
{
	/***********************************************************************************************
	 * 
	 * Method Name      :  LabelRenderer
	 * 
	 * Description      :  This class is responsible for rendering label related entities.Each direct printing 
	 *                     driver will creates its own instance of LabelRenderer.
	 *  
	 *  
	***********************************************************************************************/
	public class DirectLabelRenderer
	{
        int LabelNumber
        {
            get;
            set;
        }
        DirectRenderData RenderData
        {
            get;
            set;
        }
        int nPrintPageType{ get; set; }

        #region Label Rendering
        /*******************************************************************************************************
         *
         * Method Name      :   Render
         *
         * Description      :   This method initializes prinetr related information based on renderdata and
         *                      renders label content on printer canvas (Label Contents includes all entities that
         *                      are associated with the label which is being printed currently )
         *
         * Input            :   DirectRenderData renderData - Contains information about printing design like
         *                                              margins, expandingareas, expandingdata stores etc
         *                      Region region - This object contains entity collection based on printing label.
         *                      int labelNumber - This holds the number of label for which we call render method
         *                      printOptions
         * ***********************************************************************************************/
        public void Render(DirectRenderData renderData, Region region, int labelNumber, int nPrintPageType, PrintOptions printOptions)
        {
            // A label number of -1 means there is no label to draw, so nothing is drawn and the
            // stored label number and render data are left unchanged.
            if (labelNumber == -1)
            {
                return;
            }
            LabelNumber = labelNumber;
            RenderData = renderData;
            this.nPrintPageType = nPrintPageType;
            // render current label
            RenderLabelContent(renderData, region, printOptions.SelectedPrinter.PrinterInfo.DriverName, printOptions.LabelPartInfo);
        }

        private static object
            lockObject = new Object();
        /***********************************************************************************************
            *
            * Method Name		:	RenderLabelContent
            *
            * Description		:	This method invokes registered objectrenderers for each label entities in region based 
            *                       on entitytype,and considers pass as renderworker to render.
            *                       
            *                       For NQ600 driver, shapes 
            *                       that can't be cut, such as rich text shape and shape with bar code, are rendered 
            *                       in a special way. Firstly change draw mode to fully color! Secondly turn off 
            *                       the hilight of error bar code for the draw. Last change draw mode to off color!   
            *                       
            *  Input			:	path - .
            *                       renderData - contains render information.
            *************************************************************************************************/
        private void RenderLabelContent(DirectRenderData renderData, Region region, string driverName, LabelPartInfo partInfo)
        {
            // render label entities
            if (region.LabelContents.Count > 0)
            {
                // Labels are looked up by number, not by position, so a number with no matching
                // content draws nothing.
                LabelContent labelContent = region.LabelContents.Find(LabelNumber);
                if (labelContent == null)
                {
                    return;
                }

                // nX and nY are in 96-per-inch WPF units. The Location values are in printer units
                // and are divided by the UPI values to convert them.
                double nY, nX;
                if (!renderData.bCutting)
                {
                    // Band N starts (N-1) bands down the page. For example, band 3 with a band
                    // size of 0.5 inch gives an offset of 2 * 0.5 * 96 = 96 units, which are
                    // subtracted so that band-relative drawing lands on the page.
                    double nBandOffsetY = (renderData.nCurrentBand - 1) * renderData.fBandSize * 96;

                    // In landscape the band runs along X, and the label's Y location feeds X while
                    // its X location feeds Y, so the axes are swapped.
                    if (renderData.bLandscape)
                    {
                        nX = -nBandOffsetY;
                        nY = 0;

                        nX += renderData.Location.Y / renderData.xUPI * 96;
                        nY += renderData.Location.X / renderData.yUPI * 96;
                    }
                    else
                    {
                        nX = 0;
                        nY = -nBandOffsetY;

                        nX += renderData.Location.X / renderData.xUPI * 96;
                        nY += renderData.Location.Y / renderData.yUPI * 96;
                    }

                    // This transform stays pushed while the background and every entity are drawn,
                    // and it is popped once after the loop. Any early return added between the
                    // push and the pop would leave it on the stack.
                    renderData.DrawContext.PushTransform(new TranslateTransform(nX, nY));

                    // Render background
                    DrawLabelBackground(renderData, region, driverName, partInfo, new Point(0, 0));

                    foreach (var entity in labelContent.LabelEntities)
                    {
                        if (entity.CanPrint)
                        {
                            var zoneCoentainerEntity = entity as ZoneContainerEntity;
                            if (zoneCoentainerEntity != null)
                            {
                                bool bRotated = false;
                                //special handling for zone cell rotation
                                if (zoneCoentainerEntity.Rotation != 0)
                                {
                                    bRotated = true;

                                    Rect entityBounds = zoneCoentainerEntity.ZoneBounds;
                                    var entityX = entityBounds.X * 96;
                                    var entityY = entityBounds.Y * 96;
                                    var entityWidth = entityBounds.Width * 96;
                                    var entityHeight = entityBounds.Height * 96;
                                    var rotationCenterX = entityX + (entityWidth / 2.0);
                                    var rotationCenterY = entityY + (entityHeight / 2.0);

                                    // At 180 degrees the zone is flipped on both axes about its
                                    // center instead of being given a RotateTransform. Both give
                                    // the same picture.
                                    if (zoneCoentainerEntity.Rotation == 180)
                                        renderData.DrawContext.PushTransform(new ScaleTransform(-1, -1, rotationCenterX, rotationCenterY));
                                    else
                                        renderData.DrawContext.PushTransform(new RotateTransform(zoneCoentainerEntity.Rotation, rotationCenterX, rotationCenterY));

                                }
                                foreach (var childEntity in zoneCoentainerEntity.LabelEntities)
                                {
                                    if (childEntity.CanPrint)
                                    {
                                        DrawNonCutableShape(childEntity, renderData);
                                    }
                                }

                                // The pop uses the RenderData property. It is the same object as
                                // renderData, because Render assigned it before calling this
                                // method.
                                if (bRotated)
                                {
                                    RenderData.DrawContext.Pop();
                                }
                            }
                            else
                            {
                                DrawNonCutableShape(entity, renderData);
                            }
                        }
                    }
                    renderData.DrawContext.Pop();

                }
                else
                {
                    // Calculate cut offset
                    double cutOffset, unSignedCutOffset;

                    // Cut coordinates stay in printer units and are not converted to 96 per inch.
                    // The cumulative cut page length is added on the feed axis, which is X in
                    // landscape and Y in portrait.
                    if (renderData.bLandscape)
                    {
                        cutOffset = renderData.fCumulativeCutPageLen * renderData.xUPI;
                        unSignedCutOffset = 0.0;

                        cutOffset += renderData.Location.Y;
                        unSignedCutOffset += renderData.Location.X;
                    }
                    else
                    {
                        cutOffset = 0.0;
                        unSignedCutOffset = renderData.fCumulativeCutPageLen * renderData.yUPI;

                        cutOffset += renderData.Location.X;
                        unSignedCutOffset += renderData.Location.Y;
                    }

                    // Cut renderers read renderData.Location, so it is set temporarily to the cut
                    // offset and restored after the loop. An exception inside the loop would leave
                    // it changed.
                    PointF savedLocation = renderData.Location;
                    renderData.Location = new PointF((float)cutOffset, (float)unSignedCutOffset);


                    foreach (EntityBase entity in labelContent.LabelEntities)
                    {
                        if (entity.CanCut)
                        {
                            RenderEntity(entity);
                        }
                        else
                        {
                            var groupEntity = entity as GroupEntity;
                            if (groupEntity != null)
                            {
                                if (groupEntity.EntityList.Any(entity1 => entity1.CanCut))
                                {
                                    RenderEntity(entity);
                                }
                            }

                            var zoneContainer = entity as ZoneContainerEntity;
                            if (zoneContainer != null)
                            {
                                if (zoneContainer.LabelEntities.Any(entity1 => entity1.CanCut))
                                {
                                    RenderEntity(entity);
                                }
                            }
                        }

                    }
                    renderData.Location = savedLocation;
                }
            }
        }

        /// <summary>
        /// This draws one entity as printable ink. The text, grid, error-border and cut-outline
        /// switches it uses are static on ShapeBase, so they are shared by every renderer.
        /// </summary>
        private void DrawNonCutableShape(EntityBase labelEntity, DirectRenderData renderData)
        {
            bool bDraw;
            //If the grid is the only entity that cannot be cut then Revert the
            //changes done earlier as this will also impact the cut mask generation
            var tempShape = (ShapeBase)ShapeFactory.GetShape(labelEntity.ShapeTypeId, labelEntity, LabelNumber);

            //check global setting of printer for start indent black text
            bDraw = true;
            // In the Partial_Black_Nongeometry_Only mode, only rich text shapes are drawn.
            if (renderData.fullColorBlackTextDwgMode == FullColorBlackTextDwgMode.Partial_Black_Nongeometry_Only && !(tempShape is RichTextShape))
            {
                bDraw = false;
            }

            if (bDraw)
            {
                //check if there are any text while generating dwg with black ink for Full color special mode
                var richTextShape = tempShape as RichTextShape;
                if (richTextShape != null)
                {
                    richTextShape.DrawEmptyText = false;
                }

                //last minute fix -->to avoid parallel rendering with multiple background threads while cut and print-->
                lock (lockObject)
                {
                    //grid line is no need to be printed for full color special mode
                    ShapeBase.fullColorBlackTextDwgMode = renderData.fullColorBlackTextDwgMode; //only for printing drawing mode is selected
                    ShapeBase.bDrawTextAsGeometry = true; //all the text on labels should be converted as geometry in area of interest for full color printing

                    ShapeBase.bDrawGridEntityCellContent = true; //Grid content was not appearing while Printing text on cut label
                    ShapeBase.bDrawGroupEntityCutElements = false;

                    ShapeBase.bIgnorePickListPlaceholderBorder = true;

                    // The error-border setting is restored to its earlier value, but the other
                    // switches are reset to fixed defaults rather than to what they were before.
                    // If Draw throws, none of them is reset.
                    var currentErrorBorderSettings = ShapeBase.ErrorBorderOn;
                    ShapeBase.ErrorBorderOn = false;//highlighting wrong bar code should only be done for dwg, not for print

                    ShapeBase.HideShapeCutOutline = true;

                    tempShape.Draw(RenderData.DrawContext);

                    ShapeBase.HideShapeCutOutline = false;

                    ShapeBase.ErrorBorderOn = currentErrorBorderSettings;
                    ShapeBase.fullColorBlackTextDwgMode = FullColorBlackTextDwgMode.No_Black_Nongeometry;
                    ShapeBase.bDrawTextAsGeometry = false;

                    ShapeBase.bDrawGridEntityCellContent = false;
                    ShapeBase.bDrawGroupEntityCutElements = true;
                    ShapeBase.bIgnorePickListPlaceholderBorder = false;
                }
            }
        }

        /// <summary>
        /// The factory picks the cut renderer that matches the entity type. The renderer reads
        /// Location and the other values from the RenderData that Render stored.
        /// </summary>
        void RenderEntity(EntityBase labelEntity)
        {
            //Get the renderer for label entity and call render method
            IDirectLabelObjectRenderer labelEntityRenderer = DirectRenderersFactory.GetRenderer(labelEntity);
            labelEntityRenderer.Render(labelEntity, RenderData);
        }
        #endregion

        #region Label Background Related
        /***********************************************************************************************
             *
             * Function			:	DrawLabelBackground
             *
             * Description		:	This function is responsible for drawing label backgroundcolor.
             *
             *  Input			:	renderdata - .
             *                       context - .
             *                       nX - .
             *                       nY - .
             *************************************************************************************************/
        private void DrawLabelBackground(DirectRenderData renderData, Region region, string driverName, LabelPartInfo partInfo, System.Windows.Point startingPoint)
        {
            // A background is drawn only for enhanced color inkjet drivers; for every other driver
            // this method does nothing.
            if (Common.IsEnhancedColorFeatureInkjetPrinter(driverName))
            {
                var labelSize = new System.Windows.Rect(startingPoint, GetLabelSize(region));
                // The print adjustments, in inches, widen or shrink the background. The result is
                // clamped at 0 so that a large negative adjustment cannot produce a negative size.
                var outputWidth = labelSize.Width + renderData.Options.PrintAdjustmentHorizontal * 96;
                var outputHeight = labelSize.Height + renderData.Options.PrintAdjustmentVertical * 96;

                {
                    labelSize.Width = Math.Max(outputWidth, 0.0);
                    labelSize.Height = Math.Max(outputHeight, 0.0);

                    LabelBackgroundRenderer.CalculateAndDrawBackgroundAreaForEnhancedInkjetPrinter(
                        region,
                        renderData.DrawContext,
                        new SolidColorBrush(Colors.White),
                        labelSize,
                        partInfo,
                        renderData.Options.PrintAdjustmentVertical,
                        renderData.Options.PrintAdjustmentHorizontal);
                }
            }
        }

        private Size GetLabelSize(Region region)
        {
            double width = region.PageProperties.SubLabelWidth;
            double height = region.PageProperties.SubLabelHeight;

            // Only the first label content's length override is used here. The override value is
            // divided by 10000 to convert it to inches.
            if (region.LabelContents[0] != null)
            {
                if (region.LabelContents[0].OverrideLabelLength != null)
                {
                    height = (double)(region.LabelContents[0].OverrideLabelLength / 10000.00);
                }
            }

            // In the EastWest orientation the width and height are swapped before they are scaled
            // to 96 units per inch.
            if (region.PageProperties.PageOrientation == PageOrientation.EastWest)
            {
                var temp = height;
                height = width;
                width = temp;
            }

            return new Size(width * 96, height * 96);
        }
        #endregion
    }
}
