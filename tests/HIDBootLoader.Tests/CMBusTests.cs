/*
 * Checks the CMBus meter setup panel and the meter search panel of plant 1. StartOnPlantMeters
 * seeds a new database, chooses plant 1 and opens its CMBus menu. The tests then raise mouse-down
 * events on grid rows and read controls by field name. Meter 3's second value is 2, and it is
 * absent from the list. The data block rows carry 1 as their second value and belong to meter 1.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace HIDBootLoader.Tests
{
    public class CMBusTests
    {
        /// <summary>
        /// The meter rows fill the setup fields the first test checks: 5, 1, 9600 and "2C2D" for
        /// meter 1. Meter 2 has empty texts, which the second test expects to show as dashes.
        /// </summary>
        private static Form1 StartOnPlantMeters()
        {
            return FormHost.StartOnPlant("button_MenuTopImpiantoCMBus",
                "INSERT INTO CMBUS_CONTATORI VALUES (1, 1, '12345678', 'Acqua fredda', 'Scala A', 'Int. 3', '2023-04-02', 5, 1, 9600, '2C2D', '1B', '07'),"
                    + " (2, 1, '87654321', '', '', '', '', 1, 0, 2400, '', '', ''), (3, 2, '5', '', '', '', '', 1, 0, 2400, '', '', '')",
                "INSERT INTO CMBUS_DATABLOCK VALUES (10, 1, 1, 'Volume', '04', '13', 'm3'), (11, 1, 2, 'Portata', '02', '3B', 'm3/h')");
        }

        [Fact]
        public void MeterShowsDecodedFieldsDataBlocksAndBlockDetails()
        {
            using (Form1 form = StartOnPlantMeters())
            {
                Assert.True(FormHost.Get<Panel>(form, "panel_CMBusSetupContatori").Visible);
                DataGridView meters = FormHost.Get<DataGridView>(form, "dataGridView_ListaContatoriSetup");
                // Only plant 1's two meters appear, in insertion order. Meter 3 is left out.
                Assert.Equal(new[] { "12345678", "87654321" }, FormHost.Column(meters, 0));

                // Row 0 is meter 1. The form fills the numeric, combo and text fields from its
                // stored values, and the manufacturer label from the code "2C2D".
                FormHost.MouseDown(form, "dataGridView_ListaContatoriSetup", 0);
                Assert.Equal(5, FormHost.Get<NumericUpDown>(form, "numericUpDown_SetupContatoriIDPrimario").Value);
                Assert.Equal(1, FormHost.Get<ComboBox>(form, "comboBox_SetupContatoriIndirizzamento").SelectedIndex);
                Assert.Equal("9600", FormHost.Get<ComboBox>(form, "comboBox_SetupContatoriBaudrate").Text);
                Assert.Equal("2C2D", FormHost.Get<TextBox>(form, "textBox_SetupContatoriCodiceCostruttore").Text);
                Assert.Equal("KAM", FormHost.Get<Label>(form, "label_SetupContatoriCostruttore").Text);
                // The expected text is read from the form's own LanguageStrings table, so the
                // check follows whatever language table is loaded.
                Assert.Equal(FormHost.Row(194), FormHost.Get<TextBox>(form, "textBox_SetupContatoriGrandezza").Text);
                Assert.NotNull(FormHost.Get<PictureBox>(form, "pictureBox_SetupContatoriImgContatore").Image);
                DataGridView blocks = FormHost.Get<DataGridView>(form, "dataGridView_SetupContatoriDatablock");
                Assert.Equal(new[] { "Volume", "Portata" }, FormHost.Column(blocks, 1));

                // Row 1 is block 11. The info table alternates captions and values: number 2,
                // description, DIF, VIF, unit.
                FormHost.MouseDown(form, "dataGridView_SetupContatoriDatablock", 1);
                Assert.Equal(new[] { "N.", "2", "Descrizione", "Portata", "DIF", "02", "VIF", "3B", "Unità", "m3/h" },
                    FormHost.Texts(FormHost.Get<TableLayoutPanel>(form, "tableLayoutPanel_SetupContatoriDBInfo")));
            }
        }

        [Fact]
        public void MeterWithoutManufacturerShowsDashAndNoBlocks()
        {
            using (Form1 form = StartOnPlantMeters())
            {
                // Meter 1 is selected first, so the dashes and the empty block grid after row 1
                // show that the fields are cleared, not just left at start values.
                FormHost.MouseDown(form, "dataGridView_ListaContatoriSetup", 0);
                FormHost.MouseDown(form, "dataGridView_ListaContatoriSetup", 1);
                Assert.Equal("-", FormHost.Get<Label>(form, "label_SetupContatoriCostruttore").Text);
                Assert.Equal("-", FormHost.Get<TextBox>(form, "textBox_SetupContatoriGrandezza").Text);
                Assert.Equal(0, FormHost.Get<DataGridView>(form, "dataGridView_SetupContatoriDatablock").RowCount);
            }
        }

        [Fact]
        public void SearchPanelResetLeavesStartOnStopOffAndCountersDash()
        {
            // The search button is enabled by an attached LC in application mode (flagLogin 0: no upgrade question).
            FormHost.Set(FormHost.Module1, "flagLogin", 0);
            Environment.SetEnvironmentVariable("HIDSTUB_MODE", "app");
            using (Form1 form = FormHost.StartOnPlant("button_MenuTopImpiantoCMBus"))
            {
                // The variable is cleared once the form is up, so later form starts in this
                // process do not see it.
                Environment.SetEnvironmentVariable("HIDSTUB_MODE", null);
                FormHost.Click(form, "button_MenuTopCMBusRicercaContatori");
                Assert.True(FormHost.Get<Panel>(form, "panel_CMBusRicercaContatori").Visible);
                Assert.True(FormHost.Get<Button>(form, "btnStartRicercaContatori").Enabled);
                Assert.False(FormHost.Get<Button>(form, "btnStopRicercaContatori").Enabled);
                Assert.Equal("-", FormHost.Get<Label>(form, "lbNuoviContatoriRicercaCorrente").Text);
                Assert.Equal("-", FormHost.Get<Label>(form, "lbContatoriTotaliRicercaCorrente").Text);
                // No search has run yet, so the results container has no controls.
                Assert.Empty(FormHost.Get<TableLayoutPanel>(form, "tlContatoriRicercaContainer").Controls);
            }
        }
    }
}
