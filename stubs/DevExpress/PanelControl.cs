// Stand-in for the DevExpress PanelControl control, which is not served here: a plain panel.
namespace DevExpress.XtraEditors
{
    public class PanelControl : System.Windows.Forms.Panel
    {
    }
}
