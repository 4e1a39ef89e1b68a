using System.IO;
using System.Text;
using System.Xml.Schema;
using PrintEngine.Common.Framework;
using Xunit;

namespace CommonFramework.Tests
{
    public class XmlHelperTests
    {
        private const string Ns = "urn:test:procedure";

        /// <summary>
        /// With elementFormDefault qualified, Step must also be in the target namespace. The
        /// default xmlns in the documents provides that.
        /// </summary>
        private const string Xsd =
            "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='urn:test:procedure' elementFormDefault='qualified'>" +
            "<xs:element name='Procedure'><xs:complexType><xs:sequence>" +
            "<xs:element name='Step' type='xs:int' maxOccurs='unbounded'/>" +
            "</xs:sequence></xs:complexType></xs:element></xs:schema>";

        private static Stream ToStream(string text) => new MemoryStream(Encoding.UTF8.GetBytes(text));

        [Fact]
        public void ValidDocumentPasses()
        {
            // Passing means only that no exception is thrown.
            XmlHelper.ValidateProcedureXml(ToStream("<Procedure xmlns='urn:test:procedure'><Step>1</Step><Step>2</Step></Procedure>"), ToStream(Xsd), Ns);
        }

        [Fact]
        public void InvalidDocumentThrowsWithEveryError()
        {
            var ex = Assert.Throws<XmlSchemaValidationException>(() =>
                XmlHelper.ValidateProcedureXml(ToStream("<Procedure xmlns='urn:test:procedure'><Step>one</Step><Step>two</Step></Procedure>"), ToStream(Xsd), Ns));

            // Both bad values appear, so validation collects every error before throwing rather
            // than stopping at the first.
            Assert.Contains("one", ex.Message);
            Assert.Contains("two", ex.Message);
        }
    }
}
