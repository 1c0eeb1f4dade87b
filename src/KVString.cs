using System;
using System.Runtime.InteropServices;

namespace Lorrono.API.Filter
{
    /// <summary>
    /// A counted native string: cbSize bytes at pcString.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct KVString
    {
        public IntPtr pcString;

        public int cbSize;
    }
}
