/*
 * Tests the Filter's main text path: filtering between any mix of file and stream, chunked output,
 * format checks and detection, charsets, option setters, licensing, and starting a new session
 * after shutdown. Each test writes its input into a per-test TempFolder and compares the output
 * bytes with the input text under the expected encoding. Errors are checked through
 * FilterException.ErrorCode or through its exact Message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Lorrono.API.Filter.Tests
{
    public class FilterTests : IDisposable
    {
        /// <summary>
        /// The trailing "é" is the only non-ASCII character, so a wrong source or target charset
        /// shows up as a mismatch.
        /// </summary>
        private const string Text = "Plain text, with an accent: caf\u00e9.\n";
        private readonly TempFolder m_folder = new TempFolder();

        public void Dispose()
        {
            m_folder.Dispose();
        }

        [Fact]
        public void FiltersFileAndStreamToFileAndStream()
        {
            string input = m_folder.Write("in.txt", Text);
            using Filter filter = new Filter();

            // Covers all four input/output pairings: file to file, file to stream, stream to file,
            // and SetInputSource followed by FilterTo.
            filter.DoFilter(input, m_folder.File("file-file.txt"));
            Assert.Equal(Text, File.ReadAllText(m_folder.File("file-file.txt")));

            MemoryStream output = new MemoryStream();
            filter.DoFilter(input, output);
            Assert.Equal(Text, Encoding.UTF8.GetString(output.ToArray()));

            filter.DoFilter(new MemoryStream(Encoding.UTF8.GetBytes(Text)), m_folder.File("stream-file.txt"));
            Assert.Equal(Text, File.ReadAllText(m_folder.File("stream-file.txt")));

            output = new MemoryStream();
            filter.SetInputSource(new MemoryStream(Encoding.UTF8.GetBytes(Text)));
            filter.FilterTo(output);
            Assert.Equal(Text, Encoding.UTF8.GetString(output.ToArray()));
        }

        [Fact]
        public void FilteringWithoutInputOrOutputThrows()
        {
            using Filter filter = new Filter();
            // A new filter has no input source, so FilterTo fails with KVERR_badInputStream before
            // it looks at the output.
            Assert.Equal(ErrorCode.KVERR_badInputStream, Assert.Throws<FilterException>(() => filter.FilterTo(new MemoryStream())).ErrorCode);

            filter.SetInputSource(new MemoryStream(Encoding.UTF8.GetBytes(Text)));
            // Once input is set, an empty output path is rejected with KVERR_badOutputType.
            Assert.Equal(ErrorCode.KVERR_badOutputType, Assert.Throws<FilterException>(() => filter.FilterTo("")).ErrorCode);

            // A missing input file is rejected at SetInputSource, not later when filtering.
            Assert.Throws<FilterException>(() => filter.SetInputSource(m_folder.File("missing.txt")));
        }

        [Fact]
        public void FilteringAnUnsupportedFormatThrowsItsCode()
        {
            string pdf = m_folder.Write("doc.pdf", "%PDF-1.4\nnot really\n");
            using Filter filter = new Filter();

            FilterException error = Assert.Throws<FilterException>(() => filter.DoFilter(pdf, new MemoryStream()));
            Assert.Equal(ErrorCode.KVERR_FormatNotSupported, error.ErrorCode);
            // The message names the failing native call, and the code carries the format result.
            Assert.Contains("fpFilterStream failed", error.Message);
        }

        [Fact]
        public void FiltersChunkByChunkUntilNull()
        {
            // 16 characters × 700 = 11,200 characters, which is enough to need more than one
            // chunk.
            string text = string.Concat(Enumerable.Repeat("0123456789abcdef", 700));
            string input = m_folder.Write("big.txt", text);
            using Filter filter = new Filter();

            foreach (bool fromStream in new[] { false, true })
            {
                if (fromStream)
                    filter.SetInputSource(new MemoryStream(Encoding.UTF8.GetBytes(text)));
                else
                    filter.SetInputSource(input);

                List<byte[]> chunks = new List<byte[]>();
                byte[] chunk;
                // DoFilterChunk returns null once the input is used up. Chunks are joined in order
                // to rebuild the text.
                while ((chunk = filter.DoFilterChunk()) != null)
                    chunks.Add(chunk);

                Assert.True(chunks.Count > 1);
                Assert.Equal(text, Encoding.UTF8.GetString(chunks.SelectMany(c => c).ToArray()));
            }

            // A file left midway is released when the input changes or the filter is disposed.
            foreach (Action release in new Action[] { () => filter.SetInputSource(input), filter.Dispose })
            {
                filter.SetInputSource(input);
                Assert.NotNull(filter.DoFilterChunk());
                release();
                // Opening with FileShare.None succeeds only if the filter no longer holds a handle
                // on the input, which proves release() let it go.
                File.Open(input, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            }
        }

        [Fact]
        public void FileChunksStartAgainAfterTheEnd()
        {
            string input = m_folder.Write("in.txt", Text);
            using Filter filter = new Filter();
            filter.SetInputSource(input);

            // For file input, the first call returns the whole short text, the second returns
            // null, and the third starts again from the beginning.
            Assert.Equal(Text, Encoding.UTF8.GetString(filter.DoFilterChunk()));
            Assert.Null(filter.DoFilterChunk());
            Assert.Equal(Text, Encoding.UTF8.GetString(filter.DoFilterChunk()));
        }

        [Fact]
        public void TellsWhetherInputCanBeFiltered()
        {
            string text = m_folder.Write("in.txt", Text);
            string pdf = m_folder.Write("doc.pdf", "%PDF-1.4\n");
            using Filter filter = new Filter();

            Assert.True(filter.CanFilter(text));
            Assert.Equal(ErrorCode.KVERR_FormatNotSupported, filter.CanFilterEx(pdf));
            Assert.True(filter.CanFilter(new MemoryStream(Encoding.UTF8.GetBytes(Text))));
            Assert.Equal(ErrorCode.KVERR_FormatNotSupported, filter.CanFilterEx(new MemoryStream(Encoding.UTF8.GetBytes("%PDF-1.4\n"))));
        }

        [Fact]
        public void StreamCheckedByCanFilterIsFilteredFromItsStart()
        {
            using Filter filter = new Filter();
            filter.SetInputSource(new MemoryStream(Encoding.UTF8.GetBytes(Text)));

            // CanFilter reads from the stream, but the later FilterTo still gets the full text, so
            // the check must leave the stream where it was.
            Assert.True(filter.CanFilter());
            MemoryStream output = new MemoryStream();
            filter.FilterTo(output);
            Assert.Equal(Text, Encoding.UTF8.GetString(output.ToArray()));
        }

        [Fact]
        public void DetectsTheDocumentFormat()
        {
            using Filter filter = new Filter();

            DocFormatInfo text = filter.GetDocFormatInfo(m_folder.Write("in.txt", Text));
            Assert.Equal(DocClass.adWORDPROCESSOR, text.DocumentClassEN);
            Assert.Equal(DocFormat.ASCII_Text_Fmt, text.DocumentFormatEN);

            DocFormatInfo html = filter.GetDocFormatInfo(new MemoryStream(Encoding.UTF8.GetBytes("<!DOCTYPE html><p>x</p>")));
            Assert.Equal(DocFormat.HTML_Fmt, html.DocumentFormatEN);

            // Unrecognized binary bytes give the AutoDetNoFormat class without an exception.
            DocFormatInfo binary = filter.GetDocFormatInfo(m_folder.Write("blob.bin", new byte[] { 1, 0, 2, 0 }));
            Assert.Equal(DocClass.AutoDetNoFormat, binary.DocumentClassEN);

            string empty = m_folder.Write("empty.txt", new byte[0]);
            // A zero-byte file cannot be classified at all, so it throws KVERR_AutoDetFail.
            FilterException error = Assert.Throws<FilterException>(() => filter.GetDocFormatInfo(empty));
            Assert.Equal(ErrorCode.KVERR_AutoDetFail, error.ErrorCode);
        }

        [Fact]
        public void WritesTheOutputCharset()
        {
            string input = m_folder.Write("in.txt", Text);
            using Filter filter = new Filter("kvcs_unicode", 0);

            MemoryStream output = new MemoryStream();
            filter.DoFilter(input, output);

            Assert.Equal(Charset.KVCS_UNICODE, filter.TargetCharSetEN);
            Assert.Equal(Text, Encoding.Unicode.GetString(output.ToArray()));
            // An unknown charset name fails in the constructor itself.
            Assert.Throws<FilterException>(() => new Filter("KVCS_KLINGON", 0));
        }

        [Fact]
        public void ReadsTheSourceCharset()
        {
            string input = m_folder.Write("latin1.txt", Encoding.Latin1.GetBytes(Text));
            using Filter filter = new Filter(Charset.KVCS_UTF8, 0);
            // The Latin-1 bytes of "é" are not valid UTF-8, so the output matches Text only if
            // this source charset is used.
            filter.SourceCharSet = "KVCS_8859_1";

            MemoryStream output = new MemoryStream();
            filter.DoFilter(input, output);

            Assert.Equal(Text, Encoding.UTF8.GetString(output.ToArray()));
        }

        [Fact]
        public void AcceptsValidOptions()
        {
            using Filter filter = new Filter();

            // 2 is accepted here, while RejectsInvalidOptions shows 7 is refused.
            filter.PDFLogicalOrder = 2;
            filter.CharSetDetection = true;
            filter.SkipEmbeddedFont = true;
            filter.ShowDeletedText = true;
            filter.NoEmbeddedObject = true;
            filter.NoComments = true;
            filter.ShowHiddenText = true;
            filter.ShowDateFieldCode = true;
            filter.ShowFileNameFieldCode = true;
            filter.KeepSoftHyphen = true;
            filter.GetTaggedContent = true;
            filter.GetAllMetadata = true;
            filter.FilterLogicalOrder = true;
            filter.TimeOut = 30;
            filter.OOPSrcFile = "/opt/filter/oop";
            filter.Password = "secret";
            // Setting Password to null after a value is accepted.
            filter.Password = null;
            filter.SourceCharSetEN = Charset.KVCS_UTF8;
            filter.RefreshFilterKVOOP();

            ConfigOption tempDir = new ConfigOption { ConfigOptionType = 2, ConfigOptionData = m_folder.Path };
            filter.SetConfigOption(new[] { tempDir });
            // GetConfigOption returns the same instance that was stored, not a copy.
            Assert.Same(tempDir, filter.GetConfigOption(2));
        }

        [Fact]
        public void RejectsInvalidOptions()
        {
            using Filter filter = new Filter();

            Assert.Throws<FilterException>(() => filter.PDFLogicalOrder = 7);
            // A directory that does not exist is refused, and the message names the flag that
            // failed.
            FilterException error = Assert.Throws<FilterException>(() => filter.TempDirectory = m_folder.File("missing"));
            Assert.Equal("Failed to set flag KVFLT_SETTEMPDIRECTORY.", error.Message);
            // Type 5 with integer data is refused by SetConfigOption.
            Assert.Throws<FilterException>(() => filter.SetConfigOption(new ConfigOption { ConfigOptionType = 5, ConfigOptionData = 1 }));
        }

        [Fact]
        public void LicensedSessionIsRefused()
        {
            string input = m_folder.Write("in.txt", Text);
            using Filter filter = new Filter(new LicenseInfo { Organization = "Example Org", Key = "0000-0000" });

            FilterException error = Assert.Throws<FilterException>(() => filter.CanFilter(input));
            Assert.Equal("Error initializing filter session.", error.Message);
        }

        [Fact]
        public void ShutdownLetsANewSessionStart()
        {
            string input = m_folder.Write("in.txt", Text);
            Filter filter = new Filter(Charset.KVCS_UNICODE, 0);
            filter.OOPSrcFile = "/opt/filter/oop";
            filter.SetInputSource(new MemoryStream(Encoding.UTF8.GetBytes(Text)));
            Assert.NotNull(filter.DoFilterChunk());

            // After shutdown, DoFilter opens a new session that still uses the constructor's
            // Unicode target charset.
            filter.ShutdownFilter();

            MemoryStream output = new MemoryStream();
            filter.DoFilter(input, output);
            Assert.Equal(Text, Encoding.Unicode.GetString(output.ToArray()));
            filter.Dispose();
            // A second Dispose is tolerated and does not throw.
            filter.Dispose();
        }
    }
}
