using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace HIDBootLoader.Tests
{
    public class CMBusTests
    {
        private static Form1 StartOnPlantMeters()
        {
            Form1 form = DatabaseTests.StartWith("INSERT INTO IMPIANTI (ID) VALUES (1)",
                "INSERT INTO CMBUS_CONTATORI VALUES (1, 1, '12345678', 'Acqua fredda', 'Scala A', 'Int. 3', '2023-04-02', 5, 1, 9600, '2C2D', '1B', '07'),"
                    + " (2, 1, '87654321', '', '', '', '', 1, 0, 2400, '', '', ''), (3, 2, '5', '', '', '', '', 1, 0, 2400, '', '', '')",
                "INSERT INTO CMBUS_DATABLOCK VALUES (10, 1, 1, 'Volume', '04', '13', 'm3'), (11, 1, 2, 'Portata', '02', '3B', 'm3/h')");
            FormHost.Click(form, "button_MenuPrincipaleLeftImpianto");
            ((Button)FormHost.Get<TableLayoutPanel>(form, "tableLayoutPanelImpianti").Controls[0]).PerformClick();
            FormHost.Click(form, "button_MenuTopImpiantoCMBus");
            return form;
        }

        [Fact]
        public void MeterShowsDecodedFieldsDataBlocksAndBlockDetails()
        {
            using (Form1 form = StartOnPlantMeters())
            {
                Assert.True(FormHost.Get<Panel>(form, "panel_CMBusSetupContatori").Visible);
                DataGridView meters = FormHost.Get<DataGridView>(form, "dataGridView_ListaContatoriSetup");
                Assert.Equal(new[] { "12345678", "87654321" }, DatabaseTests.Column(meters, 0));

                DatabaseTests.MouseDown(form, "dataGridView_ListaContatoriSetup_CellMouseDown", 0);
                Assert.Equal(5, FormHost.Get<NumericUpDown>(form, "numericUpDown_SetupContatoriIDPrimario").Value);
                Assert.Equal(1, FormHost.Get<ComboBox>(form, "comboBox_SetupContatoriIndirizzamento").SelectedIndex);
                Assert.Equal("9600", FormHost.Get<ComboBox>(form, "comboBox_SetupContatoriBaudrate").Text);
                Assert.Equal("2C2D", FormHost.Get<TextBox>(form, "textBox_SetupContatoriCodiceCostruttore").Text);
                Assert.Equal("KAM", FormHost.Get<Label>(form, "label_SetupContatoriCostruttore").Text);
                Assert.Equal(DatabaseTests.Row(194), FormHost.Get<TextBox>(form, "textBox_SetupContatoriGrandezza").Text);
                Assert.NotNull(FormHost.Get<PictureBox>(form, "pictureBox_SetupContatoriImgContatore").Image);
                DataGridView blocks = FormHost.Get<DataGridView>(form, "dataGridView_SetupContatoriDatablock");
                Assert.Equal(new[] { "Volume", "Portata" }, DatabaseTests.Column(blocks, 1));

                DatabaseTests.MouseDown(form, "dataGridView_SetupContatoriDatablock_CellMouseDown", 1);
                Assert.Equal(new[] { "N.", "2", "Descrizione", "Portata", "DIF", "02", "VIF", "3B", "Unità", "m3/h" },
                    DatabaseTests.Texts(FormHost.Get<TableLayoutPanel>(form, "tableLayoutPanel_SetupContatoriDBInfo")));
            }
        }

        [Fact]
        public void MeterWithoutManufacturerShowsDashAndNoBlocks()
        {
            using (Form1 form = StartOnPlantMeters())
            {
                DatabaseTests.MouseDown(form, "dataGridView_ListaContatoriSetup_CellMouseDown", 0);
                DatabaseTests.MouseDown(form, "dataGridView_ListaContatoriSetup_CellMouseDown", 1);
                Assert.Equal("-", FormHost.Get<Label>(form, "label_SetupContatoriCostruttore").Text);
                Assert.Equal("-", FormHost.Get<TextBox>(form, "textBox_SetupContatoriGrandezza").Text);
                Assert.Equal(0, FormHost.Get<DataGridView>(form, "dataGridView_SetupContatoriDatablock").RowCount);
            }
        }

        [Fact]
        public void SearchPanelResetLeavesStartOnStopOffAndCountersDash()
        {
            using (Form1 form = DatabaseTests.StartWith())
            {
                FormHost.Call(form, "button_MenuTopCMBusRicercaContatori_Click", null, System.EventArgs.Empty);
                Assert.True(FormHost.Get<Panel>(form, "panel_CMBusRicercaContatori").Visible);
                Assert.True(FormHost.Get<Button>(form, "btnStartRicercaContatori").Enabled);
                Assert.False(FormHost.Get<Button>(form, "btnStopRicercaContatori").Enabled);
                Assert.Equal("-", FormHost.Get<Label>(form, "lbNuoviContatoriRicercaCorrente").Text);
                Assert.Equal("-", FormHost.Get<Label>(form, "lbContatoriTotaliRicercaCorrente").Text);
                Assert.Empty(FormHost.Get<TableLayoutPanel>(form, "tlContatoriRicercaContainer").Controls);
            }
        }
    }
}
