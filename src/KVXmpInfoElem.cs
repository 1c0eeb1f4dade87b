using System.Runtime.InteropServices;

namespace Lorrono.API.Filter
{
    /// <summary>
    /// One native XMP property: its path and its value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct KVXmpInfoElem
    {
        public KVString usXPathToElement;

        public KVString usValue;
    }
}
