using System.Collections.Generic;
using System.IO.Ports;

namespace HIDBootLoader
{
    /// <summary>
    /// The repeater's device list and its read over a serial port (9600 8N1, lines end in CR LF):
    /// the program sends "LIST"; the repeater answers one line per meter,
    /// "SNR;TSTAMP;SRV;TINT;SIGNAL;STATUS;ACCESS", then "END". SNR is the serial number, TSTAMP
    /// the last reception (seconds since 1970, UTC), SRV six hex digits (manufacturer code, then
    /// version), TINT the transmission interval in seconds, SIGNAL the RSSI in dBm, STATUS the
    /// meter's status byte, ACCESS its access number; all but SNR and SRV are decimal.
    /// </summary>
    internal class WMBUS
    {
        public class Device
        {
            public string SNR;
            public int TStamp, srv, TInt, Signal, Status, Access;
        }

        public List<Device> DevList = new List<Device>();

        public void devadd(string SNR, int TStamp, int srv, int TInt, int Signal, int Status, int Access)
        {
            if (DevList.Count < Module1.vWMBUS_DevListMax)
            {
                DevList.Add(new Device { SNR = SNR, TStamp = TStamp, srv = srv, TInt = TInt, Signal = Signal, Status = Status, Access = Access });
            }
        }

        /// <summary>Reads the repeater's list on the given port into DevList.</summary>
        public void devlistread(string port)
        {
            using (SerialPort serial = new SerialPort(port, 9600) { NewLine = "\r\n", ReadTimeout = 3000 })
            {
                serial.Open();
                serial.WriteLine("LIST");
                string line;
                while ((line = serial.ReadLine()) != "END")
                {
                    string[] f = line.Split(';');
                    devadd(f[0], int.Parse(f[1]), System.Convert.ToInt32(f[2], 16), int.Parse(f[3]), int.Parse(f[4]), int.Parse(f[5]), int.Parse(f[6]));
                }
            }
        }
    }
}
