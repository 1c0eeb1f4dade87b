namespace Lorrono.API.Filter
{
    /// <summary>
    /// The document format reported by format detection and used by the XML output configuration.
    /// </summary>
    public enum DocFormat
    {
        Unknown_Fmt = 0,
        ASCII_Text_Fmt = 2,
        PKZIP_Fmt = 157,
        OLE_Fmt = 217,
        PDF_Fmt = 230,
        HTML_Fmt = 236,
        XML_Fmt = 291,
        Unicode_Fmt = 293,
        MS_Word_XML_Fmt = 349,
        MS_Excel_XML_Fmt = 350,
        MS_Visio_XML_Fmt = 351,
        SO_Text_XML_Fmt = 352,
        SO_Spreadsheet_XML_Fmt = 353,
        SO_Presentation_XML_Fmt = 354
    }
}
