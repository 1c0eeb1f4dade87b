/*
 * Tests archive extraction on a two-entry ZIP, built once per test and opened from a temporary
 * file or a memory stream. Each test opens a document id from the Filter, reads main and subfile
 * info, metadata or extracted files through that id, and then closes it or shuts the session down.
 * Ids are only valid until ExtractCloseDocument or ShutdownFilter is called. After that, calls
 * that use them must throw FilterException. Each test gets its own TempFolder, which Dispose
 * deletes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Lorrono.API.Filter.Tests
{
    public class ExtractTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own directory, so extracted files and written inputs never
        /// clash between tests.
        /// </summary>
        private readonly TempFolder m_folder = new TempFolder();
        /// <summary>
        /// Two file entries come back as three subfiles: the tests expect an implicit "folder"
        /// entry between "a.txt" and "folder/b.txt".
        /// </summary>
        private readonly byte[] m_zip = Documents.Zip(("a.txt", "alpha text"), ("folder/b.txt", "bravo"));

        public void Dispose()
        {
            m_folder.Dispose();
        }

        [Fact]
        public void ListsAndExtractsTheSubfilesOfAFileAndAStream()
        {
            string zip = m_folder.Write("pair.zip", m_zip);
            ExtractOpenDocConfig config = new ExtractOpenDocConfig { ExtractDirectory = m_folder.File("out") };
            using Filter filter = new Filter();

            // The path overload and the stream overload are both opened before the loop runs, so
            // two documents are live at once under different ids; both share the same
            // ExtractDirectory.
            foreach (long id in new[] { filter.ExtractOpenDocumentEx(zip, config), filter.ExtractOpenDocumentEx(new MemoryStream(m_zip), config) })
            {
                ExtractMainFileInfo main = filter.ExtractGetMainFileInfo(id);
                Assert.Equal(3, main.NumSubFiles);
                Assert.Equal(DocFormat.PKZIP_Fmt, main.DocFormat);

                ExtractSubFileInfo[] subFiles = Enumerable.Range(0, 3).Select(i => filter.ExtractGetSubFileInfo(id, i)).ToArray();
                Assert.Equal(new[] { "a.txt", "folder", "folder/b.txt" }, subFiles.Select(s => s.SubFileName));
                // Sizes are byte counts of the entry contents: "alpha text" is 10 bytes, "bravo"
                // is 5, and the folder entry reports 0.
                Assert.Equal(new long[] { 10, 0, 5 }, subFiles.Select(s => s.SubFileSize));
                Assert.Equal(new[] { false, true, false }, subFiles.Select(s => s.IsFolder));

                ExtractSubFileExtractInfo extracted = filter.ExtractSubFile(id, 2, new ExtractSubFileExtractConfig { Overwrite = true });
                // The output path is ExtractDirectory joined with the subfile's own relative name,
                // so the "folder" subdirectory is created under "out". Overwrite lets the second
                // loop pass replace the first pass's file.
                Assert.Equal(Path.Combine(m_folder.File("out"), "folder/b.txt"), extracted.FilePath);
                Assert.Equal("bravo", File.ReadAllText(extracted.FilePath));

                filter.ExtractCloseDocument(id);
            }
        }

        [Fact]
        public void OverwritesAnExistingFileOnlyWhenAsked()
        {
            using Filter filter = new Filter();
            // ExtractOpenDocument returns a uint, so the calls below cast it to int to reach the
            // int overload of ExtractSubFile.
            uint id = filter.ExtractOpenDocument(new MemoryStream(m_zip), null);
            string target = m_folder.Write("copy.txt", "old");
            // FilePath is taken relative to ExtractDirectory, so it points at the "copy.txt" file
            // the test has just written.
            ExtractSubFileExtractConfig config = new ExtractSubFileExtractConfig { ExtractDirectory = m_folder.Path, FilePath = "copy.txt" };

            // Without Overwrite, an existing target makes extraction fail with
            // KVERR_CreateOutputFileFailed, and the old contents stay as they were.
            FilterException error = Assert.Throws<FilterException>(() => filter.ExtractSubFile((int)id, 0, config));
            Assert.Equal(ErrorCode.KVERR_CreateOutputFileFailed, error.ErrorCode);
            Assert.Equal("old", File.ReadAllText(target));

            config.Overwrite = true;
            Assert.Equal(target, filter.ExtractSubFile((int)id, 0, config).FilePath);
            Assert.Equal("alpha text", File.ReadAllText(target));
        }

        [Fact]
        public void ReadsSubfileMetadata()
        {
            using Filter filter = new Filter();
            long id = filter.ExtractOpenDocumentEx(new MemoryStream(m_zip), null);

            // With no arguments, SetMetaConfig resets the selection, so every metadata element of
            // the subfile is returned in Name, Size, LastModified order.
            filter.SetMetaConfig();
            ExtractSubFileMetadata all = filter.ExtractGetSubFileMetadata(id, 2);
            Assert.Equal(new[] { "Name", "Size", "LastModified" }, all.Elements.Select(e => e.ElementName));
            Assert.Equal("folder/b.txt", all.Elements[0].Data);
            Assert.Equal("5", all.Elements[1].Data);
            Assert.Equal(3, all.Elements[2].SumInfoType);

            // Elements can be picked by numeric id (2 selects Size) or by name, and the name match
            // ignores case ("lastmodified" selects LastModified).
            Assert.Equal(new[] { "Size" }, filter.ExtractGetSubFileMetadata(id, 2, new[] { 2 }).Elements.Select(e => e.ElementName));
            Assert.Equal(new[] { "LastModified" }, filter.ExtractGetSubFileMetadata(id, 2, new[] { "lastmodified" }).Elements.Select(e => e.ElementName));
            // An id list and a name list combine: id 1 adds Name and "Size" adds Size. The result
            // keeps element order, not argument order.
            Assert.Equal(new[] { "Name", "Size" },
                filter.ExtractGetSubFileMetadata((int)id, 2, new[] { 1 }, new[] { "Size" }).Elements.Select(e => e.ElementName));

            // With KVCS_UNICODE, DataByteArray holds UTF-16LE bytes, while Data still decodes to
            // the same string.
            filter.SetMetaConfig(null, "KVCS_UNICODE", true);
            SummaryInfoElement name = filter.ExtractGetSubFileMetadata(id, 0, new[] { "Name" }).Elements.Single();
            Assert.Equal(Encoding.Unicode.GetBytes("a.txt"), name.DataByteArray);
            Assert.Equal("a.txt", name.Data);
        }

        [Fact]
        public void RejectsBadIndexesClosedIdsAndOtherInput()
        {
            using Filter filter = new Filter();
            long id = filter.ExtractOpenDocumentEx(new MemoryStream(m_zip), null);

            // Index 3 is one past the last of the three subfiles, so it fails with KVERR_General
            // rather than a range exception.
            Assert.Equal(ErrorCode.KVERR_General, Assert.Throws<FilterException>(() => filter.ExtractGetSubFileInfo(id, 3)).ErrorCode);
            // Index 1 is the folder entry, which cannot be extracted as a file.
            Assert.Throws<FilterException>(() => filter.ExtractSubFile(id, 1, new ExtractSubFileExtractConfig { ExtractDirectory = m_folder.Path }));

            filter.ExtractCloseDocument(id);
            Assert.Throws<FilterException>(() => filter.ExtractGetMainFileInfo(id));
            // Closing the same id a second time, even through the uint overload, throws instead of
            // being ignored.
            Assert.Throws<FilterException>(() => filter.ExtractCloseDocument((uint)id));

            // Input that is not an archive gives id 0 instead of throwing.
            Assert.Equal(0, filter.ExtractOpenDocumentEx(m_folder.Write("in.txt", "plain text"), null));
        }

        [Fact]
        public void ShutdownClosesDocumentsAndANewSessionOpensMore()
        {
            using Filter filter = new Filter();
            long id = filter.ExtractOpenDocumentEx(new MemoryStream(m_zip), null);

            // Shutdown drops every open extract document, so the old id is rejected afterwards.
            // Extract calls then start a fresh session on their own.
            filter.ShutdownFilter();

            Assert.Throws<FilterException>(() => filter.ExtractGetMainFileInfo(id));
            long next = filter.ExtractOpenDocumentEx(new MemoryStream(m_zip), null);
            Assert.Equal(3, filter.ExtractGetMainFileInfo(next).NumSubFiles);

            // An extract failure is reported through the new session, not one it left behind.
            filter.SetInputSource(new MemoryStream(m_zip));
            // Filtering a ZIP as a main document fails here. The next assertion checks that this
            // failure does not replace the extract error code.
            Assert.Throws<FilterException>(() => filter.FilterTo(new MemoryStream()));
            Assert.Equal(ErrorCode.KVERR_General, Assert.Throws<FilterException>(() => filter.ExtractGetSubFileInfo(next, 3)).ErrorCode);
        }
    }
}
