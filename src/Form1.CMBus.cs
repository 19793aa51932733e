using System.IO;
using System.Windows.Forms;

namespace HIDBootLoader
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// The wired meters of the selected plant, with the shared detail panel moved here and
        /// cleared; column 3 of the list keeps the meter id for ViewSetupContatore.
        /// </summary>
        private void VisualizzaPannello_CMBusSetupContatori()
        {
            panel_SetupContatoriDettagli.Parent = panel_CMBusSetupContatori;
            ClearSetupContatore();
            ClearDataBlockDetails();
            dataGridView_ListaContatoriSetup.Rows.Clear();
            dataGridView_ListaContatoriSetup.Tag = "-1";
            foreach (string[] contatore in QuerySQL("SELECT MATRICOLA, NOME_DISPOSITIVO, COSTRUTTORE, ID FROM CMBUS_CONTATORI WHERE ID_IMPIANTO = ? ORDER BY ID", Module1.SelectedImpiantoId))
            {
                contatore[2] = Contatore_ManufCodeDecode(contatore[2]);
                dataGridView_ListaContatoriSetup.Rows.Add(contatore);
            }
            panel_CMBusSetupContatori.Visible = true;
        }

        /// <summary>
        /// One meter into the detail panel, and its data blocks (column 2 the block id) into
        /// dataGridView_SetupContatoriDatablock.
        /// </summary>
        private void ViewSetupContatore(int id)
        {
            string[] contatore = QuerySQL("SELECT MATRICOLA, NOME_DISPOSITIVO, LABEL1, LABEL2, DATA_INSTALLAZIONE, ID_PRIMARIO, INDIRIZZAMENTO, BAUDRATE,"
                + " COSTRUTTORE, VERSIONE, MEDIUM FROM CMBUS_CONTATORI WHERE ID = ?", id)[0];
            textBox_SetupContatoriMatricola.Text = contatore[0];
            textBox_SetupContatoriNomeDispositivo.Text = contatore[1];
            textBox_SetupContatoriLabel1.Text = contatore[2];
            textBox_SetupContatoriLabel2.Text = contatore[3];
            textBox_SetupContatoriDataInstallazione.Text = contatore[4];
            numericUpDown_SetupContatoriIDPrimario.Value = decimal.Parse(contatore[5]);
            comboBox_SetupContatoriIndirizzamento.SelectedIndex = int.Parse(contatore[6]);
            comboBox_SetupContatoriBaudrate.SelectedIndex = comboBox_SetupContatoriBaudrate.Items.IndexOf(contatore[7]);
            textBox_SetupContatoriCodiceCostruttore.Text = contatore[8];
            label_SetupContatoriCostruttore.Text = Contatore_ManufCodeDecode(contatore[8]);
            textBox_SetupContatoriVersione.Text = contatore[9];
            textBox_SetupContatoriGrandezza.Text = Contatore_MediumDecode(contatore[10]);
            // libgdiplus opens the path itself, past MONO_IOMAP: a path with the system's separator.
            pictureBox_SetupContatoriImgContatore.Load(Path.Combine(".", "MD", "IMG", "UNKNOW.PNG"));
            pictureBox_SetupContatoriImgContatore.Visible = true;
            ClearDataBlockDetails();
            foreach (string[] blocco in QuerySQL("SELECT NUMERO, DESCRIZIONE, ID FROM CMBUS_DATABLOCK WHERE ID_CONTATORE = ? ORDER BY NUMERO", id))
            {
                dataGridView_SetupContatoriDatablock.Rows.Add(blocco);
            }
        }

        /// <summary>
        /// The fields of one data block as (caption, value) label pairs.
        /// </summary>
        private void ViewDataBlockDetails(int id, int row)
        {
            ViewDataBlockInfo(tableLayoutPanel_SetupContatoriDBInfo, QuerySQL("SELECT NUMERO, DESCRIZIONE, DIF, VIF, UNITA FROM CMBUS_DATABLOCK WHERE ID = ?", id)[0]);
        }

        /// <summary>
        /// A data block's number, description, DIF, VIF and unit as (caption, value) label pairs;
        /// the WMBus meter setup shows its blocks the same way.
        /// </summary>
        private void ViewDataBlockInfo(TableLayoutPanel table, string[] blocco)
        {
            int[] righe = { 54, 37, 97, 98, 39 };
            table.Controls.Clear();
            for (int i = 0; i < blocco.Length; i++)
            {
                table.Controls.Add(new Label { Text = new string(Module1.LanguageStrings[righe[i]]), AutoSize = true });
                table.Controls.Add(new Label { Text = blocco[i], AutoSize = true });
            }
        }

        /// <summary>
        /// The M-Bus manufacturer id (hex text) to its three letters, five bits each, 1 = 'A'.
        /// </summary>
        private string Contatore_ManufCodeDecode(string code)
        {
            if (code.Length == 0)
            {
                return "-";
            }
            uint id = StringToHex(code);
            return new string(new[] { (char)('@' + ((id >> 10) & 31)), (char)('@' + ((id >> 5) & 31)), (char)('@' + (id & 31)) });
        }

        /// <summary>
        /// Refills the list of the meters found by the current search. No search in the program
        /// finds meters yet, so the list stays empty.
        /// </summary>
        private void UpdateTableLayoutScanDeviceFound(int reset)
        {
            tlContatoriRicercaContainer.Controls.Clear();
        }
    }
}
