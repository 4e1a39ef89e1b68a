using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace PrintEngine.Common.Framework
{
    public static class XmlHelper
    {
        /// <summary>
        /// Validate a procedure xml file against xml schema(s)
        /// </summary>
        /// <param name="xmlStream">
        /// XML file to validate in stream form.
        /// </param>
        /// <param name="xsdSchemaStream">
        /// The primary schema to validate against in stream form.
        /// </param>
        /// <param name="defaultXmlNamespace">
        /// The namespace the primary schema declares.
        /// </param>
        /// <param name="customXmlSchemaStream">
        /// Optional parameter used to denote an additional schema to validate
        /// against in stream form.
        /// </param>
        /// <param name="customXmlNamespace">
        /// Optional parameter used to denote the namespace the additional schema
        /// declares.
        /// </param>
        /// <exception cref="XmlSchemaValidationException">
        /// An exception thrown when the xsd validation fails. The validation error
        /// details are compiled as the message.
        /// </exception>
        public static void ValidateProcedureXml(
            Stream xmlStream,
            Stream xsdSchemaStream,
            string defaultXmlNamespace,
            Stream customXmlSchemaStream = null,
            string customXmlNamespace = null)
        {
            // Rewind both streams so a stream that was already read can be validated again; both
            // must be seekable.
            xmlStream.Seek(0, SeekOrigin.Begin);
            xsdSchemaStream.Seek(0, SeekOrigin.Begin);

            // Loading throws XmlException on malformed XML, before any schema validation runs.
            var xDoc = XDocument.Load(XmlReader.Create(xmlStream));
            var schema = new XmlSchemaSet();
            schema.Add(defaultXmlNamespace, XmlReader.Create(xsdSchemaStream));

            // The extra schema is added only when both its namespace and stream are given; either
            // one alone is ignored.
            if (customXmlNamespace != null && customXmlSchemaStream != null)
            {
                schema.Add(customXmlNamespace, XmlReader.Create(customXmlSchemaStream));
            }
            
            // Errors and warnings are collected instead of thrown, so every problem in the
            // document is reported together.
            var validationErrors = new StringBuilder();
            xDoc.Validate(schema, (o, e) => validationErrors.AppendLine(e.Message));

            // An empty builder means no validation event fired, so the document passes.
            if (validationErrors.Length > 0)
            {
                throw new XmlSchemaValidationException(validationErrors.ToString());
            }
        }
    }
}
