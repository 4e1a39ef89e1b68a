using System;
using System.Collections.Generic;
using PrintEngine.UDF;
using PrintEngine.LabelPartsDB;
using PrintEngine.Common;

namespace PrintEngine.Printing.Direct
{
	/***********************************************************************************************
	 *
	 * Class Name       :   Paginator
	 *
	 * Description      :   This class handles operations related Pagination of the given region and
	 *                      determines the number of pagers required to print a given region based on
	 *                      the selected pagination options (like quantity,labelsaver etc.).
	 *                      To handle label specific infomation based on selected print options it uses
	 *                      DefaultLabelPaginator or LabelInfoFactory.
	 * 
	***********************************************************************************************/
	public class DirectPaginator
	{
		#region Plate Paginator Setup

        PrintEngine.UDF.Region m_region;
        PrintOptions m_options;

        /// <summary>
        /// The number of sub-label slots left blank before the first printed label. They are
        /// counted across rows, as column offset plus row offset times HorizontalQty.
        /// </summary>
        int m_labelsToSkip = 0; // This indicates number of blank sub labels to skip beforeprinting in case of label supper print area.
        int m_labelCount;		// This holds number of count of print labels in region.
        double m_fPageWidth, m_fPageHeight;
        List<DirectPageContent> m_pages = new List<DirectPageContent>();
        bool m_isPageCountValid;		// This indicates paginator determined number of pages
        int m_pageCount;


        public DirectPaginator(Region printRegion, PrintOptions options)
        {
            m_region = printRegion;
            m_options = options;

            m_labelCount = DefaultLabelPaginator.GetLabelCount(printRegion, options);

            m_fPageWidth = printRegion.Width;
            m_fPageHeight = printRegion.Height;

            if (m_options.SupplySaver && m_region.PageProperties.LabelsPerPage > 1)
            {
                m_fPageWidth = m_region.PageProperties.SubLabelWidth;
            }

            int nCol = options.LabelSaverCol;
            int nRow = options.LabelSaverRow;

            if (nCol != 1 || nRow != 1)
            {
                if (nCol > m_region.PageProperties.HorizontalQty)
                {
                    nCol = m_region.PageProperties.HorizontalQty;
                }
            }           

            // For example, column 2 and row 3 with 4 labels across gives 1 + 2 * 4 = 9 labels to
            // skip.
            m_labelsToSkip = nCol - 1 + (nRow - 1) * m_region.PageProperties.HorizontalQty;
            SetPageCount();
        }

        /***********************************************************************************************
        *
        * Method Name		:	IsPageCountValid   get property
        * 
        *  Description      :   True, if PageCount property holds a correct value. Setting it to false causes
        *                          re-calculation of the PageCount property.
        *  Parameter Name   :   N/A
        *  Return Value     :   N/A
        * ************************************************************************************************/
        public bool IsPageCountValid
        {
            get
            {
                return this.m_isPageCountValid;
            }
        }
        /***********************************************************************************************
        *
        * Method Name		:	PageCount   get property
        * 
        *  Description      :   Total number of pages the printer prints.
        *  Parameter Name   :   N/A
        *  Return Value     :   N/A
        ************************************************************************************************/
        public int PageCount
        {
            get
            {
                return this.m_pageCount;
            }
        }

        /***********************************************************************************************
        * 
        * Method Name       :   GetPage 
        * 
        * Description       :   This method returns DirectPageContent object for given zero based index
        *                        
        * Input             :   integer type pageNumber 
        * 
        * Output            :   DirectPageContent object.exception will fired if given index value is out of range.
        *                        
        *                        
        * ********************************************************************************************/
        public DirectPageContent GetPage(int pageNumber)
        {
            // pageNumber is zero-based and must be less than the number of pages that were built.
            if (pageNumber < 0 || pageNumber > this.m_pages.Count - 1)
            {
                throw new ArgumentOutOfRangeException("pageNumber");
            }
            return this.m_pages[pageNumber];
        }
        #endregion

        #region methods to handle total and pages count

        /***********************************************************************************************
        *
        * Method Name		:	SetPageCount
        *
        * Description		:	This function sets pagecount based on label creation.
        *                           next will call paginatelabels method to create page contents.
        * 
         * ****************************************************************************************/
        private void SetPageCount()
        {
            this.m_isPageCountValid = false;
            // The page count includes the skipped slots. For example, 10 labels with 9 skipped at
            // 4 per page gives ceil(19 / 4) = 5 pages. This count comes from a separate
            // calculation and is not the number of pages built in m_pages.
            int tempLabelCount = m_labelCount + this.m_labelsToSkip;
            int nLabelsPerPage = m_region.PageProperties.LabelsPerPage;
            //supply saver cut only
            if (m_options.SupplySaver && m_region.PageProperties.LabelsPerPage > 1)
            {
                nLabelsPerPage = 1;
            }
                          
            this.m_pageCount = (int)Math.Ceiling(((double)tempLabelCount / (double)nLabelsPerPage));

            this.PaginateLabels();
            this.m_isPageCountValid = true;
        }

        /***********************************************************************************************
   *
   * Method Name		:	PaginateLabels
   *
   * Description		:  This method creates the page contents based on settings.
   *                        
   ***********************************************************************************************/
        private void PaginateLabels()
        {
            this.m_pages.Clear();
       
            // Each inner list is one page and holds the numbers of the labels on it.
            List<List<int>> pageModeList = DefaultLabelPaginator.Paginate(m_region, m_options);
            // Pagination method returns List<List<int>> ,a number representing a index in the list 
            // identifies a page and each page will consists of List<int> representing labels that are to 
            //be printed in current page.
            foreach (List<int> list in pageModeList)
            {
                DirectPageContent pageContent = new DirectPageContent(m_options, m_region, this);
                pageContent.LabelSet = list;
                pageContent.SetPageSize(this.m_fPageWidth, this.m_fPageHeight);
                // The RFID data is taken from the first label on the page. An empty page list
                // would throw at this point.
                pageContent.SetPageRfidValues(m_region.LabelContents[list[0]].RfidData);

                bool bContainsPrintEntities = pageContent.ContainsPrintEntities();
                bool bContainsCutEntities = pageContent.ContainsCutEntities();

                // Page types are 3 for print and cut, 1 for print only, 2 for cut only, and 0 for
                // neither. Every page is kept, including empty ones.
                if (bContainsPrintEntities && bContainsCutEntities)
                {
                    pageContent.PrintPageType = 3;
                    m_pages.Add(pageContent);
                }
                else if (bContainsPrintEntities)
                {
                    pageContent.PrintPageType = 1;
                    m_pages.Add(pageContent);
                }
                else if (bContainsCutEntities)
                {
                    pageContent.PrintPageType = 2;
                    m_pages.Add(pageContent);
                }
                else
                {
                    pageContent.PrintPageType = 0;
                    m_pages.Add(pageContent);
                }
            }
        }
        #endregion

    }
}
