/*
 * Builds a line of 19 meters and runs the two search buttons on it. The tests check the question
 * about clearing the list, the single closing message, the status text and the rows found. The
 * wildcard search is told to clear the seeded row and the primary address search to keep it.
 */
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace JALLETEC.Tests
{
    public class SearchTests
    {
        /// <summary>
        /// 19 meters: one for each first digit but 1, and ten that share the first digit 1, one
        /// for each second digit, so the search must go one digit deeper under 1.
        /// </summary>
        private static string Meters()
        {
            StringBuilder meters = new StringBuilder();
            for (int digit = 0; digit <= 9; digit++)
            {
                // For digit 3 this adds serial 30000005 at primary 0 and then serial 13000006 at
                // primary 13; digit 1 adds only serial 11000006 at primary 11.
                if (digit != 1) meters.AppendLine("0 " + digit + "0000005 ABC 1 07 volume=1");
                meters.AppendLine((digit + 10) + " 1" + digit + "000006 ABC 1 07 volume=2");
            }
            return meters.ToString();
        }

        private static async Task Search(frmMain form, string button, string port, DialogResult keepOrClear, string summary)
        {
            Ui.Get<ComboBox>(form, "cmbComPort").SelectedItem = port;
            // 100 is the lowest wait the box keeps, since 99 snaps back to 100.
            Ui.Get<TextBox>(form, "txtWaitTime").Text = "100";
            Task<string> question = Ui.Answer(keepOrClear);
            Ui.Click(form, button);
            Assert.StartsWith("M-Bus Readout: Do you want to clear the current meter list?", await question);
            // Exactly one more message must follow the question, and it must carry the summary.
            Assert.Equal(new[] { summary }, await Ui.AnswerAll(form));
        }

        [Fact]
        public void WildcardSearchFindsEveryMeterAndClearsTheListFirst()
        {
            using (MeterLine line = new MeterLine(Meters()))
            {
                Ui.Run(1, async form =>
                {
                    Ui.AddMeter(form, "1", "99999999", line.Port);
                    await Search(form, "simpleButton5", line.Port, DialogResult.Yes, "Search Result: Wildcard search operation successfully completed.");
                    Assert.Equal("Search finished. Total 19 slaves discovered on the bus.", Ui.Status(form));
                    DataTable list = Ui.List(form);
                    Assert.Equal(19, list.Rows.Count);
                    // Yes cleared the list, so all 19 rows are new and none is the seeded 99999999
                    // row.
                    Assert.All(list.Rows.Cast<DataRow>(), r => Assert.Equal("New Found", r["Data"]));
                    Assert.Contains(list.Rows.Cast<DataRow>(), r => (string)r["Serial No"] == "13000006" && (string)r["Primary Addres"] == "13" && (string)r["Port"] == line.Port);
                    Assert.Contains("*** Slave found at ID (secondary adress) 40000005", Ui.Get<RichTextBox>(form, "rchHexKod").Text);
                });
            }
        }

        [Fact]
        public void OpenPortSearchFindsEveryMeterAndKeepsTheList()
        {
            using (MeterLine line = new MeterLine(Meters()))
            {
                Ui.Run(1, async form =>
                {
                    Ui.AddMeter(form, "1", "99999999", line.Port);
                    await Search(form, "simpleButton4", line.Port, DialogResult.No, "Search Result: Primary address search operation successfully completed.");
                    Assert.Equal("Primary address search finished. Total 19 active slaves discovered.", Ui.Status(form));
                    // No kept the list: the seeded row stays first, the 19 meters found follow it,
                    // and each of them is also added to the results.
                    Assert.Equal(20, Ui.List(form).Rows.Count);
                    Assert.Equal("99999999", Ui.List(form).Rows[0]["Serial No"]);
                    Assert.Equal(19, Ui.Results(form).Rows.Count);
                });
            }
        }
    }
}
