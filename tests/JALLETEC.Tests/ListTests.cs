/*
 * Exercises the meter list grid of the main form: the context menu, inserting, appending, deleting
 * and clearing meters, CSV save and load, duplicate removal, and row colours taken from the Data
 * cell. Each test builds rows, acts through a menu item or button, then checks the list table, the
 * status line and the lblSayacSayisi count, which follows the row total after every change.
 * Prompts are answered by tasks taken before the click and awaited after it, and their titles or
 * texts are asserted.
 */
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using Xunit;

namespace JALLETEC.Tests
{
    public class ListTests
    {
        /// <summary>
        /// Raises a right click without a real mouse by calling the grid's non-public OnMouseDown
        /// and then OnMouseUp through reflection, both with the same right-button arguments. Down
        /// comes before up, as in a real click.
        /// </summary>
        internal static void RightClick(GridControl grid, Point point)
        {
            foreach (string handler in new[] { "OnMouseDown", "OnMouseUp" })
            {
                grid.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Right, 1, point.X, point.Y, 0) });
            }
        }

        [Fact]
        public void RightClickOnARowCellOpensTheContextMenu()
        {
            Ui.Run(1, form =>
            {
                Ui.AddMeter(form, "1", "12345678", "");
                Ui.AddMeter(form, "2", "87654321", "");
                GridControl grid = Ui.Get<GridControl>(form, "gridControl1");
                ContextMenuStrip menu = Ui.Get<ContextMenuStrip>(form, "contextMenuStrip1");
                // The bottom right corner lies below the two rows, so a click there hits no cell
                // and the menu stays hidden.
                RightClick(grid, new Point(grid.Width - 5, grid.Height - 5));
                Assert.False(menu.Visible);
                // A right click on the focused cell of a selection keeps the selection and starts no edit.
                Ui.SelectRows(form, 0, 1);
                // The rectangle comes from the current cell after the selection, so the click
                // lands inside a selected row.
                Rectangle cell = grid.GetCellDisplayRectangle(grid.CurrentCell.ColumnIndex, grid.CurrentCell.RowIndex, true);
                RightClick(grid, new Point(cell.X + 5, cell.Y + 5));
                Assert.True(menu.Visible);
                Assert.Equal(2, grid.SelectedRows.Count);
                Assert.False(grid.IsCurrentCellInEditMode);
                menu.Close();
                return Task.CompletedTask;
            });
        }

        [Fact]
        public void InsertPutsANewMeterAboveTheFocusedRow()
        {
            Ui.Run(1, form =>
            {
                Ui.AddMeter(form, "1", "A", "");
                Ui.AddMeter(form, "2", "B", "");
                // Focus is on the second row, so the new meter is expected at index 1, between A
                // and B.
                Ui.Get<GridControl>(form, "gridControl1").MainView.FocusedRowHandle = 1;
                Ui.Click(form, "ekleToolStripMenuItem");

                DataTable list = Ui.List(form);
                // The inserted row holds serial 00000000, address 0, baud 2400 and the port shown
                // in cmbComPort.
                Assert.Equal(new[] { "A", "00000000", "B" }, list.Rows.Cast<DataRow>().Select(r => (string)r["Serial No"]));
                Assert.Equal("0", list.Rows[1]["Primary Addres"]);
                Assert.Equal("2400", list.Rows[1]["Baud Rate"]);
                Assert.Equal(Ui.Get<ComboBox>(form, "cmbComPort").Text, list.Rows[1]["Port"]);
                Assert.Equal("A meter was added to the list.", Ui.Status(form));
                Assert.Equal("3", Ui.Get<Label>(form, "lblSayacSayisi").Text);
                return Task.CompletedTask;
            });
        }

        [Fact]
        public void AddPutsANewMeterAtTheEndAndFocusesIt()
        {
            Ui.Run(1, form =>
            {
                // Two appends on an empty list: the second goes to index 1 and takes the focus, so
                // focus follows the newest row.
                Ui.Click(form, "sonaEkleToolStripMenuItem");
                Ui.Click(form, "sonaEkleToolStripMenuItem");

                Assert.Equal(2, Ui.List(form).Rows.Count);
                Assert.Equal("00000000", Ui.List(form).Rows[1]["Serial No"]);
                Assert.Equal(1, Ui.Get<GridControl>(form, "gridControl1").MainView.FocusedRowHandle);
                Assert.Equal("2", Ui.Get<Label>(form, "lblSayacSayisi").Text);
                return Task.CompletedTask;
            });
        }

        [Fact]
        public void DeleteRemovesTheSelectedMetersAfterConfirmation()
        {
            Ui.Run(1, async form =>
            {
                Ui.AddMeter(form, "1", "A", "");
                Ui.AddMeter(form, "2", "B", "");
                Ui.AddMeter(form, "3", "C", "");
                // Rows 0 and 2 are selected, so after Yes only B is left.
                Ui.SelectRows(form, 0, 2);
                Task<string> confirm = Ui.Answer(DialogResult.Yes);
                Ui.Click(form, "deleteSlaveToolStripMenuItem");
                Assert.Equal("Delete Meters: Do you want to delete the selected meters?", await confirm);
                Assert.Equal(new[] { "B" }, Ui.List(form).Rows.Cast<DataRow>().Select(r => (string)r["Serial No"]));
                Assert.Equal("The selected meters were deleted.", Ui.Status(form));

                // With nothing selected, the same item shows an information message instead of a
                // confirmation, and the row count stays 1.
                Ui.SelectRows(form);
                Task<string> none = Ui.Answer(DialogResult.OK);
                Ui.Click(form, "deleteSlaveToolStripMenuItem");
                Assert.Equal("Information: No meter is selected.", await none);
                Assert.Equal(1, Ui.List(form).Rows.Count);
            });
        }

        [Fact]
        public void ClearEmptiesTheListOnlyOnYes()
        {
            Ui.Run(1, async form =>
            {
                Ui.AddMeter(form, "1", "A", "");
                // Answering No leaves the list as it was; only Yes empties it.
                Task<string> no = Ui.Answer(DialogResult.No);
                Ui.Click(form, "clearSlavesToolStripMenuItem");
                Assert.Equal("Clear List: Do you want to clear the whole meter list?", await no);
                Assert.Equal(1, Ui.List(form).Rows.Count);

                Task<string> yes = Ui.Answer(DialogResult.Yes);
                Ui.Click(form, "clearSlavesToolStripMenuItem");
                await yes;
                Assert.Equal(0, Ui.List(form).Rows.Count);
                Assert.Equal("The meter list was cleared.", Ui.Status(form));
                Assert.Equal("0", Ui.Get<Label>(form, "lblSayacSayisi").Text);
            });
        }

        [Fact]
        public void SaveListWritesCsvWithTheChosenSeparator()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".csv");
            Ui.Run(1, async form =>
            {
                Ui.AddMeter(form, "1", "12345678", "/dev/ttyUSB90");
                // The separator comes from txtCsvAyraci. Every column is written in table order
                // and empty cells give empty fields, which is why the data line starts with a
                // comma.
                Ui.Get<TextBox>(form, "txtCsvAyraci").Text = ",";
                Task<string> dialog = Ui.AnswerFile(path);
                Ui.Click(form, "simpleButton10");
                Assert.Equal("Save as CSV", await dialog);
                Assert.Equal("The file was saved.", Ui.Status(form));
            });
            // Checked after Run returns, against the file on disk: the header plus one data line.
            Assert.Equal(new[] { "Location,Primary Addres,Serial No,Baud Rate,Manufacturer,Version,Medium,Data,Port", ",1,12345678,2400,,,,,/dev/ttyUSB90" },
                File.ReadAllLines(path));
        }

        [Fact]
        public void LoadListReadsCsvAndRefusesAnEmptyFile()
        {
            string path = Path.GetTempFileName();
            // The quoted header name comes back unquoted. The empty line and the two-field
            // bad;line row are dropped, leaving one row under the three header columns.
            File.WriteAllLines(path, new[] { "\"Location\";Primary Addres;Serial No", "Hall;1;12345678", "", "bad;line" });
            Ui.Run(1, async form =>
            {
                Task<string> dialog = Ui.AnswerFile(path);
                Ui.Click(form, "simpleButton9");
                Assert.Equal("Open CSV File", await dialog);
                DataTable list = Ui.List(form);
                Assert.Equal(new[] { "Location", "Primary Addres", "Serial No" }, list.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(new object[] { "Hall", "1", "12345678" }, list.Rows.Cast<DataRow>().Single().ItemArray);
                Assert.Equal("The list was loaded.", Ui.Status(form));
                Assert.Equal("1", Ui.Get<Label>(form, "lblSayacSayisi").Text);

                // An empty file gets a warning and leaves the loaded list at one row. Both tasks
                // are taken before the click: the file choice first, then the warning.
                File.WriteAllText(path, "");
                Task<string> file = Ui.AnswerFile(path);
                Task<string> empty = Ui.Answer(DialogResult.OK);
                Ui.Click(form, "simpleButton9");
                await file;
                Assert.Equal("Warning: The file is empty.", await empty);
                Assert.Equal(1, Ui.List(form).Rows.Count);
            });
        }

        [Fact]
        public void RemoveDuplicatesKeepsTheFirstRowOfEachSerialAndAddressPair()
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, new[] { "A;B", "1;2" });
            Ui.Run(1, async form =>
            {
                // The first two rows share serial and address, so the second is dropped; the third
                // differs in address and stays. Port only marks which rows survive.
                Ui.AddMeter(form, "1", "12345678", "first");
                Ui.AddMeter(form, "1", "12345678", "second");
                Ui.AddMeter(form, "2", "12345678", "third");
                Ui.Click(form, "simpleButton11");
                Assert.Equal(new[] { "first", "third" }, Ui.List(form).Rows.Cast<DataRow>().Select(r => (string)r["Port"]));
                Assert.Equal("Duplicate rows were removed.", Ui.Status(form));
                Assert.Equal("2", Ui.Get<Label>(form, "lblSayacSayisi").Text);

                // Loading a file with columns A and B replaces the list, so the next removal finds
                // neither key column and reports an error.
                Task<string> dialog = Ui.AnswerFile(path);
                Ui.Click(form, "simpleButton9");
                await dialog;
                Task<string> missing = Ui.Answer(DialogResult.OK);
                Ui.Click(form, "simpleButton11");
                Assert.StartsWith("Error: The list has no Serial No and Primary Addres columns", await missing);
            });
        }

        [Fact]
        public void RowsAreColouredByTheirDataCell()
        {
            Ui.Run(1, form =>
            {
                // Six Data values, one per row, each compared below with the colour painted for
                // it; the empty cell keeps the grid's default back colour.
                string[] data = { "Reading...", "Hata: port", "4", "abc", "", "SUCCESSFUL" };
                foreach (string text in data) Ui.AddMeter(form, "1", "", "")["Data"] = text;
                GridControl grid = Ui.Get<GridControl>(form, "gridControl1");
                // Nothing is selected before drawing, so the sampled pixels show the row colours
                // and not a selection highlight.
                Ui.SelectRows(form);
                using (Bitmap picture = new Bitmap(grid.Width, grid.Height))
                {
                    grid.DrawToBitmap(picture, new Rectangle(0, 0, grid.Width, grid.Height));
                    Color[] colours = Enumerable.Range(0, data.Length).Select(i =>
                    {
                        Rectangle cell = grid.GetCellDisplayRectangle(0, i, true);
                        // One pixel 3 points inside the top left of each row's first cell stands
                        // for that row's colour.
                        return picture.GetPixel(cell.X + 3, cell.Y + 3);
                    }).ToArray();
                    Assert.Equal(Color.SteelBlue.ToArgb(), colours[0].ToArgb());
                    Assert.Equal(Color.Firebrick.ToArgb(), colours[1].ToArgb());
                    Assert.Equal(Color.ForestGreen.ToArgb(), colours[2].ToArgb());
                    Assert.Equal(Color.Firebrick.ToArgb(), colours[3].ToArgb());
                    Assert.Equal(grid.DefaultCellStyle.BackColor.ToArgb(), colours[4].ToArgb());
                    Assert.Equal(Color.ForestGreen.ToArgb(), colours[5].ToArgb());
                }
                return Task.CompletedTask;
            });
        }
    }
}
