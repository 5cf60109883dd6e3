using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using JALLETEC.Localizations;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JALLETEC.Tests
{
    /// <summary>
    /// One UI thread for all tests. A test body runs on it with frmMain made and shown, and
    /// answers Mono's modal message boxes and file dialogs through a timer on that thread.
    /// </summary>
    static class Ui
    {
        private static Control host;

        static Ui()
        {
            ManualResetEventSlim ready = new ManualResetEventSlim();
            Control created = null;
            Thread thread = new Thread(() =>
            {
                created = new Control();
                created.CreateControl();
                ready.Set();
                Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            host = created;
            // The jobs' workers run on the thread pool, which Mono starts with one thread a core.
            ThreadPool.SetMinThreads(16, 16);
        }

        private static int ports = Process.GetCurrentProcess().Id % 10000 * 100;

        /// <summary>
        /// A serial port name of this test run's own, listed by SerialPort.GetPortNames.
        /// </summary>
        public static string NewPortName()
        {
            return "/dev/ttyUSB" + Interlocked.Increment(ref ports);
        }

        /// <summary>
        /// Makes a serial port that is listed but cannot be opened (a link to /dev/null, which is
        /// no terminal), refreshes the form's port list and chooses it. The caller deletes it.
        /// </summary>
        public static string ChooseUnopenablePort(frmMain form)
        {
            string port = NewPortName();
            Process.Start("ln", "-sf /dev/null " + port).WaitForExit();
            Click(form, "simpleButton1");
            Get<ComboBox>(form, "cmbComPort").SelectedItem = port;
            return port;
        }

        public static string Repo
        {
            get
            {
                DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
                return dir.FullName;
            }
        }

        /// <summary>
        /// The language as a saved setting gives it, and the culture as Program.Main sets it.
        /// </summary>
        public static void UseLanguage(int language)
        {
            Settings.Default.language = language;
            CultureInfo culture = new CultureInfo(language == 0 ? "tr-TR" : "en-US");
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            Localization.Culture = culture;
        }

        public static void Run(int language, Func<frmMain, Task> body)
        {
            OnUi(async () =>
            {
                UseLanguage(language);
                using (frmMain form = new frmMain())
                {
                    form.Show();
                    try
                    {
                        await body(form);
                    }
                    finally
                    {
                        await Idle(form);
                        form.Close();
                    }
                }
            });
        }

        public static void OnUi(Func<Task> body)
        {
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
            host.BeginInvoke(new Action(async () =>
            {
                try
                {
                    await body();
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            }));
            if (!done.Task.Wait(TimeSpan.FromMinutes(4))) throw new TimeoutException("The test body did not finish.");
            done.Task.GetAwaiter().GetResult();
        }

        public static T Get<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        public static void Click(frmMain form, string name)
        {
            object control = form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            if (control is ToolStripItem) ((ToolStripItem)control).PerformClick();
            else ((Button)control).PerformClick();
        }

        public static DataTable List(frmMain form)
        {
            return (DataTable)Get<GridControl>(form, "gridControl1").DataSource;
        }

        public static DataTable Results(frmMain form)
        {
            return (DataTable)Get<GridControl>(form, "gridControl2").DataSource;
        }

        public static string Status(frmMain form)
        {
            return Get<ToolStripStatusLabel>(form, "lblStatus").Text;
        }

        /// <summary>
        /// Adds a meter through the context menu's Add item and fills its cells as a user would.
        /// </summary>
        public static DataRow AddMeter(frmMain form, string primary, string serial, string port)
        {
            Click(form, "sonaEkleToolStripMenuItem");
            DataTable list = List(form);
            DataRow row = list.Rows[list.Rows.Count - 1];
            row[1] = primary;
            row[2] = serial;
            row[8] = port;
            return row;
        }

        public static void SelectRows(frmMain form, params int[] rows)
        {
            GridControl grid = Get<GridControl>(form, "gridControl1");
            grid.ClearSelection();
            foreach (int row in rows) grid.Rows[row].Selected = true;
        }

        /// <summary>
        /// Waits until no meter operation runs.
        /// </summary>
        public static async Task Idle(frmMain form)
        {
            DateTime deadline = DateTime.Now.AddMinutes(2);
            while (Get<CancellationTokenSource>(form, "_cts") != null && DateTime.Now < deadline) await Task.Delay(50);
        }

        /// <summary>
        /// Answers the newest unanswered message box with the given button, and gives its caption
        /// and text.
        /// </summary>
        public static Task<string> Answer(DialogResult result)
        {
            return WhenShown(f => f.GetType().Name == "MessageBoxForm", box =>
            {
                string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
                box.DialogResult = result;
                return box.Text + ": " + text;
            });
        }

        /// <summary>
        /// Answers the next file dialog with the given path, and gives the dialog's title.
        /// </summary>
        public static Task<string> AnswerFile(string path)
        {
            return WhenShown(f => f.GetType().FullName == "System.Windows.Forms.CommonDialog+DialogForm", form =>
            {
                FileDialog dialog = (FileDialog)form.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).Text = path;
                typeof(FileDialog).GetMethod("OnClickOpenSaveButton", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, new object[] { null, EventArgs.Empty });
                return dialog.Title;
            });
        }

        /// <summary>
        /// Answers every message box with OK until the running operation has ended and no box is
        /// left, and gives their captions and texts in the order they were answered.
        /// </summary>
        public static Task<List<string>> AnswerAll(frmMain form)
        {
            TaskCompletionSource<List<string>> ended = new TaskCompletionSource<List<string>>(TaskCreationOptions.RunContinuationsAsynchronously);
            List<string> texts = new List<string>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            DateTime deadline = DateTime.Now.AddMinutes(2);
            timer.Tick += (s, e) =>
            {
                List<Form> boxes = Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().Name == "MessageBoxForm").ToList();
                foreach (Form box in boxes.Where(b => b.DialogResult == DialogResult.None))
                {
                    texts.Add(box.Text + ": " + Get<string>(box, "msgbox_text"));
                    box.DialogResult = DialogResult.OK;
                }
                if (boxes.Count > 0 || (Get<CancellationTokenSource>(form, "_cts") != null && DateTime.Now < deadline)) return;
                timer.Dispose();
                ended.SetResult(texts);
            };
            timer.Start();
            return ended.Task;
        }

        private static Task<string> WhenShown(Func<Form, bool> match, Func<Form, string> answer)
        {
            TaskCompletionSource<string> shown = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            DateTime deadline = DateTime.Now.AddMinutes(2);
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.DialogResult == DialogResult.None && match(f));
                if (form == null && DateTime.Now < deadline) return;
                timer.Dispose();
                if (form == null) shown.SetException(new TimeoutException("No dialog was shown."));
                else shown.SetResult(answer(form));
            };
            timer.Start();
            return shown.Task;
        }
    }

    /// <summary>
    /// The meter line stand-in of stubs/mbus-line on a port of its own, with the given meters.
    /// </summary>
    sealed class MeterLine : IDisposable
    {
        private readonly Process process;

        public MeterLine(string meters)
        {
            Port = Ui.NewPortName();
            string file = Path.GetTempFileName();
            File.WriteAllText(file, meters);
            ProcessStartInfo start = new ProcessStartInfo("bash", Ui.Repo + "/stubs/mbus-line/line.sh " + Port + " " + file);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            process = Process.Start(start);
            Assert.Equal(Port, process.StandardOutput.ReadLine());
        }

        public string Port { get; private set; }

        public void Dispose()
        {
            Process.Start("kill", "-TERM " + process.Id).WaitForExit();
            process.WaitForExit(5000);
        }
    }
}
