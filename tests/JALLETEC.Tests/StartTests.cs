using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace JALLETEC.Tests
{
    public class StartTests
    {
        [Fact]
        public void J1_OpeningShowsMainWindowInEnglish()
        {
            using (MeterLine line = new MeterLine("1 12345678 ABC 1 07 volume=1"))
            {
                Ui.OnUi(async () =>
                {
                    Ui.UseLanguage(1);
                    frmOpening opening = new frmOpening();
                    opening.Show();
                    await Task.Delay(200);
                    frmMain form = Application.OpenForms.OfType<frmMain>().Single();
                    Assert.Equal("Q-Metering M-bus Readout V1.0", form.Text);
                    Assert.Equal("Ready.", Ui.Status(form));
                    Assert.NotNull(Ui.Get<PictureBox>(form, "picLanguages").Image);
                    Assert.Contains(line.Port, Ui.Get<ComboBox>(form, "cmbComPort").Items.Cast<string>());
                    Assert.Equal("2400", Ui.Get<ComboBox>(form, "cmbBaudRate").Text);
                    Assert.Equal("Even", Ui.Get<ComboBox>(form, "cmbParity").Text);
                    Assert.Equal(new[] { "Location", "Primary Addres", "Serial No", "Baud Rate", "Manufacturer", "Version", "Medium", "Data", "Port" },
                        Ui.List(form).Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
                    Assert.Equal("3", Ui.Get<TextBox>(form, "txtNumberOfTry").Text);
                    Assert.Equal("200", Ui.Get<TextBox>(form, "txtWaitTime").Text);
                    Assert.Equal("www.meter-vendor.example", Ui.Get<ToolStripStatusLabel>(form, "lblWebsite").Text);
                    form.Close();
                    await Task.Delay(200);
                    Assert.True(opening.IsDisposed);
                });
            }
        }

        [Fact]
        public void J1_MainWindowInTurkish()
        {
            Ui.Run(0, form =>
            {
                Assert.Equal("Q-Metering M-bus Okuma V1.0", form.Text);
                Assert.Equal("Hazır.", Ui.Status(form));
                Assert.Equal("Abone", Ui.List(form).Columns[0].ColumnName);
                Assert.Equal("Seri No", Ui.List(form).Columns[2].ColumnName);
                return Task.CompletedTask;
            });
        }
    }
}
