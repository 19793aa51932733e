/*
 * Checks the translated texts at start and the panel swaps of the left and top menus. It also
 * checks that each date box is locked while its calendar is open and then takes the chosen day.
 * Events are raised on the real controls through FormHost.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace HIDBootLoader.Tests
{
    public class MenuTests
    {
        [Fact]
        public void StartTranslatesTextsAndLeftMenuShowsPanels()
        {
            using (Form1 form = FormHost.Start())
            {
                // Both texts come from the language strings the form loads at start.
                Assert.Equal("Impianto", FormHost.Get<Button>(form, "button_MenuPrincipaleLeftImpianto").Text);
                Assert.Equal("Level converter non connesso", FormHost.Get<Label>(form, "label_StatusLCConnect").Text);

                FormHost.Click(form, "button_MenuPrincipaleLeftImpostazioni");
                Assert.True(FormHost.Get<Panel>(form, "panel_ImpostazioniLC").Visible);
                Assert.True(FormHost.Get<Panel>(form, "panel_MenuTopImpostazioni").Visible);

                FormHost.Click(form, "button_MenuTopImpostazioniSW");
                Assert.False(FormHost.Get<Panel>(form, "panel_ImpostazioniLC").Visible);
                Assert.True(FormHost.Get<Panel>(form, "panel_ImpostazioniSW").Visible);

                // Choosing the plant menu hides the software settings panel and shows the plant
                // list with its own top menu.
                FormHost.Click(form, "button_MenuPrincipaleLeftImpianto");
                Assert.True(FormHost.Get<Panel>(form, "panel_ListaImpianti").Visible);
                Assert.True(FormHost.Get<Panel>(form, "panel_MenuTopSelezionaImpianto").Visible);
                Assert.False(FormHost.Get<Panel>(form, "panel_ImpostazioniSW").Visible);

                // Exit disposes the form. ExitRequested is a static on Module1, reset so its value
                // does not carry into later tests.
                FormHost.Click(form, "button_MenuPrincipaleLeftEsci");
                Assert.True(form.IsDisposed);
                FormHost.Set(FormHost.Module1, "ExitRequested", 0);
            }
        }

        [Fact]
        public void DateFieldsTakeTheDayChosenInTheirCalendar()
        {
            using (Form1 form = FormHost.Start())
            {
                DateTime day = new DateTime(2024, 3, 15);
                // Each row lists the box, its calendar, the event that opens the calendar, and the
                // calendar event that fills the box. The last row's calendar reacts to
                // DateChanged.
                string[][] fields = {
                    new[] { "tbDataInstallazione", "monthCalendarInstallazione", "OnClick", "OnDateSelected" },
                    new[] { "textBox_SetupContatoriDataInstallazione", "monthCalendar_SetupContatori", "OnMouseClick", "OnDateSelected" },
                    new[] { "textBox_WMBusSetupRepeaterDataInstallazioneDB", "monthCalendar_WMBusSetupRepeater", "OnMouseClick", "OnDateSelected" },
                    new[] { "textBox_WMBusSetupContatoriDataInstallazione", "monthCalendar_WMBusSetupContatori", "OnMouseClick", "OnDateChanged" } };
                foreach (string[] field in fields)
                {
                    TextBox box = FormHost.Get<TextBox>(form, field[0]);
                    MonthCalendar calendar = FormHost.Get<MonthCalendar>(form, field[1]);
                    // OnClick takes EventArgs and the others MouseEventArgs, matching Raise's
                    // lookup by argument type.
                    FormHost.Raise(box, field[2], field[2] == "OnClick" ? EventArgs.Empty : new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                    // While the calendar is open the box takes no typing, because it is disabled
                    // or read-only.
                    Assert.False(box.Enabled && !box.ReadOnly);
                    calendar.SetDate(day);
                    FormHost.Raise(calendar, field[3], new DateRangeEventArgs(day, day));
                    // The day arrives in the current culture's short date format, and the box is
                    // editable again.
                    Assert.Equal(day.ToShortDateString(), box.Text);
                    Assert.True(box.Enabled && !box.ReadOnly);
                }
            }
        }
    }
}
