/*
 * Converts one data scheme to and from a "UdfDataSchemeXML" element holding SchemeId, EditorId,
 * CreationDate and a DataAdapter/Counters list. The scheme-based constructor serves saving: it
 * keeps the scheme's adapter and builds Counter from the adapter's first counter.
 * SaveDataAdapterToXml then uses that Counter instance to write every counter of the adapter in
 * list order. The parameterless constructor serves loading: LoadFromXml reads the header fields
 * and appends one CounterSchemeXML per Counter node to Counters, in document order, which is the
 * order that callers copy by index.
 */
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.SerializedData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace SolriVia
{
    public class UdfDataSchemeXML
    {
        #region Properties
        public Guid SchemeId { get; set; }
        public string EditorId { get; set; }
        public DateTime CreationDate { get; set; }
        public IUdfDataAdapter DataAdapter { get; set; }
        /// <summary>
        /// During saving this is the writer instance; after loading it refers to the last counter
        /// read.
        /// </summary>
        public CounterSchemeXML Counter { get; set; }
        /// <summary>
        /// Created only by the parameterless constructor; after loading it holds one entry per
        /// stored counter, in file order.
        /// </summary>
        public List<CounterSchemeXML> Counters { get; set; } 
        #endregion

        #region Construction
        public UdfDataSchemeXML(UdfDataScheme udfDataScheme)        
        {
            SchemeId = udfDataScheme.SchemeId;
            EditorId = udfDataScheme.EditorId;
            CreationDate = udfDataScheme.CreationDate;
            DataAdapter = udfDataScheme.DataAdapter;

            //Serialized counter data
            var test = udfDataScheme.DataAdapter as SerializedCounterDataAdapter;
            Counter = new CounterSchemeXML(test.Counters.FirstOrDefault());
        }
        public UdfDataSchemeXML()        
        {
            Counters = new List<CounterSchemeXML>();
        }
        #endregion

        #region Loading
        public void LoadFromXml(XmlNode xmlNode)
        {
            // An element with no children leaves every property at its default and Counters empty.
            if (!xmlNode.HasChildNodes) return;

            // The order of these assignments is the order they are saved

            var schemeIdNode = xmlNode.SelectSingleNode("./SchemeId");
            SchemeId = new Guid(schemeIdNode.InnerText);

            var editorIdNode = xmlNode.SelectSingleNode("./EditorId");
            EditorId = editorIdNode.InnerText;

            var createDateNode = xmlNode.SelectSingleNode("./CreationDate");
            // Reads the text written with CreationDate.ToString() in SaveToXml, so both sides need
            // compatible culture settings.
            CreationDate = DateTime.Parse(createDateNode.InnerText);

            var countersNodes = xmlNode.SelectNodes("./DataAdapter/Counters/Counter");
            foreach (XmlNode countersNode in countersNodes )
            {
                Counter = new CounterSchemeXML();
                Counter.LoadFromXml(countersNode);
                // Appends rather than replaces, so loading twice into one instance lists each
                // counter twice.
                Counters.Add(Counter);
            }
        } 
        #endregion

        #region Saving
        public void SaveToXml(XmlDocument xmlDoc, XmlNode parentNode)
        {
            // The element takes this type's name, "UdfDataSchemeXML", which is the name
            // CounterInTemplateXML.ParseFromXml selects.
            var dataSchemeDescription = GetType().Name;
            XmlElement dataSchemeNode = xmlDoc.CreateElement(dataSchemeDescription);

            //Scheme ID
            var schemeIdNode = xmlDoc.CreateElement("SchemeId");
            schemeIdNode.InnerText = SchemeId.ToString();
            dataSchemeNode.AppendChild(schemeIdNode);

            //Editor ID
            schemeIdNode = xmlDoc.CreateElement("EditorId");
            schemeIdNode.InnerText = EditorId;
            dataSchemeNode.AppendChild(schemeIdNode);

            //Creation Date
            schemeIdNode = xmlDoc.CreateElement("CreationDate");
            schemeIdNode.InnerText = CreationDate.ToString();
            dataSchemeNode.AppendChild(schemeIdNode);

            schemeIdNode = xmlDoc.CreateElement("DataAdapter");
            SaveDataAdapterToXml(xmlDoc, schemeIdNode, DataAdapter);
            dataSchemeNode.AppendChild(schemeIdNode);

            parentNode.AppendChild(dataSchemeNode);
        }


        public void SaveDataAdapterToXml(XmlDocument xmlDoc, XmlNode parentNode, IUdfDataAdapter dataAdapter)
        {
            // The adapter is cast to SerializedCounterDataAdapter to reach its counter list.
            var counters = (dataAdapter as SerializedCounterDataAdapter).Counters;
            XmlElement adaptrCounterNode = xmlDoc.CreateElement("Counters");
            foreach (var counter in counters)
            {
                // Counters are written in the adapter's order, and restoring later copies values
                // back by that position.
                Counter.SaveCounterToXml(xmlDoc, adaptrCounterNode, counter);
            }
            parentNode.AppendChild(adaptrCounterNode);
        }
        #endregion
    }
}
