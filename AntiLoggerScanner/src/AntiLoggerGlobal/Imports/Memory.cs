/*
 * Extension helpers for reading another process's memory: pointer arithmetic, raw byte reads
 * through ReadProcessMemory, and conversion of those bytes into structs or ASCII strings.
 * ReadStruct sizes its read with Marshal.SizeOf and passes the bytes to ToStruct; ReadString reads
 * a fixed-size buffer and trims it at the first NUL.
 */
using System;
using System.Text;

namespace AntiLoggerGlobal.Imports
{
    internal static class Memory
    {
        internal static IntPtr Increment(this IntPtr ptr, int amount)
        {
            return IntPtr.Add(ptr, amount);
        }

        internal static IntPtr Decrement(this IntPtr ptr, int amount)
        {
            return IntPtr.Subtract(ptr, amount);
        }

        internal static IntPtr Increment(this IntPtr ptr, uint amount)
        {
            return IntPtr.Add(ptr, (int)amount);
        }

        internal static IntPtr Decrement(this IntPtr ptr, uint amount)
        {
            return IntPtr.Subtract(ptr, (int)amount);
        }

        internal static T ToStruct<T>(this Byte[] data)
        {
            // The array is pinned so its address stays fixed while PtrToStructure copies from it.
            System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.Alloc(data, System.Runtime.InteropServices.GCHandleType.Pinned);
            T result = (T)System.Runtime.InteropServices.Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            handle.Free();
            return result;
        }

        internal static Byte[] ReadBytes(this System.Diagnostics.Process process, IntPtr baseAddress, int size)
        {
            nint bytesRead;
            Byte[] buffer = new Byte[size];
            // A failed or short read throws, so no caller parses a buffer with zeros in the unread
            // part.
            if (!AntiLoggerScanner.Imports.Imports.ReadProcessMemory(process.Handle, baseAddress, buffer, size, out bytesRead) || bytesRead != size)
            {
                throw new System.ComponentModel.Win32Exception();
            }
            return buffer;
        }

        internal static T ReadStruct<T>(this System.Diagnostics.Process process, IntPtr baseAddress)
        {
            // Marshal.SizeOf gives the unmanaged layout size of T, which is the number of bytes
            // PtrToStructure consumes.
            return process.ReadBytes(baseAddress, System.Runtime.InteropServices.Marshal.SizeOf(typeof(T))).ToStruct<T>();
        }

        internal static string ReadString(this System.Diagnostics.Process process, IntPtr baseAddress, int size)
        {
            Byte[] data = process.ReadBytes(baseAddress, size);
            // Bytes above 0x7F decode as '?' under ASCII.
            string result = Encoding.ASCII.GetString(data);
            // For the bytes "abc\0xy" this yields "abc"; with no NUL, all size characters are
            // returned.
            int nulPosition = result.IndexOf('\0');
            if (nulPosition < 0)
            {
                return result;
            }
            return result.Substring(0, nulPosition);
        }

    }
}
