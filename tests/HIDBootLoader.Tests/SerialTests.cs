/*
 * Tests the RS232 test button on the settings panel. Each case may start mbus_meter.py under
 * python3 in a given mode and read the port path it prints. It then types the port into
 * cb_SelectCOMUart1, clicks btn_TestCOM1 and compares only the log lines the click added.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace HIDBootLoader.Tests
{
    /// <summary>The RS232 M-Bus port test, against the stand-in meter stubs/mbus_meter.py on a pty.</summary>
    public class SerialTests
    {
        [Fact]
        public void TestCOMReadsTheMeter()
        {
            Assert.Equal(new[] { "Test Porta RS232...", "Lettura contatore da Porta RS232 OK" }, TestCOM("ok"));
        }

        [Fact]
        public void TestCOMAsksForAPortWhenTheFieldIsEmpty()
        {
            // With no process and the default empty port, the form asks for a port and starts no
            // test.
            Assert.Equal(new[] { "Seleziona la COM da usare" }, TestCOM(null));
        }

        [Fact]
        public void TestCOMReportsAWrongCheckByte()
        {
            Assert.Equal(new[] { "Test Porta RS232...", "Errore Porta RS232...checksum errata" }, TestCOM("badcheck"));
        }

        [Fact]
        public void TestCOMReportsASilentMeter()
        {
            Assert.Equal(new[] { "Test Porta RS232...", "Errore Porta RS232...SELECT DEVICE nessuna risposta" }, TestCOM("silent"));
        }

        [Fact]
        public void TestCOMReportsAPortThatCannotBeOpened()
        {
            // No process listens on this path, so opening the port fails before any meter
            // exchange.
            Assert.Equal(new[] { "Test Porta RS232...", "Errore in apertura COM" }, TestCOM(null, "/dev/ttyMBUS9"));
        }

        /// <summary>Starts the stand-in in the given mode (none for null), types its port (or the
        /// given one) and clicks the test button on the settings panel; returns the lines the click
        /// added to listBox1.</summary>
        private static string[] TestCOM(string mode, string port = "")
        {
            Process meter = null;
            try
            {
                if (mode != null)
                {
                    meter = Process.Start(new ProcessStartInfo("python3", "\"" + FormHost.Stub("mbus_meter.py") + "\" --mode " + mode)
                    {
                        UseShellExecute = false,
                        RedirectStandardOutput = true
                    });
                    // The script's first output line is the port to use.
                    port = meter.StandardOutput.ReadLine();
                }
                using (Form1 form = FormHost.Start())
                {
                    FormHost.Click(form, "button_MenuPrincipaleLeftImpostazioni");
                    ListBox log = FormHost.Get<ListBox>(form, "listBox1");
                    // Lines logged during start-up are counted first and skipped in the result.
                    int before = log.Items.Count;
                    FormHost.Get<ComboBox>(form, "cb_SelectCOMUart1").Text = port;
                    FormHost.Click(form, "btn_TestCOM1");
                    return log.Items.Cast<string>().Skip(before).ToArray();
                }
            }
            finally
            {
                if (meter != null)
                {
                    // The process is killed in finally, so it also ends when the form throws.
                    // WaitForExit runs before Dispose.
                    meter.Kill();
                    meter.WaitForExit();
                    meter.Dispose();
                }
            }
        }
    }
}
