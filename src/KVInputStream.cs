/*
 * Mirrors the engine's input stream so a managed object can stand in for it: each callback field
 * is marshalled as a native function pointer that calls into its delegate, and StreamIO fills the
 * fields from a .NET stream.
 */
using System;
using System.Runtime.InteropServices;

namespace Lorrono.API.Filter
{
    /// <summary>
    /// The engine's input stream: private data, size and the callbacks the engine reads through.
    /// The field order is the native struct's.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class KVInputStream
    {
        #region delegates

        /// <summary>
        /// Each delegate is declared StdCall to match how the engine invokes it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate bool del_fpOpen(IntPtr pInputStream);

        /// <summary>
        /// Returns the number of bytes copied into pBuffer; StreamIO's Read gives 0 at the end or
        /// on failure.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate uint del_fpRead(IntPtr pInputStream, IntPtr pBuffer, uint cbBuffer);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate bool del_fpSeek(IntPtr pInputStream, long lOffset, int nOrigin);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate long del_fpTell(IntPtr pInputStream);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate bool del_fpClose(IntPtr pInputStream);

        #endregion

        #region fields

        public IntPtr pInputStreamPrivateData;

        /// <summary>
        /// StreamIO sets -1 when the .NET stream cannot seek and so has no known length.
        /// </summary>
        public long lcbFilesize;

        [MarshalAs(UnmanagedType.FunctionPtr)]
        public del_fpOpen fpOpen;

        [MarshalAs(UnmanagedType.FunctionPtr)]
        public del_fpRead fpRead;

        [MarshalAs(UnmanagedType.FunctionPtr)]
        public del_fpSeek fpSeek;

        [MarshalAs(UnmanagedType.FunctionPtr)]
        public del_fpTell fpTell;

        [MarshalAs(UnmanagedType.FunctionPtr)]
        public del_fpClose fpClose;

        #endregion
    }
}
