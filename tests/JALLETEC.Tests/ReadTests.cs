using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace JALLETEC.Tests
{
    public class ReadTests
    {
        private const string Meters = "1 12345678 ABC 1 07 energy=52 volume=12345 flow=215\n0 12345699 XYZ 2 04 energy=9 volume=777\n";

        [Fact]
        public void J18_ReadAllByPrimaryAndBySerialNumber()
        {
            using (MeterLine line = new MeterLine(Meters))
            {
                Ui.Run(1, async form =>
                {
                    DataRow primary = Ui.AddMeter(form, "1", "", line.Port);
                    DataRow secondary = Ui.AddMeter(form, "0", "12345699", line.Port);
                    DataRow absent = Ui.AddMeter(form, "9", "", line.Port);
                    var summary = Ui.Answer(DialogResult.OK);
                    Ui.Click(form, "simpleButton3");
                    Assert.Equal("Result: Reading of all meters is complete.", await summary);

                    Assert.Equal("Total 3 meters processed, 2 read successfully.", Ui.Status(form));
                    Assert.Equal("4", primary["Data"]);
                    Assert.Equal("12345678", primary["Serial No"]);
                    Assert.Equal("ABC", primary["Manufacturer"]);
                    Assert.Equal("Water Meter", primary["Medium"]);
                    Assert.Equal("XYZ", secondary["Manufacturer"]);
                    Assert.Equal("0", secondary["Primary Addres"]);
                    Assert.Contains("Timeout", (string)absent["Data"]);
                    DataTable results = Ui.Results(form);
                    Assert.Contains(results.Rows.Cast<DataRow>(), r => (string)r["ID-no."] == "12345678" && (string)r["Value"] == "52000" && (string)r["Unit"] == "Wh");
                    Assert.Contains(results.Rows.Cast<DataRow>(), r => (string)r["ID-no."] == "Addr: 9");
                    string log = Ui.Get<RichTextBox>(form, "rchHexKod").Text;
                    Assert.Contains("10 7B 01 7C 16", log);
                    Assert.Contains("68 0B 0B 68 73 FD 52 99 56 34 12 FF FF FF FF", log);
                });
            }
        }
    }
}
