using System;
using System.Collections.Generic;
using PrintEngine.UDF;

namespace PrintEngine.Printing.Direct
{
    /***********************************************************************************************
     * 
     * Class Name		:	DirectPrintPageData
     *  
     * Description		:	This class holds the information about the each page that after  uses to print the labels.
     * 
     ***********************************************************************************************/
    public class DirectPrintPageData : ICloneable
    {
        #region Public Properties
        //Page stack includes a page content and its locations.
        public List<DirectPrintPageStackData> m_DirectPrintPageStackDataList;
        //Overall page values.
        public double m_OverallPageWidth,
                                m_OverallPageHeight;
        public int m_nPrintPageType;

        //Turn off removing of cut entity for supply saver as it will cause labels on the cut line to not have entities to be cut.
        //if SupplySaver is true, supply saver has already added the cut vectors, skip adding cut vector in cdplprintpagestartevent
        public bool m_bSupplySaverAddedCutVectors;
        /// <summary>
        /// The page orientation is copied by value when the page data is cloned.
        /// </summary>
        public PageOrientation m_PageOrientation;
        // Rfid data
        public RFIDLabelDataDTO m_rfidData;

        #endregion
        #region ICloneable Members

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// The stack list is deep-copied by cloning each stack. The RFID data object is shared with
        /// the clone, not copied.
        /// </summary>
        public DirectPrintPageData Clone()
        {
            DirectPrintPageData newDirectPrintPageData = new DirectPrintPageData();
            newDirectPrintPageData.m_DirectPrintPageStackDataList = new List<DirectPrintPageStackData>();

            for (int index = 0; index < m_DirectPrintPageStackDataList.Count; index++)
            {
                newDirectPrintPageData.m_DirectPrintPageStackDataList.Add(this.m_DirectPrintPageStackDataList[index].Clone());
            }
            newDirectPrintPageData.m_nPrintPageType = m_nPrintPageType;
            newDirectPrintPageData.m_OverallPageWidth = m_OverallPageWidth;
            newDirectPrintPageData.m_OverallPageHeight = m_OverallPageHeight;

            newDirectPrintPageData.m_bSupplySaverAddedCutVectors = m_bSupplySaverAddedCutVectors;
            newDirectPrintPageData.m_PageOrientation = m_PageOrientation;

            newDirectPrintPageData.m_rfidData = m_rfidData;

            return newDirectPrintPageData;
        }
        #endregion
    }
}
