using System;
using System.Runtime.InteropServices;

namespace Lorrono.API.Filter
{
    /// <summary>
    /// The engine's XMP result: byte order and charset of its strings, the packet, and
    /// nNoOfElements elements of <see cref="KVXmpInfoElem"/> back to back at pXmpInfoElems.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class KVXmpInfo
    {
        [MarshalAs(UnmanagedType.Bool)]
        public bool bIsLittleEndian;

        public Charset encoding;

        public KVString usXpacketData;

        public uint nNoOfElements;

        public IntPtr pXmpInfoElems;
    }
}
