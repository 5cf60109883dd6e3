using System;
using System.Windows.Forms;

namespace JALLETEC
{
    /// <summary>
    /// The form Program.Main runs. It opens frmMain, stays hidden, and ends the program when
    /// frmMain closes.
    /// </summary>
    public class frmOpening : Form
    {
        public frmOpening()
        {
            ShowInTaskbar = false;
            Load += frmOpening_Load;
            Shown += (sender, e) => Hide();
        }

        private void frmOpening_Load(object sender, EventArgs e)
        {
            frmMain main = new frmMain();
            main.FormClosed += (s, args) => Close();
            main.Show();
        }
    }
}
