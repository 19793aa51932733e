using System;
using System.Collections.Generic;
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
        public static string DatabaseFile = Path.Combine("db", "impianti.db");
        private IntPtr database;

        private unsafe void OpenDatabase()
        {
            bool missing = !File.Exists(DatabaseFile);
            sbyte* name = StringForSQL(DatabaseFile);
            try
            {
                sqlite3_open(name, out database);
            }
            finally
            {
                Marshal.FreeHGlobal((IntPtr)name);
            }
            if (missing)
            {
                sbyte* schema = StringForSQL(File.ReadAllText(Path.Combine("db", "impianti.sql")));
                try
                {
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
                if (sqlite3_prepare_v2(database, text, -1, out statement, IntPtr.Zero) != 0)
                {
                    throw new InvalidOperationException(Marshal.PtrToStringAnsi(sqlite3_errmsg(database)));
                }
            }
            finally
            {
                Marshal.FreeHGlobal((IntPtr)text);
            }
            try
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] is int)
                    {
                        sqlite3_bind_int(statement, i + 1, (int)values[i]);
                    }
                    else
                    {
                        byte[] value = Encoding.UTF8.GetBytes(Convert.ToString(values[i]));
                        sqlite3_bind_text(statement, i + 1, value, value.Length, new IntPtr(-1));
                    }
                }
                int result;
                while ((result = sqlite3_step(statement)) == 100)
                {
                    string[] row = new string[sqlite3_column_count(statement)];
                    for (int i = 0; i < row.Length; i++)
                    {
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

        private void PannelloListaImpianti()
        {
            panel_ListaImpianti.Visible = true;
        }

        private void mostraDatiImpianti(int id)
        {
        }

        private void VisualizzaPannello_AnagraficaImpianto()
        {
            panel_AnagraficaImpianto.Visible = true;
        }

        private void PannelloListaLetture()
        {
            panel_DeskLetture.Visible = true;
        }

        private void UpdateTableLayoutLetture()
        {
        }

        private void UpdateTableDatiLettura(DataGridView grid, string key, string table, int log)
        {
        }
    }
}
