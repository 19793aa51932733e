/*
 * Drives the LC's USB HID link through Form1: connect, read, erase, verify, program, upgrade and
 * removal. Each test gets its own flash file through HIDSTUB_FLASH and resets the Module1 statics.
 * It starts the form in a mode, waits for log lines the form writes to listBox1, and sends device
 * change messages into WndProc itself. Dispose closes the form, clears both variables and deletes
 * the flash file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Label = System.Windows.Forms.Label;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace HIDBootLoader.Tests
{
    /// <summary>
    /// The LC over USB HID through the real Form1, against the stand-in of stubs/hid (its mode in
    /// HIDSTUB_MODE, its flash in HIDSTUB_FLASH: a fresh temp file per test, which starts as an
    /// application image of version 1.2). Mono sends no WM_DEVICECHANGE, so the tests do.
    /// </summary>
    public class HidTests : IDisposable
    {
        private Form1 form;
        /// <summary>
        /// xUnit builds a new class instance per test, so every fact gets a new file name.
        /// </summary>
        private readonly string flash = Path.Combine(Path.GetTempPath(), "lcflash-" + Guid.NewGuid().ToString("N") + ".bin");

        public HidTests()
        {
            Environment.SetEnvironmentVariable("HIDSTUB_FLASH", flash);
            // These statics outlive a test, so each test starts from upgrade not accepted and
            // flagLogin 1.
            FormHost.Set(FormHost.Module1, "FWUpgradeAccepted", 0);
            FormHost.Set(FormHost.Module1, "flagLogin", 1);
        }

        public void Dispose()
        {
            // Close, not only Dispose: FormClosed stops the workers.
            form?.Close();
            // Both variables are cleared after the form closes, so later tests start without them.
            Environment.SetEnvironmentVariable("HIDSTUB_MODE", null);
            Environment.SetEnvironmentVariable("HIDSTUB_FLASH", null);
            File.Delete(flash);
        }

        private static string[] Log(Form1 form)
        {
            return FormHost.Get<ListBox>(form, "listBox1").Items.Cast<object>().Select(item => item.ToString()).ToArray();
        }

        private static void WaitFor(Form1 form, string line, int times = 1)
        {
            // Polls up to 500 times, 20 ms apart, about 10 seconds in all, running the message
            // loop each time. A line counts if it starts with the prefix, so times 2 waits for a
            // second occurrence.
            for (int i = 0; i < 500 && Log(form).Count(l => l.StartsWith(line)) < times; i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // On timeout the failure message carries the whole log.
            Assert.True(Log(form).Count(l => l.StartsWith(line)) >= times, "no \"" + line + "\" in: " + string.Join(" | ", Log(form)));
        }

        private static void DeviceChange(Form1 form, int wParam)
        {
            // 0x0219 is WM_DEVICECHANGE. Callers pass 0x8000 for device arrival and 0x8004 for
            // removal complete.
            FormHost.Call(form, "WndProc", Message.Create(form.Handle, 0x0219, (IntPtr)wParam, IntPtr.Zero));
            Application.DoEvents();
        }

        /// <summary>The address held in a pointer field (reflection boxes pointers opaquely).</summary>
        private static IntPtr PointerValue(Form1 form, string field)
        {
            // Owned by Form1 with visibility checks skipped, so Ldfld can read the private pointer
            // field and return its address as an IntPtr.
            DynamicMethod read = new DynamicMethod("read", typeof(IntPtr), new[] { typeof(Form1) }, typeof(Form1), true);
            ILGenerator il = read.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, typeof(Form1).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic));
            il.Emit(OpCodes.Ret);
            return (IntPtr)read.Invoke(null, new object[] { form });
        }

        private void Start(string mode)
        {
            // The mode is set before the form is built, so its start-up device search sees it.
            Environment.SetEnvironmentVariable("HIDSTUB_MODE", mode);
            form = FormHost.Start();
            // The bootloader's buttons are on the LC settings panel: it must show for them to click.
            FormHost.Click(form, "button_MenuPrincipaleLeftImpostazioni");
            // In boot mode the bootloader buttons are used only after the device query has
            // finished.
            if (mode == "boot")
            {
                WaitFor(form, "Device query complete");
            }
        }

        [Fact]
        public void ApplicationFoundAtStartVersion12IsUpgradedTo13()
        {
            FormHost.Set(FormHost.Module1, "FWUpgradeAccepted", 1);
            Start("app");
            WaitFor(form, "Versione firmware level converter: 1.2");
            // Once version 1.2 is logged, the status label shows language row 171.
            Assert.Equal(FormHost.Row(171), FormHost.Get<Label>(form, "label_StatusLCConnect").Text);
            // CheckFWUpgrade asks nothing and restarts the LC into its bootloader.
            WaitFor(form, "Reset complete");
            Assert.Equal(FormHost.Row(173), FormHost.Get<Label>(form, "label_ImpostazioniStatoAggiornamento").Text);

            // The first arrival finds the bootloader, which programs and resets. The second finds
            // the application again, now at 1.3.
            DeviceChange(form, 0x8000);
            WaitFor(form, "Program/Verify complete");
            WaitFor(form, "Reset complete");
            DeviceChange(form, 0x8000);
            WaitFor(form, "Versione firmware level converter: 1.3");
            Assert.Equal(3, FormHost.Get<int>(FormHost.Module1, "FWVersionMinor"));
            Assert.Equal(FormHost.Row(174), FormHost.Get<Label>(form, "label_ImpostazioniStatoAggiornamento").Text);
            Assert.Equal(100, FormHost.Get<ProgressBar>(form, "progressBar_Status").Value);
        }

        [Fact]
        public void EraseBlanksTheProgramMemory()
        {
            Start("boot");
            FormHost.Click(form, "btn_EraseDevice");
            WaitFor(form, "Erase complete");
            // The first 0x200 bytes of the flash file are all 0xFF after the erase.
            Assert.True(File.ReadAllBytes(flash).Take(0x200).All(b => b == 0xFF));
        }

        [Fact]
        public void ReadDumpsTheDeviceRegions()
        {
            Start("boot");
            FormHost.Click(form, "btn_ReadDevice");
            WaitFor(form, "Read complete");
            // Region 01's header shows the dump went past the first region.
            WaitFor(form, "****** MEMORY REGION 01 ******");
            // The starting image reads 01 02 at 0x1F0, and the region at 0x300000 reads FF.
            Assert.Contains(Log(form), l => l.StartsWith("000001F0: 01 02 FF "));
            Assert.Contains(Log(form), l => l.StartsWith("00300000: FF "));
            // The first reply (report id, command 0x07, address 0, 0x38 bytes) is logged once, before the dump.
            string[] log = Log(form);
            // FindIndex gives -1 when no line matches. The range 0 to the region 00 header
            // therefore needs the reply present and ahead of the dump.
            Assert.InRange(Array.FindIndex(log, l => l.StartsWith("  00 07 00 00 00 00 38 00 00 FF ")), 0, Array.FindIndex(log, l => l.StartsWith("****** MEMORY REGION 00")));
            Assert.Single(log, l => l.StartsWith("  00 07 "));
        }

        [Fact]
        public void VerifyReportsTheFirstMismatchWithTheLoadedHex()
        {
            Start("boot");
            FormHost.Call(form, "loadHexFile", "fw/FWLC1_V1R3.hex");
            FormHost.Click(form, "btn_Verify");
            // The flash holds the 1.2 image, which differs from the loaded hex at the first
            // address.
            WaitFor(form, "Verify failed at address 0x00000000");
        }

        [Fact]
        public void ProgramVerifyWritesTheHexAndTheConfigOnlyWhenChecked()
        {
            Start("boot");
            FormHost.Call(form, "loadHexFile", "fw/FWLC1_V1R3.hex");
            FormHost.Click(form, "btn_ProgramVerify");
            WaitFor(form, "Program/Verify complete");
            byte[] device = File.ReadAllBytes(flash);
            // The hex's bytes now start the flash, 0x1F0 reads 1, 3 where the starting image read
            // 1, 2, and everything from 0x200 stays 0xFF while the box is unchecked.
            Assert.Equal(new byte[] { 0xEF, 0x10, 0xF0, 0x00, 0xFF }, device.Take(5));
            Assert.Equal(new byte[] { 1, 3 }, device.Skip(0x1F0).Take(2));
            Assert.True(device.Skip(0x200).All(b => b == 0xFF));

            CheckBox config = FormHost.Get<CheckBox>(form, "ckbox_ConfigWordProgramming");
            // The box is enabled once a hex is loaded.
            Assert.True(config.Enabled);
            config.Checked = true;
            FormHost.Click(form, "btn_ProgramVerify");
            // The first run's line is still in the log, so the wait is for a second one.
            WaitFor(form, "Program/Verify complete", 2);
            // With the box checked, the file from 0x200 to its end is exactly these eight bytes.
            Assert.Equal(new byte[] { 0x00, 0x22, 0x1E, 0x00, 0x81, 0x00, 0x00, 0xC0 }, File.ReadAllBytes(flash).Skip(0x200));
        }

        [Fact]
        public void RemovalTearsDownAndFreesTheRegions()
        {
            // flagLogin 0: the application's version 1.2 asks for no upgrade here.
            FormHost.Set(FormHost.Module1, "flagLogin", 0);
            Start("app");
            WaitFor(form, "Versione firmware level converter: 1.2");
            Assert.Equal(FormHost.Row(171), FormHost.Get<Label>(form, "label_StatusLCConnect").Text);
            // The mode changes before the arrival, so the form finds the bootloader this time.
            Environment.SetEnvironmentVariable("HIDSTUB_MODE", "boot");
            DeviceChange(form, 0x8000);
            WaitFor(form, "Device query complete");
            // pData0 is non-zero once the query completes.
            Assert.NotEqual(IntPtr.Zero, PointerValue(form, "pData0"));

            Environment.SetEnvironmentVariable("HIDSTUB_MODE", "none");
            DeviceChange(form, 0x8004);
            WaitFor(form, "Could not find device");
            // After the removal, pData0 is back to zero and the label shows language row 170.
            Assert.Equal(IntPtr.Zero, PointerValue(form, "pData0"));
            Assert.Equal(FormHost.Row(170), FormHost.Get<Label>(form, "label_StatusLCConnect").Text);
        }
    }
}
