using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace HIDBootLoader
{
    public partial class Form1 : Form
    {
        private struct MEMORY_REGION
        {
            public byte type;
            public uint programmedLocationsBaseAddress;
            public uint sizeInAddress;
        }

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

        private unsafe sbyte* myDevicePathName;
        private int TypeOfDeviceAttached;
        private bool deviceAttached;
        private int bootloaderState = -1;
        private int bootloaderId;
        private bool enablePrint;
        private uint lError, readError;
        private Thread QueryThread, EraseThread, ReadThread, VerifyThread, ProgramThread, ResetThread, SearchMeterThread, ReadoutMeterThread;
        private int QueryThreadResults, EraseThreadResults, ReadThreadResults, VerifyThreadResults, ProgramThreadResults, ResetThreadResults;
        private MEMORY_REGION[] memoryRegions = new MEMORY_REGION[6];
        private byte memoryRegionsDetected;
        private byte bytesPerAddress;
        private unsafe byte* pData, pData0, pData1, pData2, pData3, pData4, pData5;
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

        private string HexToString(uint value, int bytes)
        {
            return value.ToString("X" + (bytes * 2));
        }

        /// <summary>
        /// Asks Windows for WM_DEVICECHANGE on the HID interface class: a DEV_BROADCAST_DEVICEINTERFACE
        /// (size, type 5 = device interface, reserved, class GUID) sent to this window's handle.
        /// </summary>
        private unsafe void RegisterForDeviceNotifications()
        {
            Guid hidGuid;
            HidD_GetHidGuid(out hidGuid);
            byte* filter = stackalloc byte[32];
            *(uint*)filter = 32;
            *(uint*)(filter + 4) = 5;
            *(uint*)(filter + 8) = 0;
            *(Guid*)(filter + 12) = hidGuid;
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
            for (uint index = 0; !found && SetupDiEnumDeviceInterfaces(deviceInfoSet, null, ref hidGuid, index, interfaceData) != 0; index++)
            {
                uint size = 0;
                SetupDiGetDeviceInterfaceDetailA(deviceInfoSet, interfaceData, null, 0, &size, null);
                sbyte* detail = (sbyte*)malloc((UIntPtr)size);
                // cbSize of SP_DEVICE_INTERFACE_DETAIL_DATA_A; the path follows it at + 4.
                *(uint*)detail = IntPtr.Size == 8 ? 8u : 5u;
                if (SetupDiGetDeviceInterfaceDetailA(deviceInfoSet, interfaceData, detail, size, null, null) != 0
                    && new string(detail + 4).ToLowerInvariant().Contains(vidPid.ToLowerInvariant()))
                {
                    myDevicePathName = detail;
                    found = true;
                }
                else
                {
                    free(detail);
                }
            }
            SetupDiDestroyDeviceInfoList(deviceInfoSet);
            return found;
        }

        private void MyCallBackOnWM_DEVICECHANGE(ref Message m)
        {
            TryToFindMyDevice();
        }

        // Commands, first byte of the 64-byte report (stubs/hid/hidstub.c describes both sets).
        // Application (PID 003f): 0x01 version ([1] major, [2] minor), 0x09 restart into the bootloader.
        // Bootloader (PID 003c): 0x02 query, 0x03 config unlock/lock, 0x04 erase, 0x05 program,
        // 0x06 program complete, 0x07 get data, 0x08 reset into the application.

        private unsafe void* OpenDevice(uint access)
        {
            return CreateFileA(myDevicePathName + 4, access, 0x3, null, 3, 0, null);
        }

        /// <summary>
        /// A report: id 0, the command, [1..4] the address (LE), [5] the byte count.
        /// </summary>
        private byte[] Report(byte command, uint address, byte count)
        {
            byte[] report = new byte[65];
            report[1] = command;
            BitConverter.GetBytes(address).CopyTo(report, 2);
            report[6] = count;
            return report;
        }

        /// <summary>
        /// Writes the report and, with a read handle, reads the reply into it.
        /// </summary>
        private unsafe bool Exchange(void* writeHandle, void* readHandle, byte[] report)
        {
            uint count;
            fixed (byte* buffer = report)
            {
                return WriteFile(writeHandle, buffer, 65, &count, null) != 0
                    && (readHandle == null || ReadFile(readHandle, buffer, 65, &count, null) != 0);
            }
        }

        /// <summary>
        /// Asks the bootloader for its memory regions and allocates a buffer of 0xFF for each.
        /// </summary>
        private unsafe void QueryThreadStart_BL()
        {
            void* writeHandle = OpenDevice(0x40000000u);
            void* readHandle = OpenDevice(0x80000000u);
            byte[] report = Report(0x02, 0, 0);
            QueryThreadResults = 2;
            if (Exchange(writeHandle, readHandle, report))
            {
                bytesPerPacket = report[2];
                // Family 2 (16-bit cores) keeps two bytes at each address, the others one.
                bytesPerAddress = (byte)(report[3] == 2 ? 2 : 1);
                memoryRegionsDetected = 0;
                for (int k = 4; memoryRegionsDetected < 6 && report[k] != 0xFF; k += 9)
                {
                    MEMORY_REGION region = new MEMORY_REGION();
                    region.type = report[k];
                    region.programmedLocationsBaseAddress = BitConverter.ToUInt32(report, k + 1);
                    region.sizeInAddress = BitConverter.ToUInt32(report, k + 5);
                    ckbox_ConfigWordProgramming_restore |= region.type == 3;
                    uint size = region.sizeInAddress * bytesPerAddress;
                    byte* data = (byte*)malloc((UIntPtr)size);
                    for (uint j = 0; j < size; j++)
                    {
                        data[j] = 0xFF;
                    }
                    if (getMemoryRegion(memoryRegionsDetected) != null)
                    {
                        free(getMemoryRegion(memoryRegionsDetected));
                    }
                    setMemoryRegion(memoryRegionsDetected, data);
                    memoryRegions[memoryRegionsDetected++] = region;
                }
                QueryThreadResults = 1;
            }
            CloseHandle(writeHandle);
            CloseHandle(readHandle);
        }

        private unsafe void QueryThreadStart_APP()
        {
            void* writeHandle = OpenDevice(0x40000000u);
            void* readHandle = OpenDevice(0x80000000u);
            byte[] report = Report(0x01, 0, 0);
            QueryThreadResults = 2;
            if (Exchange(writeHandle, readHandle, report))
            {
                Module1.FWVersionMajor = report[2];
                Module1.FWVersionMinor = report[3];
                strFWVer = report[2] + "." + report[3];
                QueryThreadResults = 1;
            }
            CloseHandle(writeHandle);
            CloseHandle(readHandle);
        }

        private unsafe void EraseThreadStart()
        {
            void* writeHandle = OpenDevice(0x40000000u);
            EraseThreadResults = Exchange(writeHandle, null, Report(0x04, 0, 0)) ? 1 : 2;
            CloseHandle(writeHandle);
        }

        /// <summary>
        /// Reads the regions from the device, into them or (compare) against them; the config
        /// region is compared only when it is programmed. Returns 1, 2 when an exchange fails, 3 at
        /// the first mismatch, whose address goes to verifyErrorAddress.
        /// </summary>
        private unsafe int ReadRegions(void* writeHandle, void* readHandle, bool compare)
        {
            for (byte i = 0; i < memoryRegionsDetected; i++)
            {
                if (compare && memoryRegions[i].type == 3 && !ckbox_ConfigWordProgramming.Checked)
                {
                    continue;
                }
                byte* data = getMemoryRegion(i);
                uint size = memoryRegions[i].sizeInAddress * bytesPerAddress;
                for (uint offset = 0; offset < size; offset += bytesPerPacket)
                {
                    byte count = (byte)Math.Min(bytesPerPacket, size - offset);
                    byte[] report = Report(0x07, memoryRegions[i].programmedLocationsBaseAddress + offset / bytesPerAddress, count);
                    if (!Exchange(writeHandle, readHandle, report))
                    {
                        return 2;
                    }
                    for (uint k = 0; k < count; k++)
                    {
                        if (!compare)
                        {
                            data[offset + k] = report[65 - count + k];
                        }
                        else if (data[offset + k] != report[65 - count + k])
                        {
                            verifyErrorAddress = memoryRegions[i].programmedLocationsBaseAddress + (offset + k) / bytesPerAddress;
                            return 3;
                        }
                    }
                    byteTrattati += count;
                }
            }
            return 1;
        }

        private unsafe void ReadThreadStart()
        {
            void* writeHandle = OpenDevice(0x40000000u);
            void* readHandle = OpenDevice(0x80000000u);
            ReadThreadResults = ReadRegions(writeHandle, readHandle, false);
            CloseHandle(writeHandle);
            CloseHandle(readHandle);
        }

        private unsafe void VerifyThreadStart()
        {
            void* writeHandle = OpenDevice(0x40000000u);
            void* readHandle = OpenDevice(0x80000000u);
            VerifyThreadResults = ReadRegions(writeHandle, readHandle, true);
            CloseHandle(writeHandle);
            CloseHandle(readHandle);
        }

        /// <summary>
        /// Erases, writes the regions (the config region only with ckbox_ConfigWordProgramming
        /// checked, unlocked around it), ends with 0x06 and verifies. Results as ReadRegions.
        /// </summary>
        private unsafe void ProgramThreadStart()
        {
            void* writeHandle = OpenDevice(0x40000000u);
            void* readHandle = OpenDevice(0x80000000u);
            bool config = ckbox_ConfigWordProgramming.Checked;
            byteTrattati = 0;
            byteTotali = 0;
            for (byte i = 0; i < memoryRegionsDetected; i++)
            {
                byteTotali += memoryRegions[i].type != 3 || config ? 2 * memoryRegions[i].sizeInAddress * bytesPerAddress : 0;
            }
            bool ok = Exchange(writeHandle, null, Report(0x04, 0, 0));
            for (byte i = 0; ok && i < memoryRegionsDetected; i++)
            {
                if (memoryRegions[i].type == 3 && !config)
                {
                    continue;
                }
                // 0x03 takes its flag in [1], the address's low byte: 0 unlocks, 1 locks.
                ok = memoryRegions[i].type != 3 || Exchange(writeHandle, null, Report(0x03, 0, 0));
                byte* data = getMemoryRegion(i);
                uint size = memoryRegions[i].sizeInAddress * bytesPerAddress;
                for (uint offset = 0; ok && offset < size; offset += bytesPerPacket)
                {
                    byte count = (byte)Math.Min(bytesPerPacket, size - offset);
                    byte[] report = Report(0x05, memoryRegions[i].programmedLocationsBaseAddress + offset / bytesPerAddress, count);
                    for (uint k = 0; k < count; k++)
                    {
                        report[65 - count + k] = data[offset + k];
                    }
                    ok = Exchange(writeHandle, null, report);
                    byteTrattati += count;
                }
                ok = ok && (memoryRegions[i].type != 3 || Exchange(writeHandle, null, Report(0x03, 1, 0)));
            }
            ok = ok && Exchange(writeHandle, null, Report(0x06, 0, 0));
            ProgramThreadResults = ok ? ReadRegions(writeHandle, readHandle, true) : 2;
            CloseHandle(writeHandle);
            CloseHandle(readHandle);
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
                label_ImpostazioniStatoAggiornamento.Text = new string(Module1.LanguageStrings[173]);
                progressBar_Status.Value = 0;
            }
            DisableButtons();
            bootloaderState = 5;
            ResetThreadResults = 0;
            ResetThread = new Thread(() => ResetThreadStart(toBootloader));
            ResetThread.Start();
        }

        private unsafe void ResetThreadStart(int toBootloader)
        {
            void* writeHandle = OpenDevice(0x40000000u);
            ResetThreadResults = Exchange(writeHandle, null, Report((byte)(toBootloader == 1 ? 0x09 : 0x08), 0, 0)) ? 1 : 2;
            CloseHandle(writeHandle);
        }

        /// <summary>
        /// Loads an Intel HEX file (records 00 data, 01 end, 04 upper address) into the regions;
        /// 0xFF where the file has nothing. Lines that are no record are skipped.
        /// </summary>
        private unsafe void loadHexFile(string path)
        {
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
                if (!line.StartsWith(":"))
                {
                    continue;
                }
                uint type = StringToHex(line.Substring(7, 2));
                if (type == 1)
                {
                    break;
                }
                if (type == 4)
                {
                    upper = StringToHex(line.Substring(9, 4)) << 16;
                }
                for (uint k = 0; type == 0 && k < StringToHex(line.Substring(1, 2)); k++)
                {
                    // Byte addresses in the file; each region starts at base * bytesPerAddress.
                    uint address = upper + StringToHex(line.Substring(3, 4)) + k;
                    for (byte i = 0; i < memoryRegionsDetected; i++)
                    {
                        uint first = memoryRegions[i].programmedLocationsBaseAddress * bytesPerAddress;
                        if (address >= first && address < first + memoryRegions[i].sizeInAddress * bytesPerAddress)
                        {
                            getMemoryRegion(i)[address - first] = (byte)StringToHex(line.Substring(9 + 2 * (int)k, 2));
                        }
                    }
                }
            }
        }

        private void Log(string line)
        {
            tmr_ThreadStatus.Enabled = false;
            listBox1.Items.Add(line);
            listBox1.SelectedIndex = listBox1.Items.Count - 1;
            tmr_ThreadStatus.Enabled = true;
        }

        /// <summary>
        /// Handles once the end of the worker of bootloaderState (0 query, 1 program, 2 erase,
        /// 3 verify, 4 read, 5 reset) and drives the upgrade: application query, CheckFWUpgrade,
        /// restart into the bootloader, its query, program/verify of pathFWUpgrade, reset, and the
        /// application query of the new version.
        /// </summary>
        private unsafe void tmr_ThreadStatus_Tick(object sender, EventArgs e)
        {
            if (bootloaderState < 0)
            {
                return;
            }
            Thread worker = new Thread[] { QueryThread, ProgramThread, EraseThread, VerifyThread, ReadThread, ResetThread }[bootloaderState];
            if (bootloaderState == 1 && byteTotali != 0)
            {
                progressBar_Status.Value = (int)(100 * byteTrattati / byteTotali);
            }
            if (worker == null || worker.IsAlive || worker == workerGestito)
            {
                return;
            }
            workerGestito = worker;
            string verifyError = "Verify failed at address 0x" + HexToString(verifyErrorAddress, 4);
            switch (bootloaderState)
            {
                case 0:
                    if (TypeOfDeviceAttached == 2)
                    {
                        Log(QueryThreadResults == 1 ? "Versione firmware level converter: " + strFWVer : "Lettura versione firmware non riuscita");
                        if (aggiornamentoInCorso && QueryThreadResults == 1)
                        {
                            aggiornamentoInCorso = false;
                            label_ImpostazioniStatoAggiornamento.Text = new string(Module1.LanguageStrings[174]);
                            progressBar_Status.Value = 100;
                        }
                        EnableButtons();
                        CheckFWUpgrade();
                        break;
                    }
                    Log(QueryThreadResults == 1 ? "Device query complete" : "Device query failed");
                    EnableButtons();
                    if (QueryThreadResults == 1 && Module1.FWUpgradeAccepted == 1)
                    {
                        aggiornamentoInCorso = true;
                        label_ImpostazioniStatoAggiornamento.Text = new string(Module1.LanguageStrings[173]);
                        Log("Loading " + pathFWUpgrade);
                        loadHexFile(pathFWUpgrade);
                        ProgramVerify();
                    }
                    break;
                case 1:
                    Log(ProgramThreadResults == 1 ? "Program/Verify complete" : ProgramThreadResults == 3 ? verifyError : "Program failed");
                    EnableButtons();
                    if (aggiornamentoInCorso && ProgramThreadResults == 1)
                    {
                        ResetLevelConverter(0);
                    }
                    else if (aggiornamentoInCorso)
                    {
                        aggiornamentoInCorso = false;
                        label_ImpostazioniStatoAggiornamento.Text = new string(Module1.LanguageStrings[175]);
                    }
                    break;
                case 2:
                    Log(EraseThreadResults == 1 ? "Erase complete" : "Erase failed");
                    EnableButtons();
                    break;
                case 3:
                    Log(VerifyThreadResults == 1 ? "Verify complete" : VerifyThreadResults == 3 ? verifyError : "Verify failed");
                    EnableButtons();
                    break;
                case 4:
                    Log(ReadThreadResults == 1 ? "Read complete" : "Read failed");
                    EnableButtons();
                    if (ReadThreadResults == 1)
                    {
                        dumpMemoryRegions();
                    }
                    break;
                case 5:
                    Log(ResetThreadResults == 1 ? "Reset complete" : "Reset failed");
                    EnableButtons();
                    if (aggiornamentoInCorso && ResetThreadResults != 1)
                    {
                        aggiornamentoInCorso = false;
                        label_ImpostazioniStatoAggiornamento.Text = new string(Module1.LanguageStrings[175]);
                    }
                    break;
            }
        }
    }
}
