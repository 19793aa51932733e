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
                Assert.Equal("Impianto", FormHost.Get<Button>(form, "button_MenuPrincipaleLeftImpianto").Text);
                Assert.Equal("Level converter non connesso", FormHost.Get<Label>(form, "label_StatusLCConnect").Text);

                FormHost.Click(form, "button_MenuPrincipaleLeftImpostazioni");
                Assert.True(FormHost.Get<Panel>(form, "panel_ImpostazioniLC").Visible);
                Assert.True(FormHost.Get<Panel>(form, "panel_MenuTopImpostazioni").Visible);

                FormHost.Click(form, "button_MenuTopImpostazioniSW");
                Assert.False(FormHost.Get<Panel>(form, "panel_ImpostazioniLC").Visible);
                Assert.True(FormHost.Get<Panel>(form, "panel_ImpostazioniSW").Visible);

                FormHost.Click(form, "button_MenuPrincipaleLeftImpianto");
                Assert.True(FormHost.Get<Panel>(form, "panel_ListaImpianti").Visible);
                Assert.True(FormHost.Get<Panel>(form, "panel_MenuTopSelezionaImpianto").Visible);
                Assert.False(FormHost.Get<Panel>(form, "panel_ImpostazioniSW").Visible);

                FormHost.Click(form, "button_MenuPrincipaleLeftEsci");
                Assert.True(form.IsDisposed);
                FormHost.Set(typeof(Form1).Assembly.GetType("HIDBootLoader.Module1"), "ExitRequested", 0);
            }
        }

        [Fact]
        public void DateFieldsTakeTheDayChosenInTheirCalendar()
        {
            using (Form1 form = FormHost.Start())
            {
                DateTime day = new DateTime(2024, 3, 15);
                MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);
                string[][] fields = {
                    new[] { "tbDataInstallazione", "monthCalendarInstallazione", "tbDataInstallazione_Click", "monthCalendarInstallazione_DateSelected_1" },
                    new[] { "textBox_SetupContatoriDataInstallazione", "monthCalendar_SetupContatori", "textBox_SetupContatoriDataInstallazione_MouseClick", "monthCalendar_SetupContatori_DateSelected" },
                    new[] { "textBox_WMBusSetupRepeaterDataInstallazioneDB", "monthCalendar_WMBusSetupRepeater", "textBox_WMBusSetupRepeaterDataInstallazioneDB_MouseClick", "monthCalendar_WMBusSetupRepeater_DateSelected" },
                    new[] { "textBox_WMBusSetupContatoriDataInstallazione", "monthCalendar_WMBusSetupContatori", "textBox_WMBusSetupContatoriDataInstallazione_MouseClick", "monthCalendar_WMBusSetupContatori_DateChanged" } };
                foreach (string[] field in fields)
                {
                    TextBox box = FormHost.Get<TextBox>(form, field[0]);
                    MonthCalendar calendar = FormHost.Get<MonthCalendar>(form, field[1]);
                    FormHost.Call(form, field[2], box, field[2].EndsWith("_Click") ? EventArgs.Empty : click);
                    Assert.False(box.Enabled && !box.ReadOnly);
                    calendar.SetDate(day);
                    FormHost.Call(form, field[3], calendar, new DateRangeEventArgs(day, day));
                    Assert.Equal(day.ToShortDateString(), box.Text);
                    Assert.True(box.Enabled && !box.ReadOnly);
                }
            }
        }
    }
}
