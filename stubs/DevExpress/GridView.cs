// Stand-in for the DevExpress GridView, which is not served here: the row, selection, export and
// painting calls of the program, done on the DataGridView of the GridControl it is the MainView of.
// Row handles are the grid's row indexes.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraPrinting;

namespace DevExpress.XtraGrid.Views.Grid
{
    public class RowStyleEventArgs : EventArgs
    {
        public RowStyleEventArgs(int rowHandle)
        {
            RowHandle = rowHandle;
            Appearance = new AppearanceObject();
        }

        public int RowHandle { get; private set; }
        public AppearanceObject Appearance { get; private set; }
        public bool HighPriority { get; set; }
    }

    public class PopupMenuShowingEventArgs : EventArgs
    {
        public PopupMenuShowingEventArgs(GridHitInfo hitInfo)
        {
            HitInfo = hitInfo;
        }

        public GridHitInfo HitInfo { get; private set; }
    }

    public class GridOptionsBehavior
    {
        private readonly GridView view;
        private bool editable = true;
        private bool readOnly;

        internal GridOptionsBehavior(GridView view)
        {
            this.view = view;
        }

        public bool Editable
        {
            get { return editable; }
            set { editable = value; view.ApplyReadOnly(); }
        }

        public bool ReadOnly
        {
            get { return readOnly; }
            set { readOnly = value; view.ApplyReadOnly(); }
        }
    }

    public class GridOptionsView
    {
        public bool AllowHtmlDrawGroups { get; set; }
    }

    public class GridView
    {
        private DataGridView grid;

        public GridView()
        {
            OptionsBehavior = new GridOptionsBehavior(this);
            OptionsView = new GridOptionsView();
        }

        public event EventHandler<RowStyleEventArgs> RowStyle;
        public event EventHandler<PopupMenuShowingEventArgs> PopupMenuShowing;

        public GridOptionsBehavior OptionsBehavior { get; private set; }
        public GridOptionsView OptionsView { get; private set; }

        internal void Attach(DataGridView control)
        {
            grid = control;
            grid.CellFormatting += Grid_CellFormatting;
            grid.MouseUp += Grid_MouseUp;
            ApplyReadOnly();
        }

        internal void ApplyReadOnly()
        {
            if (grid != null) grid.ReadOnly = !OptionsBehavior.Editable || OptionsBehavior.ReadOnly;
        }

        public int RowCount
        {
            get { return grid.Rows.Count; }
        }

        public int FocusedRowHandle
        {
            get { return grid.CurrentCell != null ? grid.CurrentCell.RowIndex : -1; }
            set
            {
                DataGridViewColumn first = VisibleColumns().FirstOrDefault();
                if (!IsDataRow(value) || first == null) return;
                grid.CurrentCell = grid.Rows[value].Cells[first.Index];
                grid.ClearSelection();
                grid.Rows[value].Selected = true;
            }
        }

        public int SelectedRowsCount
        {
            get { return grid.SelectedRows.Count; }
        }

        public int[] GetSelectedRows()
        {
            return grid.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).OrderBy(i => i).ToArray();
        }

        public DataRow GetDataRow(int rowHandle)
        {
            if (!IsDataRow(rowHandle)) return null;
            DataRowView view = grid.Rows[rowHandle].DataBoundItem as DataRowView;
            return view != null ? view.Row : null;
        }

        /// <summary>
        /// The grid row that shows the given row of the bound table, or -1.
        /// </summary>
        public int GetRowHandle(int dataSourceIndex)
        {
            // A row that is not found gives -1 in this stub, unlike DevExpress, which gives
            // GridControl.InvalidRowHandle.
            DataTable table = grid.DataSource as DataTable;
            if (table == null || dataSourceIndex < 0 || dataSourceIndex >= table.Rows.Count) return -1;
            DataRow target = table.Rows[dataSourceIndex];
            for (int i = 0; i < grid.Rows.Count; i++)
            {
                if (GetDataRow(i) == target) return i;
            }
            return -1;
        }

        public object GetRowCellValue(int rowHandle, string fieldName)
        {
            DataRow row = GetDataRow(rowHandle);
            if (row == null || fieldName == null || !row.Table.Columns.Contains(fieldName)) return null;
            return row[fieldName];
        }

        public object GetRowCellValue(int rowHandle, GridColumn column)
        {
            return column != null ? GetRowCellValue(rowHandle, column.FieldName) : null;
        }

        public GridColumn GetVisibleColumn(int visibleIndex)
        {
            // Each call gives a new GridColumn with only FieldName set, unlike DevExpress, which
            // returns the view's own column object with its caption and other settings.
            DataGridViewColumn column = VisibleColumns().ElementAtOrDefault(visibleIndex);
            return column != null ? new GridColumn { FieldName = column.DataPropertyName } : null;
        }

        public void RefreshRow(int rowHandle)
        {
            if (IsDataRow(rowHandle)) grid.InvalidateRow(rowHandle);
        }

        public void LayoutChanged()
        {
            grid.Invalidate();
        }

        public void BestFitColumns()
        {
            grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
        }

        public void ExpandAllGroups()
        {
            // The grid does not group rows, so every row is already shown.
        }

        /// <summary>
        /// Removes the selected rows from the bound table.
        /// </summary>
        public void DeleteSelectedRows()
        {
            List<DataRow> rows = GetSelectedRows().Select(GetDataRow).Where(r => r != null).ToList();
            foreach (DataRow row in rows) row.Table.Rows.Remove(row);
        }

        /// <summary>
        /// Writes a header line of the visible columns' field names, then one line a row, the
        /// values joined by the options' separator, in the options' encoding.
        /// </summary>
        public void ExportToCsv(string filePath, CsvExportOptions options)
        {
            List<DataGridViewColumn> columns = VisibleColumns().ToList();
            List<string> lines = new List<string>();
            // The header line holds the columns' field names in this stub, unlike DevExpress,
            // which writes the column captions.
            lines.Add(string.Join(options.Separator, columns.Select(c => c.DataPropertyName)));
            for (int i = 0; i < grid.Rows.Count; i++)
            {
                int rowHandle = i;
                lines.Add(string.Join(options.Separator, columns.Select(c => Convert.ToString(GetRowCellValue(rowHandle, c.DataPropertyName)))));
            }
            File.WriteAllLines(filePath, lines, options.Encoding);
        }

        private IEnumerable<DataGridViewColumn> VisibleColumns()
        {
            return grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex);
        }

        private bool IsDataRow(int rowHandle)
        {
            return grid != null && rowHandle >= 0 && rowHandle < grid.Rows.Count;
        }

        private void Grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (RowStyle == null || e.RowIndex < 0) return;
            // RowStyle is raised here once for every formatted cell, so several times for each row
            // on each repaint, unlike DevExpress, which raises it once for each row it paints.
            RowStyleEventArgs args = new RowStyleEventArgs(e.RowIndex);
            RowStyle(this, args);
            if (!args.Appearance.BackColor.IsEmpty) e.CellStyle.BackColor = args.Appearance.BackColor;
            if (!args.Appearance.ForeColor.IsEmpty) e.CellStyle.ForeColor = args.Appearance.ForeColor;
            if (args.HighPriority)
            {
                e.CellStyle.SelectionBackColor = e.CellStyle.BackColor;
                e.CellStyle.SelectionForeColor = e.CellStyle.ForeColor;
            }
        }

        private void Grid_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right || PopupMenuShowing == null) return;
            DataGridView.HitTestInfo hit = grid.HitTest(e.X, e.Y);
            GridHitInfo hitInfo = new GridHitInfo { InRowCell = hit.Type == DataGridViewHitTestType.Cell && hit.RowIndex >= 0 };
            PopupMenuShowing(this, new PopupMenuShowingEventArgs(hitInfo));
        }
    }
}
