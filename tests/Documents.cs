using System.IO;
using System.IO.Compression;
using System.Text;

namespace Lorrono.API.Filter.Tests
{
    /// <summary>
    /// Builds the documents the tests read.
    /// </summary>
    public static class Documents
    {
        /// <summary>
        /// A zip of the given members, in order; a null content makes a folder entry.
        /// </summary>
        public static byte[] Zip(params (string Name, string Content)[] members)
        {
            MemoryStream bytes = new MemoryStream();
            using (ZipArchive zip = new ZipArchive(bytes, ZipArchiveMode.Create, true))
            {
                foreach ((string name, string content) in members)
                {
                    ZipArchiveEntry entry = zip.CreateEntry(name, name == "mimetype" ? CompressionLevel.NoCompression : CompressionLevel.Optimal);
                    if (content != null)
                    {
                        using Stream stream = entry.Open();
                        stream.Write(Encoding.UTF8.GetBytes(content));
                    }
                }
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// An OpenDocument text with summary metadata.
        /// </summary>
        public static byte[] OpenDocumentText()
        {
            const string meta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                + "<office:document-meta xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\""
                + " xmlns:meta=\"urn:oasis:names:tc:opendocument:xmlns:meta:1.0\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\">"
                + "<office:meta><dc:title>Quarterly Report</dc:title>"
                + "<meta:initial-creator>Ada Lovelace</meta:initial-creator>"
                + "<meta:keyword>alpha</meta:keyword><meta:keyword>beta</meta:keyword>"
                + "<meta:editing-duration>PT1H30M15S</meta:editing-duration>"
                + "<meta:creation-date>2024-03-05T10:20:30</meta:creation-date>"
                + "<meta:document-statistic meta:page-count=\"3\" meta:word-count=\"120\"/>"
                + "</office:meta></office:document-meta>";
            return Zip(("mimetype", "application/vnd.oasis.opendocument.text"), ("meta.xml", meta), ("content.xml", "<x/>"));
        }
    }
}
