/*
 * Builds test documents in memory as byte arrays. Zip packs named UTF-8 members into an archive,
 * and OpenDocumentText builds on it. OleSummary writes a compound file sector by sector, with
 * DirectoryEntry emitting each 128-byte directory record.
 */
using System;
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
                    // OpenDocument expects the mimetype member first and stored uncompressed, so
                    // only that member skips compression.
                    ZipArchiveEntry entry = zip.CreateEntry(name, name == "mimetype" ? CompressionLevel.NoCompression : CompressionLevel.Optimal);
                    if (content != null)
                    {
                        using Stream stream = entry.Open();
                        stream.Write(Encoding.UTF8.GetBytes(content));
                    }
                }
            }
            // Read only after the archive is disposed, since disposing writes the central
            // directory.
            return bytes.ToArray();
        }

        /// <summary>
        /// An OpenDocument text with summary metadata.
        /// </summary>
        public static byte[] OpenDocumentText()
        {
            // PT1H30M15S is 5415 seconds; the statistic attributes give 3 pages and 120 words.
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

        /// <summary>
        /// An OLE2 compound file whose SummaryInformation holds an edit time of 90 minutes and a
        /// creation date of 2024-03-05 10:20:30 UTC, both as FILETIME; the stream is padded to
        /// 4096 bytes so it needs no mini stream.
        /// </summary>
        public static byte[] OleSummary()
        {
            MemoryStream bytes = new MemoryStream();
            BinaryWriter w = new BinaryWriter(bytes);

            // Header, then sector 0 (FAT), sector 1 (directory), sectors 2-9 (the stream).
            w.Write(0xE11AB1A1E011CFD0UL);
            w.Write(new byte[16]);
            // Sector shift 9 gives 2^9 = 512-byte sectors, so the 4096-byte stream fills exactly
            // sectors 2 to 9.
            w.Write((ushort)0x3E); w.Write((ushort)3); w.Write((ushort)0xFFFE); w.Write((ushort)9); w.Write((ushort)6);
            w.Write(new byte[10]);
            w.Write(1); w.Write(1); w.Write(0); w.Write(4096); w.Write(-2); w.Write(0); w.Write(-2); w.Write(0);
            // This completes the 512-byte header: the first FAT location is sector 0, and the
            // other 108 are -1.
            w.Write(0);
            for (int i = 1; i < 109; i++)
            {
                w.Write(-1);
            }

            // Sector 0 is marked as a FAT sector (-3) and sector 1 ends its chain (-2). Sectors 2
            // to 8 point to the next sector, 9 ends the chain, and 118 free entries fill the 128.
            w.Write(-3); w.Write(-2);
            for (int i = 2; i < 9; i++)
            {
                w.Write(i + 1);
            }
            w.Write(-2);
            for (int i = 10; i < 128; i++)
            {
                w.Write(-1);
            }

            DirectoryEntry(w, "Root Entry", 5, 1, -2, 0);
            DirectoryEntry(w, "\u0005SummaryInformation", 2, -1, 2, 4096);
            // Two 128-byte entries plus 256 zero bytes fill the directory sector.
            w.Write(new byte[256]);

            // Property set: one section (FMTID_SummaryInformation), PID 10 EditTime, PID 12 Create_DTM.
            long start = bytes.Position;
            // A 28-byte header and one 20-byte FMTID/offset pair put the section at offset 48.
            w.Write((ushort)0xFFFE); w.Write((ushort)0); w.Write(0x20005); w.Write(new byte[16]); w.Write(1);
            w.Write(new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9").ToByteArray()); w.Write(48);
            // Section size 48, two properties: PID 10 at 24 (8 header bytes plus two 8-byte pairs)
            // and PID 12 at 36, each value being 12 bytes.
            w.Write(48); w.Write(2); w.Write(10); w.Write(24); w.Write(12); w.Write(36);
            // Type 64 is VT_FILETIME; 90 minutes is 54,000,000,000 ticks of 100 ns, the unit
            // FILETIME counts in.
            w.Write(64); w.Write(TimeSpan.FromMinutes(90).Ticks);
            w.Write(64); w.Write(new DateTime(2024, 3, 5, 10, 20, 30, DateTimeKind.Utc).ToFileTimeUtc());
            // 96 bytes are written, so 4000 zero bytes pad the stream to 4096.
            w.Write(new byte[4096 - (bytes.Position - start)]);
            return bytes.ToArray();
        }

        private static void DirectoryEntry(BinaryWriter w, string name, byte type, int child, int startSector, int size)
        {
            byte[] utf16 = new byte[64];
            Encoding.Unicode.GetBytes(name, utf16);
            // The length counts the terminator in bytes: "Root Entry" gives (10 + 1) * 2 = 22.
            w.Write(utf16); w.Write((ushort)((name.Length + 1) * 2)); w.Write(type); w.Write((byte)1);
            // Both siblings are -1 (none); the size is written as two 32-bit halves, high half
            // zero.
            w.Write(-1); w.Write(-1); w.Write(child); w.Write(new byte[36]); w.Write(startSector); w.Write(size); w.Write(0);
        }
    }
}
