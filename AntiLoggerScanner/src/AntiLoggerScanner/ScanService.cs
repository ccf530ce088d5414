using AbCommons.Models;
using AbLog.Commons.Interfaces;
using AntiLoggerGlobal.Enums;
using AntiLoggerGlobal.Helper;
using AntiLoggerGlobal.Imports;
using AntiLoggerGlobal.Models;
using AntiLoggerScanner.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using static AntiLoggerScanner.Delegates.ScanDelegates;
using static AntiLoggerScanner.Imports.Imports;

namespace AntiLoggerScanner
{
    /// <summary>
    /// Scans running processes: reads the import table of each process image out of the
    /// process's memory and reports the images that import functions which capture the keyboard
    /// or watch the clipboard.
    /// </summary>
    internal class ScanService
    {
        private const ServiceType _serviceType = ServiceType.ProcessScan;
        /// <summary>Guards against garbage headers: no real image has more imports than this.</summary>
        private const int _maxImportEntries = 4096;

        /// <summary>Hooks, asynchronous key state and raw input, each of which reads keys typed in other programs.</summary>
        private static readonly string[] _keyloggerImports = { "SetWindowsHookExA", "SetWindowsHookExW", "GetAsyncKeyState" };
        private static readonly string[] _rawInputImports = { "RegisterRawInputDevices", "GetRawInputData" };
        /// <summary>Functions that are told of every change of the clipboard.</summary>
        private static readonly string[] _clipboardImports = { "SetClipboardViewer", "AddClipboardFormatListener" };

        internal ProgressUpdateInternally UpdateProgress;
        internal EntryFound FoundEntry;
        internal ScanFinishedInternally FinishScan;
        internal ScanFinishedInternally FinishSingleScan;

        private readonly IAbLog _log;
        private readonly Whitelist _whitelist;
        private readonly CertificateHelper _certificateHelper;
        /// <summary>The context of the thread that created the service; findings are raised there.</summary>
        private readonly SynchronizationContext _context;

        internal ScanService(AppInformation appInfo, IAbLog log, Whitelist whitelist)
        {
            _log = log;
            _whitelist = whitelist;
            _certificateHelper = new CertificateHelper(log);
            _context = SynchronizationContext.Current;
        }

        /// <summary>
        /// Scans every running process off the calling thread, reporting progress from 0 to 100
        /// and finishing exactly once, also after a cancel or an error.
        /// </summary>
        internal Task ScanProcesses(CancellationToken token, bool scanKeylogger, bool scanClipboard, bool scanCertificates)
        {
            return Task.Run(() =>
            {
                try
                {
                    _log?.Info("Start scanning processes...");
                    UpdateProgress?.Invoke(_serviceType, 0);
                    Process[] processes = Process.GetProcesses();
                    var reportedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < processes.Length && !token.IsCancellationRequested; i++)
                    {
                        ThreatEntry entry = CheckProcess(processes[i], scanKeylogger, scanClipboard, scanCertificates);
                        if (entry != null && reportedPaths.Add(entry.Path))
                        {
                            Report(entry);
                        }
                        else
                        {
                            processes[i].Dispose();
                        }
                        UpdateProgress?.Invoke(_serviceType, (i + 1) * 100 / processes.Length);
                    }
                }
                catch (Exception ex)
                {
                    _log?.Error("Error while scanning processes", ex);
                }
                finally
                {
                    FinishScan?.Invoke(_serviceType);
                }
            });
        }

        /// <summary>Scans one process; several calls may run at once.</summary>
        internal Task ScanProcess(Process process, bool scanKeylogger, bool scanClipboard, bool scanCertificates)
        {
            return Task.Run(() =>
            {
                try
                {
                    ThreatEntry entry = CheckProcess(process, scanKeylogger, scanClipboard, scanCertificates);
                    if (entry != null)
                    {
                        Report(entry);
                    }
                }
                catch (Exception ex)
                {
                    _log?.Error($"Error while scanning process {process?.Id}", ex);
                }
                finally
                {
                    FinishSingleScan?.Invoke(_serviceType);
                }
            });
        }

        private void Report(ThreatEntry entry)
        {
            if (_context != null)
            {
                _context.Send(_ => FoundEntry?.Invoke(entry), null);
            }
            else
            {
                FoundEntry?.Invoke(entry);
            }
        }

        /// <summary>The finding for the process, or null when it is skipped, can't be read or looks harmless.</summary>
        private ThreatEntry CheckProcess(Process process, bool scanKeylogger, bool scanClipboard, bool scanCertificates)
        {
            if (process == null || process.Id == Environment.ProcessId || process.Id == 0 || process.Id == 4 || IsWhitelisted(process.ProcessName))
            {
                return null;
            }

            string path;
            HashSet<string> imports;
            try
            {
                ProcessModule mainModule = process.MainModule;
                if (mainModule == null)
                {
                    return null;
                }
                path = mainModule.FileName;
                imports = ReadImportedFunctions(process, mainModule.BaseAddress);
            }
            catch (Exception ex) when (ex is Win32Exception || ex is InvalidOperationException || ex is NotSupportedException)
            {
                _log?.Info($"Can't open process {process.ProcessName} ({process.Id}): {ex.Message}");
                return null;
            }

            bool capturesKeyboard = _keyloggerImports.Any(imports.Contains) || _rawInputImports.All(imports.Contains);
            bool watchesClipboard = _clipboardImports.Any(imports.Contains);
            if (!(scanKeylogger && capturesKeyboard) && !(scanClipboard && watchesClipboard))
            {
                return null;
            }
            if (scanCertificates && _certificateHelper.HasValidCertificate(process))
            {
                return null;
            }

            _log?.Info($"Suspicious imports in {path}");
            return new ThreatEntry
            {
                Type = ThreatType.KeyLogger,
                Name = process.ProcessName,
                Path = path,
                Origin = path,
                Process = process,
                Status = ThreatStatus.Default
            };
        }

        private bool IsWhitelisted(string processName)
        {
            var names = new[] { processName, processName + ".exe" };
            return names.Any(name => WhitelistHelper.InternalProcessWhitelist.Contains(name)
                || (_whitelist?.Entries?.Any(entry => entry.Equals(name, StringComparison.OrdinalIgnoreCase)) ?? false));
        }

        /// <summary>
        /// The names of the functions the image imports, read from its import table in the
        /// process's memory. A failed read throws, each header is checked before it is followed,
        /// and no address beyond the image is read.
        /// </summary>
        private static HashSet<string> ReadImportedFunctions(Process process, IntPtr imageBase)
        {
            var functions = new HashSet<string>(StringComparer.Ordinal);

            IMAGE_DOS_HEADER dosHeader = process.ReadStruct<IMAGE_DOS_HEADER>(imageBase);
            if (dosHeader.e_magic != ImageDosSignature)
            {
                return functions;
            }
            IntPtr ntHeaders = imageBase.Increment(dosHeader.e_lfanew);
            if (BitConverter.ToUInt32(process.ReadBytes(ntHeaders, sizeof(uint)), 0) != ImageNtSignature)
            {
                return functions;
            }
            IntPtr optionalHeader = ntHeaders.Increment(sizeof(uint) + Marshal.SizeOf<IMAGE_FILE_HEADER>());
            ushort magic = BitConverter.ToUInt16(process.ReadBytes(optionalHeader, sizeof(ushort)), 0);

            IMAGE_DATA_DIRECTORY importDirectory;
            uint sizeOfImage;
            if (magic == ImageNtOptionalHeader64Magic)
            {
                IMAGE_OPTIONAL_HEADER64 header = process.ReadStruct<IMAGE_OPTIONAL_HEADER64>(optionalHeader);
                importDirectory = header.DataDirectory[ImageDirectoryEntryImport];
                sizeOfImage = header.SizeOfImage;
            }
            else if (magic == ImageNtOptionalHeader32Magic)
            {
                IMAGE_OPTIONAL_HEADER32 header = process.ReadStruct<IMAGE_OPTIONAL_HEADER32>(optionalHeader);
                importDirectory = header.DataDirectory[ImageDirectoryEntryImport];
                sizeOfImage = header.SizeOfImage;
            }
            else
            {
                return functions;
            }

            bool is64Bit = magic == ImageNtOptionalHeader64Magic;
            int thunkSize = is64Bit ? sizeof(ulong) : sizeof(uint);
            ulong ordinalFlag = is64Bit ? 0x8000000000000000UL : 0x80000000UL;
            uint descriptorSize = (uint)Marshal.SizeOf<IMAGE_IMPORT_DESCRIPTOR>();

            for (uint offset = 0; offset + descriptorSize <= importDirectory.Size && importDirectory.VirtualAddress + offset < sizeOfImage; offset += descriptorSize)
            {
                IMAGE_IMPORT_DESCRIPTOR descriptor = process.ReadStruct<IMAGE_IMPORT_DESCRIPTOR>(imageBase.Increment(importDirectory.VirtualAddress + offset));
                if (descriptor.Name == 0 && descriptor.FirstThunk == 0)
                {
                    break;
                }
                // The loader overwrites FirstThunk with addresses, so the names are read from
                // OriginalFirstThunk where there is one.
                uint thunkTable = descriptor.OriginalFirstThunk != 0 ? descriptor.OriginalFirstThunk : descriptor.FirstThunk;
                for (int index = 0; index < _maxImportEntries && thunkTable + (uint)(index * thunkSize) < sizeOfImage; index++)
                {
                    byte[] raw = process.ReadBytes(imageBase.Increment(thunkTable + (uint)(index * thunkSize)), thunkSize);
                    ulong thunk = is64Bit ? BitConverter.ToUInt64(raw, 0) : BitConverter.ToUInt32(raw, 0);
                    if (thunk == 0)
                    {
                        break;
                    }
                    // Imports by ordinal have no name, and a resolved address lies beyond the image.
                    if ((thunk & ordinalFlag) == 0 && thunk < sizeOfImage)
                    {
                        // The name follows the two-byte hint of IMAGE_IMPORT_BY_NAME.
                        functions.Add(process.ReadString(imageBase.Increment((uint)thunk + sizeof(ushort)), 256));
                    }
                }
            }
            return functions;
        }
    }
}
