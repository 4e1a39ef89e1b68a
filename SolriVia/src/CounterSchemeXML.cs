/*
 * Holds one counter's current value as text and moves it to and from a "Counter" element with a
 * single "CurrentValue" child. UdfDataSchemeXML calls SaveCounterToXml for each adapter counter
 * and LoadFromXml for each Counter node in the file.
 */
using PrintEngine.UDF.Databinding.SerializedData;
using System;
using System.Xml;

namespace SolriVia
{
    public class CounterSchemeXML
    {
        #region Properties
        public String CurrentValue { get; set; }
        #endregion

        #region Construction
        public CounterSchemeXML(SerializedCounter serializedCounter) 
        {
            CurrentValue = serializedCounter.CurrentValue;
        }

        public CounterSchemeXML()
        {
        }
        #endregion


        #region Saving
        /// <summary>
        /// Writes the value of the counter passed in, not this instance's CurrentValue, so one
        /// instance can write any number of counters.
        /// </summary>
        public void SaveCounterToXml(XmlDocument xmlDoc, XmlNode parentNode, SerializedCounter counter)
        {
            XmlElement counterNode = xmlDoc.CreateElement("Counter");

            XmlElement counterDataCurrentValue = xmlDoc.CreateElement("CurrentValue");
            counterDataCurrentValue.InnerText = counter.CurrentValue;
            counterNode.AppendChild(counterDataCurrentValue);

            parentNode.AppendChild(counterNode);
        } 
        #endregion

        #region Loading
        public void LoadFromXml(XmlNode xmlNode)
        {
            // An empty element leaves CurrentValue unchanged, which is null for a parameterless
            // instance.
            if (!xmlNode.HasChildNodes) return;
            var currentValueNode = xmlNode.SelectSingleNode("./CurrentValue");
            CurrentValue = currentValueNode.InnerText;
        } 
        #endregion
    }
}
