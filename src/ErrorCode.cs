namespace Lorrono.API.Filter
{
    /// <summary>
    /// The error codes returned by the filter engine and carried by <see cref="FilterException"/>.
    /// </summary>
    public enum ErrorCode
    {
        KVERR_Success = 0,
        KVERR_DLLNotFound = 1,
        KVERR_processCancelled = 2,
        KVERR_OutOfCore = 3,
        KVERR_badInputStream = 4,
        KVERR_badOutputType = 5,
        KVERR_General = 6,
        KVERR_FormatNotSupported = 7,
        KVERR_PasswordProtected = 8,
        KVERR_ADSNotFound = 9,
        KVERR_AutoDetFail = 10,
        KVERR_AutoDetNoFormat = 11,
        KVERR_ReaderInitError = 12,
        KVERR_NoReader = 13,
        KVERR_CreateOutputFileFailed = 14
    }
}
