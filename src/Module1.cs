using System;
using System.Runtime.InteropServices;

namespace HIDBootLoader
{
    internal static class Module1
    {
        // The language table: row N is line N of the language file (row 0 unused).
        public static char[][] LanguageStrings;
        public static int ExitRequested;
        public static int FWUpgradeAccepted;
        public static int FWVersionMajor;
        public static int FWVersionMinor;
        public static int SelectedImpiantoId;
        // 1 until the first attach has run CheckFWUpgrade.
        public static int flagLogin = 1;
        // How many entries the repeater's device list holds.
        public static int vWMBUS_DevListMax = 64;
        // A hidden string of the program: a zero-filled native buffer, no text.
        public static IntPtr awq = GCHandle.Alloc(new byte[64], GCHandleType.Pinned).AddrOfPinnedObject();
    }
}
