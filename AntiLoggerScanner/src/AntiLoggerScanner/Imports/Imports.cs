using System;
using System.Runtime.InteropServices;

namespace AntiLoggerScanner.Imports
{
    /// <summary>
    /// The kernel32 call that reads another process's memory, and the PE header layouts the scan
    /// reads from a process image.
    /// </summary>
    internal static class Imports
    {
        /// <summary>
        /// The PE format's required e_magic value at the start of every image.
        /// </summary>
        internal const ushort ImageDosSignature = 0x5A4D;
        /// <summary>
        /// Read as a uint at offset e_lfanew. The file header follows these 4 bytes.
        /// </summary>
        internal const uint ImageNtSignature = 0x00004550;
        /// <summary>
        /// Magic selects the optional header layout: 0x10B for the 32-bit one, 0x20B for the 64-bit
        /// one. The two differ in size, so reading the wrong one misplaces DataDirectory.
        /// </summary>
        internal const ushort ImageNtOptionalHeader32Magic = 0x10B;
        internal const ushort ImageNtOptionalHeader64Magic = 0x20B;
        /// <summary>
        /// Index of the import table in DataDirectory. Its VirtualAddress is an RVA from the image
        /// base.
        /// </summary>
        internal const int ImageDirectoryEntryImport = 1;

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool ReadProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, [Out] byte[] lpBuffer, nint dwSize, out nint lpNumberOfBytesRead);

        /// <summary>
        /// Field order and sizes follow the PE format so bytes read from another process map onto
        /// it. The header is 64 bytes, and e_lfanew is its last 4.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct IMAGE_DOS_HEADER
        {
            public ushort e_magic;
            public ushort e_cblp;
            public ushort e_cp;
            public ushort e_crlc;
            public ushort e_cparhdr;
            public ushort e_minalloc;
            public ushort e_maxalloc;
            public ushort e_ss;
            public ushort e_sp;
            public ushort e_csum;
            public ushort e_ip;
            public ushort e_cs;
            public ushort e_lfarlc;
            public ushort e_ovno;
            /// <summary>
            /// ByValArray with SizeConst embeds the array inline, which keeps the struct at its
            /// fixed 64 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public ushort[] e_res;
            public ushort e_oemid;
            public ushort e_oeminfo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public ushort[] e_res2;
            public int e_lfanew;
        }

        /// <summary>
        /// 20 bytes. SizeOfOptionalHeader gives the length of the optional header that follows.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct IMAGE_FILE_HEADER
        {
            public ushort Machine;
            public ushort NumberOfSections;
            public uint TimeDateStamp;
            public uint PointerToSymbolTable;
            public uint NumberOfSymbols;
            public ushort SizeOfOptionalHeader;
            public ushort Characteristics;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct IMAGE_DATA_DIRECTORY
        {
            public uint VirtualAddress;
            public uint Size;
        }

        /// <summary>
        /// 224 bytes: 96 of fields plus 16 directories of 8. Unlike the 64-bit form it has
        /// BaseOfData and a 4-byte ImageBase.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct IMAGE_OPTIONAL_HEADER32
        {
            public ushort Magic;
            public byte MajorLinkerVersion;
            public byte MinorLinkerVersion;
            public uint SizeOfCode;
            public uint SizeOfInitializedData;
            public uint SizeOfUninitializedData;
            public uint AddressOfEntryPoint;
            public uint BaseOfCode;
            public uint BaseOfData;
            public uint ImageBase;
            public uint SectionAlignment;
            public uint FileAlignment;
            public ushort MajorOperatingSystemVersion;
            public ushort MinorOperatingSystemVersion;
            public ushort MajorImageVersion;
            public ushort MinorImageVersion;
            public ushort MajorSubsystemVersion;
            public ushort MinorSubsystemVersion;
            public uint Win32VersionValue;
            public uint SizeOfImage;
            public uint SizeOfHeaders;
            public uint CheckSum;
            public ushort Subsystem;
            public ushort DllCharacteristics;
            public uint SizeOfStackReserve;
            public uint SizeOfStackCommit;
            public uint SizeOfHeapReserve;
            public uint SizeOfHeapCommit;
            public uint LoaderFlags;
            public uint NumberOfRvaAndSizes;
            /// <summary>
            /// Always 16 slots here. NumberOfRvaAndSizes says how many of them the image fills.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public IMAGE_DATA_DIRECTORY[] DataDirectory;
        }

        /// <summary>
        /// 240 bytes: 112 of fields plus 128 of directories. ImageBase and the stack and heap sizes
        /// are 8 bytes each, and there is no BaseOfData.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct IMAGE_OPTIONAL_HEADER64
        {
            public ushort Magic;
            public byte MajorLinkerVersion;
            public byte MinorLinkerVersion;
            public uint SizeOfCode;
            public uint SizeOfInitializedData;
            public uint SizeOfUninitializedData;
            public uint AddressOfEntryPoint;
            public uint BaseOfCode;
            public ulong ImageBase;
            public uint SectionAlignment;
            public uint FileAlignment;
            public ushort MajorOperatingSystemVersion;
            public ushort MinorOperatingSystemVersion;
            public ushort MajorImageVersion;
            public ushort MinorImageVersion;
            public ushort MajorSubsystemVersion;
            public ushort MinorSubsystemVersion;
            public uint Win32VersionValue;
            public uint SizeOfImage;
            public uint SizeOfHeaders;
            public uint CheckSum;
            public ushort Subsystem;
            public ushort DllCharacteristics;
            public ulong SizeOfStackReserve;
            public ulong SizeOfStackCommit;
            public ulong SizeOfHeapReserve;
            public ulong SizeOfHeapCommit;
            public uint LoaderFlags;
            public uint NumberOfRvaAndSizes;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public IMAGE_DATA_DIRECTORY[] DataDirectory;
        }

        /// <summary>
        /// 20 bytes each. The import table is an array of these ended by an all-zero entry.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct IMAGE_IMPORT_DESCRIPTOR
        {
            /// <summary>
            /// RVA of the lookup table that names the imported functions.
            /// </summary>
            public uint OriginalFirstThunk;
            public uint TimeDateStamp;
            public uint ForwarderChain;
            /// <summary>
            /// RVA of the imported DLL's name, a null-terminated string.
            /// </summary>
            public uint Name;
            /// <summary>
            /// RVA of the address table the loader fills with the resolved addresses.
            /// </summary>
            public uint FirstThunk;
        }
    }
}
