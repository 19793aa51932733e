/*
 * Checks the plant list and plant registry, the reading list filters, and the grids of one
 * reading. Each test calls FormHost.StartWith to get a new database seeded with the Plants rows
 * and its own statements. It then clicks left menu buttons, clicks the buttons the form builds in
 * TableLayoutPanels by index, and checks Module1 state and panel visibility.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace HIDBootLoader.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// Plant ids 1 and 2 are the values the LETTURE rows below refer to in their second
        /// position.
        /// </summary>
        private const string Plants = "INSERT INTO IMPIANTI VALUES (1, 'Aurora', '', '', '', ''), (2, 'Verdi', 'Via Po 5', 'Asti', '2021-09-15', '')";

        [Fact]
        public void PlantsAppearAsButtonsAndChoosingOneShowsItsDataAndRegistry()
        {
            using (Form1 form = FormHost.StartWith(Plants))
            {
                FormHost.Click(form, "button_MenuPrincipaleLeftImpianto");
                TableLayoutPanel plants = FormHost.Get<TableLayoutPanel>(form, "tableLayoutPanelImpianti");
                Assert.Equal(new[] { "Aurora", "Verdi" }, FormHost.Texts(plants));

                ((Button)plants.Controls[1]).PerformClick();
                // The second button is Verdi. Choosing it stores 2 as the selected plant and swaps
                // the list panel for the info panel.
                Assert.Equal(2, FormHost.Get<int>(FormHost.Module1, "SelectedImpiantoId"));
                Assert.True(FormHost.Get<Panel>(form, "panel_InfoImpianto").Visible);
                Assert.True(FormHost.Get<Panel>(form, "panel_MenuTopImpianto").Visible);
                Assert.False(FormHost.Get<Panel>(form, "panel_ListaImpianti").Visible);
                // The label text includes the plant's city, taken from the fourth value, 'Asti'.
                Assert.Contains("Città: Asti", FormHost.Get<Label>(form, "label_InfoImpianto").Text);

                // The registry panel replaces the info panel and shows Verdi's address and
                // installation date as stored.
                FormHost.Click(form, "btnDeskImpianto_DatiImpianti");
                Assert.True(FormHost.Get<Panel>(form, "panel_AnagraficaImpianto").Visible);
                Assert.False(FormHost.Get<Panel>(form, "panel_InfoImpianto").Visible);
                Assert.Equal("Via Po 5", FormHost.Get<TextBox>(form, "tbIndirizzoImpianto").Text);
                Assert.Equal("2021-09-15", FormHost.Get<TextBox>(form, "tbDataInstallazione").Text);
            }
        }

        [Fact]
        public void ReadingsFilterByPlantAndByWholeDays()
        {
            using (Form1 form = FormHost.StartWith(Plants, "INSERT INTO LETTURE VALUES (1, 1, '2024-05-10'), (2, 2, '2024-05-10'), (3, 1, '2024-06-01')"))
            {
                FormHost.Click(form, "button_MenuPrincipaleLeftLetture");
                TableLayoutPanel readings = FormHost.Get<TableLayoutPanel>(form, "tableLayoutPanelLetture");
                // With no filter, each of the three readings gets one control.
                Assert.Equal(3, readings.Controls.Count);

                FormHost.Get<RadioButton>(form, "radioButton_FiltraLetturePerImpianto").Checked = true;
                // Index 0 is Aurora, so only readings 1 and 3 remain. Each is shown as date, three
                // spaces, plant name.
                FormHost.Get<ComboBox>(form, "comboBox_LettureSelezioneImpianto").SelectedIndex = 0;
                Assert.Equal(new[] { "2024-05-10   Aurora", "2024-06-01   Aurora" }, FormHost.Texts(readings));

                // From 10:30 to 09:00 of one day: the whole day counts, the plant filter no longer.
                FormHost.Get<DateTimePicker>(form, "dateTimePicker_LettureTo").Value = new DateTime(2024, 5, 10, 9, 0, 0);
                // Only 10 May is in range, so the 1 June reading drops out while both plants' 10
                // May readings show.
                FormHost.Get<DateTimePicker>(form, "dateTimePicker_LettureFrom").Value = new DateTime(2024, 5, 10, 10, 30, 0);
                FormHost.Get<RadioButton>(form, "radioButton_FiltraLetturePerData").Checked = true;
                Assert.Equal(new[] { "2024-05-10   Aurora", "2024-05-10   Verdi" }, FormHost.Texts(readings));

                // Switching back to all plants shows the three readings again.
                FormHost.Get<RadioButton>(form, "radioButton_LettureTuttiImpianti").Checked = true;
                Assert.Equal(3, readings.Controls.Count);
            }
        }

        [Fact]
        public void ReadingShowsItsMetersAndRecordsWithAndWithoutCheckToLog()
        {
            // Reading 1 has meter 7 with two records, Volume flagged 1 and Portata flagged 0, and
            // meter 8 with one record. Reading 2 has meter 9. The temporary table has a single
            // record for meter 7 with value 14.0.
            using (Form1 form = FormHost.StartWith(Plants, "INSERT INTO LETTURE VALUES (1, 1, '2024-05-10'), (2, 1, '2024-06-01')",
                "INSERT INTO LETTURE_CONTATORI VALUES (1, 7, '111', '2C2D', '07', 'Acqua', 'Volume', '12.5', 'm3', 1), (1, 7, '111', '2C2D', '07', 'Acqua', 'Portata', '0.2', 'm3/h', 0),"
                    + " (1, 8, '222', '', '', '', 'E', '3', '', 0), (2, 9, '111', '', '', '', 'V', '1', '', 1)",
                "INSERT INTO LETTURE_CONTATORI_TEMP VALUES (0, 7, '', '', '', '', 'V', '14.0', '', 0)"))
            {
                FormHost.Click(form, "button_MenuPrincipaleLeftLetture");
                ((Button)FormHost.Get<TableLayoutPanel>(form, "tableLayoutPanelLetture").Controls[0]).PerformClick();
                Assert.True(FormHost.Get<Panel>(form, "panel_Lettura").Visible);
                DataGridView meters = FormHost.Get<DataGridView>(form, "dataGridView_LetturaListaContatori");
                // Reading 1 lists its three records under two rows, one per distinct meter, 7 and
                // 8.
                Assert.Equal(2, meters.RowCount);
                // The manufacturer cell shows KAM for stored code '2C2D'. The last cell is meter
                // id 7, the column the new reading grid is later matched on.
                Assert.Equal(new[] { "111", "KAM", FormHost.Row(194), "Acqua", "2", "7" }, meters.Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value));

                DataGridView records = FormHost.Get<DataGridView>(form, "dataGridView_LettureDatiContatore");
                FormHost.MouseDown(form, "dataGridView_LetturaListaContatori", 0);
                Assert.Equal(new[] { "Volume", "Portata" }, FormHost.Column(records, 0));
                // With the box checked, only the record whose last value is 1 stays: Volume with
                // 12.5.
                FormHost.Get<CheckBox>(form, "checkBox_LetturaCheckToLog").Checked = true;
                Assert.Equal(new[] { "12.5" }, FormHost.Column(records, 1));

                // The new reading's records come from the temporary table, log or not.
                DataGridView newMeters = FormHost.Get<DataGridView>(form, "dataGridView_NuovaLetturaContatori");
                // Only the sixth cell, the meter id, is filled. That is enough for the lookup in
                // the temporary table.
                newMeters.Rows.Add("", "", "", "", "", "7");
                FormHost.MouseDown(form, "dataGridView_NuovaLetturaContatori", 0);
                // The grid shows the temporary table's 14.0 for meter 7, not reading 1's stored
                // values.
                Assert.Equal(new[] { "14.0" }, FormHost.Column(FormHost.Get<DataGridView>(form, "dataGridView_NuovaLetturaDatiContatore"), 1));
            }
        }
    }
}
