/*
 * Sends an application-layer reset to meters over serial ports in one of two ways: one meter at a
 * time for each grid row the user selected, or as a single broadcast frame on one chosen port.
 * Both handlers use the form's _cts field as a busy flag. Each returns at once while the flag is
 * set, and disposes and clears it in its finally block, so a second click while a run is active
 * does nothing. Serial work runs inside Task.Run. Grid cells, the gridControl2 detail table and
 * the hex log are touched only through Progress callbacks or Invoke, which run on the UI thread.
 * Each run builds a fresh detail table, adds rows for the outcomes, and ends with a status label
 * text and a message box.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using System.IO.Ports;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using System.Threading;

namespace JALLETEC
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Resets each selected meter in turn. For each row it reads port, baud, primary address
        /// and serial number, opens its own SerialPort, and selects the meter by serial number when
        /// no address is set. It then sends the reset frame, retrying up to the configured count
        /// until a reply whose first byte is 0xE5 arrives. Results go to the row's Data cell and to
        /// detail rows, and the closing message counts the successes.
        /// </summary>
        private async void applicationResetToAddrToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // This check runs before the _cts guard, so an empty selection shows the warning even
            // while another run is active.
            if (gridView1.SelectedRowsCount == 0)
            {
                MessageBox.Show(Localizations.Localization.msg28, Localizations.Localization.cap4, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // A run is already in progress, so the click is ignored without a message. The field
            // is cleared only in the finally block of this handler or of the broadcast one.
            if (_cts != null) return;
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            // Incremented on the worker thread and read after the await; the await makes the final
            // count visible to the UI thread.
            int basariliSayac = 0;
            // Counts every selected handle, including group rows and rows later skipped or
            // rejected. For example, with five rows selected and two failing or skipped, the
            // closing text reads "3 of 5".
            int toplamSecilen = gridView1.SelectedRowsCount;
            Cursor.Current = Cursors.WaitCursor;

            // Column names follow the language and the spelling used in dt. They must match the
            // columns of the grid's table, or the row lookups below throw.
            string serialColumnName = dt.Columns.Contains("Seri No") ? "Seri No" : "Serial No";
            // This is the only column checked again with Contains before it is read, so a table
            // without it gives address 0 for every row.
            string primaryColumnName = dt.Columns.Contains("Primary Adres") ? "Primary Adres" : "Primary Addres";
            // The "Data" and "Port" names are fixed and must exist in the grid's table. Data
            // receives each meter's progress and final status text.
            string dataColumnName = "Data";
            string portColumnName = "Port";
            string baudColumnName = dt.Columns.Contains("Baud Hızı") ? "Baud Hızı" : "Baud Rate";

            // A new detail table replaces gridControl2's source on every run, so results of an
            // earlier run disappear. This handler fills only Location, Addr., ID-no., Description,
            // Date and Time; the other columns stay empty.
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

            // The handles are copied before the worker starts, so changing the selection during
            // the run doesn't change which rows are processed.
            int[] selectedRowHandles = gridView1.GetSelectedRows();
            // An empty box keeps 3. int.TryParse sets its out value to 0 when parsing fails, so
            // non-numeric text gives zero attempts: the attempt loop doesn't run, and the meter is
            // reported with the generic failure text.
            int denemeSayisi = 3;
            if (!string.IsNullOrEmpty(txtNumberOfTry.Text))
                int.TryParse(txtNumberOfTry.Text, out denemeSayisi);
            // Same parse rule as the attempt count: non-numeric text becomes 0. The value is used
            // only for the wait after each reset frame, which is raised to at least 150 ms, so 0
            // and 100 both wait 150 ms.
            int waitTime = 100;
            if (!string.IsNullOrEmpty(txtWaitTime.Text))
                int.TryParse(txtWaitTime.Text, out waitTime);

            // Progress captures the UI thread's synchronization context here, so each reported
            // Action runs later on the UI thread. Report doesn't wait, so the worker carries on
            // while the grid updates.
            IProgress<Action> progress = new Progress<Action>(action => action.Invoke());

            try
            {
                // The token passed to Task.Run stops only a task that hasn't started yet. Once the
                // task is running, the loop checks the token itself and returns or breaks instead
                // of throwing.
                await Task.Run(() =>
                {
                    foreach (int rowHandle in selectedRowHandles)
                    {
                        // Cancellation ends the whole run before the next row starts; meters
                        // already handled keep their results.
                        if (token.IsCancellationRequested) return;
                        // Negative handles belong to group rows in the DevExpress grid view, which
                        // have no data row.
                        if (rowHandle < 0) continue;

                        DataRow row = null;
                        string locationStr = string.Empty;
                        // Invoke waits until the UI thread has run the lookup.
                        Invoke((Action)(() =>
                        {
                            // locationStr is the text of the first visible column, whichever
                            // column that is, and is copied into each detail row for this meter.
                            row = gridView1.GetDataRow(rowHandle);
                            object locObj = gridView1.GetRowCellValue(rowHandle, gridView1.GetVisibleColumn(0));
                            locationStr = locObj != null ? locObj.ToString() : string.Empty;
                        }));

                        // Invoke has run the lookup, so row is null only for a handle that shows no data
                        // row. That meter is skipped without a detail row.
                        if (row == null) continue;

                        // Convert.ToString turns DBNull into an empty string, so a blank cell
                        // gives an empty serial number or port instead of an exception.
                        string serialNo = Convert.ToString(row[serialColumnName])?.Trim() ?? string.Empty;
                        string comPort = Convert.ToString(row[portColumnName])?.Trim() ?? string.Empty;

                        int primaryAdres = 0;
                        if (dt.Columns.Contains(primaryColumnName))
                        {
                            // If parsing fails the address stays 0, which means "no primary
                            // address". For example, "5" gives 5 and the meter is addressed
                            // directly, while "" falls back to selection by serial number.
                            int.TryParse(Convert.ToString(row[primaryColumnName]), out primaryAdres);
                        }

                        int baudRate = 2400;
                        string baudStr = Convert.ToString(row[baudColumnName]);
                        // Baud text that doesn't parse, or parses to zero or less, uses 2400. For
                        // example, "9600" keeps 9600, while "abc" or "0" gives 2400.
                        if (!int.TryParse(baudStr, out baudRate) || baudRate <= 0) baudRate = 2400;

                        // A row is rejected when it has no port, or neither a primary address nor
                        // a serial number.
                        if (string.IsNullOrEmpty(comPort) || (primaryAdres <= 0 && string.IsNullOrEmpty(serialNo)))
                        {
                            // Example: port "COM3", address 0 and an empty serial number is
                            // rejected. No port is opened, the row's Data cell gets msg18, and the
                            // detail row leaves Addr. empty.
                            string hataMesaji = Localizations.Localization.msg18;
                            progress.Report(() =>
                            {
                                row[dataColumnName] = hataMesaji;
                                DataRow detayRow = dtDetay.NewRow();
                                detayRow["Location"] = locationStr;
                                detayRow["ID-no."] = serialNo;
                                detayRow["Description"] = hataMesaji;
                                detayRow["Date"] = DateTime.Now.ToShortDateString();
                                detayRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                dtDetay.Rows.Add(detayRow);

                                gridView1.RefreshRow(rowHandle);
                                gridView2.BestFitColumns();
                            });
                            continue;
                        }

                        // sonHataMesaji holds the reason for the latest failed attempt and is
                        // overwritten on each attempt, so the failure row shows only the last
                        // reason. It starts as the generic failure text, which stays if no attempt
                        // runs.
                        bool basarili = false;
                        string sonHataMesaji = "";
                        if (Settings.Default.language == 0)
                            sonHataMesaji = "Appl. Reset Başarısız!";
                        else
                            sonHataMesaji = "Appl. Reset Failed!";

                        // Each meter gets its own port. Rows on different COM ports or baud rates
                        // are each opened and closed in turn, and the port is closed in finally
                        // before the next row starts.
                        SerialCommunication serialComm = new SerialCommunication();
                        using (SerialPort port = new SerialPort(comPort, baudRate, Parity.Even, 8, StopBits.One))
                        {
                            try
                            {
                                // If Open fails, for example because the port is missing or busy,
                                // the attempt loop is skipped and control goes to the outer catch,
                                // so opening is not retried.
                                port.ReadTimeout = 2500;
                                port.WriteTimeout = 2500;
                                port.Open();
                                System.Threading.Thread.Sleep(100);

                                // deneme runs from 1 to denemeSayisi. Each closure below captures
                                // its own deneme, because the foreach variable is new on each
                                // iteration.
                                foreach (int deneme in Enumerable.Range(1, denemeSayisi))
                                {
                                    // Breaking here leaves basarili false, but the check after the
                                    // loop suppresses the failure row when the run was cancelled.
                                    if (token.IsCancellationRequested) break;

                                    // Shows the attempt number in the meter's Data cell, for
                                    // example "Appl. Reset (Try Count 2)..." on the second
                                    // attempt.
                                    progress.Report(() =>
                                    {
                                        if (Settings.Default.language == 0)
                                        {
                                            row[dataColumnName] = deneme == 1 ? "Appl. Reset Gönderiliyor..." : $"Appl. Reset (Deneme {deneme})...";
                                            gridView1.RefreshRow(rowHandle);
                                        }
                                        else
                                        {
                                            row[dataColumnName] = deneme == 1 ? "Appl. Reset Sending..." : $"Appl. Reset (Try Count {deneme})...";
                                            gridView1.RefreshRow(rowHandle);
                                        }
                                    });

                                    try
                                    {
                                        if (port.IsOpen)
                                        {
                                            // Clears bytes left over from an earlier attempt, so a
                                            // late reply is not read as the answer to this
                                            // attempt's frame.
                                            port.DiscardInBuffer();
                                            port.DiscardOutBuffer();
                                        }

                                        // --- 1. ADIM: SAYACI SEÇ ---
                                        bool kullaniciSecildi = false;

                                        // A primary address skips the selection step; the reset
                                        // frame below is then addressed with that number.
                                        if (primaryAdres > 0)
                                        {
                                            kullaniciSecildi = true;
                                        }
                                        else
                                        {
                                            // Without a primary address, the meter is selected by
                                            // its serial number using a frame built by
                                            // MBusFrameBuilder. The reset frame below then uses
                                            // 0xFD as its address byte.
                                            byte[] selectFrame = MBusFrameBuilder.CreateSelectionFrame(serialNo);
                                            progress.Report(() => {
                                                if (Settings.Default.language == 0)
                                                    LogHaberlesme(rchHexKod, $"TX-buffer (Seçim Deneme {deneme}):", selectFrame, System.Drawing.Color.Blue);
                                                else
                                                    LogHaberlesme(rchHexKod, $"TX-buffer (Election Try Count {deneme}):", selectFrame, System.Drawing.Color.Blue);
                                            });

                                            byte[] ackResponse = serialComm.SendAndReceiveData(port, selectFrame);
                                            progress.Report(() => {
                                                if (Settings.Default.language == 0)
                                                    LogHaberlesme(rchHexKod, $"RX-buffer (Seçim Deneme {deneme}):", ackResponse, System.Drawing.Color.Green);
                                                else
                                                    LogHaberlesme(rchHexKod, $"RX-buffer (Election  Try Count {deneme}):", ackResponse, System.Drawing.Color.Green);
                                            });

                                            // Only the first byte is checked. A reply starting
                                            // with 0xE5 counts as a successful selection; a null
                                            // reply counts as a failure.
                                            if (ackResponse != null && ackResponse[0] == 0xE5)
                                            {
                                                kullaniciSecildi = true;
                                            }
                                            else
                                            {
                                                if (Settings.Default.language == 0)
                                                    sonHataMesaji = "Sayaç Seçilemedi (E5 Alınamadı)!";
                                                else
                                                    sonHataMesaji = "Meter Could Not Be Selected (E5 Could Not Be Retrieved)!";

                                                // After a failed selection with attempts left, the
                                                // loop waits 400 ms and starts the next attempt at
                                                // once, skipping the 500 ms pause at the end of the
                                                // loop. On the last attempt it falls through with
                                                // kullaniciSecildi false, so no reset frame is sent.
                                                if (deneme < denemeSayisi)
                                                {
                                                    System.Threading.Thread.Sleep(400);
                                                    continue;
                                                }
                                            }
                                        }

                                        if (kullaniciSecildi)
                                        {
                                            // Sayaç seçildi veya primaryAdres üzerinden ulaşılıyor, Application Reset gönderiyoruz
                                            System.Threading.Thread.Sleep(150); // Kur süresi

                                            // 0xFD is used exactly when the meter was reached by
                                            // selection rather than by a primary address.
                                            byte addrByte = primaryAdres > 0 ? (byte)primaryAdres : (byte)0xFD;

                                            // --- 2. ADIM: APPLICATION RESET ---
                                            byte[] appResetFrame = new byte[9];
                                            // Frame layout: 0x68; two equal length bytes of 3,
                                            // counting the three bytes at indexes 4 to 6; 0x68
                                            // again; those three bytes; their checksum; and the
                                            // closing 0x16.
                                            appResetFrame[0] = 0x68;
                                            appResetFrame[1] = 0x03;
                                            appResetFrame[2] = 0x03;
                                            appResetFrame[3] = 0x68;
                                            appResetFrame[4] = 0x73;
                                            appResetFrame[5] = addrByte;
                                            appResetFrame[6] = 0x50; // CI (Reset of application layer)
                                            // The checksum is the sum of indexes 4 to 6 modulo
                                            // 256, which the byte cast produces. For address 5:
                                            // 0x73 + 0x05 + 0x50 = 0xC8. For 0xFD: 0x73 + 0xFD +
                                            // 0x50 = 0x1C0, which is kept as 0xC0.
                                            byte userChecksum = (byte)(appResetFrame[4] + appResetFrame[5] + appResetFrame[6]);
                                            appResetFrame[7] = userChecksum;
                                            appResetFrame[8] = 0x16;

                                            progress.Report(() => {
                                                LogHaberlesme(rchHexKod, $"TX-buffer (Appl. Reset):", appResetFrame, System.Drawing.Color.Blue);
                                            });

                                            // The reply is logged whatever it holds; a null reply
                                            // is treated below as no answer.
                                            byte[] appResetResponse = serialComm.SendAndReceiveData(port, appResetFrame);
                                            progress.Report(() => {
                                                LogHaberlesme(rchHexKod, $"RX-buffer (Appl. Reset):", appResetResponse, System.Drawing.Color.Green);
                                            });

                                            // Bekle
                                            System.Threading.Thread.Sleep(waitTime < 150 ? 150 : waitTime);

                                            // The pause before this check always lasts the larger
                                            // of waitTime and 150 ms, whether or not a reply came.
                                            // As with selection, success means a first byte of
                                            // 0xE5.
                                            if (appResetResponse != null && appResetResponse[0] == 0xE5)
                                            {
                                                // On success, the row's Data cell gets the reset
                                                // text and a detail row is added. Its Addr. cell is
                                                // 0 for meters reached by serial number.
                                                progress.Report(() =>
                                                {
                                                    if (Settings.Default.language == 0)
                                                        row[dataColumnName] = "Sıfırlandı (E5)";
                                                    else
                                                        row[dataColumnName] = "Reset (E5)";

                                                    DataRow detayRow = dtDetay.NewRow();
                                                    detayRow["Location"] = locationStr;
                                                    detayRow["Addr."] = primaryAdres;
                                                    detayRow["ID-no."] = serialNo;
                                                    if (Settings.Default.language == 0) 
                                                        detayRow["Description"] = "Application Reset Başarılı (Uygulama Katmanı Sıfırlandı)";
                                                    else 
                                                        detayRow["Description"] = "Application Reset Successful (Application Layer Reset)";
                                                    detayRow["Date"] = DateTime.Now.ToShortDateString();
                                                    detayRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                                    dtDetay.Rows.Add(detayRow);

                                                    gridView2.BestFitColumns();
                                                });
                                                // The counter is updated on the worker thread, not
                                                // inside the reported action, and break ends the
                                                // retries for this meter.
                                                basariliSayac++;
                                                basarili = true;
                                                break;
                                            }
                                            else
                                            {
                                                // This covers both a null reply and a reply with
                                                // another first byte; the loop then pauses 500 ms if
                                                // attempts remain.
                                                if (Settings.Default.language == 0)
                                                    sonHataMesaji = "Appl. Reset Yanıt Vermedi (Timeout)!";
                                                else
                                                    sonHataMesaji = "Appl. Reset Did Not Respond (Timeout)!";
                                            }
                                        }
                                    }
                                    catch (Exception exHata)
                                    {
                                        // An exception inside one attempt is logged in red and
                                        // becomes the last failure reason. The loop moves on to
                                        // the next attempt, so one failed exchange doesn't end
                                        // this meter's retries.
                                        sonHataMesaji = exHata.Message;
                                        progress.Report(() => {
                                            if (Settings.Default.language == 0)
                                                LogHaberlesme(rchHexKod, $"Deneme {deneme} Hatası: {exHata.Message}", null, System.Drawing.Color.Red);
                                            else
                                                LogHaberlesme(rchHexKod, $"Try Count {deneme} Error: {exHata.Message}", null, System.Drawing.Color.Red);
                                        });
                                    }

                                    // For example, with 3 attempts and no valid reply to the reset
                                    // frame, there are three sends. Each is followed by at least
                                    // 150 ms, and 500 ms more separates consecutive attempts.
                                    if (!basarili && deneme < denemeSayisi)
                                    {
                                        System.Threading.Thread.Sleep(500);
                                    }
                                }

                                // One failure row is added per meter after all attempts, carrying
                                // the last reason. With a primary address, the ID-no. cell shows
                                // text such as "Addr: 5" instead of the serial number.
                                if (!basarili && !token.IsCancellationRequested)
                                {
                                    progress.Report(() =>
                                    {
                                        row[dataColumnName] = sonHataMesaji;
                                        DataRow detayRow = dtDetay.NewRow();
                                        detayRow["Location"] = locationStr;
                                        detayRow["ID-no."] = primaryAdres > 0 ? "Addr: " + primaryAdres : serialNo;
                                        detayRow["Description"] = sonHataMesaji;
                                        detayRow["Date"] = DateTime.Now.ToShortDateString();
                                        detayRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                        dtDetay.Rows.Add(detayRow);

                                        gridView2.BestFitColumns();
                                    });
                                }
                            }
                            catch (Exception ex)
                            {
                                // Reached when opening or setting up the port throws, or on any
                                // exception outside the per-attempt try. The message is copied to
                                // a local so the reported action shows this exception's text.
                                string hataStr = ex.Message;
                                progress.Report(() =>
                                {
                                    row[dataColumnName] = hataStr;
                                    DataRow detayRow = dtDetay.NewRow();
                                    detayRow["Location"] = locationStr;
                                    detayRow["ID-no."] = primaryAdres > 0 ? "Addr: " + primaryAdres : serialNo;
                                    if (Settings.Default.language == 0) 
                                        detayRow["Description"] = "Bağlantı Hatası: " + hataStr;
                                    else 
                                        detayRow["Description"] = "Connection Error: " + hataStr;
                                    detayRow["Date"] = DateTime.Now.ToShortDateString();
                                    detayRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                    dtDetay.Rows.Add(detayRow);

                                    gridView2.BestFitColumns();
                                });
                            }
                            finally
                            {
                                // The using block also disposes the port. Closing it here frees
                                // the COM port before the next row, which may use the same port.
                                if (port.IsOpen) port.Close();
                            }
                        }

                        // Runs for every row that reached the port stage, including cancelled
                        // ones, so the latest Data text and column widths are shown.
                        progress.Report(() =>
                        {
                            gridView1.RefreshRow(rowHandle);
                            gridView1.BestFitColumns();
                        });
                    }
                }, token);
            }
            catch (OperationCanceledException) { }
            finally
            {
                // An OperationCanceledException from a task cancelled before it started is
                // swallowed. This finally block then resets the cursor, shows the result and
                // clears _cts.
                Cursor.Current = Cursors.Default;
                gridView1.LayoutChanged();

                // On cancellation, msg23 is shown and the status label is left unchanged;
                // otherwise the label reports the successes out of toplamSecilen.
                if (token.IsCancellationRequested)
                {
                    MessageBox.Show(Localizations.Localization.msg23, Localizations.Localization.cap9, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    if (Settings.Default.language == 0)
                    {
                        lblStatus.Text = $"Seçilen {toplamSecilen} adet sayaçtan {basariliSayac} tanesine Application Reset başarıyla uygulandı.";
                        MessageBox.Show("Uygulama sıfırlama (Application Reset) işlemi tamamlandı.", "İşlem Sonucu", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        lblStatus.Text = $"Application Reset successfully applied to {basariliSayac} of {toplamSecilen} selected meters.";
                        MessageBox.Show("The application reset is complete.", "Transaction Result", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                // Disposing and clearing _cts lets either reset handler start again on the next
                // click. This runs even when the worker throws.
                _cts.Dispose();
                _cts = null;
            }
        }
        /// <summary>
        /// Sends one application reset frame to address 0xFF on the port and baud rate chosen in
        /// the combo boxes, without reading any reply. The grid rows are not read; dt only has to
        /// be non-empty.
        /// </summary>
        private async void applicationResetToAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // 1. Tablo Boş Kontrolü
            if (dt == null || dt.Rows.Count == 0)
            {
                MessageBox.Show(Localizations.Localization.msg17, Localizations.Localization.cap4, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // 2. Port ve Parametre Kontrolü
            if (cmbComPort.SelectedItem == null || string.IsNullOrEmpty(cmbComPort.Text) || cmbBaudRate.SelectedItem == null || string.IsNullOrEmpty(cmbBaudRate.Text))
            {
                // Each combo box needs both a selected item and non-empty text.
                if (Settings.Default.language == 0)
                    MessageBox.Show("Lütfen geçerli bir Seri Port (COM) ve Baud Hızı seçiniz!", Localizations.Localization.cap4, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else
                    MessageBox.Show("Please select a valid serial port (COM) and baud rate!", Localizations.Localization.cap4, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Same busy guard as the per-meter handler. Because the field is shared, neither
            // handler can start while the other is running.
            if (_cts != null) return;
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            Cursor.Current = Cursors.WaitCursor;

            // Port and baud are read here on the UI thread and captured by the worker.
            string portName = cmbComPort.Text.Trim();
            int baudRate = 2400;
            int.TryParse(cmbBaudRate.Text, out baudRate);



            // Grid Detaylarını hazırla
            DataTable dtDetay = new DataTable();
            // Same 14 columns as the per-meter table, so gridView2 shows the broadcast result in
            // the same layout. The single row of this run fills Location, Addr., ID-no.,
            // Description, Date and Time.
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



            // Non-numeric text parses to 0; the wait after the write is at least 150 ms either
            // way.
            int waitTime = 100;
            if (!string.IsNullOrEmpty(txtWaitTime.Text))
                int.TryParse(txtWaitTime.Text, out waitTime);

            // Created on the UI thread, so the reported actions run there.
            IProgress<Action> progress = new Progress<Action>(action => action.Invoke());
            // Set by the worker when the port cannot be opened or written, and shown instead of
            // the success message.
            string gonderimHatasi = null;

            try
            {
                // The worker never checks the token, so cancellation can stop it only before it
                // starts. Once started, the frame is written and a result row is added regardless.
                await Task.Run(() =>
                {
                    SerialCommunication serialComm = new SerialCommunication();

                    using (SerialPort port = new SerialPort(portName, baudRate, Parity.Even, 8, StopBits.One))
                    {
                        try
                        {
                            // The port is opened once for the whole broadcast, with 1500 ms
                            // timeouts and a 150 ms pause after Open.
                            port.ReadTimeout = 1500;
                            port.WriteTimeout = 1500;
                            port.Open();
                            System.Threading.Thread.Sleep(150);

                            // Drops any pending input and output before the single write.
                            if (port.IsOpen)
                            {
                                port.DiscardInBuffer();
                                port.DiscardOutBuffer();
                            }
                            // --- BROADCAST APPLICATION RESET ALL (FRAME: 68 03 03 68 53 FF 50 A2 16) ---
                            // C-Field: 0x53 (SND_UD)
                            // Address: 0xFF (255 = Tüm cihazlar)
                            // CI-Field: 0x50 (Application Reset Code - Resetle)
                            byte[] broadcastAppResetFrame = new byte[9];
                            // Same nine-byte layout as the per-meter reset frame, with a different
                            // byte at index 4 and the broadcast address at index 5.
                            broadcastAppResetFrame[0] = 0x68;
                            broadcastAppResetFrame[1] = 0x03;
                            broadcastAppResetFrame[2] = 0x03;
                            broadcastAppResetFrame[3] = 0x68;
                            broadcastAppResetFrame[4] = 0x53; // Control Word / SND_UD
                            broadcastAppResetFrame[5] = 0xFF; // Address 255 (Broadcast)
                            broadcastAppResetFrame[6] = 0x50; // Application Reset Code

                            // 0x53 + 0xFF + 0x50 = 0x1A2, which the cast keeps as 0xA2, the
                            // checksum shown in the frame comment above.
                            byte userChecksum = (byte)(broadcastAppResetFrame[4] + broadcastAppResetFrame[5] + broadcastAppResetFrame[6]);
                            broadcastAppResetFrame[7] = userChecksum;
                            broadcastAppResetFrame[8] = 0x16;

                            // The frame is logged before it is written, so the log shows it even
                            // if the write throws. It is then written once, and no reply is read.
                            progress.Report(() => {
                                if (Settings.Default.language == 0)
                                    LogHaberlesme(rchHexKod, "TX-buffer (Appl. Reset ALL - TEK SEFER):", broadcastAppResetFrame, System.Drawing.Color.Blue);
                                else
                                    LogHaberlesme(rchHexKod, "TX-buffer (Appl. Reset ALL - ONE-TIME):", broadcastAppResetFrame, System.Drawing.Color.Blue);
                            });

                            // --- BROADCAST YAZMA İŞLEMİ (SADECE 1 KEZ YAZ, YANIT OKUMA) ---
                            port.Write(broadcastAppResetFrame, 0, broadcastAppResetFrame.Length);

                            // Hattaki cihazların işlemesi için kısa bir bekleme süresi
                            System.Threading.Thread.Sleep(waitTime < 150 ? 150 : waitTime);

                            // Sadece bir kez yazılan Broadcast sonrası arayüz/loglama Success raporlaması yapılıyor
                            progress.Report(() =>
                            {
                                // This row is added once the write returns without an exception
                                // and the wait ends. It records that the frame left the port, not
                                // that any meter acted on it.
                                DataRow detayRow = dtDetay.NewRow();
                                if (Settings.Default.language == 0) detayRow["Location"] = "TÜM PORT / HAT";
                                else detayRow["Location"] = "ALL PORTS / LINES";

                                // 255 is the same value as the 0xFF address byte in the frame.
                                detayRow["Addr."] = 255;
                                detayRow["ID-no."] = "BROADCAST";

                                if (Settings.Default.language == 0)
                                    detayRow["Description"] = "Application Reset ALL (Genel Uygulama Sıfırlama) Komutu Tek Seferde Hatta Başarıyla Gönderildi.";
                                else
                                    detayRow["Description"] = "The “Application Reset ALL” (General Application Reset) command was successfully sent to the line in a single attempt.";

                                detayRow["Date"] = DateTime.Now.ToShortDateString();
                                detayRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                dtDetay.Rows.Add(detayRow);

                                gridView2.BestFitColumns();
                            });
                        }
                        catch (Exception ex)
                        {
                            // A failure in Open, in the buffer discards or in Write lands here.
                            // gonderimHatasi is set on the worker and read after the await, where
                            // it switches the closing message to an error.
                            string hataStr = ex.Message;
                            gonderimHatasi = hataStr;
                            progress.Report(() =>
                            {
                                DataRow detayRow = dtDetay.NewRow();
                                if (Settings.Default.language == 0) detayRow["Location"] = "PORT HATASI";
                                else detayRow["Location"] = "PORT ERROR";

                                detayRow["ID-no."] = "BROADCAST";

                                if (Settings.Default.language == 0)
                                    detayRow["Description"] = portName + " Üzerinden Komut Gönderilemedi: " + hataStr;
                                else
                                    detayRow["Description"] = portName + " Unable to Send a Command: " + hataStr;

                                detayRow["Date"] = DateTime.Now.ToShortDateString();
                                detayRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                dtDetay.Rows.Add(detayRow);

                                gridView2.BestFitColumns();
                            });
                        }
                        finally
                        {
                            // Closes the port before the using block disposes it.
                            if (port.IsOpen) port.Close();
                        }
                    }
                }, token);
            }
            catch (OperationCanceledException) { }
            finally
            {
                Cursor.Current = Cursors.Default;
                gridView1.LayoutChanged();

                // Checked first, so a cancellation seen here hides both the error and the success
                // messages.
                if (token.IsCancellationRequested)
                {
                    MessageBox.Show(Localizations.Localization.msg23, Localizations.Localization.cap9, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else if (gonderimHatasi != null)
                {
                    // The status text is built from the same port name and message as the detail
                    // row, and is reused as the error box text with cap6.
                    lblStatus.Text = portName + (Settings.Default.language == 0 ? " Üzerinden Komut Gönderilemedi: " : " Unable to Send a Command: ") + gonderimHatasi;
                    MessageBox.Show(lblStatus.Text, Localizations.Localization.cap6, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    // Success here means only that the write completed without an exception.
                    if (Settings.Default.language == 0)
                    {
                        lblStatus.Text = $"{portName} portu üzerinden Application Reset ALL komutu tek seferde iletildi.";
                        MessageBox.Show("Genel uygulama sıfırlama (Application Reset ALL) komutu başarıyla gönderildi ve detaylar alt tabloya eklendi.", "İşlem Sonucu", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        lblStatus.Text = $"Application Reset ALL command successfully sent once through port {portName}.";
                        MessageBox.Show("The “General Application Reset (Application Reset ALL)” command was successfully sent, and the details were added to the table below.", "Transaction Result", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }

                // Clears the busy flag shared by both handlers, so either can run on the next
                // click.
                _cts.Dispose();
                _cts = null;
            }
        }
    }
}
