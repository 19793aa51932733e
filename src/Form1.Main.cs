/*
 * Builds the main window. The constructor loads the language table and the database, lists the
 * serial ports, calls the device-notification and device-search setup, and then starts the status
 * timer. Top-menu buttons take their active image from which content panels are visible. The grids
 * share hover handlers that colour the row under the mouse unless it is the row whose index is
 * stored in the grid's Tag.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;

namespace HIDBootLoader
{
    public partial class Form1 : Form
    {
        public static string SWName = "HIDBootLoader";
        private Color ButtonColorDefault = Color.WhiteSmoke;
        private Color ButtonColorMouseOver = Color.LightSkyBlue;
        private Color ButtonBorderColor = Color.SteelBlue;
        // Wireless meters of the selected plant (S) and of the repeater's list (D), keyed by serial number.
        private SortedList SDevices;
        private SortedList DDevices;
        private TWirelessDevice SelectedWirelessDeviceS;
        private TWirelessDevice SelectedWirelessDeviceR;

        public Form1()
        {
            InitializeComponent();
            // The workers write listBox1 themselves.
            CheckForIllegalCrossThreadCalls = false;
            // Each line of the language file becomes one char array, in file order. The relative
            // path resolves against the current working directory, and a missing file throws here,
            // before the window is ever shown.
            Module1.LanguageStrings = Array.ConvertAll(File.ReadAllLines("lang\\ITA.txt"), line => line.ToCharArray());
            // This call must follow the table load, because it is passed the table's length.
            LanguageUpdateEnumLabel(this, Module1.LanguageStrings.Length);
            OpenDatabase();
            SDevices = new SortedList();
            DDevices = new SortedList();
            // The port list is read only once, at construction, so ports attached later do not
            // appear.
            cb_SelectCOMUart1.Items.AddRange(SerialPort.GetPortNames());
            RegisterForDeviceNotifications();
            TryToFindMyDevice();
            tmr_ThreadStatus.Enabled = true;
        }

        /// <summary>
        /// The top-menu twin of UpdateMenuLeft: the "active" image, index 2, on the top button
        /// whose content panel is showing.
        /// </summary>
        private void UpdateMenuTop()
        {
            Control[] pairs = {
                panel_ListaImpianti, button_MenuTopSelezionaImpianto, panel_InfoImpianto, button_MenuTopImpiantoInfoImpianto,
                panel_AnagraficaImpianto, button_MenuTopImpiantoAnagraficaImpianto, panel_DeskLetture, button_MenuTopApriLettura,
                panel_Lettura, button_MenuTopApriLettura, panel_ImpostazioniLC, button_MenuTopImpostazioniLC,
                panel_ImpostazioniSW, button_MenuTopImpostazioniSW, panel_CMBusSetupContatori, button_MenuTopCMBusSetupContatori,
                panel_CMBusRicercaContatori, button_MenuTopCMBusRicercaContatori, panel_NuovaLettura, button_MenuTopCMBusLettureImpianto,
                panel_WMBusSetupRepeater, button_MenuTopWMBusSetupRepeater, panel_WMBusSetupContatori, button_MenuTopWMBusSetupContatori,
                panel_WMBusRicercaContatori, button_MenuTopWMBusRicercaContatori, panel_WMBusLetturaContatori, button_MenuTopWMBusLetturaContatori };
            // Entries come in panel/button pairs, so the loop steps by two. Both reading panels
            // map to the same button, and every visible panel marks its button.
            for (int i = 0; i < pairs.Length; i += 2)
            {
                if (pairs[i].Visible)
                {
                    pairs[i + 1].BackgroundImage = imageList_Background128_100.Images[2];
                }
            }
        }

        /// <summary>
        /// Hover colour on the row under the mouse. The selected row, whose index is in Tag, keeps
        /// its silver.
        /// </summary>
        private void CustomHandleDataGridViewCellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            PaintRow((DataGridView)sender, e.RowIndex, ButtonColorMouseOver);
        }

        private void CustomHandleDataGridViewCellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            // Leaving restores plain white, not whatever colour the row had before the hover.
            PaintRow((DataGridView)sender, e.RowIndex, Color.White);
        }

        private static void PaintRow(DataGridView table, int rowIndex, Color color)
        {
            // Skips the header row (index -1) and indexes past the end. Convert.ToInt32 on a null
            // Tag gives 0, so an unset Tag shields row 0, while "-1" shields no row.
            if (rowIndex >= 0 && rowIndex < table.RowCount && rowIndex != Convert.ToInt32(table.Tag))
            {
                foreach (DataGridViewCell cell in table.Rows[rowIndex].Cells)
                {
                    cell.Style.BackColor = color;
                }
            }
        }

        private void PannelloImpostazioniLC()
        {
            // Only shows this panel; no other panel is hidden here.
            panel_ImpostazioniLC.Visible = true;
        }

        private void PannelloImpostazioniSW()
        {
            panel_ImpostazioniSW.Visible = true;
        }
    }
}
