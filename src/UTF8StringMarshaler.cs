using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Lorrono.API.Filter
{
    /// <summary>
    /// Marshals a managed string as a zero-terminated UTF-8 copy, and back.
    /// </summary>
    internal class UTF8StringMarshaler : ICustomMarshaler
    {
        #region members

        private static readonly UTF8StringMarshaler m_instance = new UTF8StringMarshaler();

        #endregion

        #region methods

        /// <summary>
        /// Returns the marshaler; the runtime calls this once per cookie.
        /// </summary>
        public static ICustomMarshaler GetInstance(string cookie)
        {
            return m_instance;
        }

        /// <summary>
        /// Copies the string into a new unmanaged block; null gives a null pointer.
        /// </summary>
        public IntPtr MarshalManagedToNative(object managedObj)
        {
            string text = managedObj as string;
            if (text == null)
            {
                return IntPtr.Zero;
            }

            byte[] bytes = Encoding.UTF8.GetBytes(text);
            IntPtr native = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, native, bytes.Length);
            Marshal.WriteByte(native, bytes.Length, 0);
            return native;
        }

        /// <summary>
        /// Reads a zero-terminated UTF-8 string; a null pointer gives null.
        /// </summary>
        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            return Marshal.PtrToStringUTF8(pNativeData);
        }

        /// <summary>
        /// Frees a block made by MarshalManagedToNative.
        /// </summary>
        public void CleanUpNativeData(IntPtr pNativeData)
        {
            if (pNativeData != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pNativeData);
            }
        }

        /// <summary>
        /// Nothing managed is held.
        /// </summary>
        public void CleanUpManagedData(object managedObj)
        {
        }

        /// <summary>
        /// The native data is a pointer, not a fixed-size value.
        /// </summary>
        public int GetNativeDataSize()
        {
            return -1;
        }

        #endregion
    }
}
