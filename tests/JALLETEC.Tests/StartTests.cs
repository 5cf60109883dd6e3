/*
 * Checks the main form as it starts: the opening form that brings it up in English, the Turkish
 * texts, the website link, and the refreshing and testing of ports. It also checks the colours of
 * the option boxes and the try count and wait time boxes. Those boxes filter what is typed, snap
 * back when a value is wrong and save their values to the settings.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace JALLETEC.Tests
{
    public class StartTests
    {
        [Fact]
        public void OpeningShowsMainWindowInEnglish()
        {
            using (MeterLine line = new MeterLine("1 12345678 ABC 1 07 volume=1"))
            {
                // frmOpening is created here by hand, because the test checks that it brings up
                // frmMain on its own.
                Ui.OnUi(async () =>
                {
                    Ui.UseLanguage(1);
                    frmOpening opening = new frmOpening();
                    opening.Show();
                    // The 200 ms pause gives the opening form time to show the main form, which is
                    // then looked up among the open forms.
                    await Task.Delay(200);
                    frmMain form = Application.OpenForms.OfType<frmMain>().Single();
                    Assert.Equal("Q-Metering M-bus Readout V1.0", form.Text);
                    Assert.Equal("Ready.", Ui.Status(form));
                    Assert.NotNull(Ui.Get<PictureBox>(form, "picLanguages").Image);
                    // The test line's port existed before the form opened, so it must already be
                    // listed.
                    Assert.Contains(line.Port, Ui.Get<ComboBox>(form, "cmbComPort").Items.Cast<string>());
                    Assert.Equal("2400", Ui.Get<ComboBox>(form, "cmbBaudRate").Text);
                    Assert.Equal("Even", Ui.Get<ComboBox>(form, "cmbParity").Text);
                    Assert.Equal(new[] { "Location", "Primary Addres", "Serial No", "Baud Rate", "Manufacturer", "Version", "Medium", "Data", "Port" },
                        Ui.List(form).Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
                    Assert.Equal(Settings.Default.numberOfTray, Ui.Get<TextBox>(form, "txtNumberOfTry").Text);
                    Assert.Equal(Settings.Default.threadSleep.ToString(), Ui.Get<TextBox>(form, "txtWaitTime").Text);
                    Assert.Equal("www.meter-vendor.example", Ui.Get<ToolStripStatusLabel>(form, "lblWebsite").Text);
                    form.Close();
                    await Task.Delay(200);
                    // Closing the main form also disposes the opening form.
                    Assert.True(opening.IsDisposed);
                });
            }
        }

        [Fact]
        public void MainWindowInTurkish()
        {
            Ui.Run(0, form =>
            {
                Assert.Equal("Q-Metering M-bus Okuma V1.0", form.Text);
                Assert.Equal("Hazır.", Ui.Status(form));
                // The first and third column names follow the language: Abone and Seri No in
                // Turkish.
                Assert.Equal("Abone", Ui.List(form).Columns[0].ColumnName);
                Assert.Equal("Seri No", Ui.List(form).Columns[2].ColumnName);
                return Task.CompletedTask;
            });
        }
    
        [Fact]
        public void WebsiteClickShowsWhyTheLinkCouldNotBeOpened()
        {
            Ui.Run(1, async form =>
            {
                Task<string> error = Ui.Answer(DialogResult.OK);
                Ui.Get<ToolStripStatusLabel>(form, "lblWebsite").PerformClick();
                Assert.StartsWith(": The link could not be opened: ", await error);
            });
        }

        [Fact]
        public void RefreshPortsListsANewPort()
        {
            Ui.Run(1, form =>
            {
                // The port is created only after the form is up, so only the refresh can list it.
                using (MeterLine line = new MeterLine(""))
                {
                    Ui.Click(form, "simpleButton1");
                    Assert.Contains(line.Port, Ui.Get<ComboBox>(form, "cmbComPort").Items.Cast<string>());
                }
                return Task.CompletedTask;
            });
        }

        [Fact]
        public void TestPortReportsOpenedOrGone()
        {
            Ui.Run(1, form =>
            {
                ComboBox ports = Ui.Get<ComboBox>(form, "cmbComPort");
                using (MeterLine line = new MeterLine(""))
                {
                    Ui.Click(form, "simpleButton1");
                    ports.SelectedItem = line.Port;
                    Ui.Click(form, "simpleButton2");
                    Assert.Equal("The port was opened successfully.", Ui.Status(form));
                }
                // The line was disposed, so after a pause its port is gone and the test button
                // reports it as missing.
                System.Threading.Thread.Sleep(500);
                Ui.Click(form, "simpleButton2");
                Assert.Equal("The selected port is not present. It may have been unplugged.", Ui.Status(form));

                string unopenable = Ui.ChooseUnopenablePort(form);
                Ui.Click(form, "simpleButton2");
                // The file behind the unopenable port is removed once its failure has been
                // reported.
                System.IO.File.Delete(unopenable);
                Assert.Equal("The port could not be opened.", Ui.Status(form));
                return Task.CompletedTask;
            });
        }

        [Fact]
        public void OptionBoxesChangeColour()
        {
            Ui.Run(1, form =>
            {
                foreach (string name in new[] { "chkApplicationReset", "chkSendNke", "chkMultiTelegram" })
                {
                    CheckBox box = Ui.Get<CheckBox>(form, name);
                    box.Checked = true;
                    Assert.Equal(Color.LightBlue, box.BackColor);
                    box.Checked = false;
                    Assert.Equal(Color.Khaki, box.BackColor);
                }
                return Task.CompletedTask;
            });
        }

        [Fact]
        public void TryCountAndWaitTimeTakeDigitsSnapBackAndAreSaved()
        {
            Ui.Run(1, form =>
            {
                TextBox tries = Ui.Get<TextBox>(form, "txtNumberOfTry");
                TextBox wait = Ui.Get<TextBox>(form, "txtWaitTime");
                tries.Text = "1";
                // A try count of 1 or a letter snaps back to 3, and a wait of 99 or an empty box
                // snaps back to 100.
                Assert.Equal("3", tries.Text);
                tries.Text = "x";
                Assert.Equal("3", tries.Text);
                wait.Text = "99";
                Assert.Equal("100", wait.Text);
                wait.Text = "";
                Assert.Equal("100", wait.Text);
                foreach (TextBox box in new[] { tries, wait })
                {
                    KeyPressEventArgs letter = new KeyPressEventArgs('a');
                    KeyPressEventArgs digit = new KeyPressEventArgs('7');
                    // OnKeyPress is protected on Control, so reflection raises it as typing would;
                    // the letter is marked handled and dropped, while the digit passes.
                    typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { letter });
                    typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { digit });
                    Assert.True(letter.Handled);
                    Assert.False(digit.Handled);
                }
                tries.Text = "5";
                wait.Text = "250";
                return Task.CompletedTask;
            });
            // Valid values reach the settings at once, and the wait time is still 250 after
            // Reload, so it was saved.
            Assert.Equal("5", Settings.Default.numberOfTray);
            Assert.Equal(250, Settings.Default.threadSleep);
            Settings.Default.Reload();
            Assert.Equal(250, Settings.Default.threadSleep);
            // The values 3 and 200 are saved back, because other tests rely on a try count of 3.
            Settings.Default.numberOfTray = "3";
            Settings.Default.threadSleep = 200;
            Settings.Default.Save();
        }
    }
}
