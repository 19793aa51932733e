using System;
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

        private string HexToString(uint value, int bytes)
        {
            return value.ToString("X" + (bytes * 2));
        }

        private void RegisterForDeviceNotifications()
        {
        }

        private bool TryToFindHIDDeviceFromVIDPID(string vidPid)
        {
            return false;
        }

        private void MyCallBackOnWM_DEVICECHANGE(ref Message m)
        {
            TryToFindMyDevice();
        }

        private void QueryThreadStart_BL() { }
        private void QueryThreadStart_APP() { }
        private void EraseThreadStart() { }
        private void ReadThreadStart() { }
        private void VerifyThreadStart() { }
        private void ProgramThreadStart() { }

        private void ResetLevelConverter(int toBootloader)
        {
        }

        private void tmr_ThreadStatus_Tick(object sender, EventArgs e)
        {
        }
    }
}
