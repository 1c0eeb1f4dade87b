namespace Lorrono.API.Filter
{
    /// <summary>
    /// How the filter input or output is given: not yet, as a file name, or as a stream.
    /// </summary>
    internal enum KVFilterMode
    {
        UNKNOWN,
        FILE,
        STREAM
    }
}
