/*
 * Runs the main form against a simulated meter line whose meters are given as text rows, and
 * checks reading all meters, the selected meters and meters by primary address only. Each test
 * adds its rows, starts the job with a click and awaits the closing message before it asserts. It
 * then checks the Data and other cells of the list, the status text, the results table and the hex
 * log.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using Xunit;

namespace JALLETEC.Tests
{
    public class ReadTests
    {
        /// <summary>
        /// Two meters: primary 1 with serial 12345678 and three values, and primary 0 with serial
        /// 12345699; rows that ask for any other address get no answer.
        /// </summary>
        private const string Meters = "1 12345678 ABC 1 07 energy=52 volume=12345 flow=215\n0 12345699 XYZ 2 04 energy=9 volume=777\n";

        [Fact]
        public void ReadAllByPrimaryAndBySerialNumber()
        {
            using (MeterLine line = new MeterLine(Meters))
            {
                Ui.Run(1, async form =>
                {
                    DataRow primary = Ui.AddMeter(form, "1", "", line.Port);
                    DataRow secondary = Ui.AddMeter(form, "0", "12345699", line.Port);
                    // Address 9 is not on the line, so this row ends in a timeout after every try.
                    DataRow absent = Ui.AddMeter(form, "9", "", line.Port);
                    // With no port given, this row gets the no-port message instead of a timeout.
                    DataRow noPort = Ui.AddMeter(form, "2", "", "");
                    var summary = Ui.Answer(DialogResult.OK);
                    Ui.Click(form, "simpleButton3");
                    Assert.Equal("Result: Reading of all meters is complete.", await summary);

                    // Four rows are processed, and only the primary and secondary rows count as
                    // read.
                    Assert.Equal("Total 4 meters processed, 2 read successfully.", Ui.Status(form));
                    Assert.Equal("Error: no port, or neither a primary address nor a serial number.", noPort["Data"]);
                    Assert.Equal("4", primary["Data"]);
                    Assert.Equal("12345678", primary["Serial No"]);
                    Assert.Equal("ABC", primary["Manufacturer"]);
                    Assert.Equal("Water Meter", primary["Medium"]);
                    Assert.Equal("XYZ", secondary["Manufacturer"]);
                    Assert.Equal("0", secondary["Primary Addres"]);
                    Assert.Contains("Timeout", (string)absent["Data"]);
                    DataTable results = Ui.Results(form);
                    // energy=52 on the line is reported as 52000 with unit Wh; the unanswered row
                    // appears as Addr: 9 instead of a serial.
                    Assert.Contains(results.Rows.Cast<DataRow>(), r => (string)r["ID-no."] == "12345678" && (string)r["Value"] == "52000" && (string)r["Unit"] == "Wh");
                    Assert.Contains(results.Rows.Cast<DataRow>(), r => (string)r["ID-no."] == "Addr: 9");
                    string log = Ui.Get<RichTextBox>(form, "rchHexKod").Text;
                    // The first frame is the request to primary 1; the second selects serial
                    // 12345699, whose digits appear as 99 56 34 12, lowest pair first, followed by
                    // four FF bytes.
                    Assert.Contains("10 7B 01 7C 16", log);
                    Assert.Contains("68 0B 0B 68 73 FD 52 99 56 34 12 FF FF FF FF", log);
                    // Only the absent meter fails, and the log numbers its failed tries 1, 2, 3,
                    // which matches a try count of 3.
                    Assert.Equal(new[] { "1", "2", "3" }, Regex.Matches(log, @"Try Count (\d+) Error").Cast<Match>().Select(m => m.Groups[1].Value));
                });
            }
        }
    
        [Fact]
        public void ReadSelectedReadsOnlyTheSelectedMeters()
        {
            using (MeterLine line = new MeterLine(Meters))
            {
                Ui.Run(1, async form =>
                {
                    DataRow skipped = Ui.AddMeter(form, "9", "", line.Port);
                    Ui.AddMeter(form, "1", "", line.Port);
                    DataRow selected = Ui.AddMeter(form, "0", "12345699", line.Port);
                    // Rows 1 and 2 are selected, so row 0 at address 9 must be left untouched.
                    Ui.SelectRows(form, 1, 2);
                    GridControl grid = Ui.Get<GridControl>(form, "gridControl1");
                    // The right click lands 5 pixels inside cell (1, 1) of a selected row, and the
                    // context menu is closed again before the read starts.
                    Rectangle cell = grid.GetCellDisplayRectangle(1, 1, true);
                    ListTests.RightClick(grid, new Point(cell.X + 5, cell.Y + 5));
                    Ui.Get<ContextMenuStrip>(form, "contextMenuStrip1").Close();
                    Task<string> summary = Ui.Answer(DialogResult.OK);
                    Ui.Click(form, "readSlave");
                    // The UI thread is busy for a while, and the job must still reach every meter.
                    System.Threading.Thread.Sleep(300);
                    Assert.Equal("Result: Reading of the selected meters is complete.", await summary);
                    Assert.Equal("Selected 2 meters processed, 2 read successfully.", Ui.Status(form));
                    Assert.Equal("3", selected["Data"]);
                    Assert.Equal("XYZ", selected["Manufacturer"]);
                    // The unselected row was never read, so its Data cell is still empty.
                    Assert.Equal(DBNull.Value, skipped["Data"]);
                });
            }
        }

        [Fact]
        public void ReadByPrimaryAddressRefusesAddressesOutside1To250()
        {
            using (MeterLine line = new MeterLine(Meters))
            {
                Ui.Run(1, async form =>
                {
                    DataRow meter = Ui.AddMeter(form, "1", "", line.Port);
                    DataRow zero = Ui.AddMeter(form, "0", "12345699", line.Port);
                    // 0 and 251 fall outside 1 to 250, so these two rows must be refused.
                    DataRow high = Ui.AddMeter(form, "251", "", line.Port);
                    Ui.SelectRows(form, 0, 1, 2);
                    Task<string> summary = Ui.Answer(DialogResult.OK);
                    Ui.Click(form, "readPrimaryAddrToolStripMenuItem");
                    System.Threading.Thread.Sleep(300);
                    await summary;
                    Assert.Equal("Direct primary reading completed for 1 of 3 selected meters.", Ui.Status(form));
                    Assert.Equal("4", meter["Data"]);
                    Assert.Equal("Invalid P. Address!", zero["Data"]);
                    Assert.Equal("Invalid P. Address!", high["Data"]);
                    // No frame to address 0 was sent, so the refusal comes before any request.
                    Assert.DoesNotContain("10 7B 00", Ui.Get<RichTextBox>(form, "rchHexKod").Text);

                    // A list saved in Turkish and loaded in English is read under its own column names.
                    await Ui.Idle(form);
                    string path = System.IO.Path.GetTempFileName();
                    // The header uses the Turkish column names, and the single row asks for
                    // primary 1 on the test line with its other fields empty.
                    System.IO.File.WriteAllLines(path, new[] { "Abone;Primary Adres;Seri No;Baud Hızı;Data;Port", "Hall;1;;;;" + line.Port });
                    Task<string> dialog = Ui.AnswerFile(path);
                    Ui.Click(form, "simpleButton9");
                    await dialog;
                    Ui.SelectRows(form, 0);
                    summary = Ui.Answer(DialogResult.OK);
                    Ui.Click(form, "readPrimaryAddrToolStripMenuItem");
                    await summary;
                    // After loading, the list keeps the Turkish column name Seri No, and the read
                    // fills it with 12345678 from address 1.
                    Assert.Equal("12345678", Ui.List(form).Rows[0]["Seri No"]);
                });
            }
        }

        [Fact]
        public void CancelStopsTheRunningRead()
        {
            using (MeterLine line = new MeterLine(Meters))
            {
                Ui.Run(1, async form =>
                {
                    // Two rows at the absent address 9 keep the read busy with timeouts long
                    // enough for the cancel after 500 ms.
                    Ui.AddMeter(form, "9", "", line.Port);
                    Ui.AddMeter(form, "9", "", line.Port);
                    string before = Ui.Status(form);
                    Task<string> cancelled = Ui.Answer(DialogResult.OK);
                    Ui.Click(form, "simpleButton3");
                    await Task.Delay(500);
                    Ui.Click(form, "simpleButton8");
                    Assert.Equal("M-Bus Readout: The operation was cancelled by the user.", await cancelled);
                    // A cancelled read leaves the status text as it was and adds no results.
                    Assert.Equal(before, Ui.Status(form));
                    Assert.Equal(0, Ui.Results(form).Rows.Count);
                });
            }
        }
    }
}
