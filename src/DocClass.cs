namespace Lorrono.API.Filter
{
    /// <summary>
    /// The document class reported by format detection.
    /// </summary>
    public enum DocClass
    {
        AutoDetFail = -1,
        AutoDetNoFormat = 0,
        adWORDPROCESSOR = 1,
        adENCAPSULATION = 8,
        adDESKTOPPUBLSH = 10
    }
}
