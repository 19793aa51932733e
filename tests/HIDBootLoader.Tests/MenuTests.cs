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
            }
        }
    }
}
