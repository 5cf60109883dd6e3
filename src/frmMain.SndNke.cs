/*
 * Sends the M-Bus SND_NKE reset (control byte 0x40) to meters over serial ports and records the
 * outcome in two grids. One handler walks the rows selected in gridView1 and resets each meter on
 * that row's own port and baud rate. It addresses a meter at its primary address or, when it has
 * none, selects it by serial number first and then addresses 0xFD. The other handler writes one
 * broadcast frame to address 0xFF on the port chosen in the combo boxes and reads no reply. Both
 * run the serial work inside Task.Run, hand every grid and log update back to the UI thread
 * through an IProgress<Action>, and share the _cts field, which must be null for a run to start
 * and is disposed and cleared when it ends.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace JALLETEC
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Resets each selected meter in turn. The UI thread gathers settings and builds the log
        /// table, a worker thread does all port I/O, and the finally block reports how many meters
        /// answered the reset with 0xE5.
        /// </summary>
        private async void sNDNKEToAddrToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Checked before _cts is taken, so a click with nothing selected only warns and leaves
            // no token source behind.
            if (gridView1.SelectedRowsCount == 0)
            {
                MessageBox.Show(Localizations.Localization.msg28, Localizations.Localization.cap4,
                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // A non-null _cts means a run is already in progress, and this click is then dropped
            // silently. The field is cleared only in the finally block below, so every path after
            // it is set must reach that block.
            if (_cts != null) return;
            _cts = new CancellationTokenSource();
            CancellationToken token = _cts.Token;
            // Incremented on the worker thread for each acknowledged reset and read only after the
            // await, when the worker has finished.
            int basariliSayac = 0;
            // Taken before negative handles and empty rows are skipped, so the final status can
            // report more meters selected than were actually tried.
            int toplamSecilen = gridView1.SelectedRowsCount;

            Cursor.Current = Cursors.WaitCursor;

            // These names are taken in whichever language dt was built or loaded in. The primary
            // address column is accepted under either spelling.
            string serialColumnName = dt.Columns.Contains("Seri No") ? "Seri No" : "Serial No";
            string primaryColumnName = dt.Columns.Contains("Primary Adres") ? "Primary Adres" : "Primary Addres";
            string dataColumnName = "Data";
            string portColumnName = "Port";
            string baudColumnName = dt.Columns.Contains("Baud Hızı") ? "Baud Hızı" : "Baud Rate";

            // A fresh log table for each run. Of its columns, this method fills only Location,
            // Addr., ID-no., Description, Date and Time.
            DataTable dtDetay = new DataTable();
            dtDetay.Columns.Add("Location", typeof(string));
            dtDetay.Columns.Add("Addr.", typeof(int));
            dtDetay.Columns.Add("ID-no.", typeof(string));
            dtDetay.Columns.Add("Man", typeof(string));
            dtDetay.Columns.Add("No", typeof(int));
            dtDetay.Columns.Add("Value", typeof(string));
            dtDetay.Columns.Add("Unit", typeof(string));
            dtDetay.Columns.Add("Description", typeof(string));
            dtDetay.Columns.Add("Type", typeof(string));
            dtDetay.Columns.Add("Module", typeof(int));
            dtDetay.Columns.Add("St.-No.", typeof(int));
            dtDetay.Columns.Add("Tariff", typeof(int));
            dtDetay.Columns.Add("Date", typeof(string));
            dtDetay.Columns.Add("Time", typeof(string));

            // Binding the new table here drops the previous run's detail log from gridControl2.
            gridControl2.DataSource = dtDetay;

            // Handles are copied before the worker starts, so changing the selection during the
            // run does not change which meters are reset.
            int[] selectedRowHandles = gridView1.GetSelectedRows();

            // Retries per meter. The default of 3 applies when the box is empty; otherwise the
            // parsed text decides the count.
            int denemeSayisi = 3;
            if (!string.IsNullOrEmpty(txtNumberOfTry.Text))
                int.TryParse(txtNumberOfTry.Text, out denemeSayisi);

            // Pause after each SND_NKE reply, in milliseconds. It is raised to at least 150 before
            // use, so 0 or an unparsable entry ends up as 150.
            int waitTime = 100;
            if (!string.IsNullOrEmpty(txtWaitTime.Text))
                int.TryParse(txtWaitTime.Text, out waitTime);

            // 2. UI İŞLEMLERİ İÇİN PROGRESS TANIMLAMASI
            IProgress<Action> progress = new Progress<Action>(action => action.Invoke());

            try
            {
                // 3. ARKA PLANA AĞIR İŞLERİ DEVRET
                await Task.Run(() =>
                {
                    // Meters are handled one after another on the worker thread, and each one
                    // opens and closes its own port. Cancellation is checked once per meter and
                    // once per attempt, and it ends the loop by returning, not by throwing.
                    foreach (int rowHandle in selectedRowHandles)
                    {
                        if (token.IsCancellationRequested)
                            return;

                        // Negative handles are skipped without a log entry or a status change.
                        if (rowHandle < 0)
                            continue;

                        DataRow row = null;
                        string locationStr = string.Empty;

                        // Invoke runs this lambda on the UI thread and waits for it, so row and
                        // locationStr are set right after this call.
                        Invoke((Action)(() =>
                        {
                            row = gridView1.GetDataRow(rowHandle);
                            // The Location value in the log comes from whatever column gridView1
                            // shows first, not from a named column.
                            object locObj = gridView1.GetRowCellValue(rowHandle, gridView1.GetVisibleColumn(0));
                            locationStr = locObj != null ? locObj.ToString() : string.Empty;
                        }));

                        // Invoke has run the lookup, so row is null only for a handle that shows no data
                        // row. That meter is skipped below with no log entry.
                        if (row == null)
                            continue;

                        // Serial and port are trimmed. A DBNull cell converts to an empty string
                        // and so counts as missing in the check below.
                        string serialNo = System.Convert.ToString(row[serialColumnName])?.Trim() ?? string.Empty;
                        string portName = System.Convert.ToString(row[portColumnName])?.Trim() ?? string.Empty;
                        int primaryAdres = 0;

                        // If dt has neither address spelling, primaryAdres stays 0 and the meter
                        // can only be reached through its serial number.
                        if (dt.Columns.Contains(primaryColumnName))
                        {
                            // A blank or non-numeric address parses to 0, which the checks below
                            // treat as having no primary address.
                            int.TryParse(System.Convert.ToString(row[primaryColumnName]), out primaryAdres);
                        }

                        int baudRate = 2400;
                        string baudStr = System.Convert.ToString(row[baudColumnName]);
                        // Falls back to 2400 baud when the cell is empty, not a number or not
                        // positive; for example "0" and "abc" both give 2400.
                        if (!int.TryParse(baudStr, out baudRate) || baudRate <= 0) baudRate = 2400;

                        // A meter is usable with a port name and either a positive primary address
                        // or a serial number. Otherwise it is marked with msg18 and no frame is
                        // sent.
                        if (string.IsNullOrEmpty(portName) || (primaryAdres <= 0 && string.IsNullOrEmpty(serialNo)))
                        {
                            string hataMesaji = Localizations.Localization.msg18;
                            // Report posts the action to the UI thread and returns at once, so the
                            // worker moves on to the next meter while these row and log updates
                            // are still queued.
                            progress.Report(() =>
                            {
                                row[dataColumnName] = hataMesaji;
                                DataRow logRow = dtDetay.NewRow();
                                logRow["Location"] = locationStr;
                                logRow["ID-no."] = serialNo;
                                logRow["Description"] = hataMesaji;
                                logRow["Date"] = DateTime.Now.ToShortDateString();
                                logRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                dtDetay.Rows.Add(logRow);
                                gridView1.RefreshRow(rowHandle);
                                gridView2.BestFitColumns();
                            });
                        }
                        else
                        {
                            bool basarili = false;
                            // Fallback reason, used only if no attempt records a more specific
                            // one. Unlike the later reasons, it does not switch on the language
                            // setting.
                            string sonHataMesaji = "SND_NKE Başarısız!";
                            SerialCommunication serialComm = new SerialCommunication();

                            // 8 data bits, even parity and one stop bit, the framing M-Bus uses on
                            // serial lines. The using block disposes the port before the next
                            // meter is tried.
                            using (SerialPort port = new SerialPort(portName, baudRate, Parity.Even, 8, StopBits.One))
                            {
                                try
                                {
                                    // 2.5 s timeouts limit how long a silent meter can hold up
                                    // each read or write.
                                    port.ReadTimeout = 2500;
                                    port.WriteTimeout = 2500;
                                    port.Open();
                                    // Short settling time after opening, before the first frame is
                                    // written.
                                    Thread.Sleep(100);

                                    // Attempt numbers run from 1 to denemeSayisi. For example,
                                    // with 3 tries a meter that never answers gets three selection
                                    // or reset attempts before its last reason is logged.
                                    foreach (int deneme in Enumerable.Range(1, denemeSayisi))
                                    {
                                        if (token.IsCancellationRequested)
                                            break;

                                        // 1. DENEME BİLGİSİNİ ARAYÜZE BAS!
                                        progress.Report(() =>
                                        {
                                            // Language 0 selects the Turkish texts here and in
                                            // every later language check; any other value gives
                                            // English.
                                            if (Settings.Default.language == 0)
                                            {
                                                row[dataColumnName] = deneme == 1 ? "SND_NKE Gönderiliyor..." : $"SND_NKE (Deneme {deneme})...";
                                                gridView1.RefreshRow(rowHandle);
                                            }
                                            else
                                            {
                                                row[dataColumnName] = deneme == 1 ? "SND_NKE Sending..." : $"SND_NKE (Try Count {deneme})...";
                                                gridView1.RefreshRow(rowHandle);
                                            }
                                        });

                                        try
                                        {
                                            if (port.IsOpen)
                                            {
                                                // Clears stale bytes from an earlier attempt or
                                                // meter, so the reply read next belongs to this
                                                // frame.
                                                port.DiscardInBuffer();
                                                port.DiscardOutBuffer();
                                            }

                                            bool snkReceived = false;

                                            // A positive primary address needs no selection, so
                                            // the reset goes straight to that address. Without
                                            // one, the meter is first selected by its serial
                                            // number, and the reset is then sent to 0xFD, the
                                            // M-Bus address of the currently selected slave.
                                            if (primaryAdres > 0)
                                            {
                                                snkReceived = true;
                                            }
                                            else
                                            {
                                                // The selection frame is built from the serial
                                                // number alone. Its TX and RX bytes are shown in
                                                // rchHexKod, tagged with the attempt number.
                                                byte[] selectFrame = MBusFrameBuilder.CreateSelectionFrame(serialNo);
                                                progress.Report(() =>
                                                {
                                                    if (Settings.Default.language == 0)
                                                        LogHaberlesme(rchHexKod, $"TX-buffer (Deneme {deneme}):", selectFrame, Color.Blue);
                                                    else
                                                        LogHaberlesme(rchHexKod, $"TX-buffer (Try Count {deneme}):", selectFrame, Color.Blue);
                                                });

                                                byte[] ackResponse = serialComm.SendAndReceiveData(port, selectFrame);
                                                progress.Report(() =>
                                                {
                                                    if (Settings.Default.language == 0)
                                                        LogHaberlesme(rchHexKod, $"RX-buffer (Deneme {deneme}):", ackResponse, Color.Green);
                                                    else
                                                        LogHaberlesme(rchHexKod, $"RX-buffer (Try Count {deneme}):", ackResponse, Color.Green);
                                                });

                                                // 0xE5 is the M-Bus single-character
                                                // acknowledgement. Only the first byte of the reply
                                                // is checked, so a null reply or any other first
                                                // byte counts as a failed selection.
                                                if (ackResponse != null && ackResponse[0] == 0xE5)
                                                {
                                                    snkReceived = true;
                                                }
                                                else
                                                {
                                                    if (Settings.Default.language == 0)
                                                        sonHataMesaji = "Sayaç Seçilemedi (E5 Alınamadı)!";
                                                    else
                                                        sonHataMesaji = "Meter Could Not Be Selected (E5 Could Not Be Retrieved)!";
                                                    // With attempts left, the loop waits 400 ms and
                                                    // retries, skipping the 500 ms pause at the end of
                                                    // the attempt. On the last attempt it falls through
                                                    // with snkReceived false, so no reset is sent and
                                                    // the stored reason is logged after the loop.
                                                    if (deneme < denemeSayisi)
                                                    {
                                                        Thread.Sleep(400);
                                                        continue;
                                                    }
                                                }
                                            }

                                            if (snkReceived)
                                            {
                                                // Gap between the selection acknowledgement and the
                                                // reset frame.
                                                Thread.Sleep(150);

                                                // For example, primaryAdres 5 sends the reset to
                                                // address 5, while primaryAdres 0 sends it to 0xFD
                                                // after the selection above succeeded.
                                                byte nkeDestAddr = primaryAdres > 0 ? (byte)primaryAdres : (byte)0xFD;

                                                // SND_NKE ÇERÇEVESİ: Control = 0x40 (64)
                                                byte[] requestFrame = MBusFrameBuilder.CreateShortFrame(0x40, nkeDestAddr);

                                                progress.Report(() =>
                                                {
                                                    LogHaberlesme(rchHexKod, "TX-buffer (SND_NKE):", requestFrame, Color.Blue);
                                                });

                                                // The reply is logged in rchHexKod before it is
                                                // judged.
                                                byte[] nkeResponse = serialComm.SendAndReceiveData(port, requestFrame);

                                                progress.Report(() =>
                                                {
                                                    LogHaberlesme(rchHexKod, "RX-buffer (SND_NKE):", nkeResponse, Color.Green);
                                                });

                                                // Waits at least 150 ms after the reply, whether or
                                                // not it was an acknowledgement; for example, a wait
                                                // entry of 100 gives 150 and one of 400 gives 400.
                                                Thread.Sleep(waitTime < 150 ? 150 : waitTime);

                                                // Only a reply starting with 0xE5 counts as a
                                                // successful reset. It writes one success row,
                                                // increments the counter and stops retrying this
                                                // meter.
                                                if (nkeResponse != null && nkeResponse[0] == 0xE5)
                                                {
                                                    progress.Report(() =>
                                                    {
                                                        if (Settings.Default.language == 0)
                                                            row[dataColumnName] = "Resetlendi (E5)";
                                                        else
                                                            row[dataColumnName] = "Reset (E5)";
                                                        DataRow logRow = dtDetay.NewRow();
                                                        logRow["Location"] = locationStr;
                                                        logRow["Addr."] = primaryAdres;
                                                        logRow["ID-no."] = serialNo;
                                                        if (Settings.Default.language == 0)
                                                            logRow["Description"] = "SND_NKE Komutu Başarılı (Uygulama Sıfırlandı)";
                                                        else
                                                            logRow["Description"] = "SND_NKE Command Successful (Application Reset)";
                                                        logRow["Date"] = DateTime.Now.ToShortDateString();
                                                        logRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                                        dtDetay.Rows.Add(logRow);
                                                        gridView2.BestFitColumns();
                                                    });
                                                    basariliSayac++;
                                                    basarili = true;
                                                    break;
                                                }
                                                else
                                                {
                                                    // A missing or non-E5 reply becomes the stored
                                                    // reason. The next attempt repeats the whole
                                                    // sequence, including selection by serial number.
                                                    if (Settings.Default.language == 0)
                                                        sonHataMesaji = "SND_NKE Yanıt Vermedi (Timeout)!";
                                                    else
                                                        sonHataMesaji = "SND_NKE Did Not Respond (Timeout)!";
                                                }
                                            }
                                        }
                                        catch (Exception exSend)
                                        {
                                            // An exception thrown while sending or reading during
                                            // this attempt becomes the stored reason and is logged
                                            // in red. The loop then moves on to the next attempt
                                            // instead of ending the meter.
                                            sonHataMesaji = exSend.Message;
                                            progress.Report(() =>
                                            {
                                                if (Settings.Default.language == 0)
                                                    LogHaberlesme(rchHexKod, $"Deneme {deneme} Hatası: {exSend.Message}", null, Color.Red);
                                                else
                                                    LogHaberlesme(rchHexKod, $"Try Count {deneme} Error: {exSend.Message}", null, Color.Red);
                                            });
                                        }

                                        // 500 ms between attempts, skipped after the last attempt
                                        // and after a success.
                                        if (!basarili && deneme < denemeSayisi)
                                        {
                                            Thread.Sleep(500);
                                        }
                                    }

                                    // One failure row per meter, written only after every attempt
                                    // has failed. A cancelled run leaves the meter's last progress
                                    // text in its Data cell instead.
                                    if (!basarili && !token.IsCancellationRequested)
                                    {
                                        progress.Report(() =>
                                        {
                                            row[dataColumnName] = sonHataMesaji;
                                            DataRow logRow = dtDetay.NewRow();
                                            logRow["Location"] = locationStr;
                                            // ID-no. shows the primary address when there is one,
                                            // since that is what was addressed, and the serial
                                            // number otherwise.
                                            logRow["ID-no."] = primaryAdres > 0 ? "Addr: " + primaryAdres : serialNo;
                                            logRow["Description"] = sonHataMesaji;
                                            logRow["Date"] = DateTime.Now.ToShortDateString();
                                            logRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                            dtDetay.Rows.Add(logRow);
                                            gridView2.BestFitColumns();
                                        });
                                    }
                                }
                                catch (Exception exPort)
                                {
                                    // Reached when the port cannot be opened, for example a
                                    // missing or busy COM port, or when a step outside the
                                    // per-attempt try throws. The message replaces the meter's
                                    // Data cell and is logged as a connection error.
                                    string hataStr = exPort.Message;
                                    progress.Report(() =>
                                    {
                                        row[dataColumnName] = hataStr;
                                        DataRow logRow = dtDetay.NewRow();
                                        logRow["Location"] = locationStr;
                                        logRow["ID-no."] = primaryAdres > 0 ? "Addr: " + primaryAdres : serialNo;
                                        if (Settings.Default.language == 0)
                                            logRow["Description"] = "Bağlantı Hatası: " + hataStr;
                                        else
                                            logRow["Description"] = "Connection Error: " + hataStr;
                                        logRow["Date"] = DateTime.Now.ToShortDateString();
                                        logRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                        dtDetay.Rows.Add(logRow);
                                        gridView2.BestFitColumns();
                                    });
                                }
                                finally
                                {
                                    // Closed here so the next meter can open the same COM port.
                                    // The using block disposes it right after.
                                    if (port.IsOpen) port.Close();
                                }

                                // Queued for every meter that reached the port stage, success or
                                // failure, so its Data cell is redrawn.
                                progress.Report(() =>
                                {
                                    gridView1.RefreshRow(rowHandle);
                                    gridView1.BestFitColumns();
                                });
                            }
                        }
                    }
                }, token);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Runs on the UI thread after the worker ends. The lambda returns on cancellation
                // instead of throwing, so the empty catch above only sees a token that was already
                // cancelled when Task.Run would have started the work.
                Cursor.Current = Cursors.Default;
                gridView1.LayoutChanged();
                // On cancellation, only the warning is shown and the status label keeps its
                // previous text.
                if (token.IsCancellationRequested)
                {
                    MessageBox.Show(JALLETEC.Localizations.Localization.msg23, JALLETEC.Localizations.Localization.cap9,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    if (Settings.Default.language == 0)
                    {
                        // For example, 5 selected with 3 acknowledged gives 3 of 5. Skipped rows
                        // and failures both count only in the total.
                        lblStatus.Text = $"Seçilen {toplamSecilen} adet sayaçtan {basariliSayac} tanesine SND_NKE başarıyla uygulandı.";
                        MessageBox.Show($"SND_NKE sıfırlama işlemi tamamlandı.",
                                        "İşlem Sonucu", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        lblStatus.Text = $"SND_NKE successfully applied to {basariliSayac} of {toplamSecilen} selected meters.";
                        MessageBox.Show($"The SND_NKE reset process is complete.",
                                        "Transaction Result", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                // Clearing _cts lets the next click on either handler start a new run.
                _cts.Dispose();
                _cts = null;
            }
        }

        /// <summary>
        /// Broadcasts one SND_NKE to address 0xFF on the port and baud rate chosen in the combo
        /// boxes, not the per-row settings. Meters do not answer a broadcast, so the frame is
        /// written once with no read and no retry, and success means only that the write returned.
        /// </summary>
        private async void sNDNKEToAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A missing or empty meter table stops the broadcast before any port is touched.
            if (dt == null || dt.Rows.Count == 0)
            {
                MessageBox.Show(JALLETEC.Localizations.Localization.msg17, JALLETEC.Localizations.Localization.cap4,
                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Both port and baud rate need a selected item and non-empty text.
            if (cmbComPort.SelectedItem == null || string.IsNullOrEmpty(cmbComPort.Text) ||
                cmbBaudRate.SelectedItem == null || string.IsNullOrEmpty(cmbBaudRate.Text))
            {
                if (Settings.Default.language == 0)
                    MessageBox.Show("Lütfen geçerli bir Seri Port (COM) ve Baud Hızı seçiniz!", Localizations.Localization.cap4, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else
                    MessageBox.Show("Please select a valid serial port (COM) and baud rate!", Localizations.Localization.cap4, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Same single-run guard as the per-meter reset, using the shared _cts field.
            if (_cts != null) return;
            _cts = new CancellationTokenSource();
            CancellationToken token = _cts.Token;

            Cursor.Current = Cursors.WaitCursor;
            // The port name comes from the combo box text, trimmed, and the same name appears in
            // the final status and error texts.
            string portName = cmbComPort.Text.Trim();
            int baudRate = 2400;
            int.TryParse(cmbBaudRate.Text, out baudRate);

            DataTable dtDetay = new DataTable();
            dtDetay.Columns.Add("Location", typeof(string));
            dtDetay.Columns.Add("Addr.", typeof(int));
            dtDetay.Columns.Add("ID-no.", typeof(string));
            dtDetay.Columns.Add("Man", typeof(string));
            dtDetay.Columns.Add("No", typeof(int));
            dtDetay.Columns.Add("Value", typeof(string));
            dtDetay.Columns.Add("Unit", typeof(string));
            dtDetay.Columns.Add("Description", typeof(string));
            dtDetay.Columns.Add("Type", typeof(string));
            dtDetay.Columns.Add("Module", typeof(int));
            dtDetay.Columns.Add("St.-No.", typeof(int));
            dtDetay.Columns.Add("Tariff", typeof(int));
            dtDetay.Columns.Add("Date", typeof(string));
            dtDetay.Columns.Add("Time", typeof(string));

            gridControl2.DataSource = dtDetay;

            // Same clamp as the per-meter reset: the pause after sending is never shorter than 150
            // ms.
            int waitTime = 100;
            if (!string.IsNullOrEmpty(txtWaitTime.Text))
                int.TryParse(txtWaitTime.Text, out waitTime);

            // 2. UI İŞLEMLERİ İÇİN PROGRESS TANIMLAMASI
            IProgress<Action> progress = new Progress<Action>(action => action.Invoke());
            // Set by the worker when the port cannot be opened or written, and shown instead of
            // the success message.
            string gonderimHatasi = null;

            try
            {
                // 3. ARKA PLANA AĞIR İŞLERİ DEVRET
                await Task.Run(() =>
                {
                    SerialCommunication serialComm = new SerialCommunication();
                    // Same 8E1 framing as the per-meter reset, but with shorter 1.5 s timeouts,
                    // and only one port is opened for the whole broadcast.
                    using (SerialPort port = new SerialPort(portName, baudRate, Parity.Even, 8, StopBits.One))
                    {
                        try
                        {
                            port.ReadTimeout = 1500;
                            port.WriteTimeout = 1500;
                            port.Open();
                            // 150 ms settling time after opening; stale buffered bytes are then
                            // dropped.
                            Thread.Sleep(150);

                            if (port.IsOpen)
                            {
                                port.DiscardInBuffer();
                                port.DiscardOutBuffer();
                            }

                            // SND_NKE ALL PAKETİ: Control = 0x40 (64), Address = 0xFF (255)
                            byte[] broadcastResetFrame = MBusFrameBuilder.CreateShortFrame(0x40, 0xFF);

                            progress.Report(() =>
                            {
                                if (Settings.Default.language == 0)
                                    LogHaberlesme(rchHexKod, "TX-buffer (SND_NKE ALL - TEK SEFER):", broadcastResetFrame, Color.Blue);
                                else
                                    LogHaberlesme(rchHexKod, "TX-buffer (SND_NKE ALL - ONE-TIME):", broadcastResetFrame, Color.Blue);
                            });

                            // Written directly instead of through SerialCommunication because no
                            // reply is expected, and nothing is read back.
                            port.Write(broadcastResetFrame, 0, broadcastResetFrame.Length);

                            // Gives the line time to carry the frame before the port is closed,
                            // with the same 150 ms minimum as above.
                            Thread.Sleep(waitTime < 150 ? 150 : waitTime);

                            // Success is logged once the write has returned and the pause has
                            // ended. It does not show that any meter carried out the reset.
                            progress.Report(() =>
                            {
                                DataRow logRow = dtDetay.NewRow();
                                if (Settings.Default.language == 0)
                                    logRow["Location"] = "TÜM PORT / HAT";
                                else
                                    logRow["Location"] = "ALL PORTS / LINES";
                                logRow["Addr."] = 255;
                                logRow["ID-no."] = "BROADCAST";
                                if (Settings.Default.language == 0)
                                    logRow["Description"] = "SND_NKE ALL (Genel Reset) Komutu Tek Seferde Hatta Başarıyla Gönderildi.";
                                else
                                    logRow["Description"] = "The SND_NKE ALL (General Reset) command was successfully sent to the line in a single attempt.";
                                logRow["Date"] = DateTime.Now.ToShortDateString();
                                logRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                dtDetay.Rows.Add(logRow);
                                gridView2.BestFitColumns();
                            });
                        }
                        catch (Exception ex)
                        {
                            string hataStr = ex.Message;
                            // Written on the worker thread and read in the finally block after the
                            // await, where it selects the error message over the success message.
                            gonderimHatasi = hataStr;
                            progress.Report(() =>
                            {
                                DataRow logRow = dtDetay.NewRow();
                                if (Settings.Default.language == 0)
                                    logRow["Location"] = "PORT HATASI";
                                else
                                    logRow["Location"] = "PORT ERROR";
                                logRow["ID-no."] = "BROADCAST";
                                if (Settings.Default.language == 0)
                                    logRow["Description"] = portName + " Üzerinden Komut Gönderilemedi: " + hataStr;
                                else
                                    logRow["Description"] = portName + " Unable to Send a Command: " + hataStr;
                                logRow["Date"] = DateTime.Now.ToShortDateString();
                                logRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                dtDetay.Rows.Add(logRow);
                                gridView2.BestFitColumns();
                            });
                        }
                        finally
                        {
                            // Closed on success and failure alike before the using block disposes
                            // the port.
                            if (port.IsOpen) port.Close();
                        }
                    }
                }, token);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                Cursor.Current = Cursors.Default;
                gridView1.LayoutChanged();
                // Cancellation takes priority over a send error, and a send error takes priority
                // over the success message.
                if (token.IsCancellationRequested)
                {
                    MessageBox.Show(JALLETEC.Localizations.Localization.msg23, JALLETEC.Localizations.Localization.cap9,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else if (gonderimHatasi != null)
                {
                    // Status label and dialog share one text; for example, a failure on COM3 gives
                    // "COM3 Unable to Send a Command: " followed by the exception message.
                    lblStatus.Text = portName + (Settings.Default.language == 0 ? " Üzerinden Komut Gönderilemedi: " : " Unable to Send a Command: ") + gonderimHatasi;
                    MessageBox.Show(lblStatus.Text, Localizations.Localization.cap6, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    if (Settings.Default.language == 0)
                    {
                        lblStatus.Text = $"{portName} portu üzerinden hat resetleme komutu tek seferde iletildi.";
                        MessageBox.Show($"Genel hat resetleme (SND_NKE ALL) komutu başarıyla gönderildi ve detaylar alt tabloya eklendi.",
                                        "İşlem Sonucu", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        lblStatus.Text = $"Broadcast reset command successfully sent once through port {portName}.";
                        MessageBox.Show($"The general line reset (SND_NKE ALL) command was successfully sent, and the details were added to the table below.",
                                        "Transaction Result", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                // Disposed and cleared on every path through the finally block, so a later click
                // on either handler can start a run.
                _cts.Dispose();
                _cts = null;
            }
        }
    }
}
