using System;
using System.Runtime.InteropServices;

namespace Lorrono.API.Filter
{
    /// <summary>
    /// The engine's summary: nElem elements of <see cref="KVSumInfoElemEx"/> back to back at pElem.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class KVSummaryInfoEx
    {
        public int nElem;

        public IntPtr pElem;
    }
}
