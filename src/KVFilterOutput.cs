using System;
using System.Runtime.InteropServices;

namespace Lorrono.API.Filter
{
    /// <summary>
    /// One chunk of filtered text; the engine allocates pcText and FilterFreeMemory frees it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class KVFilterOutput
    {
        public IntPtr pcText;

        public int cbText;
    }
}
