/*
 * Drives the meter commands of the main form through their menu items against a MeterLine that
 * serves two meters. Each job is judged four ways: the summary dialog text, the status line, the
 * Data cell of each selected row, and the frames written to the rchHexKod log. Every test goes
 * through Run, and reads the form only after Run returns. Per-meter commands act on the selected
 * rows, so rows are selected first; the broadcast commands instead use the port chosen in
 * cmbComPort.
 */
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using Xunit;

namespace JALLETEC.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Two meters on the line; the tests reach the first by primary address 1 and the second by
        /// serial number 12345699.
        /// </summary>
        private const string Meters = "1 12345678 ABC 1 07 volume=12345\n0 12345699 XYZ 2 04 volume=777\n";

        /// <summary>
        /// The summary task is taken before the click and awaited after the pause, and the await on
        /// the form follows it. Run returns only after both, so callers read status and Data cells
        /// once the job has ended.
        /// </summary>
        private static async Task<string> Run(frmMain form, string item)
        {
            Task<string> summary = Ui.Answer(DialogResult.OK);
            Ui.Click(form, item);
            // The UI thread is busy for a while, and the job must still reach every meter.
            System.Threading.Thread.Sleep(300);
            string text = await summary;
            await Ui.Idle(form);
            return text;
        }

        [Fact]
        public void SndNkeResetsSelectedMetersByAddressAndBySerialNumber()
        {
            using (MeterLine line = new MeterLine(Meters))
            {
                Ui.Run(1, async form =>
                {
                    // Each row is reached a different way: by primary address 1, by serial number
                    // with address 0, and one with no port. The last must fail, which makes the
                    // count 2 of 3.
                    DataRow primary = Ui.AddMeter(form, "1", "", line.Port);
                    DataRow secondary = Ui.AddMeter(form, "0", "12345699", line.Port);
                    DataRow noPort = Ui.AddMeter(form, "2", "", "");
                    Ui.SelectRows(form, 0, 1, 2);
                    Assert.Equal("Transaction Result: The SND_NKE reset process is complete.", await Run(form, "sNDNKEToAddrToolStripMenuItem"));
                    Assert.Equal("SND_NKE successfully applied to 2 of 3 selected meters.", Ui.Status(form));
                    Assert.Equal("Reset (E5)", primary["Data"]);
                    Assert.Equal("Reset (E5)", secondary["Data"]);
                    Assert.Equal("Error: no port, or neither a primary address nor a serial number.", noPort["Data"]);
                    // Short frame: start 10, control 40, address FD, checksum 40 + FD = 13D kept
                    // as its low byte 3D, stop 16. FD is the address used for the meter reached by
                    // serial number.
                    Assert.Contains("10 40 FD 3D 16", Ui.Get<RichTextBox>(form, "rchHexKod").Text);
                });
            }
        }

        [Fact]
        public void SndNkeBroadcastGoesOnceToTheChosenPort()
        {
            using (MeterLine line = new MeterLine(Meters))
            {
                Ui.Run(1, async form =>
                {
                    // An empty list ends the broadcast with a warning; the meter added next is
                    // only there so the broadcast can go ahead.
                    Assert.Equal("Warning: The meter list is empty.", await Run(form, "sNDNKEToAllToolStripMenuItem"));
                    Ui.AddMeter(form, "1", "", line.Port);
                    Ui.Get<ComboBox>(form, "cmbComPort").SelectedItem = line.Port;
                    await Run(form, "sNDNKEToAllToolStripMenuItem");
                    Assert.Equal("Broadcast reset command successfully sent once through port " + line.Port + ".", Ui.Status(form));
                    // A single result row with address 255 shows the command went out once, to the
                    // broadcast address, not once per listed meter.
                    Assert.Equal(255, Ui.Results(form).Rows.Cast<DataRow>().Single()["Addr."]);
                    // Checksum 40 + FF = 13F, low byte 3F.
                    Assert.Contains("10 40 FF 3F 16", Ui.Get<RichTextBox>(form, "rchHexKod").Text);

                    // The returned port name is a file path, and the test deletes it after the
                    // failed send; the error summary and the status line both start with that
                    // name.
                    string unopenable = Ui.ChooseUnopenablePort(form);
                    Assert.StartsWith("Error: " + unopenable + " Unable to Send a Command: ", await Run(form, "sNDNKEToAllToolStripMenuItem"));
                    System.IO.File.Delete(unopenable);
                    Assert.StartsWith(unopenable + " Unable to Send a Command: ", Ui.Status(form));
                });
            }
        }

        [Fact]
        public void ApplicationResetResetsSelectedMeters()
        {
            using (MeterLine line = new MeterLine(Meters))
            {
                Ui.Run(1, async form =>
                {
                    DataRow primary = Ui.AddMeter(form, "1", "", line.Port);
                    DataRow secondary = Ui.AddMeter(form, "0", "12345699", line.Port);
                    DataRow noPort = Ui.AddMeter(form, "2", "", "");
                    Ui.SelectRows(form, 0, 1, 2);
                    Assert.Equal("Transaction Result: The application reset is complete.", await Run(form, "applicationResetToAddrToolStripMenuItem"));
                    Assert.Equal("Application Reset successfully applied to 2 of 3 selected meters.", Ui.Status(form));
                    Assert.Equal("Error: no port, or neither a primary address nor a serial number.", noPort["Data"]);
                    Assert.Equal("Reset (E5)", primary["Data"]);
                    Assert.Equal("Reset (E5)", secondary["Data"]);
                    string log = Ui.Get<RichTextBox>(form, "rchHexKod").Text;
                    // One long frame for each reached meter: 73 + 01 + 50 = C4 for address 1, and
                    // 73 + FD + 50 = 1C0, low byte C0, for the meter reached by serial number.
                    Assert.Contains("68 03 03 68 73 01 50 C4 16", log);
                    Assert.Contains("68 03 03 68 73 FD 50 C0 16", log);
                });
            }
        }

        [Fact]
        public void ApplicationResetBroadcastGoesOnceToTheChosenPort()
        {
            using (MeterLine line = new MeterLine(Meters))
            {
                Ui.Run(1, async form =>
                {
                    Ui.AddMeter(form, "1", "", line.Port);
                    Ui.Get<ComboBox>(form, "cmbComPort").SelectedItem = line.Port;
                    await Run(form, "applicationResetToAllToolStripMenuItem");
                    Assert.Equal("Application Reset ALL command successfully sent once through port " + line.Port + ".", Ui.Status(form));
                    // Same frame with control 53 and address FF: 53 + FF + 50 = 1A2, low byte A2.
                    Assert.Contains("68 03 03 68 53 FF 50 A2 16", Ui.Get<RichTextBox>(form, "rchHexKod").Text);

                    string unopenable = Ui.ChooseUnopenablePort(form);
                    Assert.StartsWith("Error: " + unopenable + " Unable to Send a Command: ", await Run(form, "applicationResetToAllToolStripMenuItem"));
                    System.IO.File.Delete(unopenable);
                });
            }
        }

        [Fact]
        public void SetPrimaryAddressBySerialNumberAndReadItBack()
        {
            using (MeterLine line = new MeterLine(Meters))
            {
                Ui.Run(1, async form =>
                {
                    DataRow meter = Ui.AddMeter(form, "7", "12345699", line.Port);
                    // Address 251 is past 250, the top of the M-Bus primary range, and an empty
                    // address is refused too, so only the first row counts: 1 of 3.
                    DataRow invalid = Ui.AddMeter(form, "251", "12345678", line.Port);
                    DataRow empty = Ui.AddMeter(form, "", "12345678", line.Port);
                    Ui.SelectRows(form, 0, 1, 2);
                    await Run(form, "setAddrViaIDToolStripMenuItem");
                    Assert.Equal("Primary Address successfully changed for 1 of 3 selected meters.", Ui.Status(form));
                    Assert.Equal("Appointed (7)", meter["Data"]);
                    Assert.Equal("Invalid Address/Information!", invalid["Data"]);
                    Assert.Equal("Invalid Address/Information!", empty["Data"]);
                    // The new address 07 goes in a frame sent to FD; checksum 73 + FD + 51 + 01 +
                    // 7A + 07 = 243, low byte 43.
                    Assert.Contains("68 06 06 68 73 FD 51 01 7A 07 43 16", Ui.Get<RichTextBox>(form, "rchHexKod").Text);

                    // The serial number is cleared before the read, which shows that the read
                    // fills both it and the primary address back in from the meter.
                    meter["Serial No"] = "";
                    Ui.SelectRows(form, 0);
                    await Run(form, "readPrimaryAddrToolStripMenuItem");
                    Assert.Equal("12345699", meter["Serial No"]);
                    Assert.Equal("7", meter["Primary Addres"]);
                });
            }
        }

        [Fact]
        public void SetSerialNumberByPrimaryAddressAndReadItBack()
        {
            using (MeterLine line = new MeterLine(Meters))
            {
                Ui.Run(1, async form =>
                {
                    DataRow meter = Ui.AddMeter(form, "1", "11223344", line.Port);
                    // The row with address 0 is refused with Invalid ID, so 1 of 2 succeeds.
                    DataRow invalid = Ui.AddMeter(form, "0", "12345699", line.Port);
                    Ui.SelectRows(form, 0, 1);
                    await Run(form, "setIDViaAddrToolStripMenuItem");
                    Assert.Equal("Secondary ID successfully changed for 1 of 2 selected meters.", Ui.Status(form));
                    Assert.Equal("SUCCESSFUL", meter["Data"]);
                    Assert.Equal("Invalid ID/Information!", invalid["Data"]);

                    // Reading back after clearing the cell gives 11223344, so the new serial
                    // number stayed on the meter.
                    meter["Serial No"] = "";
                    Ui.SelectRows(form, 0);
                    await Run(form, "readPrimaryAddrToolStripMenuItem");
                    Assert.Equal("11223344", meter["Serial No"]);
                });
            }
        }
    }
}
