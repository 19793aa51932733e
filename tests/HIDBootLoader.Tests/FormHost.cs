/*
 * Test helper that starts Form1 from the test output folder and reaches its private members by
 * reflection. StartWith points Form1 at a new database file, starts the form and runs each
 * statement through the form's QuerySQL. Get, Set and Call take either an instance or a Type, and
 * a Type makes them act on static members. Click and Raise run the message loop after the event,
 * so handler work queued on the UI thread is done before the caller asserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using HIDBootLoader;

namespace HIDBootLoader.Tests
{
    /// <summary>Starts the real Form1 from the test output folder, reaches its members and raises its controls' events.</summary>
    internal static class FormHost
    {
        /// <summary>
        /// Found by name in Form1's assembly. Passed to Get or Set, this Type reaches Module1's
        /// static fields.
        /// </summary>
        public static readonly Type Module1 = typeof(Form1).Assembly.GetType("HIDBootLoader.Module1");

        public static Form1 Start()
        {
            // Relative paths the form opens then resolve from the output folder, such as the
            // "fw/FWLC1_V1R3.hex" the HID tests load.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Form1 form = new Form1();
            // The form is shown before returning, and DoEvents lets its start-up message handling
            // run.
            form.Show();
            Application.DoEvents();
            return form;
        }

        // A form on a new database built from the schema, then the statements.
        public static Form1 StartWith(params string[] statements)
        {
            // DatabaseFile is static and must be set before Form1 is constructed. A new GUID name
            // gives each call its own file.
            Set(typeof(Form1), "DatabaseFile", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"));
            Form1 form = Start();
            foreach (string sql in statements)
            {
                Sql(form, sql);
            }
            return form;
        }

        // As StartWith, with plant 1 added and chosen from the Impianto menu, then the plant's top menu button.
        public static Form1 StartOnPlant(string menuButton, params string[] statements)
        {
            // The plant row is inserted ahead of the caller's statements. The first plant button
            // is then clicked before the plant's menu button.
            Form1 form = StartWith(new[] { "INSERT INTO IMPIANTI (ID) VALUES (1)" }.Concat(statements).ToArray());
            Click(form, "button_MenuPrincipaleLeftImpianto");
            ((Button)Get<TableLayoutPanel>(form, "tableLayoutPanelImpianti").Controls[0]).PerformClick();
            Click(form, menuButton);
            return form;
        }

        public static List<string[]> Sql(Form1 form, string sql, params object[] values)
        {
            // Rows come back as string arrays, one per result row.
            return (List<string[]>)Call(form, "QuerySQL", sql, values);
        }

        public static string Row(int row)
        {
            // LanguageStrings is a jagged char array. Each entry is copied into a new string.
            return new string(Get<char[][]>(Module1, "LanguageStrings")[row]);
        }

        public static string Stub(string file)
        {
            DirectoryInfo folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up parent folders until one holds stubs/file. If no folder matches, Parent
            // becomes null at the root and the loop throws.
            while (!File.Exists(Path.Combine(folder.FullName, "stubs", file)))
            {
                folder = folder.Parent;
            }
            return Path.Combine(folder.FullName, "stubs", file);
        }

        public static string[] Texts(Control table)
        {
            // Texts come in child control order, which follows the order the form added them.
            return table.Controls.Cast<Control>().Select(c => c.Text).ToArray();
        }

        public static object[] Column(DataGridView grid, int column)
        {
            return grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[column].Value).ToArray();
        }

        public static T Get<T>(object target, string name)
        {
            Type type = target as Type ?? target.GetType();
            // Private and public, instance and static fields are all searched. An unknown name
            // leaves field null, and the next line throws.
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            return (T)field.GetValue(target is Type ? null : target);
        }

        public static void Set(object target, string name, object value)
        {
            Type type = target as Type ?? target.GetType();
            type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target is Type ? null : target, value);
        }

        public static object Call(object target, string name, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            return type.GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target is Type ? null : target, args);
        }

        public static void Click(Form1 form, string button)
        {
            Get<Button>(form, button).PerformClick();
            Application.DoEvents();
        }

        // Raises a control's event through its protected On... method, so the handlers wired to it run.
        public static void Raise(Control control, string onEvent, EventArgs args)
        {
            // The method is matched on the exact argument type. MouseDown's
            // DataGridViewCellMouseEventArgs selects OnCellMouseDown.
            control.GetType().GetMethod(onEvent, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { args.GetType() }, null).Invoke(control, new object[] { args });
            Application.DoEvents();
        }

        public static void MouseDown(Form1 form, string grid, int row)
        {
            // Column 0 of the given row, with a single left click at local point 1,1.
            Raise(Get<DataGridView>(form, grid), "OnCellMouseDown", new DataGridViewCellMouseEventArgs(0, row, 1, 1, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0)));
        }

        public static void CellClick(Form1 form, string grid, int column, int row)
        {
            // Unlike MouseDown, the caller picks the column as well as the row.
            Raise(Get<DataGridView>(form, grid), "OnCellClick", new DataGridViewCellEventArgs(column, row));
        }
    }
}
