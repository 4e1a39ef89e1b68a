using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common;
using PrintEngine.UDF;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.Renderers;
using Point=System.Drawing.Point;
using Color = System.Windows.Media.Color;
using Pen = System.Windows.Media.Pen;
using Region = PrintEngine.UDF.Region;


namespace PrintEngine.Printing.Direct
{
	/***********************************************************************************************
	 *
	 * Class Name       :   DirectPageContent
	 *
	 * Description      :   This class holds the details of labelcontent ,all associated properties and
	 *                      methods that requried  for printing that label.Thie object is created for
	 *                      every label in  region.LabelContents collection by DirectPaginator object.
	 * 
     ***********************************************************************************************/
	public class DirectPageContent
	{
		#region Label Content Setup

        /// <summary>
        /// The region passed in is shared with the paginator and is not copied.
        /// </summary>
        private Region m_region;		// Holds reference to given region 
        private PrintOptions m_options; // Holds refernce to given options object


        /// <summary>
        /// The label numbers on this page, in the order they are placed. A list position maps to a
        /// grid cell through GetLabelPosition.
        /// </summary>
        private List<int> m_labelSet = new List<int>();
        DirectPaginator m_paginator;
		double m_fPageWidth, m_fPageHeight;
        internal RFIDLabelDataDTO m_rfidData;
        int m_nPrintPageType;

        public DirectPageContent(PrintOptions options, Region printRegion, DirectPaginator paginator)
		{
			m_region = printRegion;
            m_options = options;
            //Reference to the paginator object
			m_paginator = paginator;
		}

        /***********************************************************************************************
		*  Method Name      :   LabelSet
		*  Description      :   The property is used to return the label List for the pages of labels in the
		*                       region. This contains the number of the labels in the Label Content to wich this 
		*                       Page Content belongs.
		*************************************************************************************************/
        public List<int> LabelSet
        {
            get
            {
                return this.m_labelSet;
            }
            set
            {
                this.m_labelSet = value;
            }
        }

        public int PrintPageType
        {
            get
            {
                return this.m_nPrintPageType;
            }
            set
            {
                this.m_nPrintPageType = value;
            }
        }

        /***********************************************************************************************
        *  Method Name      :   SetPageSize
        *  Description      :   This method sets the Page width and Height values for the given page.
        *************************************************************************************************/
        public void SetPageSize(double fPageWidth, double fPageHeight)
		{
            this.m_fPageWidth = fPageWidth;
            this.m_fPageHeight = fPageHeight;

            // if there is only 1 label in content then use the override length if available
            // else use the default label length

            if (this.m_labelSet.Count == 1)
            {
                var lblContent = m_region.LabelContents.Find(m_labelSet[0]);
                if (lblContent != null)
                {
                    if (lblContent.OverrideLabelLength != null)
                    {
                        m_fPageHeight = (double)(lblContent.OverrideLabelLength / 10000.00);
                    }
                }
            }
		}

        /**************************
        * METHOD  :  SetPageRfidValues
        * DESC    :  method to set rfid values for the page.
        ****************************/
        public void SetPageRfidValues(RFIDLabelDataDTO rfidData)
		{
			this.m_rfidData = rfidData;
		}

        /***********************************************************************************************
        *  Method Name      :   GetPageSize
        *  Description      :   This method retrives the Page width and Height values for the given page.
        *************************************************************************************************/
        public void GetPageSize(out double fPageWidth, out double fPageHeight)
		{
			fPageWidth = this.m_fPageWidth;
			fPageHeight = this.m_fPageHeight;
		}

        /***********************************************************************************************
        *  Method Name      :   GetPageRfidValues
        *  Description      :   This method retrives the RFID values for the given page.
        *************************************************************************************************/
        public RFIDLabelDataDTO GetPageRfidValues()
		{
			return this.m_rfidData;
		}

        /***********************************************************************************************
        * 
        * Method Name       :   ContainsCutEntities 
        * 
        * Description       :   This method is to check if this page has cut entities 
        *                        
        * Input             :   none
        * 
        * Output            :   Returns true if cut entities are present, else false is returned. 
        *                        
        * ********************************************************************************************/
        public bool ContainsCutEntities()
        {
            bool blnFound = false;
            int index = 0;
            // The loop stops at the first label that has cut entities. Label numbers with no
            // content are skipped.
            while (index < this.m_labelSet.Count && !blnFound)
            {
                int nLabelNumber = this.m_labelSet[index++];
                if (m_region.LabelContents.Count > 0)
                {
                    LabelContent labelContent = m_region.LabelContents.Find(nLabelNumber);
                    if (labelContent != null)
                    {
                        blnFound = labelContent.LabelEntities.ContainsCutEntities();
                    }
                }
            }
            return blnFound;
        }

        /***********************************************************************************************
        * 
        * Method Name       :   ContainsPrintEntities 
        * 
        * Description       :   This method is to check if this page has print entities or white color background label
        *                        
        * Input             :   none
        * 
        * Output            :   Returns true if printable entities are present or has white color background label, else false is returned. 
        *                        
        * ********************************************************************************************/
        public bool ContainsPrintEntities()
        {
            // For this printer model, a region background that is not white, or any zone whose
            // background is not fully transparent, counts as printable content even when there are
            // no entities.
            if (Common.IsSyranexJ7300Printer(m_options.SelectedPrinter.PrinterInfo.DriverName))
            {
                if (m_region.BackColor != Colors.White || m_options.LabelPartInfo.Zones.Any(zone => zone.BackColor != Color.FromArgb(0, 0, 0, 0)))
                {
                    return true;
                }
            }

            bool blnFound = false;
            int index = 0;
            while (index < this.m_labelSet.Count && !blnFound)
            {
                int nLabelNumber = this.m_labelSet[index++];
                if (m_region.LabelContents.Count > 0)
                {
                    LabelContent labelContent = m_region.LabelContents.Find(nLabelNumber);
                    if (labelContent != null)
                    {
                        blnFound = labelContent.LabelEntities.ContainsPrintEntities();
                    }
                }
            }
            return blnFound;
        }

        /***********************************************************************************************
        * 
        * Method Name       :   GetLabelContents 
        * 
        * Description       :   This method update parameters to be used for rendering
        *                        
        * Input             :   none
        * 
        * Output            :   list of label contents
        *                        
        * ********************************************************************************************/
        public void GetLabelContents(ref List<LabelContent> labelContentList,
                                        ref List<PointF> labelLocationList,
                                        System.Drawing.PointF baseLocation, 
                                        ref double labelWidth, 
                                        ref double labelHeight)
        {
            double fX = 0.0;
            double fY = 0.0;
            
            
            int nLabelIndex = 0;
            // When there is no content for a label number, a null entry is added to the list, so
            // the content list and the location list stay the same length and in step.
            foreach (int nLabelNumber in this.m_labelSet)
            {
                // Following code segment gets the region location to render each label in the 
                // content based on its index value in the content's List. All label positioning 
                // logic should be moved into 'Region' object for reuse when we support more than 
                // one label per line print in future.
                PointF labelPosition = this.GetLabelPosition(nLabelIndex);
                fX = labelPosition.X + baseLocation.X;
                fY = labelPosition.Y + baseLocation.Y;
                LabelContent labelContent = null;
                if (m_region.LabelContents.Count > 0)
                {
                    labelContent = m_region.LabelContents.Find(nLabelNumber);
                }

                labelContentList.Add(labelContent);
                labelLocationList.Add(new PointF((float)fX, (float)fY));

                nLabelIndex++;
            }

            //supply saver cutonly
            labelWidth = m_fPageWidth;
            labelHeight = m_fPageHeight;
            // With several labels per page the returned width is one sub-label wide, but the
            // height stays the full page height.
            if (m_region.PageProperties.LabelsPerPage > 1)
            {
                labelWidth = m_region.PageProperties.SubLabelWidth;
            }
        }

        /***********************************************************************************************
         *
         * Method Name		:	Render
         *
         * Description		:	This method invoke the object render for render all LabelConents.
         *
         *  Input			:	renderData - contains rendering setup input like entlocationprovider, difference between start and end of page.
         *                                   see directrenderdata.
         *                       region - .
         *                       pageLocation - physical location (at contentprovider)of page to print.
         *                       labelOriginOffset - physical location (at contentprovider) of left top corner of label.
         *************************************************************************************************/
        public void Render(DirectRenderData renderData, bool bDrawBackground, PointF pageLocation, PointF labelOriginOffset, bool isPrintingSecondSide = false)
        {
            DirectLabelRenderer labelRenderer = new DirectLabelRenderer();
            if (bDrawBackground)
            {
                this.DrawPageBackground(renderData);
            }
            int nLabelIndex = 0;
            foreach (int nLabelNumber in this.m_labelSet)
            {
                // Following code segment gets the region location to render each label in the 
                // content based on its index value in the content's List. All label positioning 
                // logic should be moved into 'Region' object for reuse when we support more than 
                // one label per line print in future.
                renderData.Location = this.GetLabelPosition(nLabelIndex);
                // The label position in inches is converted to printer units and added to the page
                // location and the origin offset. The user adjustment and the printer part
                // adjustment are added in the same way, and the hard margin is subtracted.
                renderData.Location =
                    new PointF(pageLocation.X + labelOriginOffset.X +
                                (float)(renderData.Location.X * renderData.xUPI) +
                                (float)((renderData.Options.PrintAdjustmentHorizontal +
                                renderData.Options.DefaultPrinterPartAdjustmentHorizontal) * renderData.xUPI) -
                                renderData.HardMarginX,
                                pageLocation.Y + labelOriginOffset.Y +
                                (float)(renderData.Location.Y * renderData.yUPI) +
                                (float)((renderData.Options.PrintAdjustmentVertical +
                                renderData.Options.DefaultPrinterPartAdjustmentVertical) * renderData.yUPI) -
                                renderData.HardMarginY
                                );
                // When printing the second side, the side-two region is used if there is one.
                // Otherwise the first-side region is used.
                Region region = isPrintingSecondSide && m_region.Side2RegionReference != null ? m_region.Side2RegionReference : m_region;
                labelRenderer.Render(renderData, region, nLabelNumber, this.PrintPageType, m_options);
                nLabelIndex++;
            }
        }
        #endregion

        #region Label Rendering related functions
        // cut and print multiple label begin
        /***********************************************************************************************
        *
        * Method Name		:	GetLabelPosition.
        *
        * Description		:	This function returns the label content position from the given index.
        *
        * Input			:	index - index of label.
        *************************************************************************************************/
        private PointF GetLabelPosition(int index)
        {
            int nHorizontalQty = m_region.PageProperties.HorizontalQty;
            int nVerticalQty = m_region.PageProperties.VerticalQty;
            float fSubLabelWidth = (float)m_region.PageProperties.SubLabelWidth;
            float fSubLabelHeight = (float)m_region.PageProperties.SubLabelHeight;
            float fHorizonalGap = (float)m_region.PageProperties.HorizontalGap;
            float fVerticalGap = (float)m_region.PageProperties.VerticalGap;
            float fLeftMargin = (float)m_region.PageProperties.LeftMargin;
            float fTopMargin = (float)m_region.PageProperties.TopMargin;
            // Labels fill row by row. For example, with 3 labels across, index 4 is in row 1,
            // column 1, so it lands at one width plus one gap to the right of the left margin and
            // one height plus one gap below the top margin. HorizontalQty must not be 0.
            int nLinesCount = index / nHorizontalQty;
            int nLabelInLineIndex = index % nHorizontalQty;
            float nX = fLeftMargin; // initialized with left margin
            nX += (fSubLabelWidth + fHorizonalGap) * nLabelInLineIndex;
            float nY = fTopMargin; // initialized with top margin
            nY += (fSubLabelHeight + fVerticalGap) * nLinesCount;

            return new PointF(nX, nY);
        }
        // cut and print multiple label end

        /***********************************************************************************************
            *
            * Function			:	DrawPageBackground.
            *
            * Description		:	This function is responsible for drawing page background.
            *
            *  Input			:	renderdata - .
            *                       context - .
            *                       nEntireLabelWidth - .
            *                       nEntireLabelHeight - .
            *************************************************************************************************/
        void DrawPageBackground(DirectRenderData renderData)
        {
            // page background only in graphic mode
            if (renderData.Options.DrawMode == PrintEngine.Renderers.DrawMode.pdmGraphic)
            {
                int width;
                int height;//landscape,page back ground is drawn horizontally				

                if (renderData.bLandscape)
                {
                    height = (int)((double)renderData.nRasterLinePixelCount / (double)renderData.xUPI * 96.0) + 1;
                    width = (int)((double)renderData.nRasterLineCount / (double)renderData.yUPI * 96.0) + 1;
                }
                else
                {
                    width = (int)((double)renderData.nRasterLinePixelCount / (double)renderData.xUPI * 96.0) + 1;
                    height = (int)((double)renderData.nRasterLineCount / (double)renderData.yUPI * 96.0) + 1;
                }

                var bgColor = m_region.BackColor;
                //white background is needed to be printed white for the specified model only
                if (Common.IsSyranexJ7300Printer(m_options.SelectedPrinter.PrinterInfo.DriverName))
                {
                    bgColor = Color.FromArgb(255, 255, 255, 255);
                }

                var brush = new SolidColorBrush(bgColor);
                renderData.DrawContext.DrawRectangle(brush, new Pen(brush, 0), new System.Windows.Rect(new System.Windows.Size(width, height)));
            }
        }
        #endregion
	}
}
