using System;
using System.Runtime.InteropServices;

namespace Lorrono.API.Filter
{
    /// <summary>
    /// One native summary element (24 bytes): validity, type, data (a value or a pointer, by type)
    /// and the element's name.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct KVSumInfoElemEx
    {
        public int isValid;

        public int type;

        public IntPtr data;

        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public string pcType;
    }
}
