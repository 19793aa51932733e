/*
 * Runs the wireless M-Bus screens of the main form. Menu buttons swap panels, and grid clicks load
 * a meter into edit fields that the save, cancel and delete handlers then act on. Two device lists
 * are used: SDevices backs the plant grid and DDevices backs the repeater grid.
 * SelectedWirelessDeviceS and SelectedWirelessDeviceR hold the device being edited in each grid,
 * and switching rows first checks those fields for unsaved changes. CopiaSuImpianto moves repeater
 * entries into the plant list. Calendar pop-ups fill the installation-date boxes.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

namespace HIDBootLoader
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Clears the menu hover state and turns the panels off before showing the target panel,
        /// then calls UpdateMenuTop after the new panel is visible. The handler for the other menu
        /// button below follows the same order.
        /// </summary>
        private void button_MenuTopWMBusRicercaContatori_Click(object sender, EventArgs e)
        {
            ClearMenuTopHover();
            PannelliOff();
            VisualizzaPannello_WMBusRicercaContatori();
            UpdateMenuTop();
        }

        private void button_MenuTopWMBusLetturaContatori_Click(object sender, EventArgs e)
        {
            ClearMenuTopHover();
            PannelliOff();
            VisualizzaPannello_WMBusLetturaContatori();
            UpdateMenuTop();
        }

        /// <summary>
        /// The panel is made visible but disabled, so its controls are shown while user input to
        /// them is blocked.
        /// </summary>
        private void VisualizzaPannello_WMBusLetturaContatori()
        {
            panel_WMBusLetturaContatori.Visible = true;
            panel_WMBusLetturaContatori.Enabled = false;
        }

        private void button_WMBusSetupRepeaterAssocia_Click(object sender, EventArgs e)
        {
        }

        private void dataGridView_WMBusSetupRepeater_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // A click on the column header row arrives with RowIndex -1, and this check returns
            // before any cell is read.
            if (e.RowIndex > dataGridView_WMBusSetupRepeater.RowCount || e.RowIndex < 0)
            {
                return;
            }

            CustomHandleDataGridViewCellMouseDown(dataGridView_WMBusSetupRepeater, e.RowIndex);
            // Each (string) cast needs the cell to hold a string or null, and any other value type
            // throws InvalidCastException. The column names must match the names used when the
            // grid was filled.
            textBox_WMBusSetupRepeaterMatricolaDB.Text = (string)dataGridView_WMBusSetupRepeater.Rows[e.RowIndex].Cells["RPT_MATRICOLA"].Value;
            textBox_WMBusSetupRepeaterLabel1DB.Text = (string)dataGridView_WMBusSetupRepeater.Rows[e.RowIndex].Cells["RPT_DESCR1"].Value;
            textBox_WMBusSetupRepeaterLabel2DB.Text = (string)dataGridView_WMBusSetupRepeater.Rows[e.RowIndex].Cells["RPT_DESCR2"].Value;
            textBox_WMBusSetupRepeaterDataInstallazioneDB.Text = (string)dataGridView_WMBusSetupRepeater.Rows[e.RowIndex].Cells["RPT_DATA_INSTALLAZIONE"].Value;
            // The serial number is read from the grid row again rather than from the text box, so
            // the fill uses the stored value even if the box is edited later.
            WMBusSetupRepeater_DataFill((string)dataGridView_WMBusSetupRepeater.Rows[e.RowIndex].Cells["RPT_MATRICOLA"].Value);
        }

        private void dataGridView_WMBusSetupRepeater_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            CustomHandleDataGridViewCellMouseEnter(sender, e);
        }

        private void dataGridView_WMBusSetupRepeater_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            CustomHandleDataGridViewCellMouseLeave(sender, e);
        }

        /// <summary>
        /// The box is made read-only while the calendar is open. It becomes editable again when a
        /// date is picked (DateSelected) or when the mouse leaves the calendar.
        /// </summary>
        private void textBox_WMBusSetupRepeaterDataInstallazioneDB_MouseClick(object sender, MouseEventArgs e)
        {
            textBox_WMBusSetupRepeaterDataInstallazioneDB.ReadOnly = true;
            monthCalendar_WMBusSetupRepeater.Visible = true;
        }

        private void monthCalendar_WMBusSetupRepeater_DateSelected(object sender, DateRangeEventArgs e)
        {
            // ToShortDateString formats the date with the current culture, so the text stored in
            // the box depends on the machine's regional settings.
            textBox_WMBusSetupRepeaterDataInstallazioneDB.Text = monthCalendar_WMBusSetupRepeater.SelectionStart.ToShortDateString();
            textBox_WMBusSetupRepeaterDataInstallazioneDB.ReadOnly = false;
            monthCalendar_WMBusSetupRepeater.Visible = false;
        }

        /// <summary>
        /// Leaving the calendar closes it without touching the text, so the date already in the box
        /// is kept.
        /// </summary>
        private void monthCalendar_WMBusSetupRepeater_MouseLeave(object sender, EventArgs e)
        {
            textBox_WMBusSetupRepeaterDataInstallazioneDB.ReadOnly = false;
            monthCalendar_WMBusSetupRepeater.Visible = false;
        }

        /// <summary>
        /// The list is rebuilt on every mouse entry, so serial ports added or removed since the
        /// last time are picked up. "AUTO" is always the first item.
        /// </summary>
        private void comboBox_WMBusSetupRepeaterUSBCOM_MouseEnter(object sender, EventArgs e)
        {
            comboBox_WMBusSetupRepeaterUSBCOM.Items.Clear();
            comboBox_WMBusSetupRepeaterUSBCOM.Items.Add("AUTO");
            var portNames = SerialPort.GetPortNames();
            // If GetPortNames returns an empty array, the list holds only "AUTO".
            if (portNames.Length > 0)
            {
                comboBox_WMBusSetupRepeaterUSBCOM.Items.AddRange(portNames);
            }
        }

        /// <summary>
        /// Resets the repeater search view to its empty state: "-" in the labels, empty text boxes,
        /// the progress bar at 0, the placeholder image, and Stop disabled.
        /// </summary>
        private void WMBusRicercaContatori_InitRepeater()
        {
            label_WMBusRicercaContatoriLocaleTotaliCorrente.Text = "-";
            label_WMBusRicercaContatoriLocaleNuoviCorrente.Text = "-";
            label_WMBusRicercaContatoriStatoCorrente.Text = new string(Module1.LanguageStrings[147]);
            progressBar_WMBusRicercaContatoriLocale.Value = 0;
            dgvListaContatoriRepeater.Controls.Clear();
            label_WMBusRicercaContatoriLocaleDataOraDB.Text = "-";
            label_WMBusRicercaContatoriLocaleTIntDB.Text = "-";
            label_WMBusRicercaContatoriLocaleRSSIDB.Text = "-";
            label_WMBusRicercaContatoriLocaleVersioneDB.Text = "-";
            label_WMBusRicercaContatoriLocaleDettagliDB.Text = "-";
            label_WMBusRicercaContatoriLocaleModelloDB.Text = "-";
            label_WMBusRicercaContatoriLocaleCostruttoreDB.Text = "-";
            textBox_WMBusRicercaContatoriLocaleNomeDispositivoDB.Text = "";
            textBox_WMBusRicercaContatoriLocaleLabel1DB.Text = "";
            textBox_WMBusRicercaContatoriLocaleLabel2DB.Text = "";
            textBox_WMBusRicercaContatoriLocaleMatricolaDB.Text = "";
            // The path is relative ("." joined with MD, IMG and the file name), so it resolves
            // against the process's current working directory. PictureBox.Load throws if the file
            // is not there.
            pictureBox_WMBusRicercaContatoriLocale.Load(Path.Combine(".", "MD", "IMG", "UNKNOW.PNG"));
            button_WMBusRicercaContatoriLocaleStop.Enabled = false;
        }

        /// <summary>
        /// Sets the plant selection to null before refreshing, so VisualizzaControlliWMBusImpianto
        /// blanks the plant fields and AbilitaCampiWMBusImpianto disables them.
        /// </summary>
        private void WMBusRicercaContatori_InitImpianto()
        {
            tab_WMBusRicercaContatoriImpianto.Enabled = true;
            SelectedWirelessDeviceS = null;
            VisualizzaControlliWMBusImpianto();
            VisualizzaControlliWMBusRepeater();
        }

        /// <summary>
        /// The plant edit fields can be used only while a plant meter is selected, so every edit
        /// has a device for the save handlers to write to.
        /// </summary>
        private void AbilitaCampiWMBusImpianto()
        {
            var flag = SelectedWirelessDeviceS != null;
            txtWMBusNomeDispositivo.Enabled = flag;
            txtWMBusCognome.Enabled = flag;
            txtWMBusNome.Enabled = flag;
            txtWMBusMatricola.Enabled = flag;
            txtWMBusVia.Enabled = flag;
            txtWMBusInterno.Enabled = flag;
            txtWMBusCitta.Enabled = flag;
            txtWMBusNote1.Enabled = flag;
            txtWMBusNote2.Enabled = flag;
            txtWMBusNote.Enabled = flag;
        }

        private void AbilitaCampiWMBusRepeater()
        {
            var flag = SelectedWirelessDeviceR != null;
        }

        private void WMBusRicercaContatoriBloccaLista_EnableButtons(bool @lock)
        {
            // When locked, every search action button is disabled. When unlocked, all are enabled
            // except Stop, which stays off until a search is running.
            if (@lock)
            {
                button_WMBusRicercaContatoriLocaleStart.Enabled = false;
                button_WMBusRicercaContatoriLocaleStop.Enabled = false;
                button_WMBusRicercaContatoriLocaleElimina.Enabled = false;
                button_WMBusRicercaContatoriLocaleInviaRPT.Enabled = false;
                button_WMBusRicercaContatoriLocaleImporta.Enabled = false;
            }
            else
            {
                button_WMBusRicercaContatoriLocaleStart.Enabled = true;
                button_WMBusRicercaContatoriLocaleStop.Enabled = false;
                button_WMBusRicercaContatoriLocaleElimina.Enabled = true;
                button_WMBusRicercaContatoriLocaleInviaRPT.Enabled = true;
                button_WMBusRicercaContatoriLocaleImporta.Enabled = true;
            }
            button_WMBusRicercaContatoriLocaleEsporta.Enabled = dgvListaContatoriImpianto.Rows.Count != 0;
            button_WMBusRicercaContatoriLocaleImporta.Enabled = true;
            button_WMBusRicercaContatoriLocaleEsporta.Enabled = true;
            button_WMBusRicercaContatoriLocaleLeggiDevList.Enabled = true;
        }

        private unsafe void button_WMBusRicercaContatoriInviaRPT_Click(object sender, EventArgs e)
        {
            WMBUS wmbus;
            string SNR;
            int count;
            int Access = 0;
            int Status = 0;
            int Signal = 0;
            int TInt = 0;
            int srv = 0;
            int TStamp = 0;

            // new string(sbyte*) copies bytes, starting four bytes into the buffer, up to the
            // first zero byte, and decodes them with the system's default ANSI code page.
            SNR = new string((sbyte*)Module1.awq + 4);
            wmbus = new WMBUS();
            // The wait cursor is shown for the length of the devadd loop and put back afterwards.
            Cursor = Cursors.WaitCursor;
            for (count = 0; count < Module1.vWMBUS_DevListMax; count++)
            {
                wmbus.devadd(SNR, TStamp, srv, TInt, Signal, Status, Access);
            }
            Cursor = Cursors.Default;
        }

        private void button_WMBusRicercaContatoriSalvaDati_Click(object sender, EventArgs e)
        {
            if (SelectedWirelessDeviceS != null)
            {
                // Like the plant-panel save below, this keeps the raw manufacturer value; the
                // decoded text is only shown.
                SelectedWirelessDeviceS.SetSystemDevice(
                    SelectedWirelessDeviceS.getId(),
                    SelectedWirelessDeviceS.getManufacturer(),
                    txtWMBusMatricola.Text,
                    txtWMBusCognome.Text,
                    txtWMBusNome.Text,
                    txtWMBusNomeDispositivo.Text,
                    txtWMBusVia.Text,
                    txtWMBusInterno.Text,
                    txtWMBusCitta.Text,
                    txtWMBusNote.Text);
                // The two extra notes have their own setter because SetSystemDevice takes only the
                // single Note field. SaveWMBusMeter receives the device only after both setters
                // have updated it.
                SelectedWirelessDeviceS.SetNote(txtWMBusNote1.Text, txtWMBusNote2.Text);
                SaveWMBusMeter(SelectedWirelessDeviceS);
            }
        }

        /// <summary>
        /// This date box is disabled rather than made read-only while the calendar is open. It is
        /// enabled again by DateChanged or by the mouse leaving the calendar.
        /// </summary>
        private void textBox_WMBusSetupContatoriDataInstallazione_MouseClick(object sender, MouseEventArgs e)
        {
            monthCalendar_WMBusSetupContatori.Visible = true;
            textBox_WMBusSetupContatoriDataInstallazione.Enabled = false;
        }

        /// <summary>
        /// DateChanged fires on any change of the calendar's selection, not only a final mouse
        /// pick. The first change therefore writes the date and closes the calendar.
        /// </summary>
        private void monthCalendar_WMBusSetupContatori_DateChanged(object sender, DateRangeEventArgs e)
        {
            textBox_WMBusSetupContatoriDataInstallazione.Text = monthCalendar_WMBusSetupContatori.SelectionStart.ToShortDateString();
            textBox_WMBusSetupContatoriDataInstallazione.Enabled = true;
            monthCalendar_WMBusSetupContatori.Visible = false;
        }

        private void monthCalendar_WMBusSetupContatori_MouseLeave(object sender, EventArgs e)
        {
            textBox_WMBusSetupContatoriDataInstallazione.Enabled = true;
            monthCalendar_WMBusSetupContatori.Visible = false;
        }

        private void dataGridView_WMBusSetupContatoriLista_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            CustomHandleDataGridViewCellMouseEnter(sender, e);
        }

        private void dataGridView_WMBusSetupContatoriLista_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            CustomHandleDataGridViewCellMouseLeave(sender, e);
        }

        private void dataGridView_WMBusSetupContatoriLista_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex > dataGridView_WMBusSetupContatoriLista.RowCount || e.RowIndex < 0)
            {
                return;
            }


            CustomHandleDataGridViewCellMouseDown(dataGridView_WMBusSetupContatoriLista, e.RowIndex);
            // Column 3 must hold integer text. For example, "12" becomes 12 and is passed to
            // WMBusSetupContatori_DetailFill, while empty or non-numeric text makes
            // Convert.ToInt32 throw FormatException.
            WMBusSetupContatori_DetailFill(Convert.ToInt32(dataGridView_WMBusSetupContatoriLista.Rows[e.RowIndex].Cells[3].FormattedValue.ToString()));
        }

        private void dataGridView_WMBusSetupContatoriDatablock_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex > dataGridView_WMBusSetupContatoriDatablock.RowCount || e.RowIndex < 0)
            {
                return;
            }
            CustomHandleDataGridViewCellMouseDown(dataGridView_WMBusSetupContatoriDatablock, e.RowIndex);
            // The integer in column 2 and the clicked row index are both passed on, so the fill
            // method gets the block's value and its position in the grid.
            WMBusSetupContatore_DataBlockFill(Convert.ToInt32(dataGridView_WMBusSetupContatoriDatablock.Rows[e.RowIndex].Cells[2].FormattedValue.ToString()), e.RowIndex);
        }

        private void dataGridView_WMBusSetupContatoriDatablock_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            CustomHandleDataGridViewCellMouseEnter(sender, e);
        }

        private void dataGridView_WMBusSetupContatoriDatablock_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            CustomHandleDataGridViewCellMouseLeave(sender, e);
        }

        /// <summary>
        /// Puts the meter detail form back to its defaults: empty texts, "-" labels, primary ID 1,
        /// addressing item 0 and baud-rate item 3. Setting SelectedIndex to 3 requires the
        /// baud-rate list to hold at least four items, otherwise it throws.
        /// </summary>
        private void WMBusSetupContatori_DetailClear()
        {
            textBox_SetupContatoriMatricola.Text = "";
            textBox_SetupContatoriNomeDispositivo.Text = "";
            textBox_SetupContatoriLabel1.Text = "";
            textBox_SetupContatoriLabel2.Text = "";
            textBox_SetupContatoriDataInstallazione.Text = "";
            numericUpDown_SetupContatoriIDPrimario.Value = 1;
            comboBox_SetupContatoriIndirizzamento.SelectedIndex = 0;
            comboBox_SetupContatoriBaudrate.SelectedIndex = 3;
            textBox_SetupContatoriCodiceCostruttore.Text = "";
            textBox_SetupContatoriVersione.Text = "";
            textBox_SetupContatoriGrandezza.Text = "";
            // The meter's own image box is hidden and the setup picture box shows the placeholder
            // image in its place.
            pictureBox_SetupContatoriImgContatore.Visible = false;
            label_SetupContatoriDettagli.Text = "-";
            label_SetupContatoriCostruttore.Text = "-";
            label_SetupContatoriModello.Text = "-";
            pictureBox_WMBusSetupContatori.Visible = true;
            pictureBox_WMBusSetupContatori.Load(Path.Combine(".", "MD", "IMG", "UNKNOW.PNG"));
        }

        private void WMBusSetupContatore_DataBlockClear()
        {
            // Clears the data-block rows, sets the grid's Tag to the string "-1" (not an integer),
            // and removes the controls built inside the info table.
            dataGridView_WMBusSetupContatoriDatablock.Rows.Clear();
            dataGridView_WMBusSetupContatoriDatablock.Tag = "-1";
            tableLayoutPanel_WMBusSetupContatoriDBInfo.Controls.Clear();
        }

        private string Contatore_MediumDecode(string id_medium)
        {
            string medium = "";
            if (id_medium.Length == 0)
            {
                return "-";
            }

            // The medium code is parsed as hexadecimal. For example, "0A" gives 10 and selects
            // string 197, and "16" gives 22 and selects string 203. Values 16 to 21, and any value
            // above 25, fall to the default string. Text that is not hex makes Convert.ToInt16
            // throw.
            switch (Convert.ToInt16(id_medium, 16))
            {
                case 0:
                    medium = new string(Module1.LanguageStrings[187]);
                    break;

                case 1:
                    medium = new string(Module1.LanguageStrings[188]);
                    break;

                case 2:
                    medium = new string(Module1.LanguageStrings[189]);
                    break;

                case 3:
                    medium = new string(Module1.LanguageStrings[190]);
                    break;

                case 4:
                    medium = new string(Module1.LanguageStrings[191]);
                    break;

                case 5:
                    medium = new string(Module1.LanguageStrings[192]);
                    break;

                case 6:
                    medium = new string(Module1.LanguageStrings[193]);
                    break;

                case 7:
                    medium = new string(Module1.LanguageStrings[194]);
                    break;

                case 8:
                    medium = new string(Module1.LanguageStrings[195]);
                    break;

                case 9:
                    medium = new string(Module1.LanguageStrings[196]);
                    break;

                case 10:
                    medium = new string(Module1.LanguageStrings[197]);
                    break;

                case 11:
                    medium = new string(Module1.LanguageStrings[198]);
                    break;

                case 12:
                    medium = new string(Module1.LanguageStrings[199]);
                    break;

                case 13:
                    medium = new string(Module1.LanguageStrings[200]);
                    break;

                case 14:
                    medium = new string(Module1.LanguageStrings[201]);
                    break;

                case 15:
                    medium = new string(Module1.LanguageStrings[202]);
                    break;

                case 22:
                    medium = new string(Module1.LanguageStrings[203]);
                    break;

                case 23:
                    medium = new string(Module1.LanguageStrings[204]);
                    break;

                case 24:
                    medium = new string(Module1.LanguageStrings[205]);
                    break;

                case 25:
                    medium = new string(Module1.LanguageStrings[206]);
                    break;

                default:
                    medium = new string(Module1.LanguageStrings[207]);
                    break;
            }

            return medium;
        }

        /// <summary>
        /// Copies the selected plant meter's fields into the text boxes, or blanks them when
        /// nothing is selected. AbilitaCampiWMBusImpianto then enables or disables them to match
        /// the selection.
        /// </summary>
        private void VisualizzaControlliWMBusImpianto()
        {
            if (SelectedWirelessDeviceS != null)
            {
                txtWMBusCognome.Text = SelectedWirelessDeviceS.getCognome();
                txtWMBusNome.Text = SelectedWirelessDeviceS.getNome();
                txtWMBusMatricola.Text = SelectedWirelessDeviceS.getSerialNumber();
                txtWMBusVia.Text = SelectedWirelessDeviceS.getVia();
                txtWMBusInterno.Text = SelectedWirelessDeviceS.getInterno();
                txtWMBusCitta.Text = SelectedWirelessDeviceS.getCitta();
                txtWMBusNote1.Text = SelectedWirelessDeviceS.getNote1();
                txtWMBusNote2.Text = SelectedWirelessDeviceS.getNote2();
                txtWMBusNote.Text = SelectedWirelessDeviceS.getNote();
            }
            else
            {
                txtWMBusCognome.Text = "";
                txtWMBusNome.Text = "";
                txtWMBusMatricola.Text = "";
                txtWMBusVia.Text = "";
                txtWMBusInterno.Text = "";
                txtWMBusCitta.Text = "";
                txtWMBusNote1.Text = "";
                txtWMBusNote2.Text = "";
                txtWMBusNote.Text = "";
            }
            AbilitaCampiWMBusImpianto();
        }

        private void VisualizzaControlliWMBusRepeater()
        {
        }

        /// <summary>
        /// Saves the whole plant list in one call, whereas the two SalvaDati handlers save only the
        /// selected meter.
        /// </summary>
        private void btnSalvaContatoriWMBus_Click(object sender, EventArgs e)
        {
            SaveWMBusMeters();
        }

        private void button_WMBusRicercaContatoriImpiantoSalvaDati_Click(object sender, EventArgs e)
        {
            // Performs the same copy-and-save sequence as the other SalvaDati handler above.
            // Nothing is written while no meter is selected.
            if (SelectedWirelessDeviceS != null)
            {
                SelectedWirelessDeviceS.SetSystemDevice(
                    SelectedWirelessDeviceS.getId(), 
                    SelectedWirelessDeviceS.getManufacturer(), 
                    txtWMBusMatricola.Text, 
                    txtWMBusCognome.Text, 
                    txtWMBusNome.Text, 
                    txtWMBusNomeDispositivo.Text, 
                    txtWMBusVia.Text, 
                    txtWMBusInterno.Text, 
                    txtWMBusCitta.Text, 
                    txtWMBusNote.Text);
                SelectedWirelessDeviceS.SetNote(txtWMBusNote1.Text, txtWMBusNote2.Text);
                SaveWMBusMeter(SelectedWirelessDeviceS);
            }
        }

        /// <summary>
        /// The device object changes only when a save handler copies the text boxes into it, so
        /// clearing the selection and refreshing the fields throws away any unsaved edits.
        /// </summary>
        private void button_WMBusRicercaContatoriImpiantoAnnullaSalva_Click(object sender, EventArgs e)
        {
            SelectedWirelessDeviceS = null;
            VisualizzaControlliWMBusImpianto();
        }

        private void dgvListaContatoriImpianto_Click(object sender, EventArgs e)
        {

        }

        private void dgvListaContatoriImpianto_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            TWirelessDevice device = null;
            bool unchanged;
            bool nothingSelected;
            DataGridViewRow row = null;
            try
            {
                // Column 5 is the delete column. A click in any other column selects the row's
                // meter for editing.
                if (e.ColumnIndex != 5)
                {
                    if (e.RowIndex < 0)
                    {
                        return;
                    }
                    // nothingSelected is true when no meter is selected yet, so there are no
                    // unsaved edits to compare against.
                    nothingSelected = SelectedWirelessDeviceS == null;
                    if (nothingSelected)
                    {
                        unchanged = true;
                    }
                    else
                    {
                        // The id and manufacturer are passed from the device itself, so only the
                        // text-box fields can make the comparison false.
                        unchanged = SelectedWirelessDeviceS.CompareSystemDevice(
                            SelectedWirelessDeviceS.getId(), 
                            SelectedWirelessDeviceS.getManufacturer(), 
                            txtWMBusMatricola.Text, 
                            txtWMBusCognome.Text, 
                            txtWMBusNome.Text, 
                            txtWMBusNomeDispositivo.Text, 
                            txtWMBusVia.Text, 
                            txtWMBusInterno.Text, 
                            txtWMBusCitta.Text, 
                            txtWMBusNote.Text) && SelectedWirelessDeviceS.CompareNote(txtWMBusNote1.Text, txtWMBusNote2.Text);
                    }
                    // Because of short-circuit evaluation, the question box appears only when a
                    // meter is already selected and its fields differ. Yes switches to the clicked
                    // row. No keeps the current meter and its edits in the boxes.
                    if (nothingSelected || unchanged || (MessageBox.Show(new string(Module1.LanguageStrings[338]), SWName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes))
                    {
                        // The clicked row's index is used directly as a position in SDevices. For
                        // example, clicking row 2 loads the entry at position 2, whichever key it
                        // has.
                        SelectedWirelessDeviceS = (TWirelessDevice)SDevices.GetByIndex(e.RowIndex);
                        txtWMBusCognome.Text = SelectedWirelessDeviceS.getCognome();
                        txtWMBusNome.Text = SelectedWirelessDeviceS.getNome();
                        txtWMBusNomeDispositivo.Text = SelectedWirelessDeviceS.getNomeDispositivo();
                        txtWMBusMatricola.Text = SelectedWirelessDeviceS.getSerialNumber();
                        txtWMBusVia.Text = SelectedWirelessDeviceS.getVia();
                        txtWMBusInterno.Text = SelectedWirelessDeviceS.getInterno();
                        txtWMBusCitta.Text = SelectedWirelessDeviceS.getCitta();
                        txtWMBusNote1.Text = SelectedWirelessDeviceS.getNote1();
                        txtWMBusNote2.Text = SelectedWirelessDeviceS.getNote2();
                        txtWMBusNote.Text = SelectedWirelessDeviceS.getNote();
                        AbilitaCampiWMBusImpianto();
                    }
                    return;
                }
                if (e.RowIndex < dgvListaContatoriImpianto.Rows.Count)
                {
                    device = (TWirelessDevice)SDevices.GetByIndex(e.RowIndex);
                    // The grid row is looked up by the device's position in SDevices, not by its
                    // key: a saved serial change leaves the device under its old key. This relies
                    // on the grid rows following the order of SDevices.
                    int index = SDevices.IndexOfValue(device);
                    row = dgvListaContatoriImpianto.Rows[index];
                    // The grid row and the list entry are removed at the same index, so the
                    // remaining rows and list positions stay aligned. DeleteWMBusMeter is called
                    // only after both removals.
                    dgvListaContatoriImpianto.Rows.Remove(row);
                    SDevices.RemoveAt(index);
                    DeleteWMBusMeter(device);
                    // The selection is cleared after any delete, even when the deleted meter was
                    // not the one being edited, so the edit fields are blanked and disabled.
                    SelectedWirelessDeviceS = null;
                    VisualizzaControlliWMBusImpianto();
                }
            }
            catch (Exception)
            {
            }
        }

        private void dgvListaContatoriRepeater_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            TWirelessDevice device = null;
            bool unchanged;
            bool nothingSelected;
            DataGridViewRow row = null;
            try
            {
                // In the repeater grid, column 7 is the delete column and every other column
                // selects.
                if (e.ColumnIndex != 7)
                {
                    if (e.RowIndex < 0)
                    {
                        return;
                    }
                    nothingSelected = SelectedWirelessDeviceR == null;
                    if (nothingSelected)
                    {
                        unchanged = true;
                    }
                    else
                    {
                        // Only the serial number, device name and the two labels come from
                        // repeater text boxes. The surname, name, address and note come from the
                        // device itself, so only those four boxes can cause the unsaved-changes
                        // prompt.
                        unchanged = SelectedWirelessDeviceR.CompareSystemDevice(
                            SelectedWirelessDeviceR.getId(), 
                            SelectedWirelessDeviceR.getManufacturer(), 
                            textBox_WMBusRicercaContatoriLocaleMatricolaDB.Text, 
                            SelectedWirelessDeviceR.getCognome(), 
                            SelectedWirelessDeviceR.getNome(), 
                            textBox_WMBusRicercaContatoriLocaleNomeDispositivoDB.Text, 
                            SelectedWirelessDeviceR.getVia(), 
                            SelectedWirelessDeviceR.getInterno(), 
                            SelectedWirelessDeviceR.getCitta(), 
                            SelectedWirelessDeviceR.getNote()) && SelectedWirelessDeviceR.CompareNote(textBox_WMBusRicercaContatoriLocaleLabel1DB.Text, textBox_WMBusRicercaContatoriLocaleLabel2DB.Text);
                    }
                    if (nothingSelected || unchanged || (MessageBox.Show(new string(Module1.LanguageStrings[338]), SWName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes))
                    {
                        SelectedWirelessDeviceR = (TWirelessDevice)DDevices.GetByIndex(e.RowIndex);
                        // The raw manufacturer code is decoded for display only. The device keeps
                        // its raw value.
                        label_WMBusRicercaContatoriLocaleCostruttoreDB.Text = Contatore_ManufCodeDecode(SelectedWirelessDeviceR.getManufacturer());
                        label_WMBusRicercaContatoriLocaleVersioneDB.Text = SelectedWirelessDeviceR.getVersion();
                        label_WMBusRicercaContatoriLocaleTIntDB.Text = SelectedWirelessDeviceR.getTInt();
                        label_WMBusRicercaContatoriLocaleDataOraDB.Text = SelectedWirelessDeviceR.getTs();
                        textBox_WMBusRicercaContatoriLocaleMatricolaDB.Text = SelectedWirelessDeviceR.getSerialNumber();
                        textBox_WMBusRicercaContatoriLocaleNomeDispositivoDB.Text = SelectedWirelessDeviceR.getNomeDispositivo();
                        textBox_WMBusRicercaContatoriLocaleLabel1DB.Text = SelectedWirelessDeviceR.getNote1();
                        textBox_WMBusRicercaContatoriLocaleLabel2DB.Text = SelectedWirelessDeviceR.getNote2();
                        AbilitaCampiWMBusRepeater();
                    }
                    return;
                }
                if (e.RowIndex < dgvListaContatoriRepeater.Rows.Count)
                {
                    device = (TWirelessDevice)DDevices.GetByIndex(e.RowIndex);
                    // The position is found by looking up the serial number key, and that same
                    // position picks the grid row. This assumes the repeater grid rows follow the
                    // order of DDevices.
                    int index = DDevices.IndexOfKey(device.getSerialNumber());
                    row = dgvListaContatoriRepeater.Rows[index];
                    dgvListaContatoriRepeater.Rows.Remove(row);
                    // The entry is removed only from the in-memory list and the grid. Unlike the
                    // plant grid, no delete call follows.
                    DDevices.Remove(device.getSerialNumber());
                    SelectedWirelessDeviceR = null;
                    VisualizzaControlliWMBusRepeater();
                }
            }
            catch (Exception)
            {
            }
        }

        private void button_WMBusRicercaContatoriLocaleLeggiDevList_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            // The wait cursor covers the reload. If LoadWMBusListaRepeater throws, the line that
            // restores the default cursor does not run.
            LoadWMBusListaRepeater();
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Merges by key without overwriting. If DDevices holds keys A and B and SDevices already
        /// holds A, only B is added. Both lists then reference the same device object, so edits
        /// made through one list show in the other.
        /// </summary>
        private void CopiaSuImpianto()
        {
            for (int index = 0; index < DDevices.Count; index++)
            {
                string key = (string)DDevices.GetKey(index);
                if (!SDevices.ContainsKey(key))
                {
                    SDevices.Add(key, DDevices.GetByIndex(index));
                }
            }
        }

        private void btnWMBusCopiaSuImpianto_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            CopiaSuImpianto();
            // The plant grid is refilled after the merge because the handlers above rely on its
            // rows following the SDevices order.
            FilldgContatorImpianto();
            Cursor = Cursors.Default;
        }

        private void dgvListaContatoriImpianto_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        private void checkBox_ImpostazioniMBusBR300_CheckedChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// This attribute lets the finally block run base.Dispose even after a corrupted-state
        /// exception from DisposeComponents.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // DisposeComponents runs only on explicit disposal. The finally block makes
                    // sure the base form is always disposed, even if DisposeComponents throws.
                    DisposeComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                // When called from the finalizer, only the base form is disposed, with false.
                base.Dispose(false);
            }
        }

        
    }
}
