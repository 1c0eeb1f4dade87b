namespace Lorrono.API.Filter
{
    /// <summary>
    /// The character sets the engine reads and writes. KVCS_UNICODE and KVCS_UTF16 are UTF-16,
    /// little-endian unless a caller asks for big-endian.
    /// </summary>
    public enum Charset
    {
        KVCS_UNKNOWN = 0,
        KVCS_UTF8 = 1,
        KVCS_UNICODE = 2,
        KVCS_UTF16 = 3,
        KVCS_8859_1 = 4
    }
}
