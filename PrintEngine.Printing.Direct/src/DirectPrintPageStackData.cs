/*
 * Holds one stack of page contents as a set of lists: page locations, label origin offsets, page
 * sizes, unprintable left and top margins, highlight options and RFID data. Clone gives a copy
 * whose lists can be grown, shrunk or reordered without touching the original, while the items in
 * those lists are copied as the List copy constructor copies them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PrintEngine.UDF;

namespace PrintEngine.Printing.Direct
{
    /***********************************************************************************************
     * 
     * Class Name		:	DirectPrintPageStackData
     *  
     * Description		:	This class holds the information about the each page Stack we use to print the 
     *                      labels in each page.It includes page content and its locations.
     * 
     ***********************************************************************************************/
    public class DirectPrintPageStackData : ICloneable
    {
        #region Public Properties
        //Page stack includes a page content and its locations. ADD IN EACH STACK
        public List<DirectPageContent> m_DirectPageContextList;
        public List<PointF> m_PageLocation,
                                    m_labelOriginOffset;
        public List<double> m_PageWidth,
                                m_PageHeight;
        public List<double> m_UnprintableLeft,
                                m_UnprintableTop;
        public List<LabelHilightOption> m_labelHilightOption;
        public List<RFIDLabelDataDTO> m_RfidData;

        #endregion
        #region ICloneable Members

        /// <summary>
        /// The explicit interface member forwards to the typed Clone, so callers going through
        /// ICloneable get the same copy.
        /// </summary>
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        public DirectPrintPageStackData Clone()
        {
            // Every list field must be set before this is called, because the List copy
            // constructor throws ArgumentNullException on a null source.
            var newDirectPrintPageStackData = new DirectPrintPageStackData();
            // The new list refers to the same DirectPageContent instances, so a change made to a
            // page content is seen through both copies.
            newDirectPrintPageStackData.m_DirectPageContextList = new List<DirectPageContent>(this.m_DirectPageContextList);
            // PointF is a struct, so locations and offsets are copied by value.
            newDirectPrintPageStackData.m_PageLocation = new List<PointF>(this.m_PageLocation);
            newDirectPrintPageStackData.m_labelOriginOffset = new List<PointF>(this.m_labelOriginOffset);
            newDirectPrintPageStackData.m_PageWidth = new List<double>(this.m_PageWidth);
            newDirectPrintPageStackData.m_PageHeight = new List<double>(this.m_PageHeight);
            newDirectPrintPageStackData.m_UnprintableLeft = new List<double>(this.m_UnprintableLeft);
            newDirectPrintPageStackData.m_UnprintableTop = new List<double>(this.m_UnprintableTop);
            newDirectPrintPageStackData.m_labelHilightOption = new List<LabelHilightOption>(this.m_labelHilightOption);
            newDirectPrintPageStackData.m_RfidData = new List<RFIDLabelDataDTO>(this.m_RfidData);
            return newDirectPrintPageStackData;
        }
        #endregion
    }
}
