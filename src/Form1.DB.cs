/*
 * Opens a SQLite database by calling the native sqlite3 library directly, and reads it to fill the
 * plant, reading and meter screens. OpenDatabase must run first: it stores the connection handle
 * that every query uses, and builds the schema from db/impianti.sql when the file did not exist.
 * All reads go through QuerySQL, which prepares a statement, binds the parameters, collects every
 * row as strings and finalizes the statement. The screen methods hide the other panels, query, and
 * add one button or grid row per result, keeping each row's id in a Tag or a column for the click
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace HIDBootLoader
{
    public partial class Form1 : Form
    {
        [DllImport("sqlite3")]
        private static extern unsafe int sqlite3_open(sbyte* fileName, out IntPtr db);
        [DllImport("sqlite3")]
        private static extern unsafe int sqlite3_exec(IntPtr db, sbyte* sql, IntPtr callback, IntPtr argument, IntPtr errorMessage);
        [DllImport("sqlite3")]
        private static extern unsafe int sqlite3_prepare_v2(IntPtr db, sbyte* sql, int length, out IntPtr statement, IntPtr tail);
        [DllImport("sqlite3")]
        private static extern int sqlite3_bind_int(IntPtr statement, int index, int value);
        [DllImport("sqlite3")]
        private static extern int sqlite3_bind_text(IntPtr statement, int index, byte[] value, int length, IntPtr destructor);
        [DllImport("sqlite3")]
        private static extern int sqlite3_step(IntPtr statement);
        [DllImport("sqlite3")]
        private static extern int sqlite3_column_count(IntPtr statement);
        [DllImport("sqlite3")]
        private static extern IntPtr sqlite3_column_text(IntPtr statement, int column);
        [DllImport("sqlite3")]
        private static extern int sqlite3_column_bytes(IntPtr statement, int column);
        [DllImport("sqlite3")]
        private static extern int sqlite3_finalize(IntPtr statement);
        [DllImport("sqlite3")]
        private static extern IntPtr sqlite3_errmsg(IntPtr db);

        // The database file; the schema beside the program builds it when it is missing.
        private static string DatabaseFile = Path.Combine("db", "impianti.db");
        /// <summary>
        /// Connection handle set by OpenDatabase and used by QuerySQL for every statement and error
        /// message, so OpenDatabase must run before any query.
        /// </summary>
        private IntPtr database;

        private unsafe void OpenDatabase()
        {
            // Checked before sqlite3_open because opening creates an empty file, after which the
            // schema could no longer be told apart from an existing database.
            bool missing = !File.Exists(DatabaseFile);
            sbyte* name = StringForSQL(DatabaseFile);
            try
            {
                sqlite3_open(name, out database);
            }
            finally
            {
                // The native copy of the name is freed in finally, so it is released even if the
                // open call throws.
                Marshal.FreeHGlobal((IntPtr)name);
            }
            if (missing)
            {
                sbyte* schema = StringForSQL(File.ReadAllText(Path.Combine("db", "impianti.sql")));
                try
                {
                    // The whole schema file runs as one sqlite3_exec call, which can run several
                    // statements in a row.
                    sqlite3_exec(database, schema, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                }
                finally
                {
                    Marshal.FreeHGlobal((IntPtr)schema);
                }
            }
        }

        /// <summary>
        /// Runs one statement with its values bound as parameters (int as integer, anything else
        /// as text) and returns its rows, each column as text ("" for NULL).
        /// </summary>
        private unsafe List<string[]> QuerySQL(string sql, params object[] values)
        {
            List<string[]> rows = new List<string[]>();
            sbyte* text = StringForSQL(sql);
            IntPtr statement;
            try
            {
                // A length of -1 makes SQLite read the SQL up to its terminating zero byte; on
                // failure the message comes from the connection and the native text is still freed
                // by the finally below.
                if (sqlite3_prepare_v2(database, text, -1, out statement, IntPtr.Zero) != 0)
                {
                    throw new InvalidOperationException(Marshal.PtrToStringAnsi(sqlite3_errmsg(database)));
                }
            }
            finally
            {
                Marshal.FreeHGlobal((IntPtr)text);
            }
            // Everything after a successful prepare sits in this try, so the statement is
            // finalized whether binding, stepping or the final check throws.
            try
            {
                // SQLite parameter indexes start at 1, so values[0] binds to the first "?";
                // UpdateTableLayoutLetture, for example, binds five values to its five
                // placeholders in order.
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] is int)
                    {
                        sqlite3_bind_int(statement, i + 1, (int)values[i]);
                    }
                    else
                    {
                        byte[] value = Encoding.UTF8.GetBytes(Convert.ToString(values[i]));
                        // The destructor value -1 tells SQLite to copy the bytes at once, so the
                        // managed array can be moved or collected after the call.
                        sqlite3_bind_text(statement, i + 1, value, value.Length, new IntPtr(-1));
                    }
                }
                int result;
                // Result 100 means another row is ready; the loop stops on any other code.
                while ((result = sqlite3_step(statement)) == 100)
                {
                    string[] row = new string[sqlite3_column_count(statement)];
                    for (int i = 0; i < row.Length; i++)
                    {
                        // A NULL column reports 0 bytes and a null text pointer, so the array
                        // stays empty and the cell becomes "".
                        byte[] value = new byte[sqlite3_column_bytes(statement, i)];
                        IntPtr data = sqlite3_column_text(statement, i);
                        if (data != IntPtr.Zero)
                        {
                            Marshal.Copy(data, value, 0, value.Length);
                        }
                        row[i] = Encoding.UTF8.GetString(value);
                    }
                    rows.Add(row);
                }
                // Only 101 means the statement ran to its end; any other code that stopped the
                // loop is an error.
                if (result != 101)
                {
                    throw new InvalidOperationException(Marshal.PtrToStringAnsi(sqlite3_errmsg(database)));
                }
            }
            finally
            {
                sqlite3_finalize(statement);
            }
            return rows;
        }

        /// <summary>
        /// The plant list: one button per plant, its Tag the plant id for btnImpianto_Click.
        /// </summary>
        private void PannelloListaImpianti()
        {
            PannelliOff();
            PannelliMenuOff();
            panel_MenuTopSelezionaImpianto.Visible = true;
            panel_ListaImpianti.Visible = true;
            tableLayoutPanelImpianti.Controls.Clear();
            foreach (string[] impianto in QuerySQL("SELECT ID, NOME FROM IMPIANTI ORDER BY NOME"))
            {
                // The Tag keeps the plant id as text, the first column of the query.
                Button button = new Button { Text = impianto[1], Tag = impianto[0], Size = new Size(200, 60), BackColor = Color.White };
                button.Click += btnImpianto_Click;
                tableLayoutPanelImpianti.Controls.Add(button);
            }
        }

        /// <summary>
        /// The chosen plant's data in panel_InfoImpianto, with the plant's own top menu.
        /// </summary>
        private void mostraDatiImpianti(int id)
        {
            // The plant must exist: an unknown id returns no rows and indexing row 0 throws.
            string[] impianto = QuerySQL("SELECT NOME, INDIRIZZO, CITTA, DATA_INSTALLAZIONE, NOTE FROM IMPIANTI WHERE ID = ?", id)[0];
            string testo = "";
            for (int i = 0; i < impianto.Length; i++)
            {
                // Language rows 20 to 24 caption the five selected columns in order, the same rows
                // that label the registry panel; for example INDIRIZZO at i = 1 takes row 21.
                testo += new string(Module1.LanguageStrings[20 + i]) + ": " + impianto[i] + Environment.NewLine;
            }
            PannelliOff();
            PannelliMenuOff();
            ClearMenuTopHover();
            label_InfoImpianto.Text = testo;
            panel_InfoImpianto.Visible = true;
            panel_MenuTopImpianto.Visible = true;
            UpdateMenuTop();
        }

        /// <summary>
        /// Fills the registry text boxes with the selected plant's data and shows that panel alone.
        /// </summary>
        private void VisualizzaPannello_AnagraficaImpianto()
        {
            string[] impianto = QuerySQL("SELECT NOME, INDIRIZZO, CITTA, DATA_INSTALLAZIONE, NOTE FROM IMPIANTI WHERE ID = ?", Module1.SelectedImpiantoId)[0];
            tbNomeImpianto.Text = impianto[0];
            tbIndirizzoImpianto.Text = impianto[1];
            tbCittaImpianto.Text = impianto[2];
            tbDataInstallazione.Text = impianto[3];
            tbNoteImpianto.Text = impianto[4];
            PannelliOff();
            panel_AnagraficaImpianto.Visible = true;
        }

        /// <summary>
        /// The readings desk: the plants for the plant filter (names, and their ids in the same
        /// order in the hidden combo), then the readings that pass the filters.
        /// </summary>
        private void PannelloListaLetture()
        {
            comboBox_LettureSelezioneImpianto.Items.Clear();
            comboBox_LettureSelezioneImpiantoId.Items.Clear();
            foreach (string[] impianto in QuerySQL("SELECT ID, NOME FROM IMPIANTI ORDER BY NOME"))
            {
                // Both combos get their entries in the same order, so a selected index in the
                // visible name list finds the plant id at the same index in the hidden one.
                comboBox_LettureSelezioneImpiantoId.Items.Add(impianto[0]);
                comboBox_LettureSelezioneImpianto.Items.Add(impianto[1]);
            }
            panel_DeskLetture.Visible = true;
            UpdateTableLayoutLetture();
        }

        /// <summary>
        /// One button per reading that passes the filters: the chosen plant, when filtering by
        /// plant; the whole days from dateTimePicker_LettureFrom to _To, when filtering by date.
        /// Dates are ISO text (yyyy-MM-dd), so they compare as text.
        /// </summary>
        private void UpdateTableLayoutLetture()
        {
            int indice = comboBox_LettureSelezioneImpianto.SelectedIndex;
            // The plant filter needs a selection: with no item chosen the index is -1 and the flag
            // stays 0.
            int perImpianto = radioButton_FiltraLetturePerImpianto.Checked && indice >= 0 ? 1 : 0;
            int perData = radioButton_FiltraLetturePerData.Checked ? 1 : 0;
            // Each filter is a flag bound next to its bounds: a flag of 0 makes "? = 0" true, so
            // that clause passes every reading whatever the other values are. BETWEEN includes
            // both ends, so readings dated on the From or the To day are both listed.
            List<string[]> letture = QuerySQL("SELECT L.ID, L.DATA, I.NOME FROM LETTURE L JOIN IMPIANTI I ON I.ID = L.ID_IMPIANTO"
                + " WHERE (? = 0 OR L.ID_IMPIANTO = ?) AND (? = 0 OR L.DATA BETWEEN ? AND ?) ORDER BY L.DATA, I.NOME",
                perImpianto, perImpianto == 1 ? Convert.ToInt32(comboBox_LettureSelezioneImpiantoId.Items[indice]) : 0,
                perData, dateTimePicker_LettureFrom.Value.ToString("yyyy-MM-dd"), dateTimePicker_LettureTo.Value.ToString("yyyy-MM-dd"));
            tableLayoutPanelLetture.Controls.Clear();
            foreach (string[] lettura in letture)
            {
                // The Tag keeps the reading id for the reading's click handler.
                Button button = new Button { Text = lettura[1] + "   " + lettura[2], Tag = lettura[0], Size = new Size(400, 40), BackColor = Color.White };
                button.Click += btnLettura_Click;
                tableLayoutPanelLetture.Controls.Add(button);
            }
        }

        /// <summary>
        /// A reading chosen: its meters in dataGridView_LetturaListaContatori, one row per
        /// ID_CONTATORE_LETTURA, which column 5 keeps for UpdateTableDatiLettura.
        /// </summary>
        private void btnLettura_Click(object sender, EventArgs e)
        {
            PannelliOff();
            dataGridView_LetturaListaContatori.Rows.Clear();
            dataGridView_LetturaListaContatori.Tag = "-1";
            dataGridView_LettureDatiContatore.Rows.Clear();
            dataGridView_LettureDatiContatore.Tag = "-1";
            // Grouping by ID_CONTATORE_LETTURA gives one row per meter of the reading, with
            // COUNT(*) as its number of records.
            foreach (string[] contatore in QuerySQL("SELECT MATRICOLA, COSTRUTTORE, MEDIUM, NOME_DISPOSITIVO, COUNT(*), ID_CONTATORE_LETTURA FROM LETTURE_CONTATORI"
                + " WHERE ID_LETTURA = ? GROUP BY ID_CONTATORE_LETTURA ORDER BY ID_CONTATORE_LETTURA", Convert.ToInt32(((Button)sender).Tag)))
            {
                // Manufacturer and medium codes are replaced in the row by their decoded text
                // before the row is added.
                contatore[1] = Contatore_ManufCodeDecode(contatore[1]);
                contatore[2] = Contatore_MediumDecode(contatore[2]);
                dataGridView_LetturaListaContatori.Rows.Add(contatore);
            }
            panel_Lettura.Visible = true;
        }

        /// <summary>
        /// The records of one meter of a reading from table (LETTURE_CONTATORI or
        /// LETTURE_CONTATORI_TEMP); log 1 keeps only those flagged for the log.
        /// </summary>
        private void UpdateTableDatiLettura(DataGridView grid, string key, string table, int log)
        {
            grid.Rows.Clear();
            // The table name is joined into the SQL text because SQLite parameters can stand only
            // for values; the meter key is bound as text, and log 1 adds the CHECK_LOG filter.
            foreach (string[] record in QuerySQL("SELECT DESCRIZIONE, VALORE, UNITA, CHECK_LOG FROM " + table
                + " WHERE ID_CONTATORE_LETTURA = ?" + (log == 1 ? " AND CHECK_LOG = 1" : ""), key))
            {
                grid.Rows.Add(record);
            }
        }
    }
}
