using System.Windows.Forms;

namespace HIDBootLoader
{
    public partial class Form1 : Form
    {
        private void VisualizzaPannello_WMBusSetupRepeater()
        {
            panel_WMBusSetupRepeater.Visible = true;
        }

        private void WMBusSetupRepeater_DataFill(string matricola)
        {
        }

        private void VisualizzaPannello_WMBusSetupContatori()
        {
            panel_WMBusSetupContatori.Visible = true;
        }

        private void WMBusSetupContatori_DetailFill(int id)
        {
        }

        private void WMBusSetupContatore_DataBlockFill(int id, int row)
        {
        }

        private void VisualizzaPannello_WMBusRicercaContatori()
        {
            panel_WMBusRicercaContatori.Visible = true;
        }

        private int GetWMBusMeterFromDB(TWirelessDevice device) { return 0; }
        private void InsertWMBusMeter(TWirelessDevice device) { }
        private void UpdateWMBusMeterS(TWirelessDevice device) { }
        private void UpdateWMBusMeterN(TWirelessDevice device) { }
        private void UpdateWMBusMeterD(TWirelessDevice device) { }
        private void DeleteWMBusMeter(TWirelessDevice device) { }
        private void SaveWMBusMeters() { }
        private void LoadWMBusListaRepeater() { }
    }
}
