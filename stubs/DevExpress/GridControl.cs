// Stand-in for the DevExpress GridControl, which is not served here: a DataGridView that shows
// its DataSource through the GridView set as its MainView.
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    public class GridControl : DataGridView
    {
        private GridView mainView;

        public GridControl()
        {
            AllowUserToAddRows = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            MultiSelect = true;
        }

        public GridView MainView
        {
            get { return mainView; }
            set
            {
                mainView = value;
                if (value != null) value.Attach(this);
            }
        }

        /// <summary>
        /// A right click on a selected row keeps every selected row selected and starts no edit,
        /// as in the DevExpress grid; the view's menu still opens on the mouse-up.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            int row = HitTest(e.X, e.Y).RowIndex;
            if (e.Button == MouseButtons.Right && row >= 0 && Rows[row].Selected) return;
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Binds the data source again, so that rows and columns changed in it are shown.
        /// </summary>
        public void RefreshDataSource()
        {
            object source = DataSource;
            DataSource = null;
            DataSource = source;
        }
    }
}
