/*
 * Tests XMP extraction by embedding a fixed packet in bytes that start like a PDF, then reading it
 * back from a file and from a stream. The test checks the raw packet, its charset, and elements
 * keyed by XPath. A plain-text input checks the case with no packet.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Lorrono.API.Filter.Tests
{
    public class XmpTests : IDisposable
    {
        /// <summary>
        /// "Café" in the title carries a non-ASCII character through the UTF-8 charset check.
        /// </summary>
        private const string Packet = "<?xpacket begin=\"\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?>"
            + "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">"
            + "<rdf:Description rdf:about=\"\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:xmp=\"http://ns.adobe.com/xap/1.0/\">"
            + "<dc:title><rdf:Alt><rdf:li xml:lang=\"x-default\">Caf\u00e9 Menu</rdf:li></rdf:Alt></dc:title>"
            + "<dc:creator><rdf:Seq><rdf:li>Grace Hopper</rdf:li></rdf:Seq></dc:creator>"
            + "<xmp:CreatorTool>Menu Maker 2</xmp:CreatorTool>"
            + "</rdf:Description></rdf:RDF></x:xmpmeta><?xpacket end=\"w\"?>";

        private readonly TempFolder m_folder = new TempFolder();

        public void Dispose()
        {
            m_folder.Dispose();
        }

        [Fact]
        public void ReadsTheXmpOfAFileAndAStream()
        {
            // The packet sits between "stream" and "endstream" after a PDF header, so the reader
            // has to locate it inside the document.
            byte[] document = Encoding.UTF8.GetBytes("%PDF-1.4\nstream\n" + Packet + "\nendstream\n");
            using Filter filter = new Filter();

            foreach (XMPInfo xmp in new[] {
                filter.GetXMPInfo(m_folder.Write("doc.pdf", document)),
                filter.GetXMPInfo(new MemoryStream(document)) })
            {
                // XPacket must equal the embedded packet exactly, with no surrounding stream
                // bytes.
                Assert.Equal(Packet, xmp.XPacket);
                Assert.Equal(Charset.KVCS_UTF8, xmp.Charset);
                // Items of array properties are keyed with a 1-based index ("dc:title[1]"), while
                // a simple property such as xmp:CreatorTool has none.
                Assert.Equal("Caf\u00e9 Menu", xmp.Elements.Single(e => e.XPathToElement == "dc:title[1]").Value);
                Assert.Equal("Grace Hopper", xmp.Elements.Single(e => e.XPathToElement == "dc:creator[1]").Value);
                Assert.Equal("Menu Maker 2", xmp.Elements.Single(e => e.XPathToElement == "xmp:CreatorTool").Value);
            }
        }

        [Fact]
        public void InputWithoutXmpHasNoPacket()
        {
            using Filter filter = new Filter();

            XMPInfo xmp = filter.GetXMPInfo(m_folder.Write("in.txt", "no metadata here"));

            // Without a packet, the result is an empty element list with null packet text and
            // bytes, rather than an exception.
            Assert.Empty(xmp.Elements);
            Assert.Null(xmp.XPacket);
            Assert.Null(xmp.XPacketByteArray);
        }
    }
}
