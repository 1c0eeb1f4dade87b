/*
 * Tests summary metadata, read from generated OpenDocument and OLE documents and from plain text.
 * Each test looks up elements by name in the list that GetSummaryInfo returns and checks their
 * decoded text or raw bytes. The date element's raw bytes are compared with a UTC file time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Lorrono.API.Filter.Tests
{
    public class SummaryTests : IDisposable
    {
        private readonly TempFolder m_folder = new TempFolder();

        public void Dispose()
        {
            m_folder.Dispose();
        }

        /// <summary>
        /// Single throws if the name is missing or appears more than once, so each lookup also
        /// checks that the name is unique.
        /// </summary>
        private static SummaryInfoElement Element(List<SummaryInfoElement> elements, string name)
        {
            return elements.Single(e => e.ElementName == name);
        }

        [Fact]
        public void ReadsTheSummaryOfAFileAndAStream()
        {
            byte[] document = Documents.OpenDocumentText();
            using Filter filter = new Filter();

            // File and stream input must give identical element lists.
            foreach (List<SummaryInfoElement> elements in new[] {
                filter.GetSummaryInfo(m_folder.Write("report.odt", document)),
                filter.GetSummaryInfo(new MemoryStream(document)) })
            {
                Assert.Equal("Quarterly Report", Element(elements, "Title").Data);
                Assert.Equal("Ada Lovelace", Element(elements, "Author").Data);
                Assert.Equal("alpha beta", Element(elements, "Keywords").Data);
                Assert.Equal("90 Minutes", Element(elements, "EditTime").Data);
                Assert.Equal("3", Element(elements, "PageCount").Data);
                Assert.Equal("120", Element(elements, "WordCount").Data);

                SummaryInfoElement created = Element(elements, "Create_DTM");
                // The creation date is expected under SumInfoType 3, and its bytes are compared as
                // a 64-bit little-endian file time rather than as text.
                Assert.Equal(3, created.SumInfoType);
                Assert.Equal(new DateTime(2024, 3, 5, 10, 20, 30, DateTimeKind.Utc).ToFileTimeUtc(), BitConverter.ToInt64(created.DataByteArray));
                // A property the document does not set is left out of the list, rather than
                // returned empty.
                Assert.DoesNotContain(elements, e => e.ElementName == "Subject");
            }

            // The OLE summary source must give the same edit time and creation date as the
            // OpenDocument one.
            List<SummaryInfoElement> ole = filter.GetSummaryInfo(m_folder.Write("report.doc", Documents.OleSummary()));
            Assert.Equal("90 Minutes", Element(ole, "EditTime").Data);
            Assert.Equal(new DateTime(2024, 3, 5, 10, 20, 30, DateTimeKind.Utc).ToFileTimeUtc(), BitConverter.ToInt64(Element(ole, "Create_DTM").DataByteArray));
        }

        [Fact]
        public void SummaryTextFollowsTheTargetCharset()
        {
            using Filter filter = new Filter(Charset.KVCS_UNICODE, 0);

            SummaryInfoElement title = Element(filter.GetSummaryInfo(new MemoryStream(Documents.OpenDocumentText())), "Title");

            // Under a KVCS_UNICODE target, DataByteArray holds UTF-16LE bytes, and Data decodes
            // them back to the same title.
            Assert.Equal(Encoding.Unicode.GetBytes("Quarterly Report"), title.DataByteArray);
            Assert.Equal("Quarterly Report", title.Data);
        }

        [Fact]
        public void PlainTextHasNoSummary()
        {
            using Filter filter = new Filter();

            // Plain text gives an empty list, while a missing file throws.
            Assert.Empty(filter.GetSummaryInfo(m_folder.Write("in.txt", "just text")));
            Assert.Throws<FilterException>(() => filter.GetSummaryInfo(m_folder.File("missing.odt")));
        }
    }
}
