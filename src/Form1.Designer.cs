using System.Drawing;
using System.Windows.Forms;

namespace HIDBootLoader
{
    public partial class Form1
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer tmr_ThreadStatus;
        private System.IO.Ports.SerialPort serialPort1;
        private ImageList imageList_BackgroundButton200_60, imageList_Background128_100;
        private Panel panelMenuLeft, panelMenuTop, panelContent, panel_SetupContatoriDettagli,
            panel_MenuTopImpianto, panel_MenuTopSelezionaImpianto, panel_MenuTopSelezionaLettura, panel_MenuTopImpostazioni, panel_MenuTopCMBus, panel_MenuTopWMBus,
            panel_ListaImpianti, panel_InfoImpianto, panel_AnagraficaImpianto, panel_DeskLetture, panel_Lettura, panel_NuovaLettura, panel_ImpostazioniLC, panel_ImpostazioniSW,
            panel_CMBusSetupContatori, panel_CMBusRicercaContatori, panel_WMBusSetupRepeater, panel_WMBusSetupContatori, panel_WMBusRicercaContatori, panel_WMBusLetturaContatori,
            panel_LettureSelezioneImpianto, panel_LettureSelezioneDate, panel_RicercaDatiContatore;
        private Button button_MenuPrincipaleLeftImpianto, button_MenuPrincipaleLeftLetture, button_MenuPrincipaleLeftImpostazioni, button_MenuPrincipaleLeftEsci,
            button_MenuTopSelezionaImpianto, button_MenuTopCreaImpianto, button_MenuTopImpiantoInfoImpianto, button_MenuTopImpiantoAnagraficaImpianto, button_MenuTopImpiantoCMBus, button_MenuTopImpiantoWMBus,
            button_MenuTopApriLettura, button_MenuTopImpostazioniLC, button_MenuTopImpostazioniSW, button_MenuTopImpostazioniAbout,
            button_MenuTopCMBusSetupContatori, button_MenuTopCMBusRicercaContatori, button_MenuTopCMBusLettureImpianto, button_MenuTopCMBusBack,
            button_MenuTopWMBusSetupRepeater, button_MenuTopWMBusSetupContatori, button_MenuTopWMBusRicercaContatori, button_MenuTopWMBusLetturaContatori, button_MenuTopWMBusBack,
            btnApriImpianto, btnDeskImpianto_DatiImpianti, btnDeskImpianto_RicercaContatori, button_NuovaLetturaStart,
            button_ImpostazioniLCAggiornaFW, btn_ProgramVerify, btn_EraseDevice, btn_ReadDevice, btn_Verify, btn_TestCOM1,
            btnStartRicercaContatori, btnStopRicercaContatori, btnRicercaNextStep,
            button_WMBusRicercaContatoriImpiantoSalvaDati, button_WMBusRicercaContatoriImpiantoAnnullaSalva, button_WMBusRicercaContatoriSalvaDati, btnSalvaContatoriWMBus,
            button_WMBusRicercaContatoriLocaleStart, button_WMBusRicercaContatoriLocaleStop, button_WMBusRicercaContatoriLocaleElimina, button_WMBusRicercaContatoriLocaleInviaRPT,
            button_WMBusRicercaContatoriLocaleImporta, button_WMBusRicercaContatoriLocaleEsporta, button_WMBusRicercaContatoriLocaleLeggiDevList, btnWMBusCopiaSuImpianto;
        private Label label_InfoImpianto, label_StatusLCConnect, label_ImpostazioniStatoAggiornamento, label_SetupContatoriDettagli, label_SetupContatoriCostruttore, label_SetupContatoriModello,
            lbStatoRicercaCorrente, lbNuoviContatoriRicercaCorrente, lbContatoriTotaliRicercaCorrente, lbIndirizzoRicercaCorrente, lbCurrentBaudrate,
            label_WMBusRicercaContatoriLocaleTotaliCorrente, label_WMBusRicercaContatoriLocaleNuoviCorrente, label_WMBusRicercaContatoriStatoCorrente,
            label_WMBusRicercaContatoriLocaleDataOraDB, label_WMBusRicercaContatoriLocaleTIntDB, label_WMBusRicercaContatoriLocaleRSSIDB, label_WMBusRicercaContatoriLocaleVersioneDB,
            label_WMBusRicercaContatoriLocaleDettagliDB, label_WMBusRicercaContatoriLocaleModelloDB, label_WMBusRicercaContatoriLocaleCostruttoreDB;
        private TextBox tbNomeImpianto, tbIndirizzoImpianto, tbCittaImpianto, tbDataInstallazione, tbNoteImpianto,
            textBox_SetupContatoriMatricola, textBox_SetupContatoriNomeDispositivo, textBox_SetupContatoriLabel1, textBox_SetupContatoriLabel2, textBox_SetupContatoriDataInstallazione,
            textBox_SetupContatoriCodiceCostruttore, textBox_SetupContatoriVersione, textBox_SetupContatoriGrandezza,
            textBox_WMBusSetupRepeaterMatricolaDB, textBox_WMBusSetupRepeaterLabel1DB, textBox_WMBusSetupRepeaterLabel2DB, textBox_WMBusSetupRepeaterDataInstallazioneDB, textBox_WMBusSetupContatoriDataInstallazione,
            txtWMBusNomeDispositivo, txtWMBusCognome, txtWMBusNome, txtWMBusMatricola, txtWMBusVia, txtWMBusInterno, txtWMBusCitta, txtWMBusNote1, txtWMBusNote2, txtWMBusNote,
            textBox_WMBusRicercaContatoriLocaleNomeDispositivoDB, textBox_WMBusRicercaContatoriLocaleLabel1DB, textBox_WMBusRicercaContatoriLocaleLabel2DB, textBox_WMBusRicercaContatoriLocaleMatricolaDB;
        private ComboBox comboBox_LettureSelezioneImpianto, comboBox_LettureSelezioneImpiantoId, cb_SelectCOMUart1, comboBox_SetupContatoriIndirizzamento, comboBox_SetupContatoriBaudrate, comboBox_WMBusSetupRepeaterUSBCOM;
        private RadioButton radioButton_LettureTuttiImpianti, radioButton_FiltraLetturePerImpianto, radioButton_FiltraLetturePerData;
        private DateTimePicker dateTimePicker_LettureFrom, dateTimePicker_LettureTo;
        private MonthCalendar monthCalendarInstallazione, monthCalendar_SetupContatori, monthCalendar_WMBusSetupRepeater, monthCalendar_WMBusSetupContatori;
        private TableLayoutPanel tableLayoutPanelImpianti, tableLayoutPanelLetture, tlContatoriRicercaContainer, tableLayoutPanel_SetupContatoriDBInfo, tableLayoutPanel_WMBusSetupContatoriDBInfo;
        private DataGridView dataGridView_LetturaListaContatori, dataGridView_LettureDatiContatore, dataGridView_NuovaLetturaContatori, dataGridView_NuovaLetturaDatiContatore,
            dataGridView_ListaContatoriSetup, dataGridView_SetupContatoriDatablock, dataGridView_WMBusSetupRepeater, dataGridView_WMBusSetupContatoriLista, dataGridView_WMBusSetupContatoriDatablock,
            dgvListaContatoriImpianto, dgvListaContatoriRepeater;
        private CheckBox checkBox_LetturaCheckToLog, ckbox_ConfigWordProgramming;
        private ProgressBar progressBar_Status, pbRicercaContatori, progressBar_WMBusRicercaContatoriLocale;
        private NumericUpDown numericUpDown_SetupContatoriIDPrimario;
        private PictureBox pictureBox_SetupContatoriImgContatore, pictureBox_WMBusSetupContatori, pictureBox_WMBusRicercaContatoriLocale;
        private ListBox listBox1;
        private LinkLabel linkLabel_ContactUs;
        private TabControl tabControl_WMBusRicercaContatori;
        private TabPage tab_WMBusRicercaContatoriImpianto, tab_WMBusRicercaContatoriLocale;

        // Adds a control to its parent; a text that is a number is a row of the language table.
        private static T Add<T>(T c, Control parent, string text, int x, int y, int w, int h) where T : Control
        {
            c.Text = text;
            c.SetBounds(x, y, w, h);
            parent.Controls.Add(c);
            if (c is Button b)
            {
                b.FlatStyle = FlatStyle.Flat;
                b.BackgroundImageLayout = ImageLayout.Stretch;
            }
            return c;
        }

        private static Panel AddPanel(Control parent)
        {
            Panel p = Add(new Panel(), parent, "", 0, 0, 100, 100);
            p.Dock = DockStyle.Fill;
            p.AutoScroll = true;
            return p;
        }

        // A grid that shows rows only; columns are named "c0".. unless a name is given as "name=row".
        private static DataGridView AddGrid(Control parent, int x, int y, int w, int h, params string[] columns)
        {
            DataGridView g = Add(new DataGridView(), parent, "", x, y, w, h);
            g.AllowUserToAddRows = false;
            g.ReadOnly = true;
            g.RowHeadersVisible = false;
            g.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            g.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            g.Tag = "-1";
            for (int i = 0; i < columns.Length; i++)
            {
                string[] s = columns[i].Split('=');
                g.Columns.Add(s.Length > 1 ? s[0] : "c" + i, s[s.Length - 1]);
            }
            return g;
        }

        private static TableLayoutPanel AddTable(Control parent, int x, int y, int w, int h, int columns)
        {
            TableLayoutPanel t = Add(new TableLayoutPanel(), parent, "", x, y, w, h);
            t.ColumnCount = columns;
            t.AutoScroll = true;
            return t;
        }

        private static ImageList BlankImages(int w, int h, params Color[] colors)
        {
            ImageList list = new ImageList { ImageSize = new Size(w, h), ColorDepth = ColorDepth.Depth24Bit };
            foreach (Color color in colors)
            {
                Bitmap bitmap = new Bitmap(w, h);
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(color);
                }
                list.Images.Add(bitmap);
            }
            return list;
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            tmr_ThreadStatus = new System.Windows.Forms.Timer(components) { Interval = 100 };
            tmr_ThreadStatus.Tick += tmr_ThreadStatus_Tick;
            serialPort1 = new System.IO.Ports.SerialPort(components);
            // The button art is missing: plain colours for normal (0), hover (1) and active (2).
            imageList_BackgroundButton200_60 = BlankImages(200, 60, Color.LightSteelBlue, Color.LightSkyBlue, Color.Gold);
            imageList_Background128_100 = BlankImages(128, 100, Color.LightSteelBlue, Color.LightSkyBlue, Color.Gold);
            SuspendLayout();
            Text = SWName;
            ClientSize = new Size(1180, 760);
            panelContent = AddPanel(this);
            panelMenuTop = Add(new Panel(), this, "", 0, 0, 100, 106);
            panelMenuTop.Dock = DockStyle.Top;
            panelMenuLeft = Add(new Panel(), this, "", 0, 0, 210, 100);
            panelMenuLeft.Dock = DockStyle.Left;
            SizeChanged += Form1_SizeChanged;
            FormClosed += Form1_FormClosed;

            // Left menu
            button_MenuPrincipaleLeftImpianto = Add(new Button(), panelMenuLeft, "1", 5, 10, 200, 60);
            button_MenuPrincipaleLeftLetture = Add(new Button(), panelMenuLeft, "2", 5, 75, 200, 60);
            button_MenuPrincipaleLeftImpostazioni = Add(new Button(), panelMenuLeft, "3", 5, 140, 200, 60);
            button_MenuPrincipaleLeftEsci = Add(new Button(), panelMenuLeft, "4", 5, 205, 200, 60);
            foreach (Control c in panelMenuLeft.Controls)
            {
                c.BackgroundImage = imageList_BackgroundButton200_60.Images[0];
            }
            button_MenuPrincipaleLeftImpianto.Click += button_MenuPrincipaleLeftImpianto_Click;
            button_MenuPrincipaleLeftImpianto.MouseEnter += button_MenuPrincipaleLeftImpianto_MouseEnter;
            button_MenuPrincipaleLeftImpianto.MouseLeave += button_MenuPrincipaleLeftImpianto_MouseLeave;
            button_MenuPrincipaleLeftLetture.Click += button_MenuPrincipaleLeftLetture_Click;
            button_MenuPrincipaleLeftLetture.MouseEnter += button_MenuPrincipaleLeftLetture_MouseEnter;
            button_MenuPrincipaleLeftLetture.MouseLeave += button_MenuPrincipaleLeftLetture_MouseLeave;
            button_MenuPrincipaleLeftImpostazioni.Click += button_MenuPrincipaleLeftImpostazioni_Click;
            button_MenuPrincipaleLeftImpostazioni.MouseEnter += button_MenuPrincipaleLeftImpostazioni_MouseEnter;
            button_MenuPrincipaleLeftImpostazioni.MouseLeave += button_MenuPrincipaleLeftImpostazioni_MouseLeave;
            button_MenuPrincipaleLeftEsci.Click += button_MenuPrincipaleLeftEsci_Click;
            button_MenuPrincipaleLeftEsci.MouseEnter += button_MenuPrincipaleLeftEsci_MouseEnter;
            button_MenuPrincipaleLeftEsci.MouseLeave += button_MenuPrincipaleLeftEsci_MouseLeave;

            // Top menus: six panels in one place, one visible at a time
            panel_MenuTopSelezionaImpianto = AddPanel(panelMenuTop);
            button_MenuTopSelezionaImpianto = Add(new Button(), panel_MenuTopSelezionaImpianto, "5", 0, 3, 128, 100);
            button_MenuTopCreaImpianto = Add(new Button(), panel_MenuTopSelezionaImpianto, "6", 130, 3, 128, 100);
            panel_MenuTopImpianto = AddPanel(panelMenuTop);
            button_MenuTopImpiantoInfoImpianto = Add(new Button(), panel_MenuTopImpianto, "7", 0, 3, 128, 100);
            button_MenuTopImpiantoAnagraficaImpianto = Add(new Button(), panel_MenuTopImpianto, "8", 130, 3, 128, 100);
            button_MenuTopImpiantoCMBus = Add(new Button(), panel_MenuTopImpianto, "9", 260, 3, 128, 100);
            button_MenuTopImpiantoWMBus = Add(new Button(), panel_MenuTopImpianto, "10", 390, 3, 128, 100);
            panel_MenuTopSelezionaLettura = AddPanel(panelMenuTop);
            button_MenuTopApriLettura = Add(new Button(), panel_MenuTopSelezionaLettura, "11", 0, 3, 128, 100);
            panel_MenuTopImpostazioni = AddPanel(panelMenuTop);
            button_MenuTopImpostazioniLC = Add(new Button(), panel_MenuTopImpostazioni, "12", 0, 3, 128, 100);
            button_MenuTopImpostazioniSW = Add(new Button(), panel_MenuTopImpostazioni, "13", 130, 3, 128, 100);
            button_MenuTopImpostazioniAbout = Add(new Button(), panel_MenuTopImpostazioni, "14", 260, 3, 128, 100);
            panel_MenuTopCMBus = AddPanel(panelMenuTop);
            button_MenuTopCMBusSetupContatori = Add(new Button(), panel_MenuTopCMBus, "15", 0, 3, 128, 100);
            button_MenuTopCMBusRicercaContatori = Add(new Button(), panel_MenuTopCMBus, "16", 130, 3, 128, 100);
            button_MenuTopCMBusLettureImpianto = Add(new Button(), panel_MenuTopCMBus, "17", 260, 3, 128, 100);
            button_MenuTopCMBusBack = Add(new Button(), panel_MenuTopCMBus, "18", 390, 3, 128, 100);
            panel_MenuTopWMBus = AddPanel(panelMenuTop);
            button_MenuTopWMBusSetupRepeater = Add(new Button(), panel_MenuTopWMBus, "19", 0, 3, 128, 100);
            button_MenuTopWMBusSetupContatori = Add(new Button(), panel_MenuTopWMBus, "15", 130, 3, 128, 100);
            button_MenuTopWMBusRicercaContatori = Add(new Button(), panel_MenuTopWMBus, "16", 260, 3, 128, 100);
            button_MenuTopWMBusLetturaContatori = Add(new Button(), panel_MenuTopWMBus, "17", 390, 3, 128, 100);
            button_MenuTopWMBusBack = Add(new Button(), panel_MenuTopWMBus, "18", 520, 3, 128, 100);
            foreach (Control menu in panelMenuTop.Controls)
            {
                menu.Visible = false;
                foreach (Control c in menu.Controls)
                {
                    c.BackgroundImage = imageList_Background128_100.Images[0];
                    c.MouseEnter += button_MenuTop_MouseEnter;
                    c.MouseLeave += button_MenuTop_MouseLeave;
                }
            }
            button_MenuTopSelezionaImpianto.Click += button_MenuTopSelezionaImpianto_Click;
            button_MenuTopImpiantoAnagraficaImpianto.Click += button_MenuTopImpiantoAnagraficaImpianto_Click;
            button_MenuTopImpiantoCMBus.Click += button_MenuTopImpiantoCMBus_Click;
            button_MenuTopImpiantoWMBus.Click += button_MenuTopImpiantoWMBus_Click;
            button_MenuTopApriLettura.Click += button_MenuTopApriLettura_Click;
            button_MenuTopImpostazioniLC.Click += button_MenuTopImpostazioniLC_Click;
            button_MenuTopImpostazioniSW.Click += button_MenuTopImpostazioniSW_Click;
            button_MenuTopImpostazioniAbout.Click += button_MenuTopImpostazioniAbout_Click;
            button_MenuTopCMBusSetupContatori.Click += button_MenuTopImpiantoCMBus_Click;
            button_MenuTopCMBusRicercaContatori.Click += button_MenuTopCMBusRicercaContatori_Click;
            button_MenuTopWMBusSetupRepeater.Click += button_MenuTopWMBusSetupRepeater_Click;
            button_MenuTopWMBusSetupContatori.Click += button_MenuTopWMBusSetupContatori_Click;
            button_MenuTopWMBusRicercaContatori.Click += button_MenuTopWMBusRicercaContatori_Click;
            button_MenuTopWMBusLetturaContatori.Click += button_MenuTopWMBusLetturaContatori_Click;

            // Plants
            panel_ListaImpianti = AddPanel(panelContent);
            tableLayoutPanelImpianti = AddTable(panel_ListaImpianti, 10, 10, 900, 600, 4);
            panel_InfoImpianto = AddPanel(panelContent);
            label_InfoImpianto = Add(new Label(), panel_InfoImpianto, "", 10, 10, 600, 120);
            btnDeskImpianto_DatiImpianti = Add(new Button(), panel_InfoImpianto, "8", 10, 140, 200, 60);
            btnDeskImpianto_RicercaContatori = Add(new Button(), panel_InfoImpianto, "16", 220, 140, 200, 60);
            btnApriImpianto = Add(new Button(), panel_InfoImpianto, "5", 430, 140, 200, 60);
            btnDeskImpianto_DatiImpianti.Click += btnDeskImpianto_DatiImpianti_Click;
            btnDeskImpianto_RicercaContatori.Click += btnDeskImpianto_RicercaContatori_Click;
            btnApriImpianto.Click += btnApriImpianto_Click;
            panel_AnagraficaImpianto = AddPanel(panelContent);
            Add(new Label(), panel_AnagraficaImpianto, "20", 10, 10, 150, 22);
            Add(new Label(), panel_AnagraficaImpianto, "21", 10, 40, 150, 22);
            Add(new Label(), panel_AnagraficaImpianto, "22", 10, 70, 150, 22);
            Add(new Label(), panel_AnagraficaImpianto, "23", 10, 100, 150, 22);
            Add(new Label(), panel_AnagraficaImpianto, "24", 10, 130, 150, 22);
            tbNomeImpianto = Add(new TextBox(), panel_AnagraficaImpianto, "", 170, 10, 300, 22);
            tbIndirizzoImpianto = Add(new TextBox(), panel_AnagraficaImpianto, "", 170, 40, 300, 22);
            tbCittaImpianto = Add(new TextBox(), panel_AnagraficaImpianto, "", 170, 70, 300, 22);
            tbDataInstallazione = Add(new TextBox(), panel_AnagraficaImpianto, "", 170, 100, 150, 22);
            tbNoteImpianto = Add(new TextBox(), panel_AnagraficaImpianto, "", 170, 130, 300, 22);
            monthCalendarInstallazione = Add(new MonthCalendar(), panel_AnagraficaImpianto, "", 330, 100, 230, 160);
            monthCalendarInstallazione.Visible = false;
            monthCalendarInstallazione.BringToFront();
            tbDataInstallazione.Click += tbDataInstallazione_Click;
            monthCalendarInstallazione.DateSelected += monthCalendarInstallazione_DateSelected;
            monthCalendarInstallazione.MouseLeave += monthCalendarInstallazione_MouseLeave;

            // Readings
            panel_DeskLetture = AddPanel(panelContent);
            radioButton_LettureTuttiImpianti = Add(new RadioButton(), panel_DeskLetture, "Tutti gli impianti", 10, 10, 200, 22);
            radioButton_FiltraLetturePerImpianto = Add(new RadioButton(), panel_DeskLetture, "Filtra per impianto", 10, 40, 200, 22);
            radioButton_FiltraLetturePerData = Add(new RadioButton(), panel_DeskLetture, "Filtra per data", 10, 70, 200, 22);
            radioButton_LettureTuttiImpianti.Checked = true;
            panel_LettureSelezioneImpianto = Add(new Panel(), panel_DeskLetture, "", 220, 36, 330, 30);
            panel_LettureSelezioneImpianto.Visible = false;
            comboBox_LettureSelezioneImpianto = Add(new ComboBox(), panel_LettureSelezioneImpianto, "", 0, 2, 300, 22);
            comboBox_LettureSelezioneImpianto.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox_LettureSelezioneImpiantoId = Add(new ComboBox(), panel_LettureSelezioneImpianto, "", 0, 2, 10, 22);
            comboBox_LettureSelezioneImpiantoId.Visible = false;
            panel_LettureSelezioneDate = Add(new Panel(), panel_DeskLetture, "", 220, 66, 330, 30);
            panel_LettureSelezioneDate.Visible = false;
            dateTimePicker_LettureFrom = Add(new DateTimePicker(), panel_LettureSelezioneDate, "", 0, 2, 150, 22);
            dateTimePicker_LettureTo = Add(new DateTimePicker(), panel_LettureSelezioneDate, "", 160, 2, 150, 22);
            dateTimePicker_LettureFrom.Format = dateTimePicker_LettureTo.Format = DateTimePickerFormat.Short;
            tableLayoutPanelLetture = AddTable(panel_DeskLetture, 10, 110, 900, 500, 1);
            radioButton_LettureTuttiImpianti.CheckedChanged += radioButton_LettureTuttiImpianti_CheckedChanged;
            radioButton_FiltraLetturePerImpianto.CheckedChanged += radioButton_FiltraLetturePerImpianto_CheckedChanged;
            radioButton_FiltraLetturePerData.CheckedChanged += radioButton_FiltraLetturePerData_CheckedChanged;
            comboBox_LettureSelezioneImpianto.SelectedIndexChanged += comboBox_LettureSelezioneImpianto_SelectedIndexChanged;
            dateTimePicker_LettureFrom.ValueChanged += dateTimePicker_LettureFrom_ValueChanged;
            dateTimePicker_LettureTo.ValueChanged += dateTimePicker_LettureTo_ValueChanged;
            panel_Lettura = AddPanel(panelContent);
            dataGridView_LetturaListaContatori = AddGrid(panel_Lettura, 10, 10, 900, 220, "30", "31", "32", "33", "34", "35");
            checkBox_LetturaCheckToLog = Add(new CheckBox(), panel_Lettura, "36", 10, 240, 300, 22);
            dataGridView_LettureDatiContatore = AddGrid(panel_Lettura, 10, 270, 900, 300, "37", "38", "39", "36");
            dataGridView_LetturaListaContatori.CellMouseDown += dataGridView_LetturaListaContatori_CellMouseDown;
            dataGridView_LetturaListaContatori.CellMouseEnter += dataGridView_LetturaListaContatori_CellMouseEnter;
            dataGridView_LetturaListaContatori.CellMouseLeave += dataGridView_LetturaListaContatori_CellMouseLeave;
            checkBox_LetturaCheckToLog.CheckedChanged += checkBox_LetturaCheckToLog_CheckedChanged;
            dataGridView_LettureDatiContatore.CellMouseDown += dataGridView_LettureDatiContatore_CellMouseDown;
            dataGridView_LettureDatiContatore.CellMouseEnter += dataGridView_LettureDatiContatore_CellMouseEnter;
            dataGridView_LettureDatiContatore.CellMouseLeave += dataGridView_LettureDatiContatore_CellMouseLeave;
            panel_NuovaLettura = AddPanel(panelContent);
            button_NuovaLetturaStart = Add(new Button(), panel_NuovaLettura, "40", 10, 10, 200, 40);
            button_NuovaLetturaStart.Enabled = false;
            dataGridView_NuovaLetturaContatori = AddGrid(panel_NuovaLettura, 10, 60, 900, 220, "30", "31", "32", "33", "34", "35");
            dataGridView_NuovaLetturaDatiContatore = AddGrid(panel_NuovaLettura, 10, 290, 900, 300, "37", "38", "39", "36");
            dataGridView_NuovaLetturaContatori.CellMouseDown += dataGridView_NuovaLetturaContatori_CellMouseDown;
            dataGridView_NuovaLetturaContatori.CellMouseEnter += dataGridView_NuovaLetturaContatori_CellMouseEnter;
            dataGridView_NuovaLetturaContatori.CellMouseLeave += dataGridView_NuovaLetturaContatori_CellMouseLeave;

            // Settings: the LC and the program
            panel_ImpostazioniLC = AddPanel(panelContent);
            Add(new Label(), panel_ImpostazioniLC, "41", 10, 10, 150, 22);
            label_StatusLCConnect = Add(new Label(), panel_ImpostazioniLC, "170", 170, 10, 250, 22);
            Add(new Label(), panel_ImpostazioniLC, "42", 10, 40, 150, 22);
            label_ImpostazioniStatoAggiornamento = Add(new Label(), panel_ImpostazioniLC, "169", 170, 40, 250, 22);
            progressBar_Status = Add(new ProgressBar(), panel_ImpostazioniLC, "", 430, 40, 300, 22);
            button_ImpostazioniLCAggiornaFW = Add(new Button(), panel_ImpostazioniLC, "43", 740, 35, 150, 32);
            button_ImpostazioniLCAggiornaFW.Enabled = false;
            btn_ProgramVerify = Add(new Button(), panel_ImpostazioniLC, "44", 10, 75, 150, 32);
            btn_EraseDevice = Add(new Button(), panel_ImpostazioniLC, "45", 170, 75, 150, 32);
            btn_ReadDevice = Add(new Button(), panel_ImpostazioniLC, "46", 330, 75, 150, 32);
            btn_Verify = Add(new Button(), panel_ImpostazioniLC, "47", 490, 75, 150, 32);
            ckbox_ConfigWordProgramming = Add(new CheckBox(), panel_ImpostazioniLC, "48", 650, 80, 250, 22);
            ckbox_ConfigWordProgramming.Enabled = false;
            Add(new Label(), panel_ImpostazioniLC, "49", 10, 120, 150, 22);
            cb_SelectCOMUart1 = Add(new ComboBox(), panel_ImpostazioniLC, "", 170, 117, 250, 22);
            btn_TestCOM1 = Add(new Button(), panel_ImpostazioniLC, "50", 430, 112, 150, 32);
            listBox1 = Add(new ListBox(), panel_ImpostazioniLC, "", 10, 155, 880, 400);
            listBox1.HorizontalScrollbar = true;
            btn_ProgramVerify.Click += btn_ProgramVerify_Click;
            btn_EraseDevice.Click += btn_EraseDevice_Click;
            btn_ReadDevice.Click += btn_ReadDevice_Click;
            btn_Verify.Click += btn_Verify_Click;
            ckbox_ConfigWordProgramming.CheckedChanged += ckbox_ConfigWordProgramming_CheckedChanged;
            btn_TestCOM1.Click += btn_TestCOM1_Click;
            panel_ImpostazioniSW = AddPanel(panelContent);
            Add(new Label(), panel_ImpostazioniSW, SWName, 10, 10, 400, 22);
            linkLabel_ContactUs = Add(new LinkLabel(), panel_ImpostazioniSW, "assistenza@example.com", 10, 40, 400, 22);
            linkLabel_ContactUs.LinkClicked += linkLabel_ContactUs_LinkClicked;

            // CMBus meters; the meter detail panel is shared with the WMBus meters
            panel_CMBusSetupContatori = AddPanel(panelContent);
            dataGridView_ListaContatoriSetup = AddGrid(panel_CMBusSetupContatori, 10, 10, 420, 250, "51", "33", "52", "53");
            dataGridView_SetupContatoriDatablock = AddGrid(panel_CMBusSetupContatori, 10, 270, 420, 200, "54", "37", "53");
            tableLayoutPanel_SetupContatoriDBInfo = AddTable(panel_CMBusSetupContatori, 10, 480, 420, 200, 2);
            panel_SetupContatoriDettagli = Add(new Panel(), panel_CMBusSetupContatori, "", 440, 10, 480, 420);
            string[] captions = { "51", "33", "55", "56", "59", "62", "95", "96", "52", "60", "61", "32" };
            for (int i = 0; i < captions.Length; i++)
            {
                Add(new Label(), panel_SetupContatoriDettagli, captions[i], 0, 5 + i * 28, 130, 22);
            }
            textBox_SetupContatoriMatricola = Add(new TextBox(), panel_SetupContatoriDettagli, "", 135, 5, 200, 22);
            textBox_SetupContatoriNomeDispositivo = Add(new TextBox(), panel_SetupContatoriDettagli, "", 135, 33, 200, 22);
            textBox_SetupContatoriLabel1 = Add(new TextBox(), panel_SetupContatoriDettagli, "", 135, 61, 200, 22);
            textBox_SetupContatoriLabel2 = Add(new TextBox(), panel_SetupContatoriDettagli, "", 135, 89, 200, 22);
            textBox_SetupContatoriDataInstallazione = Add(new TextBox(), panel_SetupContatoriDettagli, "", 135, 117, 200, 22);
            numericUpDown_SetupContatoriIDPrimario = Add(new NumericUpDown(), panel_SetupContatoriDettagli, "", 135, 145, 80, 22);
            numericUpDown_SetupContatoriIDPrimario.Maximum = 250;
            comboBox_SetupContatoriIndirizzamento = Add(new ComboBox(), panel_SetupContatoriDettagli, "", 135, 173, 200, 22);
            comboBox_SetupContatoriIndirizzamento.Items.AddRange(new object[] { "Primario", "Secondario" });
            comboBox_SetupContatoriBaudrate = Add(new ComboBox(), panel_SetupContatoriDettagli, "", 135, 201, 200, 22);
            comboBox_SetupContatoriBaudrate.Items.AddRange(new object[] { "300", "600", "1200", "2400", "4800", "9600" });
            comboBox_SetupContatoriIndirizzamento.DropDownStyle = comboBox_SetupContatoriBaudrate.DropDownStyle = ComboBoxStyle.DropDownList;
            textBox_SetupContatoriCodiceCostruttore = Add(new TextBox(), panel_SetupContatoriDettagli, "", 135, 229, 80, 22);
            label_SetupContatoriCostruttore = Add(new Label(), panel_SetupContatoriDettagli, "-", 225, 229, 110, 22);
            textBox_SetupContatoriVersione = Add(new TextBox(), panel_SetupContatoriDettagli, "", 135, 257, 200, 22);
            label_SetupContatoriModello = Add(new Label(), panel_SetupContatoriDettagli, "-", 135, 285, 200, 22);
            textBox_SetupContatoriGrandezza = Add(new TextBox(), panel_SetupContatoriDettagli, "", 135, 313, 200, 22);
            label_SetupContatoriDettagli = Add(new Label(), panel_SetupContatoriDettagli, "-", 0, 345, 340, 22);
            pictureBox_SetupContatoriImgContatore = Add(new PictureBox(), panel_SetupContatoriDettagli, "", 345, 5, 128, 128);
            pictureBox_SetupContatoriImgContatore.SizeMode = PictureBoxSizeMode.Zoom;
            monthCalendar_SetupContatori = Add(new MonthCalendar(), panel_SetupContatoriDettagli, "", 135, 140, 230, 160);
            monthCalendar_SetupContatori.Visible = false;
            monthCalendar_SetupContatori.BringToFront();
            dataGridView_ListaContatoriSetup.CellMouseDown += dataGridView_ListaContatoriSetup_CellMouseDown;
            dataGridView_ListaContatoriSetup.CellMouseEnter += dataGridView_ListaContatoriSetup_CellMouseEnter;
            dataGridView_ListaContatoriSetup.CellMouseLeave += dataGridView_ListaContatoriSetup_CellMouseLeave;
            dataGridView_SetupContatoriDatablock.CellMouseDown += dataGridView_SetupContatoriDatablock_CellMouseDown;
            dataGridView_SetupContatoriDatablock.CellMouseEnter += dataGridView_SetupContatoriDatablock_CellMouseEnter;
            dataGridView_SetupContatoriDatablock.CellMouseLeave += dataGridView_SetupContatoriDatablock_CellMouseLeave;
            textBox_SetupContatoriDataInstallazione.MouseClick += textBox_SetupContatoriDataInstallazione_MouseClick;
            monthCalendar_SetupContatori.DateSelected += monthCalendar_SetupContatori_DateSelected;
            monthCalendar_SetupContatori.MouseLeave += monthCalendar_SetupContatori_MouseLeave;
            panel_CMBusRicercaContatori = AddPanel(panelContent);
            btnStartRicercaContatori = Add(new Button(), panel_CMBusRicercaContatori, "63", 10, 10, 150, 32);
            btnStopRicercaContatori = Add(new Button(), panel_CMBusRicercaContatori, "64", 170, 10, 150, 32);
            btnRicercaNextStep = Add(new Button(), panel_CMBusRicercaContatori, "65", 330, 10, 150, 32);
            pbRicercaContatori = Add(new ProgressBar(), panel_CMBusRicercaContatori, "", 490, 15, 300, 22);
            captions = new[] { "42", "66", "67", "68", "69" };
            for (int i = 0; i < captions.Length; i++)
            {
                Add(new Label(), panel_CMBusRicercaContatori, captions[i], 10, 50 + i * 26, 200, 22);
            }
            lbStatoRicercaCorrente = Add(new Label(), panel_CMBusRicercaContatori, "", 220, 50, 300, 22);
            lbNuoviContatoriRicercaCorrente = Add(new Label(), panel_CMBusRicercaContatori, "-", 220, 76, 300, 22);
            lbContatoriTotaliRicercaCorrente = Add(new Label(), panel_CMBusRicercaContatori, "-", 220, 102, 300, 22);
            lbIndirizzoRicercaCorrente = Add(new Label(), panel_CMBusRicercaContatori, "-", 220, 128, 300, 22);
            lbCurrentBaudrate = Add(new Label(), panel_CMBusRicercaContatori, "-", 220, 154, 300, 22);
            tlContatoriRicercaContainer = AddTable(panel_CMBusRicercaContatori, 10, 185, 600, 400, 3);
            panel_RicercaDatiContatore = Add(new Panel(), panel_CMBusRicercaContatori, "", 620, 185, 300, 400);

            // WMBus: repeaters, meters, search lists and readings
            panel_WMBusSetupRepeater = AddPanel(panelContent);
            dataGridView_WMBusSetupRepeater = AddGrid(panel_WMBusSetupRepeater, 10, 10, 520, 300, "RPT_MATRICOLA=51", "RPT_DESCR1=57", "RPT_DESCR2=58", "RPT_DATA_INSTALLAZIONE=59");
            captions = new[] { "51", "57", "58", "59", "70" };
            for (int i = 0; i < captions.Length; i++)
            {
                Add(new Label(), panel_WMBusSetupRepeater, captions[i], 545, 10 + i * 28, 130, 22);
            }
            textBox_WMBusSetupRepeaterMatricolaDB = Add(new TextBox(), panel_WMBusSetupRepeater, "", 680, 10, 200, 22);
            textBox_WMBusSetupRepeaterLabel1DB = Add(new TextBox(), panel_WMBusSetupRepeater, "", 680, 38, 200, 22);
            textBox_WMBusSetupRepeaterLabel2DB = Add(new TextBox(), panel_WMBusSetupRepeater, "", 680, 66, 200, 22);
            textBox_WMBusSetupRepeaterDataInstallazioneDB = Add(new TextBox(), panel_WMBusSetupRepeater, "", 680, 94, 200, 22);
            comboBox_WMBusSetupRepeaterUSBCOM = Add(new ComboBox(), panel_WMBusSetupRepeater, "", 680, 122, 200, 22);
            monthCalendar_WMBusSetupRepeater = Add(new MonthCalendar(), panel_WMBusSetupRepeater, "", 680, 120, 230, 160);
            monthCalendar_WMBusSetupRepeater.Visible = false;
            monthCalendar_WMBusSetupRepeater.BringToFront();
            dataGridView_WMBusSetupRepeater.CellMouseDown += dataGridView_WMBusSetupRepeater_CellMouseDown;
            dataGridView_WMBusSetupRepeater.CellMouseEnter += dataGridView_WMBusSetupRepeater_CellMouseEnter;
            dataGridView_WMBusSetupRepeater.CellMouseLeave += dataGridView_WMBusSetupRepeater_CellMouseLeave;
            textBox_WMBusSetupRepeaterDataInstallazioneDB.MouseClick += textBox_WMBusSetupRepeaterDataInstallazioneDB_MouseClick;
            monthCalendar_WMBusSetupRepeater.DateSelected += monthCalendar_WMBusSetupRepeater_DateSelected;
            monthCalendar_WMBusSetupRepeater.MouseLeave += monthCalendar_WMBusSetupRepeater_MouseLeave;
            comboBox_WMBusSetupRepeaterUSBCOM.MouseEnter += comboBox_WMBusSetupRepeaterUSBCOM_MouseEnter;
            panel_WMBusSetupContatori = AddPanel(panelContent);
            dataGridView_WMBusSetupContatoriLista = AddGrid(panel_WMBusSetupContatori, 10, 10, 420, 250, "51", "71", "72", "53");
            dataGridView_WMBusSetupContatoriDatablock = AddGrid(panel_WMBusSetupContatori, 10, 270, 420, 200, "54", "37", "53");
            tableLayoutPanel_WMBusSetupContatoriDBInfo = AddTable(panel_WMBusSetupContatori, 10, 480, 420, 200, 2);
            Add(new Label(), panel_WMBusSetupContatori, "59", 440, 440, 130, 22);
            textBox_WMBusSetupContatoriDataInstallazione = Add(new TextBox(), panel_WMBusSetupContatori, "", 575, 440, 200, 22);
            monthCalendar_WMBusSetupContatori = Add(new MonthCalendar(), panel_WMBusSetupContatori, "", 575, 465, 230, 160);
            monthCalendar_WMBusSetupContatori.Visible = false;
            pictureBox_WMBusSetupContatori = Add(new PictureBox(), panel_WMBusSetupContatori, "", 790, 440, 128, 128);
            pictureBox_WMBusSetupContatori.SizeMode = PictureBoxSizeMode.Zoom;
            dataGridView_WMBusSetupContatoriLista.CellMouseDown += dataGridView_WMBusSetupContatoriLista_CellMouseDown;
            dataGridView_WMBusSetupContatoriLista.CellMouseEnter += dataGridView_WMBusSetupContatoriLista_CellMouseEnter;
            dataGridView_WMBusSetupContatoriLista.CellMouseLeave += dataGridView_WMBusSetupContatoriLista_CellMouseLeave;
            dataGridView_WMBusSetupContatoriDatablock.CellMouseDown += dataGridView_WMBusSetupContatoriDatablock_CellMouseDown;
            dataGridView_WMBusSetupContatoriDatablock.CellMouseEnter += dataGridView_WMBusSetupContatoriDatablock_CellMouseEnter;
            dataGridView_WMBusSetupContatoriDatablock.CellMouseLeave += dataGridView_WMBusSetupContatoriDatablock_CellMouseLeave;
            textBox_WMBusSetupContatoriDataInstallazione.MouseClick += textBox_WMBusSetupContatoriDataInstallazione_MouseClick;
            monthCalendar_WMBusSetupContatori.DateChanged += monthCalendar_WMBusSetupContatori_DateChanged;
            monthCalendar_WMBusSetupContatori.MouseLeave += monthCalendar_WMBusSetupContatori_MouseLeave;
            panel_WMBusRicercaContatori = AddPanel(panelContent);
            tabControl_WMBusRicercaContatori = Add(new TabControl(), panel_WMBusRicercaContatori, "", 0, 0, 100, 100);
            tabControl_WMBusRicercaContatori.Dock = DockStyle.Fill;
            tab_WMBusRicercaContatoriImpianto = Add(new TabPage(), tabControl_WMBusRicercaContatori, "73", 0, 0, 100, 100);
            tab_WMBusRicercaContatoriLocale = Add(new TabPage(), tabControl_WMBusRicercaContatori, "74", 0, 0, 100, 100);
            dgvListaContatoriImpianto = AddGrid(tab_WMBusRicercaContatoriImpianto, 5, 5, 560, 500, "53", "51", "71", "72", "75", "76");
            captions = new[] { "33", "71", "72", "51", "77", "78", "79", "57", "58", "75" };
            for (int i = 0; i < captions.Length; i++)
            {
                Add(new Label(), tab_WMBusRicercaContatoriImpianto, captions[i], 575, 5 + i * 28, 120, 22);
            }
            TextBox[] boxes = {
                txtWMBusNomeDispositivo = new TextBox(), txtWMBusCognome = new TextBox(), txtWMBusNome = new TextBox(), txtWMBusMatricola = new TextBox(), txtWMBusVia = new TextBox(),
                txtWMBusInterno = new TextBox(), txtWMBusCitta = new TextBox(), txtWMBusNote1 = new TextBox(), txtWMBusNote2 = new TextBox(), txtWMBusNote = new TextBox() };
            for (int i = 0; i < boxes.Length; i++)
            {
                Add(boxes[i], tab_WMBusRicercaContatoriImpianto, "", 700, 5 + i * 28, 220, 22);
            }
            button_WMBusRicercaContatoriImpiantoSalvaDati = Add(new Button(), tab_WMBusRicercaContatoriImpianto, "80", 575, 290, 170, 32);
            button_WMBusRicercaContatoriImpiantoAnnullaSalva = Add(new Button(), tab_WMBusRicercaContatoriImpianto, "81", 750, 290, 170, 32);
            button_WMBusRicercaContatoriSalvaDati = Add(new Button(), tab_WMBusRicercaContatoriImpianto, "82", 575, 330, 170, 32);
            btnSalvaContatoriWMBus = Add(new Button(), tab_WMBusRicercaContatoriImpianto, "83", 750, 330, 170, 32);
            dgvListaContatoriImpianto.CellClick += dgvListaContatoriImpianto_CellClick;
            dgvListaContatoriImpianto.Click += dgvListaContatoriImpianto_Click;
            dgvListaContatoriImpianto.CellContentClick += dgvListaContatoriImpianto_CellContentClick;
            button_WMBusRicercaContatoriImpiantoSalvaDati.Click += button_WMBusRicercaContatoriImpiantoSalvaDati_Click;
            button_WMBusRicercaContatoriImpiantoAnnullaSalva.Click += button_WMBusRicercaContatoriImpiantoAnnullaSalva_Click;
            button_WMBusRicercaContatoriSalvaDati.Click += button_WMBusRicercaContatoriSalvaDati_Click;
            btnSalvaContatoriWMBus.Click += btnSalvaContatoriWMBus_Click;
            Control local = tab_WMBusRicercaContatoriLocale;
            dgvListaContatoriRepeater = AddGrid(local, 5, 50, 560, 450, "51", "52", "60", "84", "85", "86", "42", "76");
            button_WMBusRicercaContatoriLocaleLeggiDevList = Add(new Button(), local, "87", 5, 5, 110, 40);
            button_WMBusRicercaContatoriLocaleStart = Add(new Button(), local, "63", 120, 5, 70, 40);
            button_WMBusRicercaContatoriLocaleStop = Add(new Button(), local, "64", 195, 5, 70, 40);
            button_WMBusRicercaContatoriLocaleElimina = Add(new Button(), local, "76", 270, 5, 70, 40);
            button_WMBusRicercaContatoriLocaleInviaRPT = Add(new Button(), local, "88", 345, 5, 70, 40);
            button_WMBusRicercaContatoriLocaleImporta = Add(new Button(), local, "89", 420, 5, 70, 40);
            button_WMBusRicercaContatoriLocaleEsporta = Add(new Button(), local, "90", 495, 5, 70, 40);
            btnWMBusCopiaSuImpianto = Add(new Button(), local, "91", 5, 505, 200, 32);
            progressBar_WMBusRicercaContatoriLocale = Add(new ProgressBar(), local, "", 215, 510, 350, 22);
            captions = new[] { "42", "66", "67", "52", "60", "84", "85", "86", "92", "61", "51", "33", "57", "58" };
            for (int i = 0; i < captions.Length; i++)
            {
                Add(new Label(), local, captions[i], 575, 5 + i * 28, 120, 22);
            }
            Label[] values = {
                label_WMBusRicercaContatoriStatoCorrente = new Label(), label_WMBusRicercaContatoriLocaleNuoviCorrente = new Label(), label_WMBusRicercaContatoriLocaleTotaliCorrente = new Label(),
                label_WMBusRicercaContatoriLocaleCostruttoreDB = new Label(), label_WMBusRicercaContatoriLocaleVersioneDB = new Label(), label_WMBusRicercaContatoriLocaleTIntDB = new Label(),
                label_WMBusRicercaContatoriLocaleDataOraDB = new Label(), label_WMBusRicercaContatoriLocaleRSSIDB = new Label(), label_WMBusRicercaContatoriLocaleDettagliDB = new Label(),
                label_WMBusRicercaContatoriLocaleModelloDB = new Label() };
            for (int i = 0; i < values.Length; i++)
            {
                Add(values[i], local, "-", 700, 5 + i * 28, 220, 22);
            }
            boxes = new[] {
                textBox_WMBusRicercaContatoriLocaleMatricolaDB = new TextBox(), textBox_WMBusRicercaContatoriLocaleNomeDispositivoDB = new TextBox(),
                textBox_WMBusRicercaContatoriLocaleLabel1DB = new TextBox(), textBox_WMBusRicercaContatoriLocaleLabel2DB = new TextBox() };
            for (int i = 0; i < boxes.Length; i++)
            {
                Add(boxes[i], local, "", 700, 285 + i * 28, 220, 22);
            }
            pictureBox_WMBusRicercaContatoriLocale = Add(new PictureBox(), local, "", 700, 400, 128, 128);
            pictureBox_WMBusRicercaContatoriLocale.SizeMode = PictureBoxSizeMode.Zoom;
            dgvListaContatoriRepeater.CellClick += dgvListaContatoriRepeater_CellClick;
            // Their row handlers take a row's meter by position in SDevices/DDevices: no re-sorting.
            foreach (DataGridView grid in new[] { dgvListaContatoriImpianto, dgvListaContatoriRepeater })
            {
                foreach (DataGridViewColumn column in grid.Columns)
                {
                    column.SortMode = DataGridViewColumnSortMode.NotSortable;
                }
            }
            button_WMBusRicercaContatoriLocaleLeggiDevList.Click += button_WMBusRicercaContatoriLocaleLeggiDevList_Click;
            button_WMBusRicercaContatoriLocaleInviaRPT.Click += button_WMBusRicercaContatoriInviaRPT_Click;
            btnWMBusCopiaSuImpianto.Click += btnWMBusCopiaSuImpianto_Click;
            panel_WMBusLetturaContatori = AddPanel(panelContent);
            Add(new Label(), panel_WMBusLetturaContatori, "17", 10, 10, 400, 22);

            foreach (Control c in panelContent.Controls)
            {
                c.Visible = false;
            }
            ResumeLayout(false);
        }

        private void DisposeComponents()
        {
            if (components != null)
            {
                components.Dispose();
            }
        }
    }
}
