using System.Windows.Forms;

namespace HIDBootLoader
{
    public partial class Form1 : Form
    {
        private void VisualizzaPannello_CMBusSetupContatori()
        {
            panel_CMBusSetupContatori.Visible = true;
        }

        private void ViewSetupContatore(int id)
        {
        }

        private void ViewDataBlockDetails(int id, int row)
        {
        }

        private string Contatore_ManufCodeDecode(string code)
        {
            return "-";
        }

        private void UpdateTableLayoutScanDeviceFound(int reset)
        {
        }
    }
}
