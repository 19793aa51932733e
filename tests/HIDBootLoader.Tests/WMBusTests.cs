/*
 * Drives Form1's wireless meter screens through FormHost. Each test seeds rows with SQL, clicks
 * buttons, grid cells or rows by control name, then checks grids, text boxes, the SDevices and
 * DDevices sorted lists and the database. The helpers keep the order the UI needs: they open the
 * search panel before its grids are read, and select a tab before a button on it is clicked. The
 * repeater tests start a python3 script and take the first line it prints as the repeater's port.
 * They kill that process in finally, so it is stopped even when an assertion fails.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;
using Xunit;

namespace HIDBootLoader.Tests
{
    public class WMBusTests
    {
        // A form on its own database, plant 1 chosen, its wireless menu showing.
        private static Form1 Start()
        {
            return FormHost.StartOnPlant("button_MenuTopImpiantoWMBus");
        }

        /// <summary>
        /// Switches the search panel's tab control to the named page.
        /// </summary>
        private static void Tab(Form1 form, string tab)
        {
            FormHost.Get<TabControl>(form, "tabControl_WMBusRicercaContatori").SelectedTab = FormHost.Get<TabPage>(form, tab);
            // Handles pending window messages from the switch before the caller clicks anything on
            // the new page.
            Application.DoEvents();
        }

        /// <summary>
        /// ID is left out of the insert, and later tests query ID = 1 as the first row inserted.
        /// First name and notes are fixed; only plant, serial and surname vary.
        /// </summary>
        private static void AddMeter(Form1 form, int plant, string serial, string cognome)
        {
            FormHost.Sql(form, "INSERT INTO WMBUS_CONTATORI (ID_IMPIANTO, MATRICOLA, COGNOME, NOME, NOTE) VALUES (?, ?, ?, 'Mario', 'scala B')", plant, serial, cognome);
        }

        private static DataGridView Grid(Form1 form, string name)
        {
            return FormHost.Get<DataGridView>(form, name);
        }

        private static string Text(Form1 form, string name)
        {
            return FormHost.Get<Control>(form, name).Text;
        }

        // Starts the repeater stand-in, stores it as plant 1's repeater and reads its list.
        private static Process ReadRepeater(Form1 form)
        {
            // Quoting the script path keeps a path with spaces as one argument.
            string script = FormHost.Stub("wmbus_repeater.py");
            Process repeater = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // ReadLine blocks until the script prints its first line. That line is stored as plant
            // 1's repeater port before the form tries to read from it.
            FormHost.Sql(form, "INSERT INTO WMBUS_REPEATER (RPT_MATRICOLA, ID_IMPIANTO, RPT_COM) VALUES ('R1', 1, ?)", repeater.StandardOutput.ReadLine());
            // Opens the search panel, moves to the local tab, then asks for the device list; the
            // button exists only on that tab.
            FormHost.Click(form, "button_MenuTopWMBusRicercaContatori");
            Tab(form, "tab_WMBusRicercaContatoriLocale");
            FormHost.Click(form, "button_WMBusRicercaContatoriLocaleLeggiDevList");
            // The caller owns the process and must kill it.
            return repeater;
        }

        [Fact]
        public void StoredMetersOfThePlantLoadIntoThePlantList()
        {
            using (Form1 form = Start())
            {
                AddMeter(form, 1, "00000001", "Bianchi");
                AddMeter(form, 1, "00000002", "Rossi");
                // The plant 2 meter must be left out, so the counts below expect 2, not 3.
                AddMeter(form, 2, "00000003", "Verdi");
                FormHost.Click(form, "button_MenuTopWMBusRicercaContatori");

                DataGridView grid = Grid(form, "dgvListaContatoriImpianto");
                Assert.True(FormHost.Get<Panel>(form, "panel_WMBusRicercaContatori").Visible);
                Assert.Equal(2, FormHost.Get<SortedList>(form, "SDevices").Count);
                Assert.Equal(2, grid.Rows.Count);
                // Column 2 holds the surname; row 0 shows the meter with serial 00000001.
                Assert.Equal("Bianchi", grid.Rows[0].Cells[2].Value);
            }
        }

        [Fact]
        public void SavingAnEditedMeterStoresSystemFieldsAndNotes()
        {
            using (Form1 form = Start())
            {
                // Ids run against the serial order: row 1 must still load the meter it shows.
                AddMeter(form, 1, "00000002", "Rossi");
                AddMeter(form, 1, "00000001", "Bianchi");
                // Every row gets the same manufacturer code, so the later save can be checked
                // against it.
                FormHost.Sql(form, "UPDATE WMBUS_CONTATORI SET COSTRUTTORE = '2C2D'");
                FormHost.Click(form, "button_MenuTopWMBusRicercaContatori");
                // Clicks column 0 of row 1, which shows serial 00000002, the row inserted first
                // and so ID 1.
                FormHost.CellClick(form, "dgvListaContatoriImpianto", 0, 1);
                Assert.Equal("Rossi", Grid(form, "dgvListaContatoriImpianto").Rows[1].Cells[2].Value);
                Assert.Equal("Rossi", Text(form, "txtWMBusCognome"));

                FormHost.Get<TextBox>(form, "txtWMBusCognome").Text = "Neri";
                FormHost.Get<TextBox>(form, "txtWMBusMatricola").Text = "00000009";
                FormHost.Get<TextBox>(form, "txtWMBusNote1").Text = "cantina";
                FormHost.Get<TextBox>(form, "txtWMBusNote2").Text = "lato nord";
                FormHost.Click(form, "button_WMBusRicercaContatoriImpiantoSalvaDati");

                // The save must update the row by its id. Writing to the row at grid position 1
                // would change serial 00000001 instead.
                Assert.Equal(new[] { "00000009", "Neri", "cantina", "lato nord" }, Assert.Single(FormHost.Sql(form, "SELECT MATRICOLA, COGNOME, NOTE1, NOTE2 FROM WMBUS_CONTATORI WHERE ID = 1")));

                // The other save keeps the manufacturer code as stored, not its decoded letters.
                FormHost.Click(form, "button_WMBusRicercaContatoriSalvaDati");
                Assert.Equal("2C2D", FormHost.Sql(form, "SELECT COSTRUTTORE FROM WMBUS_CONTATORI WHERE ID = 1")[0][0]);
            }
        }

        [Fact]
        public void DeletingAMeterAfterASavedSerialChangeRemovesItFromGridListAndDatabase()
        {
            using (Form1 form = Start())
            {
                AddMeter(form, 1, "00000001", "Rossi");
                AddMeter(form, 1, "00000002", "Bianchi");
                FormHost.Click(form, "button_MenuTopWMBusRicercaContatori");
                // Row 0's serial is changed and saved first, so the delete must find the meter
                // under its new serial.
                FormHost.CellClick(form, "dgvListaContatoriImpianto", 0, 0);
                FormHost.Get<TextBox>(form, "txtWMBusMatricola").Text = "00000009";
                FormHost.Click(form, "button_WMBusRicercaContatoriImpiantoSalvaDati");
                // Clicks column 5 of row 0, the cell that deletes that meter.
                FormHost.CellClick(form, "dgvListaContatoriImpianto", 5, 0);

                Assert.Equal(1, Grid(form, "dgvListaContatoriImpianto").Rows.Count);
                Assert.Single(FormHost.Get<SortedList>(form, "SDevices"));
                // Only serial 00000002 remains in the database.
                Assert.Equal("00000002", Assert.Single(FormHost.Sql(form, "SELECT MATRICOLA FROM WMBUS_CONTATORI"))[0]);
                // Reselecting row 0 checks that the detail fields load the remaining meter rather
                // than leftovers of the deleted one.
                FormHost.CellClick(form, "dgvListaContatoriImpianto", 0, 0);
                Assert.Equal("Bianchi", Text(form, "txtWMBusCognome"));
            }
        }

        [Fact]
        public void RepeaterListReadFromTheRepeaterFillsDevicesAndGrid()
        {
            using (Form1 form = Start())
            {
                Process repeater = ReadRepeater(form);
                try
                {
                    // DDevices holds the list read from the repeater. The grid rows must follow
                    // its key order one for one.
                    SortedList devices = FormHost.Get<SortedList>(form, "DDevices");
                    DataGridView grid = Grid(form, "dgvListaContatoriRepeater");
                    Assert.NotEmpty(devices);
                    Assert.Equal(devices.Count, grid.Rows.Count);
                    for (int i = 0; i < devices.Count; i++)
                    {
                        Assert.Equal(devices.GetKey(i), grid.Rows[i].Cells[0].Value);
                        // Column 7 shows the delete label on every row.
                        Assert.Equal("Elimina", grid.Rows[i].Cells[7].Value);
                    }
                    FormHost.CellClick(form, "dgvListaContatoriRepeater", 0, 1);
                    // Clicking row 1 puts the second key into the serial box.
                    Assert.Equal(devices.GetKey(1), Text(form, "textBox_WMBusRicercaContatoriLocaleMatricolaDB"));
                }
                finally
                {
                    repeater.Kill();
                }
            }
        }

        [Fact]
        public void CopyToPlantAddsOnlyNewSerialsAndSaveAllStoresThemWithIds()
        {
            using (Form1 form = Start())
            {
                Process repeater = ReadRepeater(form);
                try
                {
                    SortedList devices = FormHost.Get<SortedList>(form, "DDevices");
                    // The first repeater serial is already stored for plant 1. The copy must skip
                    // it and keep its stored surname.
                    AddMeter(form, 1, (string)devices.GetKey(0), "Rossi");
                    FormHost.Click(form, "button_MenuTopWMBusRicercaContatori");
                    FormHost.Click(form, "btnWMBusCopiaSuImpianto");

                    SortedList plant = FormHost.Get<SortedList>(form, "SDevices");
                    // The counts match only if that serial was not added a second time.
                    Assert.Equal(devices.Count, plant.Count);
                    // The copied entry for the existing serial still reports the surname stored
                    // before the copy.
                    Assert.Equal("Rossi", FormHost.Call(plant.GetByIndex(plant.IndexOfKey(devices.GetKey(0))), "getCognome"));

                    Tab(form, "tab_WMBusRicercaContatoriImpianto");
                    // Saving all must insert the new meters and put their database ids in grid
                    // column 0.
                    FormHost.Click(form, "btnSalvaContatoriWMBus");
                    DataGridView grid = Grid(form, "dgvListaContatoriImpianto");
                    Assert.Equal(devices.Count, FormHost.Sql(form, "SELECT ID FROM WMBUS_CONTATORI WHERE ID_IMPIANTO = 1").Count);
                    foreach (DataGridViewRow row in grid.Rows)
                    {
                        // Each grid id is compared as text with the id stored for that row's
                        // serial.
                        Assert.Equal(FormHost.Sql(form, "SELECT ID FROM WMBUS_CONTATORI WHERE MATRICOLA = ?", row.Cells[1].Value)[0][0], row.Cells[0].Value.ToString());
                    }
                }
                finally
                {
                    repeater.Kill();
                }
            }
        }

        [Fact]
        public void SelectingARepeaterRowFillsItsFields()
        {
            using (Form1 form = Start())
            {
                FormHost.Sql(form, "INSERT INTO WMBUS_REPEATER VALUES ('R1', 1, 'Scala A', 'Piano 1', '01/02/2024', '/dev/ttyUSB0')");
                FormHost.Sql(form, "INSERT INTO WMBUS_REPEATER VALUES ('R2', 1, 'Scala B', 'Piano 2', '03/04/2024', '/dev/ttyUSB1')");
                // R3 belongs to plant 2 and must not be listed, hence the two rows expected below.
                FormHost.Sql(form, "INSERT INTO WMBUS_REPEATER VALUES ('R3', 2, 'Altro', '', '', '/dev/ttyUSB2')");
                FormHost.Click(form, "button_MenuTopWMBusSetupRepeater");
                Assert.Equal(2, Grid(form, "dataGridView_WMBusSetupRepeater").Rows.Count);

                // MouseDown on row 1 selects the second repeater and fills the setup fields from
                // it.
                FormHost.MouseDown(form, "dataGridView_WMBusSetupRepeater", 1);
                Assert.Equal("R2", Text(form, "textBox_WMBusSetupRepeaterMatricolaDB"));
                Assert.Equal("03/04/2024", Text(form, "textBox_WMBusSetupRepeaterDataInstallazioneDB"));
                Assert.Equal("/dev/ttyUSB1", Text(form, "comboBox_WMBusSetupRepeaterUSBCOM"));
            }
        }

        [Fact]
        public void SelectingASetupMeterShowsItsDetailAndDataBlock()
        {
            using (Form1 form = Start())
            {
                // The explicit ID 7 lets the data block row refer to this meter.
                FormHost.Sql(form, "INSERT INTO WMBUS_CONTATORI (ID, ID_IMPIANTO, MATRICOLA, NOME_DISPOSITIVO, MEDIUM) VALUES (7, 1, '00000001', 'Contatore cucina', '07')");
                // The second value, 7, links this data block to the meter inserted above.
                FormHost.Sql(form, "INSERT INTO WMBUS_DATABLOCK VALUES (4, 7, 1, 'Volume', '0C', '13', 'm3')");
                FormHost.Click(form, "button_MenuTopWMBusSetupContatori");
                // Opening the screen must place the details panel inside the setup-meters panel.
                Assert.Same(FormHost.Get<Panel>(form, "panel_WMBusSetupContatori"), FormHost.Get<Panel>(form, "panel_SetupContatoriDettagli").Parent);

                // Selecting the meter fills its name and the quantity text derived from its MEDIUM
                // value.
                FormHost.MouseDown(form, "dataGridView_WMBusSetupContatoriLista", 0);
                Assert.Equal("Contatore cucina", Text(form, "textBox_SetupContatoriNomeDispositivo"));
                Assert.Equal("Acqua", Text(form, "textBox_SetupContatoriGrandezza"));

                FormHost.MouseDown(form, "dataGridView_WMBusSetupContatoriDatablock", 0);
                Control.ControlCollection info = FormHost.Get<TableLayoutPanel>(form, "tableLayoutPanel_WMBusSetupContatoriDBInfo").Controls;
                // Selecting the data block fills a ten-cell table. Cells 6 and 7 hold the VIF
                // label and its value.
                Assert.Equal(10, info.Count);
                Assert.Equal("VIF", info[6].Text);
                Assert.Equal("13", info[7].Text);
            }
        }
    }
}
