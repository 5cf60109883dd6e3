/*
 * Checks the two log areas of the main form. The rchHexKod hex log is copied to the clipboard and
 * cleared, and a serial-number CSV is loaded into the result table, saved back and cleared. The
 * last test runs with language 0 and expects the Turkish dialog title and status, where the others
 * expect English.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace JALLETEC.Tests
{
    public class LogTests
    {
        [Fact]
        public void HexLogIsCopiedToTheClipboardAndCleared()
        {
            Ui.Run(1, form =>
            {
                RichTextBox log = Ui.Get<RichTextBox>(form, "rchHexKod");
                log.Text = "10 7B 01 7C 16";
                Ui.Click(form, "simpleButton16");
                Assert.Equal("The HEX log was copied to the clipboard.", Ui.Status(form));
                // The clipboard must hold exactly the log text, with nothing added.
                Assert.Equal("10 7B 01 7C 16", Clipboard.GetText());
                Ui.Click(form, "simpleButton15");
                Assert.Equal("", log.Text);
                return Task.CompletedTask;
            });
        }

        [Fact]
        public void ResultTableIsSavedAsCsvAndCleared()
        {
            string serials = Path.GetTempFileName();
            File.WriteAllLines(serials, new[] { "ID-no.;Location", "12345678;Hall" });
            string saved = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".csv");
            Ui.Run(1, async form =>
            {
                Task<string> open = Ui.AnswerFile(serials);
                Ui.Click(form, "simpleButton12");
                await open;
                Task<string> save = Ui.AnswerFile(saved);
                Ui.Click(form, "simpleButton13");
                Assert.Equal("Save as CSV", await save);
                Assert.Equal("The file was saved.", Ui.Status(form));
                // The saved file equals the loaded one line for line, so the header, the values
                // and the separator survive the round trip.
                Assert.Equal(File.ReadAllLines(serials), File.ReadAllLines(saved));

                // Clearing leaves the result table with zero rows and says so in the status.
                Ui.Click(form, "simpleButton14");
                Assert.Equal(0, Ui.Results(form).Rows.Count);
                Assert.Equal("The result table was cleared.", Ui.Status(form));
            });
        }

        [Fact]
        public void SerialNumberCsvFillsTheResultTable()
        {
            string serials = Path.GetTempFileName();
            // Each line under the header becomes one result row, with the serial number in its
            // first cell.
            File.WriteAllLines(serials, new[] { "Serial No", "12345678", "87654321" });
            Ui.Run(0, async form =>
            {
                Task<string> open = Ui.AnswerFile(serials);
                Ui.Click(form, "simpleButton12");
                Assert.Equal("CSV Dosyası Aç", await open);
                Assert.Equal(new[] { "12345678", "87654321" }, Ui.Results(form).Rows.Cast<DataRow>().Select(r => (string)r[0]));
                Assert.Equal("Liste yüklendi.", Ui.Status(form));
            });
        }
    }
}
