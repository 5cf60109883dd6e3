// Stand-in for the DevExpress SimpleButton control, which is not served here: a plain button.
namespace DevExpress.XtraEditors
{
    public class SimpleButton : System.Windows.Forms.Button
    {
    }
}
