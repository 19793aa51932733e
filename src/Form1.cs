/*
 * Drives a form that finds a USB HID device by vendor and product ID, runs device operations on
 * worker threads, and tests a serial port. LanguageUpdateEnumLabel walks the control tree and
 * replaces numeric control texts with rows of Module1.LanguageStrings. WndProc passes
 * device-change messages to a callback, and TryToFindMyDevice probes for the device.
 * DeviceAttached starts a query thread, while DeviceRemoved stops threads and frees the native
 * path string and the six memory-region buffers. The erase, read, verify and program handlers
 * record an operation in bootloaderState and start one worker thread unless that worker is still
 * alive. The COM test methods open serialPort1, exchange two framed requests, validate the reply
 * and log each outcome to listBox1.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace HIDBootLoader
{
    public partial class Form1 : Form
    {
        //controls all UI
        protected unsafe void LanguageUpdateEnumLabel(System.Windows.Forms.Control control, int maxRows)
        {


            // Each control whose text is a row number of the language table gets that row's text, and
            // child controls are handled first. The text is read with atoi on an ANSI copy, so
            // "12" or "12abc" selects row 12. Text that does not start with a number gives 0 and
            // is left unchanged, so row 0 is never selected. maxRows is an exclusive upper bound.
            foreach (Control child in control.Controls)
            {
                if (child.Controls != null)
                {
                    LanguageUpdateEnumLabel(child,maxRows);
                }

                // Types are matched exactly with GetType. A class derived from GroupBox, CheckBox,
                // Label, Button, DataGridView or TabControl therefore falls through every branch,
                // and only its children are translated.
                if (child.GetType() == typeof(System.Windows.Forms.GroupBox))
                {
                    // Example: a group box whose text is "7" with maxRows 20 gets
                    // LanguageStrings[7]. With maxRows 7 the text stays "7".
                    Int32 indexString = atoi((sbyte*)(void*)Marshal.StringToHGlobalAnsi(child.Text));
                    if (indexString != 0)
                    {
                        if (indexString < maxRows)
                        {
                            child.Text = new string(Module1.LanguageStrings[indexString]);
                        }

                    }
                }
                else if (child.GetType() == typeof(System.Windows.Forms.CheckBox))
                {
                    Int32 indexString = atoi((sbyte*)(void*)Marshal.StringToHGlobalAnsi(child.Text));
                    if (indexString != 0)
                    {
                        if (indexString < maxRows)
                        {
                            child.Text = new string(Module1.LanguageStrings[indexString]);
                        }
                    }
                }
                else if (child.GetType() == typeof(System.Windows.Forms.Label))
                {
                    Int32 indexString = atoi((sbyte*)(void*)Marshal.StringToHGlobalAnsi(child.Text));
                    if (indexString != 0)
                    {
                        if (indexString < maxRows)
                        {
                            child.Text = new string(Module1.LanguageStrings[indexString]);
                        }
                    }
                }
                else if (child.GetType() == typeof(System.Windows.Forms.Button))
                {
                    

                    Int32 indexString = atoi((sbyte*)(void*)Marshal.StringToHGlobalAnsi(child.Text));
                    if (indexString != 0)
                    {
                        if (indexString < maxRows)
                        {
                            child.Text = new string(Module1.LanguageStrings[indexString]);
                        }
                    }

                    // Buttons get the three shared colours whether or not their text was a row
                    // number, so every exact Button under the control is recoloured.
                    Button button = (Button)child;
                    button.BackColor = ButtonColorDefault;
                    button.FlatAppearance.MouseOverBackColor = ButtonColorMouseOver;
                    button.FlatAppearance.BorderColor = ButtonBorderColor;
                }
                else if (child.GetType() == typeof(System.Windows.Forms.DataGridView))
                {
                    
                    
                    // A grid's own Text is not looked up. Each column header is translated
                    // instead, and the grid's child controls are still visited by the recursive
                    // call above.
                    foreach (DataGridViewColumn column in ((DataGridView)child).Columns)
                    {
                        Int32 indexString = atoi((sbyte*)(void*)Marshal.StringToHGlobalAnsi(column.HeaderText));
                        if (indexString != 0)
                        {
                            if (indexString < maxRows)
                            {
                                column.HeaderText = new string(Module1.LanguageStrings[indexString]);
                            }

                        }

                    }

                }
                else if (child.GetType() == typeof(System.Windows.Forms.TabControl))
                {
                    // Page titles are translated through TabPages here, because TabPage is not one
                    // of the matched types. The recursive call above still reaches each page's
                    // child controls through the TabControl's Controls collection.
                    foreach (TabPage tabPage in ((TabControl)child).TabPages)
                    {
                        Int32 indexString = atoi((sbyte*)(void*)Marshal.StringToHGlobalAnsi(tabPage.Text));
                        if (indexString != 0)
                        {
                            if (indexString < maxRows)
                            {
                                tabPage.Text = new string(Module1.LanguageStrings[indexString]);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Starts the erase worker. bootloaderState becomes 2 and EraseThreadResults is cleared
        /// before the alive check, so both change in either branch.
        /// </summary>
        private void btn_EraseDevice_Click(object sender, System.EventArgs e)
        {

            // The status timer is stopped while the list box is written and started again
            // afterwards. Many log writes in this form use the same bracket.
            tmr_ThreadStatus.Enabled = false;
            listBox1.Items.Add(">>btn_EraseDevice pressed");
            listBox1.SelectedIndex = listBox1.Items.Count - 1;
            tmr_ThreadStatus.Enabled = true;

            // DisableButtons only disables the config-word checkbox. The action buttons stay as
            // they are.
            DisableButtons();
            bootloaderState = 2;
            EraseThreadResults = 0;

            // A live erase thread is left alone. A finished or missing one is replaced by a new
            // Thread object, because a .NET Thread that has ended cannot be started again.
            if ((EraseThread != null) && (EraseThread.IsAlive == true))
            {
                tmr_ThreadStatus.Enabled = false;
                listBox1.Items.Add("Erase thread already running");
                listBox1.SelectedIndex = listBox1.Items.Count - 1;
                tmr_ThreadStatus.Enabled = true;
            }
            else
            {
                // enablePrint is set just before it is tested, so the message is always added and
                // the flag ends up false.
                enablePrint = true;

                if (enablePrint == true)
                {
                    listBox1.Items.Add("Erasing Device (no status update until complete, may take several seconds)");
                    listBox1.SelectedIndex = listBox1.Items.Count - 1;
                    enablePrint = false;
                }

                // EraseThreadStart runs on its own thread and the handler returns at once, so the
                // form keeps processing messages during the erase.
                EraseThread = new System.Threading.Thread(EraseThreadStart);
                EraseThread.Start();

            }
        }
        private void ckbox_ConfigWordProgramming_CheckedChanged(object sender, System.EventArgs e)
        {

        }
        /// <summary>
        /// Starts the read worker. Unlike erase, bootloaderState 4 and the cleared
        /// ReadThreadResults are only set when a new read thread is actually created.
        /// </summary>
        private void btn_ReadDevice_Click(object sender, System.EventArgs e)
        {
            tmr_ThreadStatus.Enabled = false;
            listBox1.Items.Add(">>btn_ReadDevice pressed");
            listBox1.SelectedIndex = listBox1.Items.Count - 1;
            tmr_ThreadStatus.Enabled = true;

            DisableButtons();

            if ((ReadThread != null) && (ReadThread.IsAlive == true))
            {
                tmr_ThreadStatus.Enabled = false;
                listBox1.Items.Add("Read thread already running");
                listBox1.SelectedIndex = listBox1.Items.Count - 1;
                tmr_ThreadStatus.Enabled = true;
            }
            else
            {
                bootloaderState = 4;
                ReadThreadResults = 0;
                enablePrint = true;

                ReadThread = new System.Threading.Thread(ReadThreadStart);
                ReadThread.Start();

            }

        }
        /// <summary>
        /// Starts the verify worker with bootloaderState 3 and VerifyThreadResults cleared before
        /// the alive check. No "&gt;&gt;" line is logged for this button.
        /// </summary>
        private void btn_Verify_Click(object sender, System.EventArgs e)
        {
            DisableButtons();
            bootloaderState = 3;
            VerifyThreadResults = 0;
            if ((VerifyThread != null) && (VerifyThread.IsAlive == true))
            {
                tmr_ThreadStatus.Enabled = false;
                listBox1.Items.Add("Verify thread already active...");
                listBox1.SelectedIndex = listBox1.Items.Count - 1;
                tmr_ThreadStatus.Enabled = true;
            }
            else
            {
                enablePrint = true;
                VerifyThread = new System.Threading.Thread(VerifyThreadStart);
                VerifyThread.Start();

            }
        }
        /// <summary>
        /// Starts the program worker with bootloaderState 1 and ProgramThreadResults cleared before
        /// the alive check. A running program thread is never replaced.
        /// </summary>
        private void ProgramVerify()
        {

            tmr_ThreadStatus.Enabled = false;
            listBox1.Items.Add(">>btn_ProgramVerify pressed");
            listBox1.SelectedIndex = listBox1.Items.Count - 1;
            tmr_ThreadStatus.Enabled = true;

            
            DisableButtons();
            bootloaderState = 1;
            ProgramThreadResults = 0;


            if ((ProgramThread != null) && (ProgramThread.IsAlive == true))
            {
                tmr_ThreadStatus.Enabled = false;
                listBox1.Items.Add("Program thread already running");
                listBox1.SelectedIndex = listBox1.Items.Count - 1;
                tmr_ThreadStatus.Enabled = true;
            }
            else
            {
                enablePrint = true;

                ProgramThread = new System.Threading.Thread(ProgramThreadStart);
                ProgramThread.Start();

            }
        }
        /// <summary>
        /// Forwards the click, so the same sequence can be started from code without an event.
        /// </summary>
        private void btn_ProgramVerify_Click(object sender, System.EventArgs e)
        {
            ProgramVerify();
        }

        /// <summary>
        /// 0x0219 is WM_DEVICECHANGE. Only the wParam codes 0x8000 (arrival), 0x8003 (remove
        /// pending), 0x8004 (remove complete) and 0x18 (configuration changed) reach
        /// MyCallBackOnWM_DEVICECHANGE, and the callback runs before the base handler.
        /// </summary>
        protected override void WndProc(ref Message m)
        {

            if (m.Msg == 0x0219)
            {
                if (((int)m.WParam == 0x8000) || ((int)m.WParam == 0x8003) || ((int)m.WParam == 0x8004) || ((int)m.WParam == 0x18))
                { 
                  MyCallBackOnWM_DEVICECHANGE(ref m);
                }
            }

            // Every message, including the handled device-change ones, still reaches the base form
            // so normal window processing continues.
            base.WndProc(ref m);

        }

        /// <summary>
        /// Probes two VID/PID strings in order and returns whether a matching path was found. This
        /// result stays true even when opening the handles fails. DeviceAttached runs only when
        /// both the write open and the read open succeed.
        /// </summary>
        unsafe private bool TryToFindMyDevice()
        {

            bool status = false;
            // Both handles start as -1, the Win32 invalid-handle value. The CloseHandle calls at
            // the end receive that value for any open that was not attempted.
            void* myDeviceHandle = (void*)(-1);
            void* myDeviceReadHandle = (void*)(-1);

            if (status == false)
            {
                // A match on the first ID sets TypeOfDeviceAttached to 1. DeviceAttached then logs
                // a ready message and queries with QueryThreadStart_BL.
                status = TryToFindHIDDeviceFromVIDPID("Vid_04d8&Pid_003c");
                if (status == true)
                {
                    TypeOfDeviceAttached = 1;

                    // 0x40000000 is GENERIC_WRITE, share mode 0x3 allows read and write, and 3 is
                    // OPEN_EXISTING. The path is passed from the fifth character of
                    // myDevicePathName.
                    myDeviceHandle = CreateFileA(myDevicePathName + 4, 0x40000000u, 0x3, null, 3, 0, null);
                    // GetLastError is read straight after each open, and the results are kept in
                    // the fields lError and readError.
                    lError = GetLastError();

                    myDeviceReadHandle = CreateFileA(myDevicePathName + 4, 0x80000000u, 0x3, null, 3, 0, null);
                    readError = GetLastError();
                    // Both opens must report error 0. Otherwise status stays true but
                    // DeviceAttached is not called.
                    if ((readError == 0) && (lError == 0))
                    {
                         
                        DeviceAttached(1);
                        
                        tmr_ThreadStatus.Enabled = false;
                        listBox1.Items.Add("Successfully got read/write handles to device: " + "Vid_04d8&Pid_003f");
                        listBox1.SelectedIndex = listBox1.Items.Count - 1;
                        tmr_ThreadStatus.Enabled = true;
                    }



                }
            }
            if (status == false)
            {
                // Tried only when the first ID was not found. A match here sets type 2, clears
                // bootloaderId and later queries with QueryThreadStart_APP.
                status = TryToFindHIDDeviceFromVIDPID("Vid_04d8&Pid_003f");
                if (status == true)
                {
                    bootloaderId = 0;
                    TypeOfDeviceAttached = 2;

                    myDeviceHandle = CreateFileA(myDevicePathName + 4, 0x40000000u, 0x3, null, 3, 0, null);
                    lError = GetLastError();

                    myDeviceReadHandle = CreateFileA(myDevicePathName + 4, 0x80000000u, 0x3, null, 3, 0, null);
                    readError = GetLastError();
                    if ((readError == 0) && (lError == 0))
                    {

                        DeviceAttached(2);
                        
                        tmr_ThreadStatus.Enabled = false;
                        listBox1.Items.Add("Successfully got read/write handles to device: " + "Vid_04d8&Pid_003f");
                        listBox1.SelectedIndex = listBox1.Items.Count - 1;
                        tmr_ThreadStatus.Enabled = true;
                    }


                }
            }

            // When neither ID matched, DeviceRemoved gets the previous TypeOfDeviceAttached before
            // it is reset to 0, so the removal step sees which kind of device was attached.
            if (status == false)
            {   
             
                DeviceRemoved(TypeOfDeviceAttached);
               
                TypeOfDeviceAttached = 0;
                tmr_ThreadStatus.Enabled = false;
                listBox1.Items.Add("Could not find device: " + "Vid_04d8&Pid_003f");
                listBox1.SelectedIndex = listBox1.Items.Count - 1;
                tmr_ThreadStatus.Enabled = true;
            }
            // The probe handles are closed before returning on every path, so no handle from this
            // method is kept for later transfers.
            CloseHandle(myDeviceHandle);
            CloseHandle(myDeviceReadHandle);

            return status;
        }

        /// <summary>
        /// Marks the device attached, clears the log and starts a query thread for types 1 and 2.
        /// Type 1 only logs a ready message, while types 2, 3 and 4 go through UIDeviceAttached.
        /// </summary>
        private void DeviceAttached(int typeOfDeviceAttached)
        {

            deviceAttached = true;
            listBox1.Items.Clear();

            if (typeOfDeviceAttached == 1)
            {
                enablePrint = true;
                if (enablePrint == true)
                {
                    listBox1.Items.Add("Dispositivo pronto per la programmazione.");
                    listBox1.SelectedIndex = listBox1.Items.Count - 1;
                    enablePrint = false;
                }
            }
            else if (typeOfDeviceAttached == 2)
            {
                UIDeviceAttached(typeOfDeviceAttached);
            }
            else if (typeOfDeviceAttached == 3)
            {
                UIDeviceAttached(typeOfDeviceAttached);
            }
            else if (typeOfDeviceAttached == 4)
            {
                UIDeviceAttached(typeOfDeviceAttached);
            }

            // A live query thread is kept and only logged. A new thread is built only when none is
            // running.
            if ((QueryThread != null) && (QueryThread.IsAlive == true))
            {
                tmr_ThreadStatus.Enabled = false;
                listBox1.Items.Add("Query thread already running");
                listBox1.SelectedIndex = listBox1.Items.Count - 1;
                tmr_ThreadStatus.Enabled = true;
            }
            else
            {
                // bootloaderState 0 and QueryThreadResults 0 are set only for types 1 and 2, each
                // paired with its own worker method.
                if (typeOfDeviceAttached == 1)
                {
                    bootloaderState = 0;
                    QueryThreadResults = 0;
                    QueryThread = new System.Threading.Thread(QueryThreadStart_BL);
                }
                if (typeOfDeviceAttached == 2)
                {
                    bootloaderState = 0;
                    QueryThreadResults = 0;
                    QueryThread = new System.Threading.Thread(QueryThreadStart_APP);
                }
                // For a type other than 1 or 2 no thread is created here, and the failure line is
                // logged when QueryThread is null.
                if (QueryThread != null)
                {
                    QueryThread.Start();
                }
                else
                {
                    tmr_ThreadStatus.Enabled = false;
                    listBox1.Items.Add("Query thread failure, invalid device type");
                    listBox1.SelectedIndex = listBox1.Items.Count - 1;
                    tmr_ThreadStatus.Enabled = true;
                }
            }
        }

        /// <summary>
        /// The UI update, flag clear, thread stop and freeing of the native path run only while
        /// deviceAttached is true, so they happen once per attach. The restore flags, the checkbox
        /// and the region buffers are reset on every call.
        /// </summary>
        unsafe private void DeviceRemoved(int typeOfDeviceAttached)
        {

          
            if (deviceAttached == true)
            {
          
                UIDeviceRemoved(typeOfDeviceAttached);
                deviceAttached = false;

                // KillAllThread is called before the path and the region buffers are freed, so the
                // threads are stopped first.
                KillAllThread();
                if (myDevicePathName != null)
                {
                    free(myDevicePathName);
                }
            }

            // With every restore flag false, a later EnableButtons leaves the config-word checkbox
            // disabled until its flag is set again.
            unlockStatus = false;
            btn_OpenHexFile_restore = false;
            btn_ExportHex_restore = false;
            btn_ProgramVerify_restore = false;
            btn_ReadDevice_restore = false;
            btn_EraseDevice_restore = false;
            btn_Verify_restore = false;
            btn_ResetDevice_restore = false;

            ckbox_ConfigWordProgramming.Checked = false;
            ckbox_ConfigWordProgramming_restore = false;

            //Deallocate Data regions

            for (byte i = 0; i < 6; i++)
            {


                // Indices 0 to 5 match the six pointer fields behind getMemoryRegion. Each
                // non-null buffer is freed and its field set to null, so a second call does not
                // free it again.
                pData = getMemoryRegion(i);

                if (pData != null)
                {
                    free(pData);
                    setMemoryRegion(i, null);
                }
            }
        }

        /// <summary>
        /// Parses s as hexadecimal with upper- or lower-case digits and no prefix. It walks from
        /// the last character and adds each digit times a growing power of 16. Example "1A": 'A'
        /// adds 10*1, then '1' adds 1*16, giving 26. An empty string returns 0.
        /// </summary>
        private uint StringToHex(string s)
        {
            uint ret = 0;
            uint power = 1;
            byte i;
            char temp;

            for (i = 0; i < s.Length; i++)
            {
                // i counts from the right, so s[s.Length - 1 - i] is the digit whose weight is 16
                // to the power i.
                temp = s[s.Length - 1 - i];

                if((temp >= 'A') && (temp <= 'F'))
                {
                    temp = (char)(temp - 'A' + 10);
                }
                else if((temp >= 'a') && (temp <= 'f'))
                {
                    temp = (char)(temp - 'a' + 10);
                }
                else
                {
                    temp = (char)(temp - '0');
                }
                ret += temp * power;
                power *= 16;
            }

            return ret;
        }
        /// <summary>
        /// On every resize the list box keeps a 50-pixel horizontal and a 120-pixel vertical margin
        /// from the form's outer size.
        /// </summary>
        private void Form1_SizeChanged(object sender, System.EventArgs e)
        {
            listBox1.Width = Size.Width - 50;
            listBox1.Height = Size.Height - 120;
        }
        /// <summary>
        /// Only the config-word checkbox is disabled here.
        /// </summary>
        private void DisableButtons()
        {

            ckbox_ConfigWordProgramming.Enabled = false;

        }
        /// <summary>
        /// Restores the checkbox to the state recorded in ckbox_ConfigWordProgramming_restore.
        /// DeviceRemoved clears that flag.
        /// </summary>
        private void EnableButtons()
        {

            ckbox_ConfigWordProgramming.Enabled = ckbox_ConfigWordProgramming_restore;
        }

        /// <summary>
        /// Logs size bytes as hex, 32 per list-box line, each line indented by two spaces with
        /// single spaces between bytes. A line is added when the next one starts, and the last one
        /// after the loop. Example size 40: bytes 0 to 31 are added when i reaches 32, and bytes 32
        /// to 39 after the loop.
        /// </summary>
        unsafe void printBuffer(byte* buffer, UInt32 size)
        {

            string hex = "";

            for(UInt32 i = 0; i<size;i++)
            {
                
                if((i % 32) == 0)
                {
                    if(i != 0)
                    {
                        tmr_ThreadStatus.Enabled = false;
                        listBox1.Items.Add(hex);
                        listBox1.SelectedIndex = listBox1.Items.Count - 1;
                        tmr_ThreadStatus.Enabled = true;
                        hex = "";
                    }
                    hex = "  " + HexToString(buffer[i], 1);
                }
                else
                {
                    hex += " " + HexToString(buffer[i], 1);

                }
                
            }

            // hex is empty only when size was 0, so the trailing line is skipped in that case
            // alone.
            if (string.Compare(hex, "")  != 0)
            {
                tmr_ThreadStatus.Enabled = false;
                listBox1.Items.Add(hex);
                listBox1.SelectedIndex = listBox1.Items.Count - 1;
                tmr_ThreadStatus.Enabled = true;
            }
            
        }

        /// <summary>
        /// Logs each detected region under a header, 16 addresses per line. A region spans
        /// sizeInAddress times bytesPerAddress bytes. Each line starts with the address of its
        /// first entry, programmedLocationsBaseAddress plus byteIndex / bytesPerAddress.
        /// </summary>
        unsafe private void dumpMemoryRegions()
        {

            UInt32 byteIndex;
            UInt32 memRegionSizeInAddr;
            byte i;
            string hex = null;

            for (i = 0; i < memoryRegionsDetected; i++)
            {
                byteIndex = 0;

                // memoryPageCountDown counts down through the bytes of one address. When it
                // reaches 0 a space is written and it restarts, so each address prints as one
                // group.
                byte memoryPageCountDown = bytesPerAddress;
                
                byte* pData = getMemoryRegion(i);
                memRegionSizeInAddr = memoryRegions[i].sizeInAddress;
                memRegionSizeInAddr = memRegionSizeInAddr * bytesPerAddress;

                tmr_ThreadStatus.Enabled = false;
                listBox1.Items.Add("****** MEMORY REGION " + HexToString(i, 1) + " ******");
                listBox1.SelectedIndex = listBox1.Items.Count - 1;
                tmr_ThreadStatus.Enabled = true;
                while (byteIndex < memRegionSizeInAddr)
                {
                    // A new line starts every bytesPerAddress * 16 bytes. With 2 bytes per address
                    // that is every 32 bytes, which is 16 addresses.
                    if ((byteIndex % (uint)(bytesPerAddress * 16)) == 0)
                    {
                        if (byteIndex != 0)
                        {
                            tmr_ThreadStatus.Enabled = false;
                            listBox1.Items.Add(hex);
                            listBox1.SelectedIndex = listBox1.Items.Count - 1;
                            tmr_ThreadStatus.Enabled = true;
                        }

                        // The index memoryPageCountDown*2 - bytesPerAddress + byteIndex - 1
                        // reverses the bytes within each address. With 2 bytes per address,
                        // byteIndex 0, 1, 2, 3 read pData[1], [0], [3], [2]. With 1 byte per
                        // address it reads pData[byteIndex] in order.
                        hex = HexToString(memoryRegions[i].programmedLocationsBaseAddress + (byteIndex / bytesPerAddress), 4) + ": " + HexToString((pData[memoryPageCountDown * 2 - bytesPerAddress + (int)byteIndex - 1]), 1);
                    }
                    else
                    {
                        hex += HexToString((pData[memoryPageCountDown * 2 - bytesPerAddress + (int)byteIndex - 1]), 1);
                    }

                    memoryPageCountDown = (byte)(memoryPageCountDown - 1);
                    if (memoryPageCountDown == 0)
                    {
                        hex += " ";
                        memoryPageCountDown = bytesPerAddress;
                    }

                    byteIndex++;
                }

                // The last line is added after the loop. A region of size 0 logs only its header.
                if (byteIndex != 0)
                {
                    tmr_ThreadStatus.Enabled = false;
                    listBox1.Items.Add(hex);
                    listBox1.SelectedIndex = listBox1.Items.Count - 1;
                    tmr_ThreadStatus.Enabled = true;
                }

            }
        }

        /// <summary>
        /// Maps regions 0 to 5 onto the fields pData0 to pData5. Any other value returns null,
        /// which DeviceRemoved treats as no buffer.
        /// </summary>
        unsafe private byte *getMemoryRegion(byte region)
        {
            byte *ret;

            switch (region)
            {
                case 0:
                    ret = pData0;
                    break;
                case 1:
                    ret = pData1;
                    break;
                case 2:
                    ret = pData2;
                    break;
                case 3:
                    ret = pData3;
                    break;
                case 4:
                    ret = pData4;
                    break;
                case 5:
                    ret = pData5;
                    break;
                default:
                    ret = null;
                    break;
            }
            return ret;
        }
        /// <summary>
        /// Counterpart of getMemoryRegion. An index above 5 is ignored and nothing is stored.
        /// </summary>
        unsafe private void setMemoryRegion(byte region, byte *p)
        {

            switch (region)
            {
                case 0:
                    pData0 = p;
                    break;
                case 1:
                    pData1 = p;
                    break;
                case 2:
                    pData2 = p;
                    break;
                case 3:
                    pData3 = p;
                    break;
                case 4:
                    pData4 = p;
                    break;
                case 5:
                    pData5 = p;
                    break;
            }
        }

        /// <summary>
        /// Opens the selected COM port at 2400 baud, 8 data bits, even parity and one stop bit,
        /// then sends a 17-byte frame and expects a first reply byte of 0xE5. It then sends a
        /// 5-byte frame and checks the reply's layout and checksum. Each outcome is logged and the
        /// port is closed again.
        /// </summary>
        private void btn_TestCOM1_Click(object sender, System.EventArgs e)
        {
            byte[] TxBufferData;
            byte[] RxBufferData;
            int numcharred;
            byte checksum=0;
            int j;
            byte[] SEND_NKE_TEST;
            byte[] REQ_UD2_TEST   ={0x10, 123, 0xfd, 120, 0x16};
              int numrchare;



            // With no port chosen nothing is opened and only a prompt is logged.
            if (cb_SelectCOMUart1.Text == System.String.Empty)
            {
                enablePrint = true;
                if (enablePrint == true)
                {
                    listBox1.Items.Add("Seleziona la COM da usare");
                    listBox1.SelectedIndex = listBox1.Items.Count - 1;
                    enablePrint = false;
                }

            }
            else
            {
                enablePrint = true;

                if (enablePrint == true)
                {
                    listBox1.Items.Add("Test Porta RS232...");
                    listBox1.SelectedIndex = listBox1.Items.Count - 1;
                    enablePrint = false;
                }

                try
                {
                    // A port that is already open is neither reconfigured nor used; only a busy
                    // message is logged.
                    if (serialPort1.IsOpen != true)
                    {
                        serialPort1.PortName = cb_SelectCOMUart1.Text;
                        // Set the read/write timeouts
                        serialPort1.ReadTimeout = 2000;   //2000 ms 
                        // The 2000 ms read timeout also ends each reply. ReadByte waits up to 2 s
                        // for the next byte, and the timeout after the last byte stops the read
                        // loops below.
                        serialPort1.WriteTimeout = 2000;
                        // set some communication parameters
                        serialPort1.BaudRate = 2400;
                        serialPort1.DataBits = 8;
                        serialPort1.Parity = System.IO.Ports.Parity.Even;
                        serialPort1.StopBits = System.IO.Ports.StopBits.One;
                        serialPort1.Open();
                        //Aprita la COM invia il SEND_NKE e aspetta l'ACK poi la chiude 
                        TxBufferData = new byte[17];
                        // Layout as built here and checked on replies: bytes 0 and 3 hold 0x68 and
                        // bytes 1 and 2 hold the count of bytes before the checksum (11 here,
                        // bytes 4 to 14). Byte 15 holds the checksum and byte 16 is 0x16.
                        TxBufferData[0]= 0x68;
                        TxBufferData[1]= 11;
                        TxBufferData[2]= 11;
                        TxBufferData[3]= 0x68;
                        TxBufferData[4]= 0x53;
                        TxBufferData[5]= 0xfd;
                        TxBufferData[6]= 0x52;
                        TxBufferData[7]= 0x35;
                        TxBufferData[8]= 0x82;
                        TxBufferData[9]= 0x03;
                        TxBufferData[10]= 0x10;
                        TxBufferData[11]= 0xff;
                        TxBufferData[12]= 0xff;
                        TxBufferData[13]= 0xff;
                        TxBufferData[14]= 0xff;
                        TxBufferData[15]= 00;
                        TxBufferData[16]= 0x16;

                        SEND_NKE_TEST = TxBufferData;

                        // The checksum is the 8-bit sum of the 11 bytes 4 to 14, wrapping past
                        // 255. checksum starts at 0 from its declaration, since each call gets
                        // fresh locals.
                        for (j = 0; j < 11; j++)
                        {
                            checksum += SEND_NKE_TEST[j + 4];
                        }
                        SEND_NKE_TEST[15] = checksum;
                        
                        // The whole frame, checksum included, is written. A write that exceeds
                        // WriteTimeout throws TimeoutException, which the outer catch handles.
                        serialPort1.Write(SEND_NKE_TEST, 0, 17);

                        RxBufferData = new byte[300];

                        numcharred = 0;

                        try
                        {
                            // Bytes are read one at a time until 300 arrive or ReadByte times out.
                            // The caught timeout is the normal end of a shorter reply, and
                            // numcharred keeps the number of bytes stored.
                            do
                            {
                                RxBufferData[numcharred] = (byte)serialPort1.ReadByte();
                                numcharred=numcharred+1;
                            } while (numcharred != 300);
                        }
                        catch (TimeoutException)
                        {


                            // Only total silence is logged here. A reply with any bytes goes on to
                            // the 0xE5 check below.
                            if (numcharred == 0)
                            {
                                enablePrint = true;
                                if (enablePrint == true)
                                {
                                    listBox1.Items.Add("Errore Porta RS232...SELECT DEVICE nessuna risposta");
                                    listBox1.SelectedIndex = listBox1.Items.Count - 1;
                                    enablePrint = false;
                                }

                            }

                        }

                      
                        /*Se risponde un ACK la porta COM è attiva e quindi invio ind REQ_UD2 e aredo la risposta*/
                        if (numcharred > 0 && RxBufferData[0] == 0xE5)
                        {
                        
                            // Reached only when the first received byte is 0xE5; any bytes after
                            // it are ignored. The second request is the fixed 5-byte array
                            // declared at the top.
                            serialPort1.Write(REQ_UD2_TEST, 0, 5);

                           /*Resetto RxBufferData*/
                            for(j=0;j< 300;j++)
                                RxBufferData[j] = 0x00;

                            // The buffer was zeroed above, so acknowledgement bytes cannot be
                            // mistaken for the reply. numrchare counts the new reply from index 0.
                            numrchare = 0;

                            try
                            {
                                do
                                {
                                    RxBufferData[numrchare] = (byte)serialPort1.ReadByte();
                                    numrchare = numrchare + 1;
                                } while (numrchare < 300);
                            }
                            catch (TimeoutException)
                            {


                                if (numrchare == 0)
                                {
                                    enablePrint = true;
                                    if (enablePrint == true)
                                    {
                                        listBox1.Items.Add("Errore Porta RS232...REQ_UD2 nessuna risposta");
                                        listBox1.SelectedIndex = listBox1.Items.Count - 1;
                                        enablePrint = false;
                                    }

                                }

                            }


                            // A reply needs at least 9 bytes, and both length bytes must equal
                            // numrchare - 6. The other six bytes are the two 0x68 bytes, the two
                            // length bytes, the checksum and the 0x16. Example: a 9-byte reply
                            // must carry 3 in bytes 1 and 2. A reply filling all 300 bytes would
                            // need 294, which a byte cannot hold, so it fails here.
                            if (numrchare < 9 || RxBufferData[1] != (numrchare - 6) || RxBufferData[2] != (numrchare - 6))
                            {
                                enablePrint = true;
                                if (enablePrint == true)
                                {
                                    listBox1.Items.Add("Errore Porta RS232...formato trama errata");
                                    listBox1.SelectedIndex = listBox1.Items.Count - 1;
                                    enablePrint = false;
                                }
                               
                            }                                 
                            else if (RxBufferData[0] == 0x68 && RxBufferData[3] == 0x68 && RxBufferData[numrchare - 1] == 0x16)
                            {
                                // Reached when the lengths match and the frame has 0x68 at bytes 0
                                // and 3 and 0x16 last. RxBufferData[1] bytes from index 4 are
                                // summed and compared with the byte before the final 0x16. For a
                                // 9-byte reply that is bytes 4 to 6 against byte 7.
                                checksum = 0x00;
                                for (j = 0; j < RxBufferData[1]; j++)
                                {
                                    checksum += RxBufferData[j + 4];
                                }
                                if (checksum == RxBufferData[numrchare - 2])
                                {
                                    enablePrint = true;
                                    if (enablePrint == true)
                                    {
                                        listBox1.Items.Add("Lettura contatore da Porta RS232 OK");
                                        listBox1.SelectedIndex = listBox1.Items.Count - 1;
                                        enablePrint = false;
                                    }
                                           
                                   
                                       
                                }
                                else
                                {
                                    enablePrint = true;
                                    if (enablePrint == true)
                                    {
                                        listBox1.Items.Add("Errore Porta RS232...checksum errata");
                                        listBox1.SelectedIndex = listBox1.Items.Count - 1;
                                        enablePrint = false;
                                    }

                                }
                            }
                            else
                            {
                                enablePrint = true;
                                if (enablePrint == true)
                                {
                                    listBox1.Items.Add("Errore Porta RS232...formato trama errata");
                                    listBox1.SelectedIndex = listBox1.Items.Count - 1;
                                    enablePrint = false;
                                }
                               
                            }
                               
                        }
                        else
                        {
                            // Only a reply with a wrong first byte is logged here. A silent port
                            // was already logged in the catch above, so it is not reported twice.
                            if(numcharred > 0)
                            {
                                enablePrint = true;
                                if (enablePrint == true)
                                {
                                    listBox1.Items.Add("Errore Porta RS232...ACK non ricevuto correttamente");
                                    listBox1.SelectedIndex = listBox1.Items.Count - 1;
                                    enablePrint = false;
                                }

                            }
                            
                        }
                            
                        // Closes the port on every path that opened it without an exception. The
                        // catch below closes it when an exception escapes.
                        serialPort1.Close();
                    }
                    else
                    {
                        enablePrint = true;

                        if (enablePrint == true)
                        {
                            listBox1.Items.Add("Porta COM gia aperta");
                            listBox1.SelectedIndex = listBox1.Items.Count - 1;
                            enablePrint = false;
                        }
                    }
                }


                catch (Exception ex) when (ex is System.UnauthorizedAccessException || ex is System.IO.IOException || ex is TimeoutException)
                {
                    // A port that fails after opening is closed again, so the next test can open it.
                    serialPort1.Close();
                    // Only these three exception types are handled. The log line is the same
                    // whether opening, writing or a write timeout failed.
                    enablePrint = true;

                    if (enablePrint == true)
                    {
                        listBox1.Items.Add("Errore in apertura COM");
                        listBox1.SelectedIndex = listBox1.Items.Count - 1;
                        enablePrint = false;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same serial exchange and checks as btn_TestCOM1_Click without needing an event.
        /// It also clears FlagTestCompleto first, and its no-response message names SEND_NKE.
        /// </summary>
        private void TestCOM1()
        {
            byte[] TxBufferData;
            byte[] RxBufferData;
            int numcharred;
            byte checksum = 0;
            int j;
            byte[] SEND_NKE_TEST;
            byte[] REQ_UD2_TEST = { 0x10, 123, 0xfd, 120, 0x16 };
            int numrchare;



            // FlagTestCompleto is cleared before anything else, so it is 0 even when no port is
            // selected or the port is busy.
            FlagTestCompleto = 0;

            if (cb_SelectCOMUart1.Text == System.String.Empty)
            {
                enablePrint = true;
                if (enablePrint == true)
                {
                    listBox1.Items.Add("Seleziona la COM da usare");
                    listBox1.SelectedIndex = listBox1.Items.Count - 1;
                    enablePrint = false;
                }

            }
            else
            {
                enablePrint = true;

                if (enablePrint == true)
                {
                    listBox1.Items.Add("Test Porta RS232...");
                    listBox1.SelectedIndex = listBox1.Items.Count - 1;
                    enablePrint = false;
                }

                try
                {
                    if (serialPort1.IsOpen != true)
                    {
                        serialPort1.PortName = cb_SelectCOMUart1.Text;
                        // Set the read/write timeouts
                        serialPort1.ReadTimeout = 2000;   //2000 ms 
                        serialPort1.WriteTimeout = 2000;
                        // set some communication parameters
                        serialPort1.BaudRate = 2400;
                        serialPort1.DataBits = 8;
                        serialPort1.Parity = System.IO.Ports.Parity.Even;
                        serialPort1.StopBits = System.IO.Ports.StopBits.One;
                        serialPort1.Open();
                        //Aprita la COM invia il SEND_NKE e aspetta l'ACK poi la chiude 
                        TxBufferData = new byte[17];
                        TxBufferData[0] = 0x68;
                        TxBufferData[1] = 11;
                        TxBufferData[2] = 11;
                        TxBufferData[3] = 0x68;
                        TxBufferData[4] = 0x53;
                        TxBufferData[5] = 0xfd;
                        TxBufferData[6] = 0x52;
                        TxBufferData[7] = 0x35;
                        TxBufferData[8] = 0x82;
                        TxBufferData[9] = 0x03;
                        TxBufferData[10] = 0x10;
                        TxBufferData[11] = 0xff;
                        TxBufferData[12] = 0xff;
                        TxBufferData[13] = 0xff;
                        TxBufferData[14] = 0xff;
                        TxBufferData[15] = 00;
                        TxBufferData[16] = 0x16;

                        SEND_NKE_TEST = TxBufferData;

                        for (j = 0; j < 11; j++)
                        {
                            checksum += SEND_NKE_TEST[j + 4];
                        }
                        // Same 8-bit sum over bytes 4 to 14 as in the click handler, placed in
                        // byte 15 before the frame is sent.
                        SEND_NKE_TEST[15] = checksum;

                        serialPort1.Write(SEND_NKE_TEST, 0, 17);

                        RxBufferData = new byte[300];

                        numcharred = 0;

                        try
                        {
                            do
                            {
                                // Reads until 300 bytes arrive or a 2000 ms gap ends the reply.
                                // numcharred keeps the count for the 0xE5 test below.
                                RxBufferData[numcharred] = (byte)serialPort1.ReadByte();
                                numcharred = numcharred + 1;
                            } while (numcharred != 300);
                        }
                        catch (TimeoutException)
                        {


                            if (numcharred == 0)
                            {
                                enablePrint = true;
                                if (enablePrint == true)
                                {
                                    listBox1.Items.Add("Errore Porta RS232...SEND_NKE nessuna risposta");
                                    listBox1.SelectedIndex = listBox1.Items.Count - 1;
                                    enablePrint = false;
                                }

                            }

                        }


                        /*Se risponde un ACK la porta COM è attiva e quindi invio ind REQ_UD2 e aredo la risposta*/
                        if (numcharred > 0 && RxBufferData[0] == 0xE5)
                        {

                            // Sent only after a first reply byte of 0xE5. The buffer is then
                            // cleared so the new reply starts at index 0.
                            serialPort1.Write(REQ_UD2_TEST, 0, 5);

                            /*Resetto RxBufferData*/
                            for (j = 0; j < 300; j++)
                                RxBufferData[j] = 0x00;

                            numrchare = 0;

                            try
                            {
                                do
                                {
                                    RxBufferData[numrchare] = (byte)serialPort1.ReadByte();
                                    numrchare = numrchare + 1;
                                } while (numrchare < 300);
                            }
                            catch (TimeoutException)
                            {


                                if (numrchare == 0)
                                {
                                    enablePrint = true;
                                    if (enablePrint == true)
                                    {
                                        listBox1.Items.Add("Errore Porta RS232...REQ_UD2 nessuna risposta");
                                        listBox1.SelectedIndex = listBox1.Items.Count - 1;
                                        enablePrint = false;
                                    }

                                }

                            }


                            // Same layout rule: at least 9 bytes, and both length bytes equal to
                            // numrchare - 6.
                            if (numrchare < 9 || RxBufferData[1] != (numrchare - 6) || RxBufferData[2] != (numrchare - 6))
                            {
                                enablePrint = true;
                                if (enablePrint == true)
                                {
                                    listBox1.Items.Add("Errore Porta RS232...formato trama errata");
                                    listBox1.SelectedIndex = listBox1.Items.Count - 1;
                                    enablePrint = false;
                                }

                            }
                            else if (RxBufferData[0] == 0x68 && RxBufferData[3] == 0x68 && RxBufferData[numrchare - 1] == 0x16)
                            {
                                checksum = 0x00;
                                // The loop bound is the received length byte, already checked to
                                // equal numrchare - 6. Indices therefore run from 4 to numrchare -
                                // 3, inside the received bytes.
                                for (j = 0; j < RxBufferData[1]; j++)
                                {
                                    checksum += RxBufferData[j + 4];
                                }
                                if (checksum == RxBufferData[numrchare - 2])
                                {
                                    enablePrint = true;
                                    if (enablePrint == true)
                                    {
                                        listBox1.Items.Add("Lettura contatore da Porta RS232 OK");
                                        listBox1.SelectedIndex = listBox1.Items.Count - 1;
                                        enablePrint = false;
                                    }



                                }
                                else
                                {
                                    enablePrint = true;
                                    if (enablePrint == true)
                                    {
                                        listBox1.Items.Add("Errore Porta RS232...checksum errata");
                                        listBox1.SelectedIndex = listBox1.Items.Count - 1;
                                        enablePrint = false;
                                    }
                                }
                            }
                            else
                            {
                                enablePrint = true;
                                if (enablePrint == true)
                                {
                                    listBox1.Items.Add("Errore Porta RS232...formato trama errata");
                                    listBox1.SelectedIndex = listBox1.Items.Count - 1;
                                    enablePrint = false;
                                }

                            }

                        }
                        else
                        {
                            if (numcharred > 0)
                            {
                                enablePrint = true;
                                if (enablePrint == true)
                                {
                                    listBox1.Items.Add("Errore Porta RS232...ACK non ricevuto correttamente");
                                    listBox1.SelectedIndex = listBox1.Items.Count - 1;
                                    enablePrint = false;
                                }

                            }

                        }

                        // Closed after every completed exchange, so the next test can open the
                        // port again.
                        serialPort1.Close();
                    }
                    else
                    {
                        enablePrint = true;

                        if (enablePrint == true)
                        {
                            listBox1.Items.Add("Porta COM gia aperta");
                            listBox1.SelectedIndex = listBox1.Items.Count - 1;
                            enablePrint = false;
                        }
                    }
                }


                catch (Exception ex) when (ex is System.UnauthorizedAccessException || ex is System.IO.IOException || ex is TimeoutException)
                {
                    // A port that fails after opening is closed again, so the next test can open it.
                    serialPort1.Close();
                    enablePrint = true;

                    if (enablePrint == true)
                    {
                        listBox1.Items.Add("Errore in apertura COM");
                        listBox1.SelectedIndex = listBox1.Items.Count - 1;
                        enablePrint = false;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the installation-date calendar and disables the date text box. Nothing in this
        /// method hides the calendar or enables the box again.
        /// </summary>
        private void tbDataInstallazione_Click(object sender, EventArgs e)
        {
            monthCalendarInstallazione.Visible = true;
            tbDataInstallazione.Enabled = false;
        }
    }
}
