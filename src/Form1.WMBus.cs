/*
 * Drives the wireless-meter panels. Each panel method shows its panel, clears its fields and
 * grids, and fills them through QuerySQL, whose ? placeholders take the following arguments in
 * order and are mostly scoped to Module1.SelectedImpiantoId. The plant's stored meters live in
 * SDevices as TWirelessDevice objects and are written back by the insert, update and delete
 * helpers. LoadWMBusListaRepeater reads the repeater's own list over a serial port into DDevices.
 * Every grid refill resets the grid's Tag to "-1", so the hover painting treats no row as
 * selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace HIDBootLoader
{
    public partial class Form1 : Form
    {
        /// <summary>The selected plant's repeaters, with their edit fields cleared.</summary>
        private void VisualizzaPannello_WMBusSetupRepeater()
        {
            panel_WMBusSetupRepeater.Visible = true;
            textBox_WMBusSetupRepeaterMatricolaDB.Text = textBox_WMBusSetupRepeaterLabel1DB.Text = "";
            textBox_WMBusSetupRepeaterLabel2DB.Text = textBox_WMBusSetupRepeaterDataInstallazioneDB.Text = "";
            comboBox_WMBusSetupRepeaterUSBCOM.Text = "";
            dataGridView_WMBusSetupRepeater.Rows.Clear();
            // Resets the selected-row marker that PaintRow reads, because the old index may not
            // exist after the refill.
            dataGridView_WMBusSetupRepeater.Tag = "-1";
            foreach (string[] row in QuerySQL("SELECT RPT_MATRICOLA, RPT_DESCR1, RPT_DESCR2, RPT_DATA_INSTALLAZIONE FROM WMBUS_REPEATER WHERE ID_IMPIANTO = ? ORDER BY RPT_MATRICOLA", Module1.SelectedImpiantoId))
            {
                // Each row's four values fill the grid columns in query order: serial, two
                // descriptions and installation date.
                dataGridView_WMBusSetupRepeater.Rows.Add(row);
            }
        }

        private void WMBusSetupRepeater_DataFill(string matricola)
        {
            // When several repeaters share the serial, the last row wins; when none matches, the
            // combo keeps its current text.
            foreach (string[] row in QuerySQL("SELECT RPT_COM FROM WMBUS_REPEATER WHERE RPT_MATRICOLA = ?", matricola))
            {
                comboBox_WMBusSetupRepeaterUSBCOM.Text = row[0];
            }
        }

        /// <summary>
        /// Moves the shared meter detail panel here (the CMBus setup moves it back), clears it and
        /// lists the selected plant's wireless meters.
        /// </summary>
        private void VisualizzaPannello_WMBusSetupContatori()
        {
            panel_WMBusSetupContatori.Visible = true;
            panel_SetupContatoriDettagli.Parent = panel_WMBusSetupContatori;
            textBox_WMBusSetupContatoriDataInstallazione.Text = "";
            WMBusSetupContatori_DetailClear();
            WMBusSetupContatore_DataBlockClear();
            dataGridView_WMBusSetupContatoriLista.Rows.Clear();
            dataGridView_WMBusSetupContatoriLista.Tag = "-1";
            foreach (string[] row in QuerySQL("SELECT MATRICOLA, COGNOME, NOME, ID FROM WMBUS_CONTATORI WHERE ID_IMPIANTO = ? ORDER BY MATRICOLA", Module1.SelectedImpiantoId))
            {
                dataGridView_WMBusSetupContatoriLista.Rows.Add(row);
            }
        }

        private void WMBusSetupContatori_DetailFill(int id)
        {
            WMBusSetupContatore_DataBlockClear();
            // Only one row is expected. When the id matches no meter, the detail fields keep what
            // they held.
            foreach (string[] row in QuerySQL("SELECT MATRICOLA, NOME_DISPOSITIVO, NOTE1, NOTE2, DATA_INSTALLAZIONE, COSTRUTTORE, VERSIONE, MEDIUM FROM WMBUS_CONTATORI WHERE ID = ?", id))
            {
                textBox_SetupContatoriMatricola.Text = row[0];
                textBox_SetupContatoriNomeDispositivo.Text = row[1];
                textBox_SetupContatoriLabel1.Text = row[2];
                textBox_SetupContatoriLabel2.Text = row[3];
                // The installation date goes both to the shared detail box and to this panel's own
                // box.
                textBox_SetupContatoriDataInstallazione.Text = textBox_WMBusSetupContatoriDataInstallazione.Text = row[4];
                textBox_SetupContatoriCodiceCostruttore.Text = row[5];
                // The raw manufacturer code stays in the text box while its decoded name goes to
                // the label; the medium is shown only in decoded form.
                label_SetupContatoriCostruttore.Text = Contatore_ManufCodeDecode(row[5]);
                textBox_SetupContatoriVersione.Text = row[6];
                textBox_SetupContatoriGrandezza.Text = Contatore_MediumDecode(row[7]);
            }
            // Blocks are listed by their number, each with its description and row id.
            foreach (string[] row in QuerySQL("SELECT NUMERO, DESCRIZIONE, ID FROM WMBUS_DATABLOCK WHERE ID_CONTATORE = ? ORDER BY NUMERO", id))
            {
                dataGridView_WMBusSetupContatoriDatablock.Rows.Add(row);
            }
        }

        /// <summary>The data block's fields as caption/value label pairs.</summary>
        private void WMBusSetupContatore_DataBlockFill(int id, int row)
        {
            // Takes the first result row directly, so the id must exist; an empty result throws
            // from the list indexer.
            ViewDataBlockInfo(tableLayoutPanel_WMBusSetupContatoriDBInfo, QuerySQL("SELECT NUMERO, DESCRIZIONE, DIF, VIF, UNITA FROM WMBUS_DATABLOCK WHERE ID = ?", id)[0]);
        }

        /// <summary>
        /// Resets both search tabs and loads the selected plant's stored wireless meters into
        /// SDevices and the plant grid. The repeater's list (DDevices) stays as last read.
        /// </summary>
        private void VisualizzaPannello_WMBusRicercaContatori()
        {
            panel_WMBusRicercaContatori.Visible = true;
            WMBusRicercaContatori_InitRepeater();
            WMBusRicercaContatori_InitImpianto();
            WMBusRicercaContatoriBloccaLista_EnableButtons(false);
            // Cleared before loading, so meters removed from the database since the last visit do
            // not linger.
            SDevices.Clear();
            foreach (string[] row in QuerySQL("SELECT ID, MATRICOLA, COSTRUTTORE, VERSIONE, TINT, TS, COGNOME, NOME, NOME_DISPOSITIVO, VIA, INTERNO, CITTA, NOTE, NOTE1, NOTE2 FROM WMBUS_CONTATORI WHERE ID_IMPIANTO = ?", Module1.SelectedImpiantoId))
            {
                // The constructor takes id, serial, manufacturer, version, TInt and TS.
                // SetSystemDevice then adds the owner and address fields and passes the same id
                // back in.
                TWirelessDevice device = new TWirelessDevice(Convert.ToInt32(row[0]), row[1], row[2], row[3], row[4], row[5]);
                device.SetSystemDevice(device.getId(), row[2], row[1], row[6], row[7], row[8], row[9], row[10], row[11], row[12]);
                device.SetNote(row[13], row[14]);
                // Keyed by serial: two stored rows with the same serial leave only the later one,
                // and the SortedList keeps its keys in serial order.
                SDevices[row[1]] = device;
            }
            FilldgContatorImpianto();
        }

        /// <summary>The stored meter's id (looked up by the device's id in the selected plant), 0 when not stored.</summary>
        private int GetWMBusMeterFromDB(TWirelessDevice device)
        {
            // Matches on the stored id, not on the serial. A device built from the repeater list
            // carries id 0, so it finds nothing unless a row has ID 0.
            List<string[]> rows = QuerySQL("SELECT ID FROM WMBUS_CONTATORI WHERE ID = ? AND ID_IMPIANTO = ?", device.getId(), Module1.SelectedImpiantoId);
            return rows.Count > 0 ? Convert.ToInt32(rows[0][0]) : 0;
        }

        /// <summary>
        /// Adds the meter to the selected plant and gives the device its new id; the system fields
        /// follow through UpdateWMBusMeterS, the notes and the device data through SaveWMBusMeter.
        /// </summary>
        private void InsertWMBusMeter(TWirelessDevice device)
        {
            // The insert stores only the plant id and returns the generated ID. For example, a
            // returned 57 becomes the device's id, and all other fields are passed back unchanged.
            int id = Convert.ToInt32(QuerySQL("INSERT INTO WMBUS_CONTATORI (ID_IMPIANTO) VALUES (?) RETURNING ID", Module1.SelectedImpiantoId)[0][0]);
            device.SetSystemDevice(id, device.getManufacturer(), device.getSerialNumber(), device.getCognome(), device.getNome(),
                device.getNomeDispositivo(), device.getVia(), device.getInterno(), device.getCitta(), device.getNote());
            // Writes serial, owner, address and note over the bare row just created. Manufacturer,
            // version, TInt and TS are not among these columns.
            UpdateWMBusMeterS(device);
        }

        private void UpdateWMBusMeterS(TWirelessDevice device)
        {
            QuerySQL("UPDATE WMBUS_CONTATORI SET MATRICOLA = ?, COGNOME = ?, NOME = ?, NOME_DISPOSITIVO = ?, VIA = ?, INTERNO = ?, CITTA = ?, NOTE = ? WHERE ID = ?",
                device.getSerialNumber(), device.getCognome(), device.getNome(), device.getNomeDispositivo(), device.getVia(), device.getInterno(), device.getCitta(), device.getNote(), device.getId());
        }

        private void UpdateWMBusMeterN(TWirelessDevice device)
        {
            QuerySQL("UPDATE WMBUS_CONTATORI SET NOTE1 = ?, NOTE2 = ? WHERE ID = ?", device.getNote1(), device.getNote2(), device.getId());
        }

        private void UpdateWMBusMeterD(TWirelessDevice device)
        {
            // These device-data columns are separate from the owner and address columns that
            // UpdateWMBusMeterS writes.
            QuerySQL("UPDATE WMBUS_CONTATORI SET COSTRUTTORE = ?, VERSIONE = ?, TINT = ?, TS = ? WHERE ID = ?",
                device.getManufacturer(), device.getVersion(), device.getTInt(), device.getTs(), device.getId());
        }

        private void DeleteWMBusMeter(TWirelessDevice device)
        {
            // Data blocks are deleted first, so no WMBUS_DATABLOCK row is left pointing at a
            // removed meter id.
            QuerySQL("DELETE FROM WMBUS_DATABLOCK WHERE ID_CONTATORE = ?", device.getId());
            QuerySQL("DELETE FROM WMBUS_CONTATORI WHERE ID = ?", device.getId());
        }

        /// <summary>Saves every plant meter, then refills the grid so the new ids show.</summary>
        private void SaveWMBusMeters()
        {
            // Runs in serial order, which is the SortedList's key order.
            foreach (TWirelessDevice device in SDevices.Values)
            {
                SaveWMBusMeter(device);
            }
            FilldgContatorImpianto();
        }

        /// <summary>
        /// Reads the repeater's device list over its serial port: the port chosen or stored in the
        /// repeater setup (comboBox_WMBusSetupRepeaterUSBCOM), or with "AUTO" or none the port
        /// stored for the selected plant's repeater. Fills DDevices (key: serial) and its grid.
        /// </summary>
        private void LoadWMBusListaRepeater()
        {
            string port = comboBox_WMBusSetupRepeaterUSBCOM.Text;
            // An empty or "AUTO" choice falls back to the plant's first repeater by serial. If the
            // plant has no repeater, the port stays "" or "AUTO" and is passed on as it is.
            if (port == "" || port == "AUTO")
            {
                foreach (string[] row in QuerySQL("SELECT RPT_COM FROM WMBUS_REPEATER WHERE ID_IMPIANTO = ? ORDER BY RPT_MATRICOLA LIMIT 1", Module1.SelectedImpiantoId))
                {
                    port = row[0];
                }
            }
            WMBUS wmbus = new WMBUS();
            wmbus.devlistread(port);
            // Grid rows are collected in their own SortedList keyed by serial, so the grid is
            // sorted by serial whatever order the repeater returned.
            SortedList rows = new SortedList();
            // Cleared only after devlistread returns, so a read that throws leaves the previous
            // list in DDevices.
            DDevices.Clear();
            foreach (WMBUS.Device entry in wmbus.DevList)
            {
                // srv packs manufacturer and version together. The bits above the low byte become
                // a four-digit hex code and the low byte becomes a decimal version, so 0x123405
                // gives "1234" and "5". TStamp counts seconds from the Unix epoch with no
                // time-zone shift, so 90 gives 00:01:30 on the epoch's first day.
                TWirelessDevice device = new TWirelessDevice(0, entry.SNR, (entry.srv >> 8).ToString("X4"), (entry.srv & 0xFF).ToString(),
                    entry.TInt.ToString(), new DateTime(1970, 1, 1).AddSeconds(entry.TStamp).ToString("yyyy-MM-dd HH:mm:ss"));
                // A serial repeated in the list keeps only its last entry, both in DDevices and in
                // the grid rows.
                DDevices[entry.SNR] = device;
                // Status is shown as two hex digits, and the last column takes language string 265
                // as its text.
                rows[entry.SNR] = new object[] { entry.SNR, Contatore_ManufCodeDecode(device.getManufacturer()), device.getVersion(), device.getTInt(),
                    device.getTs(), entry.Signal.ToString(), entry.Status.ToString("X2"), new string(Module1.LanguageStrings[265]) };
            }
            dgvListaContatoriRepeater.Rows.Clear();
            foreach (object[] values in rows.Values)
            {
                dgvListaContatoriRepeater.Rows.Add(values);
            }
            // This counts distinct serials, which can be fewer than the entries the repeater sent.
            label_WMBusRicercaContatoriLocaleTotaliCorrente.Text = DDevices.Count.ToString();
        }
    }
}
