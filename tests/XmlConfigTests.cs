/*
 * Tests XML output configuration read from an INI file whose sections are named configN. Through
 * the public XMLConfigInfo setter and SetConfigOption, a file is applied; a missing one fails.
 * Through reflection, the private per-section reader is called directly to check how fields map,
 * how section and key case is ignored, how a section without a format or a missing section gives
 * null, and how long values are truncated.
 */
using System;
using System.Reflection;
using Xunit;

namespace Lorrono.API.Filter.Tests
{
    public class XmlConfigTests : IDisposable
    {
        /// <summary>
        /// Section and key names differ in case on purpose: "[CONFIG1]" and "ekvformat" must still
        /// be read.
        /// </summary>
        private const string Ini = "; XML output configuration\n"
            + "[config0]\n"
            + "eKVFormat = MS_Word_XML_Fmt\n"
            + "szRoot = w:document\n"
            + "szInContentElement = w:body\n"
            + "[CONFIG1]\n"
            + "ekvformat=352\n"
            + "szExMetaElement=meta:generator\n"
            + "[config100]\n"
            + "eKVFormat=PDF_Fmt\n"
            + "szInAttribute=xml:lang\n";

        private readonly TempFolder m_folder = new TempFolder();

        public void Dispose()
        {
            m_folder.Dispose();
        }

        [Fact]
        public void AppliesTheSectionsOfAnIniFile()
        {
            string ini = m_folder.Write("xml.ini", Ini);
            using Filter filter = new Filter();

            // The setter reads the file straight away, which is why a missing path throws at
            // assignment.
            filter.XMLConfigInfo = ini;
            ConfigOption option = new ConfigOption { ConfigOptionType = 3, ConfigOptionData = ini };
            filter.SetConfigOption(option);

            // The option object is stored by reference and handed back unchanged.
            Assert.Same(option, filter.GetConfigOption(3));
        }

        [Fact]
        public void MissingIniFileThrows()
        {
            using Filter filter = new Filter();

            FilterException error = Assert.Throws<FilterException>(() => filter.XMLConfigInfo = m_folder.File("missing.ini"));
            // The message must match exactly, prefix included.
            Assert.Equal("XMLConfigInfo Error: XML config ini file not found.", error.Message);
        }

        /// <summary>
        /// Reads one configN section the way the XMLConfigInfo setter does.
        /// </summary>
        private static object ReadSection(Filter filter, string ini, int n)
        {
            // The private reader takes the INI path and a section number and returns a config
            // object or null. The call depends on that method name and signature staying the same.
            MethodInfo read = typeof(Filter).GetMethod("GetKVXMLConfigInfo", BindingFlags.NonPublic | BindingFlags.Instance);
            return read.Invoke(filter, new object[] { ini, n });
        }

        private static object Property(object config, string name)
        {
            // The config type is not public, so its properties are read by name; a wrong name
            // throws NullReferenceException here.
            return config.GetType().GetProperty(name).GetValue(config);
        }

        [Fact]
        public void ReadsEachSectionThroughTheIniReader()
        {
            // Adds a section with an unparseable format and another whose 3,000-character root
            // runs past the length limit.
            string ini = m_folder.Write("xml.ini", Ini + "[config2]\nszRoot=no format\n[config3]\neKVFormat=2\nszRoot=" + new string('r', 3000) + "\n");
            using Filter filter = new Filter();

            object word = ReadSection(filter, ini, 0);
            Assert.Equal(DocFormat.MS_Word_XML_Fmt, Property(word, "DocFormat"));
            Assert.Equal("w:document", Property(word, "Root"));
            Assert.Equal("w:body", Property(word, "IncludeContent"));
            // A key the section does not set reads as an empty string, not null.
            Assert.Equal("", Property(word, "IncludeAttribute"));

            object text = ReadSection(filter, ini, 1);
            // The numeric format value 352 is expected to resolve to SO_Text_XML_Fmt.
            Assert.Equal(DocFormat.SO_Text_XML_Fmt, Property(text, "DocFormat"));
            Assert.Equal("meta:generator", Property(text, "ExcludeMeta"));

            // Section 100 is read even though its number is far from the others. Its PDF_Fmt value
            // is expected to come back as Unknown_Fmt.
            Assert.Equal(DocFormat.Unknown_Fmt, Property(ReadSection(filter, ini, 100), "DocFormat"));
            // A section whose format does not parse gives null, as does section 4, which is
            // absent.
            Assert.Null(ReadSection(filter, ini, 2));
            Assert.Null(ReadSection(filter, ini, 4));
            // The 3,000-character value is cut to 2,047 characters.
            Assert.Equal(2047, ((string)Property(ReadSection(filter, ini, 3), "Root")).Length);
        }
    }
}
