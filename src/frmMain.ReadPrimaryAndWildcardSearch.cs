/*
 * Holds two click handlers on the main form that exchange M-Bus frames with meters over a serial
 * port. The first reads every selected row of the main table `dt` at its own port, baud rate and
 * primary address, retrying each meter and writing parsed records to a fresh detail table shown in
 * `gridControl2`. The second opens one chosen port, sends a broadcast frame and hands the bus to
 * the recursive wildcard search, which adds the meters it finds. Both keep a single run at a time
 * through the shared `_cts`, do the serial work inside `Task.Run`, and send every grid change back
 * to the UI thread. Each ends in a `finally` that restores the cursor, reports the outcome and
 * clears `_cts`.
 */
using DevExpress.XtraGrid.Columns;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace JALLETEC
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Reads the selected meters one after another on a worker thread. Each meter gets its own
        /// port, opened and closed around its tries. A meter succeeds on the first try whose reply
        /// parses to at least one record. Any other outcome leaves a failure row in the detail
        /// grid, unless the run was cancelled.
        /// </summary>
        private async void readPrimaryAddrToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (gridView1.SelectedRowsCount == 0) { MessageBox.Show(Localizations.Localization.msg28, Localizations.Localization.cap4, MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            // `_cts` is non-null while either handler of this form is running, so a second click
            // returns quietly instead of starting a parallel run on the same ports.
            if (_cts != null) return;
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            // `basariliSayac` is only changed inside the worker and read in the `finally` after
            // the await, so it counts the meters that returned at least one record.
            int basariliSayac = 0; int toplamSecilen = gridView1.SelectedRowsCount;
            Cursor.Current = Cursors.WaitCursor;

            // The serial, baud and primary address column names are probed on the table itself,
            // which may have been built or loaded in the other language.
            string serialColumnName = dt.Columns.Contains("Seri No") ? "Seri No" : "Serial No";
            string primaryColumnName = dt.Columns.Contains("Primary Adres") ? "Primary Adres" : "Primary Addres";
            string dataColumnName = "Data";
            string portColumnName = "Port";
            string baudColumnName = dt.Columns.Contains("Baud Hızı") ? "Baud Hızı" : "Baud Rate";

            // The detail table is rebuilt on each run, so `gridControl2` shows only this run's
            // records and error rows. The wildcard search builds the same column set.
            DataTable dtDetay = new DataTable();
            dtDetay.Columns.Add("Location", typeof(string)); dtDetay.Columns.Add("Addr.", typeof(int));
            dtDetay.Columns.Add("ID-no.", typeof(string)); dtDetay.Columns.Add("Man", typeof(string));
            dtDetay.Columns.Add("No", typeof(int)); dtDetay.Columns.Add("Value", typeof(string));
            dtDetay.Columns.Add("Unit", typeof(string)); dtDetay.Columns.Add("Description", typeof(string));
            dtDetay.Columns.Add("Type", typeof(string)); dtDetay.Columns.Add("Module", typeof(int));
            dtDetay.Columns.Add("St.-No.", typeof(int)); dtDetay.Columns.Add("Tariff", typeof(int));
            dtDetay.Columns.Add("Date", typeof(string)); dtDetay.Columns.Add("Time", typeof(string));
            gridControl2.DataSource = dtDetay;

            int[] selectedRowHandles = gridView1.GetSelectedRows();
            // If the text is not a number, TryParse sets the value to 0. A try count of 0 makes
            // the retry loop run no times, so every meter ends with the default `msg22` failure
            // text. A wait time of 0 is raised to the 150 ms floor used after each exchange.
            int denemeSayisi = 3; if (!string.IsNullOrEmpty(txtNumberOfTry.Text)) int.TryParse(txtNumberOfTry.Text, out denemeSayisi);
            int waitTime = 100; if (!string.IsNullOrEmpty(txtWaitTime.Text)) int.TryParse(txtWaitTime.Text, out waitTime);

            // `Progress<Action>` captures the UI synchronization context here on the UI thread.
            // Each action the worker reports is posted there and runs later, so the worker never
            // waits for it.
            IProgress<Action> progress = new Progress<Action>(action => action());

            try
            {
                // The worker checks the token itself between meters and between tries. Passing it
                // to `Task.Run` only stops a task that has not started yet, and that case ends in
                // the `OperationCanceledException` catch.
                await Task.Run(() => {
                    foreach (int rowHandle in selectedRowHandles)
                    {
                        // Returning here ends the whole loop, so meters after the cancelled point
                        // are neither read nor marked.
                        if (token.IsCancellationRequested) return;
                        if (rowHandle < 0) continue;

                        DataRow row = null;
                        string locationStr = string.Empty;

                        // Grid access must happen on the UI thread. The worker hands the lookup
                        // over and Invoke waits until it has run.
                        Invoke((Action)(() => {
                            row = gridView1.GetDataRow(rowHandle);
                            // The location comes from whichever column is visible first, so its
                            // meaning follows the user's current column order.
                            object locObj = gridView1.GetRowCellValue(rowHandle, gridView1.GetVisibleColumn(0));
                            locationStr = locObj != null ? locObj.ToString() : string.Empty;
                        }));

                        // Invoke has run the lookup, so row is null only for a handle that shows no data
                        // row. That meter is skipped without any message.
                        if (row == null) continue;

                        string serialNo = Convert.ToString(row[serialColumnName])?.Trim() ?? string.Empty;
                        string seciliPortName = Convert.ToString(row[portColumnName])?.Trim() ?? string.Empty;

                        int primaryAdres = 0;
                        // If neither primary address column exists, or its cell does not parse,
                        // `primaryAdres` stays 0 and the range check below rejects the meter.
                        if (dt.Columns.Contains(primaryColumnName)) int.TryParse(Convert.ToString(row[primaryColumnName]), out primaryAdres);
                        // A baud cell that is not a positive number reads at the 2400 default.
                        int rowBaudRate = 2400; string rowBaudStr = Convert.ToString(row[baudColumnName]); if (!int.TryParse(rowBaudStr, out rowBaudRate) || rowBaudRate <= 0) rowBaudRate = 2400;

                        // Only addresses 1 to 250 are sent, and a port name is required. For
                        // example, an address of 0 or 251 gets an error row and no serial traffic.
                        if (primaryAdres < 1 || primaryAdres > 250 || string.IsNullOrEmpty(seciliPortName))
                        {
                            string hataMesaji = "";
                            if (Settings.Default.language == 0) hataMesaji = "Geçersiz P. Adres!";
                            else hataMesaji = "Invalid P. Address!";

                            progress.Report(() => {
                                row[dataColumnName] = hataMesaji; DataRow hRow = dtDetay.NewRow();
                                hRow["Location"] = locationStr; hRow["ID-no."] = serialNo;
                                if (Settings.Default.language == 0) hRow["Description"] = "Primary Adres 1-250 Sınırları Dışında Veya Port Eksik!";
                                else hRow["Description"] = "Primary Address Outside the 1-250 Range or Missing Port!";
                                hRow["Date"] = DateTime.Now.ToShortDateString(); hRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                dtDetay.Rows.Add(hRow); gridView1.RefreshRow(rowHandle); gridView2.BestFitColumns();
                            }); continue;
                        }

                        // `sonHataMesaji` keeps the text of the latest failed try, so the failure
                        // row shows why the last attempt failed. `msg22` shows only when no try
                        // ran.
                        bool basarili = false; string sonHataMesaji = Localizations.Localization.msg22;
                        SerialCommunication hSerialComm = new SerialCommunication();

                        // The port uses 8 data bits, even parity and one stop bit, as M-Bus serial
                        // links do. The using block disposes it after the `finally` below has
                        // closed it.
                        using (SerialPort hPort = new SerialPort(seciliPortName, rowBaudRate, Parity.Even, 8, StopBits.One))
                        {
                            try
                            {
                                hPort.ReadTimeout = 2500; hPort.WriteTimeout = 2500;
                                // The 100 ms pause after opening comes before the first frame is
                                // sent.
                                hPort.Open(); System.Threading.Thread.Sleep(100);

                                // The tries are numbered from 1. The `deneme == 1` test below
                                // shows the plain "Reading" text on the first try and adds the try
                                // number from the second on.
                                foreach (int deneme in Enumerable.Range(1, denemeSayisi))
                                {
                                    if (token.IsCancellationRequested) break;
                                    // Each pass of the foreach gets its own `deneme` variable, so
                                    // a posted action shows the try that reported it even if it
                                    // runs after the next try has begun.
                                    progress.Report(() => {
                                        if (Settings.Default.language == 0) { row[dataColumnName] = deneme == 1 ? "Okunuyor..." : string.Format("Okunuyor (Deneme {0})...", deneme); gridView1.RefreshRow(rowHandle); }
                                        else { row[dataColumnName] = deneme == 1 ? "Reading..." : string.Format("Reading (Try Count {0})...", deneme); gridView1.RefreshRow(rowHandle); }
                                    });
                                    try
                                    {
                                        // Discarding both buffers before each try keeps late bytes
                                        // from an earlier reply out of this exchange.
                                        if (hPort.IsOpen) { hPort.DiscardInBuffer(); hPort.DiscardOutBuffer(); }
                                        byte hPrimaryByte = (byte)primaryAdres;
                                        // The control byte and the meter's one-byte address are
                                        // passed to the frame builder. The range check above keeps
                                        // the cast to byte lossless.
                                        byte[] requestFrame = MBusFrameBuilder.CreateShortFrame(0x7B, hPrimaryByte);

                                        progress.Report(() => {
                                            if (Settings.Default.language == 0) LogHaberlesme(rchHexKod, string.Format("TX-buffer (Primary {0} - Deneme {1}):", primaryAdres, deneme), requestFrame, Color.Blue);
                                            else LogHaberlesme(rchHexKod, string.Format("TX-buffer (Primary {0} - Try Count {1}):", primaryAdres, deneme), requestFrame, Color.Blue);
                                        });

                                        byte[] rawDataPacket = hSerialComm.SendAndReceiveData(hPort, requestFrame);
                                        // The pause after each exchange is at least 150 ms. A wait
                                        // time of 100 sleeps 150, and 300 sleeps 300.
                                        System.Threading.Thread.Sleep(waitTime < 150 ? 150 : waitTime);

                                        if (rawDataPacket != null)
                                        {
                                            progress.Report(() => { LogHaberlesme(rchHexKod, "RX-buffer:", rawDataPacket, Color.Green); });
                                            // A reply that arrives but parses to no records counts
                                            // as a failed try and sets `msg19`. A null reply sets
                                            // `msg21`.
                                            var ayrismisKayitlar = MBusParserFixed.ParseResponse(rawDataPacket);

                                            if (ayrismisKayitlar != null && ayrismisKayitlar.Count > 0)
                                            {
                                                // All records from the reply are added in one UI
                                                // action, one detail row each, followed by one
                                                // column fit.
                                                progress.Report(() => {
                                                    foreach (var kayit in ayrismisKayitlar)
                                                    {
                                                        DataRow detayRow = dtDetay.NewRow();
                                                        detayRow["Location"] = locationStr; detayRow["Addr."] = kayit.Addr;
                                                        detayRow["ID-no."] = kayit.IdNo; detayRow["Man"] = kayit.Man;
                                                        detayRow["No"] = kayit.RecordNo; detayRow["Value"] = kayit.ValueString;
                                                        detayRow["Unit"] = kayit.Unit; detayRow["Description"] = kayit.Type;
                                                        detayRow["Type"] = kayit.Function; detayRow["Module"] = kayit.Device;
                                                        detayRow["St.-No."] = kayit.StorageNo; detayRow["Tariff"] = kayit.Tariff;
                                                        detayRow["Date"] = DateTime.Now.ToShortDateString(); detayRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                                        dtDetay.Rows.Add(detayRow);
                                                    }

                                                    // The first parsed record supplies the meter's
                                                    // identity fields in the main row. Each field is
                                                    // written to whichever language's column exists and
                                                    // skipped if neither does.
                                                    var ilk = ayrismisKayitlar[0];
                                                    if (dt.Columns.Contains("Primary Adres")) row["Primary Adres"] = ilk.Addr.ToString();
                                                    else if (dt.Columns.Contains("Primary Addres")) row["Primary Addres"] = ilk.Addr.ToString();

                                                    if (dt.Columns.Contains("Seri No")) row["Seri No"] = ilk.IdNo;
                                                    else if (dt.Columns.Contains("Serial No")) row["Serial No"] = ilk.IdNo;

                                                    if (dt.Columns.Contains("Üretici")) row["Üretici"] = ilk.Man;
                                                    else if (dt.Columns.Contains("Manufacturer")) row["Manufacturer"] = ilk.Man;

                                                    if (dt.Columns.Contains("Versiyon")) row["Versiyon"] = ilk.Version;
                                                    else if (dt.Columns.Contains("Version")) row["Version"] = ilk.Version;

                                                    if (dt.Columns.Contains("Cihaz Tipi")) row["Cihaz Tipi"] = ilk.Medium;
                                                    else if (dt.Columns.Contains("Medium")) row["Medium"] = ilk.Medium;

                                                    // On success the `Data` cell holds the number of
                                                    // records, for example 12 for a reply that parsed to
                                                    // twelve records.
                                                    row[dataColumnName] = ayrismisKayitlar.Count;
                                                    gridView2.BestFitColumns();
                                                });

                                                // `break` ends the retries for this meter. The port
                                                // is still closed by the `finally` below.
                                                basariliSayac++; basarili = true; break;
                                            }
                                            else sonHataMesaji = Localizations.Localization.msg19;
                                        }
                                        else sonHataMesaji = Localizations.Localization.msg21;
                                    }
                                    catch (Exception ex)
                                    {
                                        // An exception in one try is logged and does not stop the
                                        // loop, so the next try still runs.
                                        sonHataMesaji = ex.Message;
                                        progress.Report(() => {
                                            if (Settings.Default.language == 0) LogHaberlesme(rchHexKod, string.Format("Deneme {0} Hatası: {1}", deneme, ex.Message), null, Color.Red);
                                            else LogHaberlesme(rchHexKod, string.Format("Try Count {0} Error: {1}", deneme, ex.Message), null, Color.Red);
                                        });
                                    }
                                    // The 500 ms pause comes only between tries. With 3 tries, a
                                    // meter that never answers waits twice.
                                    if (!basarili && deneme < denemeSayisi) { System.Threading.Thread.Sleep(500); }
                                }

                                // A cancelled run writes no failure row, so the meter keeps its
                                // last "Reading..." text.
                                if (!basarili && !token.IsCancellationRequested)
                                {
                                    progress.Report(() => {
                                        row[dataColumnName] = sonHataMesaji; DataRow hRow = dtDetay.NewRow();
                                        hRow["Location"] = locationStr; hRow["ID-no."] = "Addr: " + primaryAdres; hRow["Description"] = sonHataMesaji;
                                        hRow["Date"] = DateTime.Now.ToShortDateString(); hRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                        dtDetay.Rows.Add(hRow); gridView2.BestFitColumns();
                                    });
                                }
                            }
                            catch (Exception ex)
                            {
                                string hataStr = ex.Message;
                                progress.Report(() => {
                                    row[dataColumnName] = hataStr; DataRow hRow = dtDetay.NewRow();
                                    hRow["Location"] = locationStr; hRow["ID-no."] = "Addr: " + primaryAdres;
                                    if (Settings.Default.language == 0) hRow["Description"] = "Bağlantı Hatası: " + hataStr;
                                    else hRow["Description"] = "Connection Error: " + hataStr;
                                    hRow["Date"] = DateTime.Now.ToShortDateString(); hRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                    dtDetay.Rows.Add(hRow); gridView2.BestFitColumns();
                                });
                            }
                            finally { if (hPort.IsOpen) hPort.Close(); }

                            // The row is refreshed after every meter, whatever the outcome, so its
                            // final text and any identity fields appear at once.
                            progress.Report(() => { gridView1.RefreshRow(rowHandle); gridView1.BestFitColumns(); });
                        }
                    }
                }, token);
            }
            catch (OperationCanceledException) { }
            finally
            {
                // The `finally` runs on the UI thread because the await resumes on the captured
                // context. That makes touching the cursor, grid and label here direct.
                Cursor.Current = Cursors.Default; gridView1.LayoutChanged();
                if (token.IsCancellationRequested)
                {
                    MessageBox.Show(Localizations.Localization.msg23, Localizations.Localization.cap9, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    // The English text puts the success count `{1}` before the total `{0}`. For
                    // example, 2 successes out of 5 selected read "completed for 2 of 5".
                    if (Settings.Default.language == 0) lblStatus.Text = string.Format("Seçilen {0} adet sayaçtan geçerli Primary adrese sahip {1} tanesi başarıyla okundu.", toplamSecilen, basariliSayac);
                    else lblStatus.Text = string.Format("Direct primary reading completed for {1} of {0} selected meters.", toplamSecilen, basariliSayac);
                    MessageBox.Show(Localizations.Localization.msg29, Localizations.Localization.cap10, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                // Clearing `_cts` lets either handler start a new run.
                _cts.Dispose(); _cts = null;
            }
        }

        /// <summary>
        /// Asks whether to clear the meter list, checks the chosen port and baud rate, then scans
        /// the bus on that one port. A scan error replaces the summary with an error message.
        /// </summary>
        private async void simpleButton5_Click(object sender, EventArgs e)
        {
            bool listeyiTemizle = false;
            // The clear question is asked only when the list already has rows. Cancel ends the
            // handler before anything else happens.
            if (dt != null && dt.Rows.Count > 0)
            {
                DialogResult secim = MessageBox.Show(Settings.Default.language == 0 ? "Mevcut sayaç listesi silinsin mi?\n\n[Evet]: Listeyi temizler ve yeni bulunanları ekler.\n[Hayır]: Mevcut listeyi korur, bulunanları altına ekler." : "Do you want to clear the current meter list?\n\n[Yes]: Clears the list and adds newly found ones.\n[No]: Keeps the current list and appends new ones.", Localizations.Localization.cap9, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (secim == DialogResult.Cancel) return; if (secim == DialogResult.Yes) listeyiTemizle = true;
            }

            // The port check comes after the question, but the rows are cleared only further down.
            // So a Yes answer with no port chosen leaves the list as it was.
            if (cmbComPort.SelectedItem == null || string.IsNullOrEmpty(cmbComPort.Text) || cmbBaudRate.SelectedItem == null || string.IsNullOrEmpty(cmbBaudRate.Text))
            {
                if (Settings.Default.language == 0) MessageBox.Show("Lütfen geçerli bir Seri Port (COM) ve Baud Hızı seçiniz!", Localizations.Localization.cap4, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else MessageBox.Show("Please select a valid serial port (COM) and baud rate!", Localizations.Localization.cap4, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // This guard sits after both dialogs, so a run already in progress still lets the user
            // answer them and only then returns.
            if (_cts != null) return;
            _cts = new CancellationTokenSource(); var token = _cts.Token; int bulunanSayacSayisi = 0; Cursor.Current = Cursors.WaitCursor;

            string portName = cmbComPort.Text.Trim(); int baudRate = 2400; int.TryParse(cmbBaudRate.Text, out baudRate);
            int waitTime = 100; if (!string.IsNullOrEmpty(txtWaitTime.Text)) int.TryParse(txtWaitTime.Text, out waitTime);

            // Column names are probed on `dt` in the same way as in the primary read. They are
            // passed to the search so that it can fill rows of either language.
            string serialColumnName = dt.Columns.Contains("Seri No") ? "Seri No" : "Serial No";
            string primaryColumnName = dt.Columns.Contains("Primary Adres") ? "Primary Adres" : "Primary Addres";
            string portColumnName = "Port"; string baudColumnName = dt.Columns.Contains("Baud Hızı") ? "Baud Hızı" : "Baud Rate"; string dataColumnName = "Data";

            DataTable dtDetay = new DataTable();
            dtDetay.Columns.Add("Location", typeof(string)); dtDetay.Columns.Add("Addr.", typeof(int));
            dtDetay.Columns.Add("ID-no.", typeof(string)); dtDetay.Columns.Add("Man", typeof(string));
            dtDetay.Columns.Add("No", typeof(int)); dtDetay.Columns.Add("Value", typeof(string));
            dtDetay.Columns.Add("Unit", typeof(string)); dtDetay.Columns.Add("Description", typeof(string));
            dtDetay.Columns.Add("Type", typeof(string)); dtDetay.Columns.Add("Module", typeof(int));
            dtDetay.Columns.Add("St.-No.", typeof(int)); dtDetay.Columns.Add("Tariff", typeof(int));
            dtDetay.Columns.Add("Date", typeof(string)); dtDetay.Columns.Add("Time", typeof(string));
            gridControl2.DataSource = dtDetay;

            if (listeyiTemizle && dt != null)
            {
                // The rows are cleared only after every check has passed, and before the scan
                // starts adding the meters it finds.
                dt.Rows.Clear();
            }

            IProgress<Action> progress = new Progress<Action>(action => action());
            // Set by the worker when the port or the scan fails, and shown instead of the summary.
            string taramaHatasi = null;

            try
            {
                await Task.Run(() => {
                    // Unlike the primary read, the whole scan shares one open port and one
                    // `SerialCommunication` instance.
                    SerialCommunication hSerialComm = new SerialCommunication();
                    using (SerialPort hPort = new SerialPort(portName, baudRate, Parity.Even, 8, StopBits.One))
                    {
                        try
                        {
                            hPort.ReadTimeout = 2000; hPort.WriteTimeout = 2000;
                            hPort.Open(); System.Threading.Thread.Sleep(100);

                            // Clearing both buffers right after opening keeps leftover bytes out
                            // of the first exchange.
                            if (hPort.IsOpen) { hPort.DiscardInBuffer(); hPort.DiscardOutBuffer(); }

                            progress.Report(() => {
                                if (Settings.Default.language == 0) { LogHaberlesme(rchHexKod, string.Format("Baud hızını ara {0}!", baudRate), null, Color.Black); LogHaberlesme(rchHexKod, "Slave ID araması başladı!!", null, Color.Black); }
                                else { LogHaberlesme(rchHexKod, string.Format("Search baud rate {0}!", baudRate), null, Color.Black); LogHaberlesme(rchHexKod, "Slave ID search started!", null, Color.Black); }
                            });

                            byte[] broadcastReset = MBusFrameBuilder.CreateShortFrame(0x40, 0xFF);
                            progress.Report(() => { LogHaberlesme(rchHexKod, "TX-buffer:", broadcastReset, Color.Blue); });
                            // The broadcast frame is written directly without reading a reply,
                            // followed by a 200 ms pause before the search starts.
                            hPort.Write(broadcastReset, 0, broadcastReset.Length); System.Threading.Thread.Sleep(200);

                            // One set is created for the whole scan and passed into every level of
                            // the recursive search, so it lasts across the recursion.
                            HashSet<string> taranmisAdresler = new HashSet<string>();
                            // The search starts from an empty prefix. `bulunanSayacSayisi` is
                            // passed by ref, so whatever the search counts is read in the summary
                            // in the `finally`.
                            MbusGercekRecursiveWildcardArama("", hPort, hSerialComm, token, progress, waitTime, taranmisAdresler, ref bulunanSayacSayisi, serialColumnName, primaryColumnName, portColumnName, baudColumnName, dataColumnName, portName, baudRate, dtDetay, dt);

                            progress.Report(() => { if (Settings.Default.language == 0) LogHaberlesme(rchHexKod, "Slave ID araması bitti!!", null, Color.Black); else LogHaberlesme(rchHexKod, "Slave ID search finished!", null, Color.Black); });
                        }
                        catch (Exception ex)
                        {
                            string hataStr;
                            bool trLang = Settings.Default.language == 0;

                            // The exception type picks the text. `IOException` or
                            // `ArgumentException` gives "port does not exist",
                            // `UnauthorizedAccessException` gives "denied or in use", and anything
                            // else shows the exception's type name.
                            if (ex is System.IO.IOException || ex is ArgumentException)
                            {
                                hataStr = trLang ? "Bağlantı Hatası: '" + portName + "' bağlantı noktası yok." : "Connection Error: The port '" + portName + "' does not exist.";
                            }
                            else if (ex is UnauthorizedAccessException)
                            {
                                hataStr = trLang ? "Bağlantı Hatası: '" + portName + "' bağlantı noktasına erişim engellendi veya kullanımda." : "Connection Error: Access to '" + portName + "' is denied or already in use.";
                            }
                            else
                            {
                                hataStr = trLang ? "Bağlantı Hatası: Cihaz ile iletişim kurulamadı (" + ex.GetType().Name + ")." : "Connection Error: Failed to communicate with device (" + ex.GetType().Name + ").";
                            }

                            taramaHatasi = hataStr;
                            // The error also becomes a "SCAN ERROR" row in the detail grid, so it
                            // stays visible after the message box closes.
                            progress.Report(() => {
                                DataRow hataRow = dtDetay.NewRow();
                                if (Settings.Default.language == 0) hataRow["Location"] = "TARAMA HATASI";
                                else hataRow["Location"] = "SCAN ERROR";

                                hataRow["Description"] = "Hata: " + hataStr;
                                hataRow["Date"] = DateTime.Now.ToShortDateString(); hataRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                dtDetay.Rows.Add(hataRow); gridView2.BestFitColumns();
                            });
                        }
                        finally { if (hPort.IsOpen) hPort.Close(); }
                    }
                }, token);
            }
            catch (OperationCanceledException) { }
            finally
            {
                Cursor.Current = Cursors.Default; gridView1.LayoutChanged();
                // Cancellation is checked first, then a scan error, and only then the count
                // summary. A cancelled scan with an error shows just the cancel message.
                if (token.IsCancellationRequested)
                {
                    MessageBox.Show(Localizations.Localization.msg23, Localizations.Localization.cap9, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else if (taramaHatasi != null)
                {
                    lblStatus.Text = taramaHatasi;
                    MessageBox.Show(taramaHatasi, Localizations.Localization.cap6, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    if (Settings.Default.language == 0) lblStatus.Text = string.Format("Tarama tamamlandı. Toplam {0} adet sayaç başarıyla keşfedildi.", bulunanSayacSayisi);
                    else lblStatus.Text = string.Format("Search finished. Total {0} slaves discovered on the bus.", bulunanSayacSayisi);

                    MessageBox.Show(Settings.Default.language == 0 ? "Wildcard arama işlemi başarıyla tamamlandı." : "Wildcard search operation successfully completed.", Settings.Default.language == 0 ? "Arama Sonucu" : "Search Result", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                // `_cts` is disposed and cleared on every path out of the handler, so the next
                // click of either handler can start.
                _cts.Dispose(); _cts = null;
            }
        }
    }
}
