/*
 * Drives a USB HID device that runs either an application or a bootloader, exchanging 65-byte
 * reports through per-job read and write handles opened on the interface path found by
 * TryToFindHIDDeviceFromVIDPID. Worker threads query, erase, read, verify, program or reset, and
 * store result codes in fields: 1 for success, 2 for a failed exchange, 3 for a verify mismatch.
 * tmr_ThreadStatus_Tick polls the worker chosen by bootloaderState, handles each finished one
 * once, logs it and chains the firmware upgrade steps. A bootloader query must come first, since
 * it sets the regions, their 0xFF buffers, bytesPerPacket and bytesPerAddress, which loadHexFile,
 * ReadRegions and ProgramRegions use.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace HIDBootLoader
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// One region from the bootloader query: type 3 is the config region, handled apart; the
        /// base and size are in device addresses, so its buffer holds sizeInAddress *
        /// bytesPerAddress bytes.
        /// </summary>
        private struct MEMORY_REGION
        {
            public byte type;
            public uint programmedLocationsBaseAddress;
            public uint sizeInAddress;
        }

        /// <summary>
        /// Blocks from malloc are released with free, as TryToFindHIDDeviceFromVIDPID and
        /// QueryBootloader do; the A variants take sbyte* strings.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern unsafe void* CreateFileA(sbyte* fileName, uint desiredAccess, uint shareMode, void* securityAttributes, uint creationDisposition, uint flagsAndAttributes, void* templateFile);
        [DllImport("kernel32.dll")]
        private static extern uint GetLastError();
        [DllImport("kernel32.dll")]
        private static extern unsafe int CloseHandle(void* handle);
        [DllImport("kernel32.dll")]
        private static extern unsafe int ReadFile(void* handle, byte* buffer, uint bytesToRead, uint* bytesRead, void* overlapped);
        [DllImport("kernel32.dll")]
        private static extern unsafe int WriteFile(void* handle, byte* buffer, uint bytesToWrite, uint* bytesWritten, void* overlapped);
        [DllImport("msvcrt.dll")]
        private static extern unsafe void* malloc(UIntPtr size);
        [DllImport("msvcrt.dll")]
        private static extern unsafe void free(void* block);
        [DllImport("msvcrt.dll")]
        private static extern unsafe int atoi(sbyte* text);
        [DllImport("hid.dll")]
        private static extern void HidD_GetHidGuid(out Guid hidGuid);
        [DllImport("setupapi.dll")]
        private static extern unsafe void* SetupDiGetClassDevsA(ref Guid classGuid, void* enumerator, void* parent, uint flags);
        [DllImport("setupapi.dll")]
        private static extern unsafe int SetupDiEnumDeviceInterfaces(void* deviceInfoSet, void* deviceInfoData, ref Guid interfaceClassGuid, uint memberIndex, byte* deviceInterfaceData);
        [DllImport("setupapi.dll")]
        private static extern unsafe int SetupDiGetDeviceInterfaceDetailA(void* deviceInfoSet, byte* deviceInterfaceData, sbyte* detail, uint detailSize, uint* requiredSize, void* deviceInfoData);
        [DllImport("setupapi.dll")]
        private static extern unsafe int SetupDiDestroyDeviceInfoList(void* deviceInfoSet);
        [DllImport("user32.dll")]
        private static extern unsafe void* RegisterDeviceNotificationA(IntPtr recipient, byte* notificationFilter, uint flags);

        /// <summary>
        /// A malloc'd SP_DEVICE_INTERFACE_DETAIL_DATA_A block; the path that RunOnHidDevice opens
        /// starts at + 4.
        /// </summary>
        private unsafe sbyte* myDevicePathName;
        /// <summary>
        /// The tick treats 2 as the application being attached.
        /// </summary>
        private int TypeOfDeviceAttached;
        private bool deviceAttached;
        /// <summary>
        /// -1 leaves the tick with nothing to watch; 0 to 5 index the tick's worker, result and
        /// name arrays.
        /// </summary>
        private int bootloaderState = -1;
        private int bootloaderId;
        private bool enablePrint;
        private uint lError, readError;
        private Thread QueryThread, EraseThread, ReadThread, VerifyThread, ProgramThread, ResetThread, SearchMeterThread, ReadoutMeterThread;
        /// <summary>
        /// A worker sets its own field when it ends; the tick reads it once the thread is no longer
        /// alive.
        /// </summary>
        private int QueryThreadResults, EraseThreadResults, ReadThreadResults, VerifyThreadResults, ProgramThreadResults, ResetThreadResults;
        /// <summary>
        /// QueryBootloader fills at most six entries.
        /// </summary>
        private MEMORY_REGION[] memoryRegions = new MEMORY_REGION[6];
        private byte memoryRegionsDetected;
        private byte bytesPerAddress;
        private unsafe byte* pData, pData0, pData1, pData2, pData3, pData4, pData5;
        /// <summary>
        /// QueryBootloader raises ckbox_ConfigWordProgramming_restore when any region has type 3;
        /// nothing shown here clears it.
        /// </summary>
        private bool unlockStatus, btn_OpenHexFile_restore, btn_ExportHex_restore, btn_ProgramVerify_restore, btn_ReadDevice_restore,
            btn_EraseDevice_restore, btn_Verify_restore, btn_ResetDevice_restore, ckbox_ConfigWordProgramming_restore;
        private string strFWVer = "";
        private string pathFWUpgrade;
        private int FlagTestCompleto;
        // Reports the bootloader takes at once, from its query.
        private byte bytesPerPacket;
        // The first address where the device differs from the regions (verify result 3).
        private uint verifyErrorAddress;
        // Bytes written and compared by the program worker, of byteTotali, for progressBar_Status.
        private uint byteTrattati, byteTotali;
        // True from the restart into the bootloader until the upgraded application answers.
        private bool aggiornamentoInCorso;
        // The last worker whose end tmr_ThreadStatus_Tick has handled.
        private Thread workerGestito;

        /// <summary>
        /// Two uppercase digits per byte, zero-padded: 0x1A00 with bytes 4 gives "00001A00".
        /// </summary>
        private string HexToString(uint value, int bytes)
        {
            return value.ToString("X" + (bytes * 2));
        }

        // WM_DEVICECHANGE for the HID interface class: DEV_BROADCAST_DEVICEINTERFACE (size, type 5, 0, GUID).
        private unsafe void RegisterForDeviceNotifications()
        {
            Guid hidGuid;
            HidD_GetHidGuid(out hidGuid);
            // Layout used: the size at 0, the device type at 4, the class GUID at 12, which fills
            // the block to byte 28.
            byte* filter = stackalloc byte[32];
            *(uint*)filter = 32;
            *(uint*)(filter + 4) = 5;
            *(Guid*)(filter + 12) = hidGuid;
            // Flag 0 names a window handle, so the notifications arrive as messages to this form.
            RegisterDeviceNotificationA(Handle, filter, 0);
        }

        /// <summary>
        /// Walks the present HID interfaces and keeps the detail block of the first whose path holds
        /// vidPid (any case) in myDevicePathName. The block is never freed here: DeviceRemoved frees
        /// the one a device was attached with.
        /// </summary>
        private unsafe bool TryToFindHIDDeviceFromVIDPID(string vidPid)
        {
            Guid hidGuid;
            HidD_GetHidGuid(out hidGuid);
            // 0x12: DIGCF_PRESENT | DIGCF_DEVICEINTERFACE.
            void* deviceInfoSet = SetupDiGetClassDevsA(ref hidGuid, null, null, 0x12);
            // SP_DEVICE_INTERFACE_DATA: size, class GUID, flags, a pointer-sized reserved field.
            byte* interfaceData = stackalloc byte[32];
            *(uint*)interfaceData = (uint)(24 + IntPtr.Size);
            bool found = false;
            // The loop ends on a match or when the enumeration call fails, as it does past the
            // last interface.
            for (uint index = 0; !found && SetupDiEnumDeviceInterfaces(deviceInfoSet, null, ref hidGuid, index, interfaceData) != 0; index++)
            {
                uint size = 0;
                // This first call has no buffer and only yields the size the detail block needs.
                SetupDiGetDeviceInterfaceDetailA(deviceInfoSet, interfaceData, null, 0, &size, null);
                sbyte* detail = (sbyte*)malloc((UIntPtr)size);
                // cbSize of SP_DEVICE_INTERFACE_DETAIL_DATA_A; the path follows it at + 4.
                *(uint*)detail = IntPtr.Size == 8 ? 8u : 5u;
                // Both sides are lowercased, so the case of the VID/PID text does not matter.
                if (SetupDiGetDeviceInterfaceDetailA(deviceInfoSet, interfaceData, detail, size, null, null) != 0
                    && new string(detail + 4).ToLowerInvariant().Contains(vidPid.ToLowerInvariant()))
                {
                    // The field now owns the block; the else branch frees blocks that do not
                    // match.
                    myDevicePathName = detail;
                    found = true;
                }
                else
                {
                    free(detail);
                }
            }
            // Only the device info set is destroyed; the detail block was allocated apart and
            // stays valid.
            SetupDiDestroyDeviceInfoList(deviceInfoSet);
            return found;
        }

        private void MyCallBackOnWM_DEVICECHANGE(ref Message m)
        {
            // Arrival and removal alike lead to a fresh search by TryToFindMyDevice.
            TryToFindMyDevice();
        }

        // Commands, the first byte of a report (stubs/hid/hidstub.c lists them): application (PID 003f)
        // 0x01 version, 0x09 restart into the bootloader; bootloader (PID 003c) 0x02 to 0x08.
        private unsafe delegate int HidDeviceJob(void* writeHandle, void* readHandle);

        // A worker's job, on handles of its own to the device.
        private unsafe int RunOnHidDevice(HidDeviceJob job)
        {
            // 0x40000000 and 0x80000000 are GENERIC_WRITE and GENERIC_READ, 0x3 shares read and
            // write, 3 is OPEN_EXISTING; flags 0 make the I/O synchronous, so ReadFile blocks
            // until a report comes.
            void* writeHandle = CreateFileA(myDevicePathName + 4, 0x40000000u, 0x3, null, 3, 0, null);
            void* readHandle = CreateFileA(myDevicePathName + 4, 0x80000000u, 0x3, null, 3, 0, null);
            // Both handles are closed after the job returns, whatever its result.
            int result = job(writeHandle, readHandle);
            CloseHandle(writeHandle);
            CloseHandle(readHandle);
            return result;
        }

        // Report id 0, the command, [1..4] the address (LE), [5] the byte count.
        private byte[] HidReport(byte command, uint address, byte count)
        {
            // Report ID 0 plus a 64-byte payload. HidReport(0x07, 0x1000, 56) gives [1] 0x07,
            // [2..5] 00 10 00 00, [6] 56.
            byte[] report = new byte[65];
            report[1] = command;
            BitConverter.GetBytes(address).CopyTo(report, 2);
            report[6] = count;
            return report;
        }

        // Writes the report and, given a read handle, reads the reply into it.
        private unsafe bool HidExchange(void* writeHandle, void* readHandle, byte[] report)
        {
            uint count;
            fixed (byte* buffer = report)
            {
                // The read is tried only after a successful write, and the reply overwrites the
                // same array, so callers read results from report.
                return WriteFile(writeHandle, buffer, 65, &count, null) != 0
                    && (readHandle == null || ReadFile(readHandle, buffer, 65, &count, null) != 0);
            }
        }

        private unsafe void QueryThreadStart_BL()
        {
            // Must run before the other workers, since it sets the regions and packet sizes they
            // use.
            QueryThreadResults = RunOnHidDevice(QueryBootloader);
        }

        // Takes the bootloader's memory regions and allocates a buffer of 0xFF for each.
        private unsafe int QueryBootloader(void* writeHandle, void* readHandle)
        {
            // The reply holds [2] the packet size, [3] the family, then 9-byte records from [4]:
            // type, base and size (both LE).
            byte[] report = HidReport(0x02, 0, 0);
            if (!HidExchange(writeHandle, readHandle, report))
            {
                return 2;
            }
            bytesPerPacket = report[2];
            // Family 2 (16-bit cores) keeps two bytes at each address, the others one.
            bytesPerAddress = (byte)(report[3] == 2 ? 2 : 1);
            memoryRegionsDetected = 0;
            // Records sit at k = 4, 13, 22 and so on; a type of 0xFF ends them, and the sixth
            // record's last byte is at 57.
            for (int k = 4; memoryRegionsDetected < 6 && report[k] != 0xFF; k += 9)
            {
                MEMORY_REGION region = new MEMORY_REGION();
                region.type = report[k];
                region.programmedLocationsBaseAddress = BitConverter.ToUInt32(report, k + 1);
                region.sizeInAddress = BitConverter.ToUInt32(report, k + 5);
                ckbox_ConfigWordProgramming_restore |= region.type == 3;
                uint size = region.sizeInAddress * bytesPerAddress;
                // A region of 0x2000 addresses at 2 bytes per address gets a 0x4000-byte block set
                // to 0xFF.
                byte* data = (byte*)malloc((UIntPtr)size);
                for (uint j = 0; j < size; j++)
                {
                    data[j] = 0xFF;
                }
                // The old block at this index is freed before the new one replaces it; blocks at
                // indices this query does not reach stay as they were.
                if (getMemoryRegion(memoryRegionsDetected) != null)
                {
                    free(getMemoryRegion(memoryRegionsDetected));
                }
                setMemoryRegion(memoryRegionsDetected, data);
                memoryRegions[memoryRegionsDetected++] = region;
            }
            return 1;
        }

        private unsafe void QueryThreadStart_APP()
        {
            QueryThreadResults = RunOnHidDevice((writeHandle, readHandle) =>
            {
                // The reply holds [2] major and [3] minor: 1 and 4 give "1.4".
                byte[] report = HidReport(0x01, 0, 0);
                if (!HidExchange(writeHandle, readHandle, report))
                {
                    return 2;
                }
                Module1.FWVersionMajor = report[2];
                Module1.FWVersionMinor = report[3];
                strFWVer = report[2] + "." + report[3];
                return 1;
            });
        }

        private unsafe void EraseThreadStart()
        {
            // No read handle is passed, so no reply is awaited; 1 only means the write went
            // through.
            EraseThreadResults = RunOnHidDevice((writeHandle, readHandle) => HidExchange(writeHandle, null, HidReport(0x04, 0, 0)) ? 1 : 2);
        }

        private unsafe void ReadThreadStart()
        {
            ReadThreadResults = RunOnHidDevice((writeHandle, readHandle) => ReadRegions(writeHandle, readHandle, false));
        }

        private unsafe void VerifyThreadStart()
        {
            VerifyThreadResults = RunOnHidDevice((writeHandle, readHandle) => ReadRegions(writeHandle, readHandle, true));
        }

        /// <summary>
        /// Reads the device's regions into them or (compare) against them, the config region only
        /// when it is programmed. Returns 1, 2 when an exchange fails, 3 at the first mismatch, whose
        /// address goes to verifyErrorAddress. While enablePrint is set, the first reply is logged.
        /// </summary>
        private unsafe int ReadRegions(void* writeHandle, void* readHandle, bool compare)
        {
            for (byte i = 0; i < memoryRegionsDetected; i++)
            {
                // Only verify skips the config region when the box is unchecked; a read fetches
                // every region.
                if (compare && memoryRegions[i].type == 3 && !ckbox_ConfigWordProgramming.Checked)
                {
                    continue;
                }
                byte* data = getMemoryRegion(i);
                uint size = memoryRegions[i].sizeInAddress * bytesPerAddress;
                // The offset counts bytes. With 56 bytes per packet and a 120-byte region: packets
                // of 56, 56 and 8; at 2 bytes per address and base 0x800 they go to 0x800, 0x81C
                // and 0x838.
                for (uint offset = 0; offset < size; offset += bytesPerPacket)
                {
                    byte count = (byte)Math.Min(bytesPerPacket, size - offset);
                    byte[] report = HidReport(0x07, memoryRegions[i].programmedLocationsBaseAddress + offset / bytesPerAddress, count);
                    if (!HidExchange(writeHandle, readHandle, report))
                    {
                        return 2;
                    }
                    if (enablePrint == true)
                    {
                        // On the form's thread: under Mono a timer re-enabled by a worker no longer ticks.
                        Invoke((MethodInvoker)delegate
                        {
                            fixed (byte* reply = report)
                            {
                                printBuffer(reply, 65);
                            }
                        });
                        // Cleared after the first reply, so each time it is set, one reply is
                        // logged.
                        enablePrint = false;
                    }
                    for (uint k = 0; k < count; k++)
                    {
                        if (!compare)
                        {
                            // Data sits at the end of the reply: 56 bytes start at [9], 8 bytes at
                            // [57].
                            data[offset + k] = report[65 - count + k];
                        }
                        else if (data[offset + k] != report[65 - count + k])
                        {
                            // At offset 56, k 3, 2 bytes per address and base 0x800 this gives
                            // 0x800 + 59 / 2 = 0x81D.
                            verifyErrorAddress = memoryRegions[i].programmedLocationsBaseAddress + (offset + k) / bytesPerAddress;
                            return 3;
                        }
                    }
                    // Read and verify also add to this, so program's verify fills the second half
                    // of byteTotali.
                    byteTrattati += count;
                }
            }
            return 1;
        }

        private unsafe void ProgramThreadStart()
        {
            ProgramThreadResults = RunOnHidDevice(ProgramRegions);
        }

        /// <summary>
        /// Erases, writes the regions (the config region only with ckbox_ConfigWordProgramming
        /// checked, unlocked around it), sends 0x06 and verifies. Results as ReadRegions.
        /// </summary>
        private unsafe int ProgramRegions(void* writeHandle, void* readHandle)
        {
            // Read once, so the total and the write loop skip the same regions.
            bool config = ckbox_ConfigWordProgramming.Checked;
            byteTrattati = 0;
            byteTotali = 0;
            for (byte i = 0; i < memoryRegionsDetected; i++)
            {
                // Each byte counts twice, written and then verified: one 0x4000-byte region plus a
                // skipped config region gives 0x8000.
                byteTotali += memoryRegions[i].type != 3 || config ? 2 * memoryRegions[i].sizeInAddress * bytesPerAddress : 0;
            }
            // The erase awaits no reply; if the write fails, both loops are skipped and 2 is
            // returned.
            bool ok = HidExchange(writeHandle, null, HidReport(0x04, 0, 0));
            for (byte i = 0; ok && i < memoryRegionsDetected; i++)
            {
                if (memoryRegions[i].type == 3 && !config)
                {
                    continue;
                }
                // 0x03 takes its flag in [1], the address's low byte: 0 unlocks, 1 locks.
                ok = memoryRegions[i].type != 3 || HidExchange(writeHandle, null, HidReport(0x03, 0, 0));
                byte* data = getMemoryRegion(i);
                uint size = memoryRegions[i].sizeInAddress * bytesPerAddress;
                for (uint offset = 0; ok && offset < size; offset += bytesPerPacket)
                {
                    byte count = (byte)Math.Min(bytesPerPacket, size - offset);
                    byte[] report = HidReport(0x05, memoryRegions[i].programmedLocationsBaseAddress + offset / bytesPerAddress, count);
                    for (uint k = 0; k < count; k++)
                    {
                        // The payload is right-aligned in the report, as in the read replies.
                        report[65 - count + k] = data[offset + k];
                    }
                    ok = HidExchange(writeHandle, null, report);
                    byteTrattati += count;
                }
                // The config region is locked again only after all its writes succeeded.
                ok = ok && (memoryRegions[i].type != 3 || HidExchange(writeHandle, null, HidReport(0x03, 1, 0)));
            }
            // 0x06 follows all writes; the verify then uses the same handles, so a mismatch
            // returns 3 with verifyErrorAddress set.
            return ok && HidExchange(writeHandle, null, HidReport(0x06, 0, 0)) ? ReadRegions(writeHandle, readHandle, true) : 2;
        }

        /// <summary>
        /// 1: the application restarts into the bootloader (the upgrade begins); 0: the bootloader
        /// starts the application.
        /// </summary>
        private void ResetLevelConverter(int toBootloader)
        {
            if (toBootloader == 1)
            {
                aggiornamentoInCorso = true;
                StatoAggiornamento(173);
                progressBar_Status.Value = 0;
            }
            DisableButtons();
            // 5 makes the tick watch ResetThread.
            bootloaderState = 5;
            // Cleared so that a result from an earlier reset is not read.
            ResetThreadResults = 0;
            ResetThread = new Thread(ResetThreadStart);
            // 0x09 goes to the application, 0x08 to the bootloader.
            ResetThread.Start(toBootloader == 1 ? 0x09 : 0x08);
        }

        private unsafe void ResetThreadStart(object command)
        {
            // No reply is awaited, since the device restarts.
            ResetThreadResults = RunOnHidDevice((writeHandle, readHandle) => HidExchange(writeHandle, null, HidReport((byte)(int)command, 0, 0)) ? 1 : 2);
        }

        /// <summary>
        /// Loads an Intel HEX file (records 00 data, 01 end, 04 upper address; other lines are
        /// skipped) into the regions, 0xFF where the file has nothing.
        /// </summary>
        private unsafe void loadHexFile(string path)
        {
            // Every buffer is first reset to 0xFF, so addresses the file lacks stay erased.
            for (byte i = 0; i < memoryRegionsDetected; i++)
            {
                for (uint j = 0; j < memoryRegions[i].sizeInAddress * bytesPerAddress; j++)
                {
                    getMemoryRegion(i)[j] = 0xFF;
                }
            }
            uint upper = 0;
            foreach (string line in File.ReadAllLines(path))
            {
                // ':' LL AAAA TT data: the type is at chars 7-8. Lines without ':' get type 2,
                // which no branch below acts on.
                uint type = line.StartsWith(":") ? StringToHex(line.Substring(7, 2)) : 2;
                if (type == 1)
                {
                    break;
                }
                if (type == 4)
                {
                    // The record's four digits give bits 16-31: data 0001 gives 0x10000.
                    upper = StringToHex(line.Substring(9, 4)) << 16;
                }
                for (uint k = 0; type == 0 && k < StringToHex(line.Substring(1, 2)); k++)
                {
                    // The file holds byte addresses; a region starts at its base * bytesPerAddress.
                    uint address = upper + StringToHex(line.Substring(3, 4)) + k;
                    for (byte i = 0; i < memoryRegionsDetected; i++)
                    {
                        // With base 0x800 at 2 bytes per address the region begins at byte 0x1000,
                        // and byte 0x1003 goes to index 3 of its buffer.
                        uint first = memoryRegions[i].programmedLocationsBaseAddress * bytesPerAddress;
                        // Bytes that fall in no region are dropped; a byte inside two regions goes
                        // to both.
                        if (address >= first && address < first + memoryRegions[i].sizeInAddress * bytesPerAddress)
                        {
                            // Data byte k is at chars 9 + 2k.
                            getMemoryRegion(i)[address - first] = (byte)StringToHex(line.Substring(9 + 2 * (int)k, 2));
                        }
                    }
                }
            }
        }

        private void LogLevelConverter(string line)
        {
            // The timer stays off while the line is added and selected, which scrolls the list to
            // it.
            tmr_ThreadStatus.Enabled = false;
            listBox1.Items.Add(line);
            listBox1.SelectedIndex = listBox1.Items.Count - 1;
            tmr_ThreadStatus.Enabled = true;
        }

        private void StatoAggiornamento(int row)
        {
            // Rows 173, 174 and 175 are shown when an upgrade starts, ends well and fails.
            label_ImpostazioniStatoAggiornamento.Text = new string(Module1.LanguageStrings[row]);
        }

        /// <summary>
        /// Handles once the end of the worker of bootloaderState (0 query, 1 program, 2 erase,
        /// 3 verify, 4 read, 5 reset), and drives the upgrade: application query, CheckFWUpgrade,
        /// restart into the bootloader, its query, program/verify of pathFWUpgrade, reset, and the
        /// new version from the application.
        /// </summary>
        private void tmr_ThreadStatus_Tick(object sender, EventArgs e)
        {
            // -1 means no worker has been started.
            if (bootloaderState < 0)
            {
                return;
            }
            // Same order as bootloaderState: query, program, erase, verify, read, reset.
            Thread worker = new Thread[] { QueryThread, ProgramThread, EraseThread, VerifyThread, ReadThread, ResetThread }[bootloaderState];
            // The bar updates on each tick while programming runs, before the worker ends.
            if (bootloaderState == 1 && byteTotali != 0)
            {
                progressBar_Status.Value = (int)Math.Min(100, 100 * byteTrattati / byteTotali);
            }
            // workerGestito makes each finished thread handled once; a new Thread object is a new
            // worker.
            if (worker == null || worker.IsAlive || worker == workerGestito)
            {
                return;
            }
            workerGestito = worker;
            int result = new int[] { QueryThreadResults, ProgramThreadResults, EraseThreadResults, VerifyThreadResults, ReadThreadResults, ResetThreadResults }[bootloaderState];
            string name = new string[] { "Device query", "Program/Verify", "Erase", "Verify", "Read", "Reset" }[bootloaderState];
            // A query answered by the application rather than the bootloader.
            bool application = bootloaderState == 0 && TypeOfDeviceAttached == 2;
            EnableButtons();
            if (application)
            {
                LogLevelConverter(result == 1 ? "Versione firmware level converter: " + strFWVer : "Lettura versione firmware non riuscita");
            }
            else
            {
                LogLevelConverter(result == 1 ? name + " complete" : result == 3 ? "Verify failed at address 0x" + HexToString(verifyErrorAddress, 4) : name + " failed");
            }

            // Any failure during an upgrade ends it with row 175.
            if (result != 1 && aggiornamentoInCorso)
            {
                aggiornamentoInCorso = false;
                StatoAggiornamento(175);
            }
            else if (result == 1 && application)
            {
                // The application answering after an upgrade marks it complete.
                if (aggiornamentoInCorso)
                {
                    aggiornamentoInCorso = false;
                    StatoAggiornamento(174);
                    progressBar_Status.Value = 100;
                }
                CheckFWUpgrade();
            }
            else if (result == 1 && bootloaderState == 0 && Module1.FWUpgradeAccepted == 1)
            {
                aggiornamentoInCorso = true;
                StatoAggiornamento(173);
                LogLevelConverter("Loading " + pathFWUpgrade);
                loadHexFile(pathFWUpgrade);
                ProgramVerify();
            }
            else if (result == 1 && bootloaderState == 1 && aggiornamentoInCorso)
            {
                // After a good program/verify in an upgrade the bootloader gets 0x08.
                ResetLevelConverter(0);
            }
            else if (result == 1 && bootloaderState == 4)
            {
                // Only a successful read shows the buffers.
                dumpMemoryRegions();
            }
        }
    }
}
