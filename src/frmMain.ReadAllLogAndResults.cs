/*
 * Reads every meter listed in the dt table over M-Bus serial ports, retries each one, and shows
 * the decoded records in a detail grid while logging every frame as hex text. The Read All handler
 * loops over dt on a worker task. It opens one port per row, sends primary-address or
 * secondary-selection requests, and hands replies to MBusParserFixed. Results go back to the UI
 * thread through a Progress callback that writes into dt, the detail table and rchHexKod. The _cts
 * field allows only one run at a time and is cleared when a run ends. The other handlers clear,
 * copy, export or reload the contents of rchHexKod and gridControl2.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraPrinting; // CSV aktarımı için eklendi


namespace JALLETEC
{
    public partial class frmMain : Form
    {
        #region Ana Sayaç Okuma ve Haberleşme Mantığı
        // "Read All" Butonu Click Olayı
        private async void simpleButton3_Click(object sender, EventArgs e)
        {
            // With no meter rows there is nothing to poll, so the run stops before any state is
            // created.
            if (dt == null || dt.Rows.Count == 0)
            {
                MessageBox.Show(JALLETEC.Localizations.Localization.msg17, JALLETEC.Localizations.Localization.cap4, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Eğer zaten bir okuma varsa çık
            if (_cts != null) return;

            // Creating the source here also arms the guard above until the finally block disposes
            // and nulls it.
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            int basariliSayac = 0;
            // Cursor.Current is reset to the default in the finally block, whether the run ends by
            // success, failure or cancellation.
            Cursor.Current = Cursors.WaitCursor;

            // The names are taken in whichever language dt was built or loaded in. If dt has
            // neither name, the row lookups below throw.
            string serialColumnName = dt.Columns.Contains("Seri No") ? "Seri No" : "Serial No";
            string primaryColumnName = dt.Columns.Contains("Primary Adres") ? "Primary Adres" : "Primary Addres";
            // Only the data and port column names are fixed; the others follow the table's
            // language.
            string dataColumnName = "Data";
            string portColumnName = "Port";
            string baudColumnName = dt.Columns.Contains("Baud Hızı") ? "Baud Hızı" : "Baud Rate";

            // --- DETAY TABLOSU İÇİN HAZIRLIK ---
            DataTable dtDetay = new DataTable();
            // Column names must match the keys used when rows are filled below. Columns that are
            // typed int stay DBNull on error rows, which only set text fields.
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

            // Binding before the loop lets detail rows appear as they are added. It also replaces
            // any table loaded from CSV into gridControl2.
            gridControl2.DataSource = dtDetay;

            // If the text does not parse, TryParse writes 0, and Range(1, 0) then yields no
            // attempts for any row.
            int denemeSayisi = 3; // Varsayılan 3 dene
            if (!string.IsNullOrEmpty(txtNumberOfTry.Text))
                int.TryParse(txtNumberOfTry.Text, out denemeSayisi);

            // A failed parse likewise leaves waitTime at 0, so the primary path does not pause
            // after each reply.
            int waitTime = 100; // Varsayılan 100 ms
            if (!string.IsNullOrEmpty(txtWaitTime.Text))
                int.TryParse(txtWaitTime.Text, out waitTime);

            // The Progress instance is created on the UI thread and captures its synchronization
            // context. Each reported Action therefore runs on the UI thread, which the grids and
            // the bound tables require. Report posts the action and returns without waiting for
            // it.
            IProgress<Action> progress = new Progress<Action>(action => action());

            try
            {
                // The token only stops the task from starting. Once the loop runs, cancellation is
                // seen through the explicit checks, which break instead of throwing.
                await Task.Run(() =>
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        if (token.IsCancellationRequested) break;

                        // A DBNull cell converts to an empty string, so missing serials and ports
                        // become "" rather than null.
                        string serialNo = Convert.ToString(row[serialColumnName])?.Trim() ?? string.Empty;
                        string portName = Convert.ToString(row[portColumnName])?.Trim() ?? string.Empty;

                        int primaryAdres = 0;
                        if (dt.Columns.Contains(primaryColumnName))
                        {
                            // A blank or non-numeric address leaves primaryAdres at 0, which later
                            // selects secondary addressing by serial number.
                            int.TryParse(Convert.ToString(row[primaryColumnName]), out primaryAdres);
                        }

                        int rowHandle = 0;
                        string locationStr = string.Empty;
                        // The action runs later on the UI thread. rowHandle and locationStr are
                        // captured variables, so the actions posted after this one read the
                        // Location value it stored. Column 0 is the first visible grid column, not
                        // a fixed dt column.
                        progress.Report(() =>
                        {
                            rowHandle = gridView1.GetRowHandle(dt.Rows.IndexOf(row));
                            object locObj = gridView1.GetRowCellValue(rowHandle, gridView1.GetVisibleColumn(0));
                            locationStr = locObj != null ? locObj.ToString() : string.Empty;
                        });

                        // An empty, non-numeric or non-positive baud cell reads at 2400.
                        int baudRate = 2400;
                        string baudStr = Convert.ToString(row[baudColumnName]);
                        // TryParse writes 0 when it fails, so both failure cases reset the value.
                        // For example, "9600" gives 9600, while "abc" or "-1" gives 2400.
                        if (!int.TryParse(baudStr, out baudRate) || baudRate <= 0) baudRate = 2400;

                        // A row needs a port, and either a positive primary address or a serial
                        // number. Only rows that fail take the early exit and refresh themselves,
                        // since they skip the common refresh at the end.
                        if (string.IsNullOrEmpty(portName) || (primaryAdres <= 0 && string.IsNullOrEmpty(serialNo)))
                        {
                            string hataMesaji = JALLETEC.Localizations.Localization.msg18;
                            progress.Report(() =>
                            {
                                row[dataColumnName] = hataMesaji;

                                // Error rows fill only the text columns and leave the numeric
                                // columns empty.
                                DataRow detayRow = dtDetay.NewRow();
                                detayRow["Location"] = locationStr;
                                detayRow["ID-no."] = serialNo;
                                detayRow["Description"] = hataMesaji;
                                detayRow["Date"] = DateTime.Now.ToShortDateString();
                                detayRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                dtDetay.Rows.Add(detayRow);

                                int updateRowHandle = gridView1.GetRowHandle(dt.Rows.IndexOf(row));
                                gridView1.RefreshRow(updateRowHandle);
                                gridView2.BestFitColumns();
                            });
                            continue;
                        }

                        // The success flag and last error are reset for each row. The message
                        // starts as msg22 so a row that never gets a reply still reports
                        // something.
                        bool basarili = false;
                        string sonHataMesaji = JALLETEC.Localizations.Localization.msg22;
                        SerialCommunication sc = new SerialCommunication();

                        // The port uses 8 data bits, even parity and one stop bit. The using block
                        // disposes it after the finally below has closed it.
                        using (SerialPort port = new SerialPort(portName, baudRate, Parity.Even, 8, StopBits.One))
                        {
                            try
                            {
                                // Each read or write on the port gives up after 2.5 s.
                                port.ReadTimeout = 2500;
                                port.WriteTimeout = 2500;
                                port.Open();
                                // A short pause after opening comes before the first frame is
                                // written.
                                Thread.Sleep(100);

                                // --- M-BUS DENEME DÖNGÜSÜ ---
                                foreach (int deneme in System.Linq.Enumerable.Range(1, denemeSayisi))
                                {
                                    // Cancellation is checked before each attempt, so a request
                                    // already sent is completed before the loop stops.
                                    if (token.IsCancellationRequested) break;

                                    progress.Report(() =>
                                    {
                                        // A setting of 0 selects the Turkish status text; any
                                        // other value selects English. From the second attempt on,
                                        // the msg32 format shows the attempt number.
                                        if (Settings.Default.language == 0)
                                            row[dataColumnName] = deneme == 1 ? "Okunuyor..." : string.Format(JALLETEC.Localizations.Localization.msg32, deneme);
                                        else
                                            row[dataColumnName] = deneme == 1 ? "Reading..." : string.Format(JALLETEC.Localizations.Localization.msg32, deneme);

                                        gridView1.RefreshRow(gridView1.GetRowHandle(dt.Rows.IndexOf(row)));
                                    });

                                    try
                                    {
                                        if (port.IsOpen)
                                        {
                                            // Leftover bytes from a previous attempt are dropped
                                            // so a late reply is not parsed as the answer to the
                                            // new request.
                                            port.DiscardInBuffer();
                                            port.DiscardOutBuffer();
                                        }

                                        byte[] rawDataPacket = null;

                                        if (primaryAdres > 0) // PRIMARY (ADRES) İLE OKUMA
                                        {
                                            // The cast keeps only the low 8 bits. An address of
                                            // 300 is sent as 44.
                                            byte adresByte = (byte)primaryAdres;
                                            byte[] requestFrame = MBusFrameBuilder.CreateShortFrame(0x7B, adresByte);

                                            progress.Report(() =>
                                            {
                                                LogHaberlesme(rchHexKod, "TX (Primary Adr " + primaryAdres + "):", requestFrame, Color.Blue);
                                            });

                                            // The frame is logged before it is sent, so a timeout
                                            // still leaves the TX line in the log.
                                            rawDataPacket = sc.SendAndReceiveData(port, requestFrame);
                                            Thread.Sleep(waitTime);
                                        }
                                        else // ID NO (SERİ NO) İLE SECONDARY OKUMA
                                        {
                                            // Secondary addressing takes two exchanges: first a
                                            // selection frame built from the serial number, then a
                                            // data request.
                                            byte[] selectFrame = MBusFrameBuilder.CreateSelectionFrame(serialNo);

                                            progress.Report(() =>
                                            {
                                                LogHaberlesme(rchHexKod, string.Format(JALLETEC.Localizations.Localization.msg33, deneme), selectFrame, Color.Blue);
                                            });

                                            // The raw reply to the selection frame is logged
                                            // whether or not it is null.
                                            byte[] ackResponse = sc.SendAndReceiveData(port, selectFrame);

                                            progress.Report(() =>
                                            {
                                                LogHaberlesme(rchHexKod, string.Format(JALLETEC.Localizations.Localization.msg34, deneme), ackResponse, Color.Green);
                                            });

                                            Thread.Sleep(150);

                                            // Data is requested from address 0xFD only when the
                                            // selection reply starts with 0xE5. Otherwise
                                            // rawDataPacket stays null.
                                            if (ackResponse != null && ackResponse[0] == 0xE5)
                                            {
                                                byte[] requestFrame = MBusFrameBuilder.CreateShortFrame(0x7B, 0xFD);

                                                progress.Report(() =>
                                                {
                                                    LogHaberlesme(rchHexKod, "TX-buffer:", requestFrame, Color.Blue);
                                                });

                                                rawDataPacket = sc.SendAndReceiveData(port, requestFrame);
                                                // The pause after a secondary read is at least 150
                                                // ms. A waitTime of 100 becomes 150, and 400 stays
                                                // 400.
                                                Thread.Sleep(waitTime < 150 ? 150 : waitTime);
                                            }
                                            else
                                            {
                                                // Before the last attempt, this branch waits and
                                                // continues, which skips the end-of-loop wait. On
                                                // the last attempt there is no continue, so
                                                // rawDataPacket is still null and the check below
                                                // replaces this message with msg21.
                                                sonHataMesaji = JALLETEC.Localizations.Localization.msg22;

                                                // EĞER DÖNGÜNÜN SONUNDA DEĞİLSEK BEKLE VE YENİDEN DENE
                                                if (deneme < denemeSayisi)
                                                {
                                                    Thread.Sleep(500); // Cihazı tekrar başlatmak için biraz daha süre tanı
                                                    continue; // DÖNGÜYÜ YENİDEN BAŞLAT
                                                }
                                            }
                                        }

                                        // CEVABI KONTROL ET VE AYRIŞTIR
                                        if (rawDataPacket != null)
                                        {
                                            progress.Report(() =>
                                            {
                                                LogHaberlesme(rchHexKod, "RX-buffer:", rawDataPacket, Color.Green);
                                            });

                                            // A reply that parses to no records is a failure, and
                                            // the loop keeps trying.
                                            List<MBusDataRecord> ayrismisKayitlar = MBusParserFixed.ParseResponse(rawDataPacket);

                                            if (ayrismisKayitlar != null && ayrismisKayitlar.Count > 0)
                                            {
                                                progress.Report(() =>
                                                {
                                                    // One detail row is added per parsed record, each
                                                    // with the current date and time.
                                                    foreach (var rec in ayrismisKayitlar)
                                                    {
                                                        DataRow detayRow = dtDetay.NewRow();
                                                        detayRow["Location"] = locationStr;
                                                        detayRow["Addr."] = rec.Addr;
                                                        detayRow["ID-no."] = rec.IdNo;
                                                        detayRow["Man"] = rec.Man;
                                                        detayRow["No"] = rec.RecordNo;
                                                        detayRow["Value"] = rec.ValueString;
                                                        detayRow["Unit"] = rec.Unit;
                                                        detayRow["Description"] = rec.Type;
                                                        detayRow["Type"] = rec.Function;
                                                        detayRow["Module"] = rec.Device;
                                                        detayRow["St.-No."] = rec.StorageNo;
                                                        detayRow["Tariff"] = rec.Tariff;
                                                        detayRow["Date"] = DateTime.Now.ToShortDateString();
                                                        detayRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                                        dtDetay.Rows.Add(detayRow);
                                                    }

                                                    // The identifying cells of the meter row are
                                                    // overwritten from the first record, whichever
                                                    // language the columns use. After a successful
                                                    // secondary read, the row holds the reported
                                                    // address. If that address is positive, the next
                                                    // Read All polls the meter by primary address.
                                                    var firstRecord = ayrismisKayitlar[0];
                                                    if (dt.Columns.Contains("Primary Adres")) row["Primary Adres"] = firstRecord.Addr.ToString();
                                                    else if (dt.Columns.Contains("Primary Addres")) row["Primary Addres"] = firstRecord.Addr.ToString();

                                                    if (dt.Columns.Contains("Seri No")) row["Seri No"] = firstRecord.IdNo;
                                                    else if (dt.Columns.Contains("Serial No")) row["Serial No"] = firstRecord.IdNo;

                                                    if (dt.Columns.Contains("Üretici")) row["Üretici"] = firstRecord.Man;
                                                    else if (dt.Columns.Contains("Manufacturer")) row["Manufacturer"] = firstRecord.Man;

                                                    if (dt.Columns.Contains("Versiyon")) row["Versiyon"] = firstRecord.Version;
                                                    else if (dt.Columns.Contains("Version")) row["Version"] = firstRecord.Version;

                                                    if (dt.Columns.Contains("Cihaz Tipi")) row["Cihaz Tipi"] = firstRecord.Medium;
                                                    else if (dt.Columns.Contains("Medium")) row["Medium"] = firstRecord.Medium;

                                                    // On success the Data cell holds the number of
                                                    // records instead of a message.
                                                    row[dataColumnName] = ayrismisKayitlar.Count;
                                                    gridView2.BestFitColumns();
                                                });

                                                // This counter is changed only on the worker task.
                                                // It is read after the await, so the final summary
                                                // sees its value.
                                                basariliSayac++;
                                                basarili = true;
                                                // Leaving the attempt loop here also skips the wait
                                                // at the bottom.
                                                break; // Veri okuyabildik, Deneme Döngüsünden Çık
                                            }
                                            else
                                            {
                                                sonHataMesaji = JALLETEC.Localizations.Localization.msg19;
                                            }
                                        }
                                        else
                                        {
                                            sonHataMesaji = JALLETEC.Localizations.Localization.msg21;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure inside one attempt does not end the row. Its
                                        // message becomes the row's error, and the next attempt
                                        // still runs.
                                        sonHataMesaji = ex.Message;
                                        progress.Report(() =>
                                        {
                                            LogHaberlesme(rchHexKod, string.Format(JALLETEC.Localizations.Localization.msg35, deneme, ex.Message), null, Color.Red);
                                        });
                                    }

                                    // OKUMA BAŞARISIZ OLDU VE HALA DAHA DENEME HAKKIMIZ VAR İSE BEKLE
                                    if (!basarili && deneme < denemeSayisi)
                                    {
                                        // Only failed attempts that have a successor wait here, so
                                        // the last attempt ends without delay.
                                        Thread.Sleep(500); // 500 ms bekleme
                                    }
                                }

                                // --- DENEMELER GENEL OLARAK BAŞARISIZ OLDUĞUNDA ---
                                if (!basarili && !token.IsCancellationRequested)
                                {
                                    progress.Report(() =>
                                    {
                                        row[dataColumnName] = sonHataMesaji;

                                        DataRow detayRow = dtDetay.NewRow();
                                        detayRow["Location"] = locationStr;
                                        // Rows polled by primary address show the address in place
                                        // of a serial number.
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
                                // Only errors thrown outside the per-attempt catch reach here:
                                // mostly Open and the timeout setup. The exception type picks the
                                // message. IOException and ArgumentException are reported as a
                                // missing port. UnauthorizedAccessException is reported as a port
                                // that is denied or busy. Any other type is reported by name.
                                bool isTr = Settings.Default.language == 0;
                                string hataStr;
                                if (ex is System.IO.IOException || ex is System.ArgumentException)
                                {
                                    hataStr = isTr ? "Bağlantı Hatası: '" + portName + "' bağlantı noktası yok." : "Connection Error: The port '" + portName + "' does not exist.";
                                }
                                else if (ex is UnauthorizedAccessException)
                                {
                                    hataStr = isTr ? "Bağlantı Hatası: '" + portName + "' bağlantı noktasına erişim engellendi veya kullanımda." : "Connection Error: Access to '" + portName + "' is denied or already in use.";
                                }
                                else
                                {
                                    hataStr = isTr ? "Bağlantı Hatası: Cihaz ile iletişim kurulamadı (" + ex.GetType().Name + ")." : "Connection Error: Failed to communicate with device (" + ex.GetType().Name + ").";
                                }

                                progress.Report(() =>
                                {
                                    row[dataColumnName] = hataStr;

                                    DataRow detayRow = dtDetay.NewRow();
                                    detayRow["Location"] = locationStr;
                                    detayRow["ID-no."] = primaryAdres > 0 ? "Addr: " + primaryAdres : serialNo;
                                    detayRow["Description"] = hataStr;
                                    detayRow["Date"] = DateTime.Now.ToShortDateString();
                                    detayRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                    dtDetay.Rows.Add(detayRow);
                                    gridView2.BestFitColumns();
                                });
                            }
                            finally
                            {
                                // Closing in finally frees the port for the next row, even after
                                // an error.
                                if (port.IsOpen) port.Close();
                            }

                            // Rows that reach the port stage, successful or not, are refreshed
                            // here. Rows rejected earlier refreshed themselves before continue.
                            progress.Report(() =>
                            {
                                int updateRowHandle = gridView1.GetRowHandle(dt.Rows.IndexOf(row));
                                gridView1.RefreshRow(updateRowHandle);
                                gridView1.BestFitColumns();
                            });
                        }
                    }
                }, token);
            }
            catch (OperationCanceledException)
            {
                // İşlem kullanıcı tarafından iptal edildi
            }
            finally
            {
                // Everything here runs back on the UI thread after the await, so the controls and
                // message boxes can be used directly.
                Cursor.Current = Cursors.Default;
                gridView1.LayoutChanged();

                // The summary counts every row in dt, including rows skipped for missing settings.
                // For example, 10 rows with 7 successes give "Total 10 meters processed, 7 read
                // successfully."
                if (token.IsCancellationRequested)
                {
                    MessageBox.Show(JALLETEC.Localizations.Localization.msg23, JALLETEC.Localizations.Localization.cap9, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    if (Settings.Default.language == 0)
                        lblStatus.Text = string.Format("Toplam {0} adet sayaçtan {1} tanesi başarıyla okundu.", dt.Rows.Count, basariliSayac);
                    else
                        lblStatus.Text = string.Format("Total {0} meters processed, {1} read successfully.", dt.Rows.Count, basariliSayac);
                    MessageBox.Show(JALLETEC.Localizations.Localization.msg24, JALLETEC.Localizations.Localization.cap10, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                // Clearing the field reopens the guard at the top for the next run.
                _cts.Dispose();
                _cts = null;
            }
        }

        // --- YARDIMCI LOG FONKSİYONU ---
        private void LogHaberlesme(RichTextBox box, string title, byte[] buffer, Color color)
        {
            // A null box makes logging a no-op, so callers need no null check.
            if (box == null) return;
            // When called from a non-UI thread, the method re-enters itself through Invoke, which
            // blocks until the UI thread has appended the text. The progress actions above already
            // run on the UI thread and take the direct path.
            if (box.InvokeRequired)
            {
                box.Invoke(new MethodInvoker(() => LogHaberlesme(box, title, buffer, color)));
                return;
            }

            // Bytes are shown as space-separated hex pairs, so {0x10, 0x7B} becomes "10 7B". A
            // null buffer prints msg25 instead.
            string hexString = buffer != null ? BitConverter.ToString(buffer).Replace("-", " ") : JALLETEC.Localizations.Localization.msg25;

            // With the caret placed at the end and an empty selection, the color set here applies
            // to the text appended next. Each entry therefore keeps its own color.
            int start = box.TextLength;
            box.SelectionStart = start;
            box.SelectionLength = 0;
            box.SelectionColor = color;

            // Each entry is a title line, a hex line and a blank separator line; the log then
            // scrolls to the newest entry.
            box.AppendText(title + Environment.NewLine);
            box.AppendText(hexString + Environment.NewLine + Environment.NewLine);
            box.ScrollToCaret();
        }
        #endregion

        #region Buton Olayları (Clear, Save, Load vb.)

        // HEX Kodları Alanını Temizle
        private void simpleButton15_Click(object sender, EventArgs e)
        {
            rchHexKod.Clear();
        }

        // M-Bus Veri Tablosunu Temizle
        private void simpleButton14_Click(object sender, EventArgs e)
        {
            // Whatever table gridControl2 currently shows is cleared: the detail table from a
            // read, or a table loaded from CSV. Nothing happens if the source is not a DataTable.
            DataTable dtTemp = gridControl2.DataSource as DataTable;
            if (dtTemp == null) return;

            dtTemp.Rows.Clear();
            gridControl2.RefreshDataSource();
            lblStatus.Text = JALLETEC.Localizations.Localization.st3;
        }

        // M-Bus Verisini CSV Olarak Kaydet
        private void simpleButton13_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = JALLETEC.Localizations.Localization.cap7;
            sfd.Title = JALLETEC.Localizations.Localization.msg8;
            // The default name embeds the current time. A save made at 14:05:09 on the 3rd of
            // March 2025 is named Data_250303_140509.csv.
            sfd.FileName = $"Data_{DateTime.Now:yyMMdd_HHmmss}.csv";

            if (sfd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    CsvExportOptions csvOptions = new CsvExportOptions();
                    csvOptions.Encoding = Encoding.UTF8;

                    // An empty separator box falls back to a semicolon. Otherwise the whole text
                    // is used as the separator, even if it has several characters.
                    if (!string.IsNullOrEmpty(txtCsvAyraci.Text))
                        csvOptions.Separator = txtCsvAyraci.Text;
                    else
                        csvOptions.Separator = ";";

                    // The export writes the rows of gridView2 as UTF-8.
                    gridView2.ExportToCsv(sfd.FileName, csvOptions);
                    lblStatus.Text = JALLETEC.Localizations.Localization.msg9;
                }
                catch (Exception)
                {
                    lblStatus.Text = JALLETEC.Localizations.Localization.msg10;
                }
            }
        }

        // Serial Numbers CSV dosyası Oku
        private void simpleButton12_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = JALLETEC.Localizations.Localization.cap7;
            ofd.Title = JALLETEC.Localizations.Localization.cap8;

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    string[] lines = System.IO.File.ReadAllLines(ofd.FileName, Encoding.UTF8);
                    if (lines.Length == 0)
                    {
                        MessageBox.Show(JALLETEC.Localizations.Localization.msg11, JALLETEC.Localizations.Localization.cap4, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }


                    // The loaded file replaces dt2's entire schema and contents. The first line
                    // supplies the column names.
                    dt2.Columns.Clear();
                    dt2.Rows.Clear();

                    // Only the first character of the separator box is used for splitting, so a
                    // separator of ";;" splits on ';'.
                    char ayracKarakteri = ';';
                    if (!string.IsNullOrEmpty(txtCsvAyraci.Text))
                    {
                        ayracKarakteri = txtCsvAyraci.Text[0];
                    }

                    // Fields are split plainly. A quoted field that contains the separator becomes
                    // extra fields, and the row count check below then drops that line.
                    string[] headers = lines[0].Split(ayracKarakteri);
                    foreach (string header in headers)
                    {
                        // Quotes are removed and whitespace trimmed. A duplicate header name makes
                        // Columns.Add throw, and the catch shows msg13.
                        dt2.Columns.Add(header.Replace("\"", "").Trim());
                    }

                    for (int i = 1; i < lines.Length; i++)
                    {
                        // Blank lines are skipped.
                        if (string.IsNullOrWhiteSpace(lines[i])) continue;
                        string[] row = lines[i].Split(ayracKarakteri);

                        // Lines whose field count differs from the header count are dropped
                        // without a message.
                        if (row.Length == headers.Length)
                        {
                            DataRow newRow = dt2.NewRow();
                            for (int index = 0; index < row.Length; index++)
                            {
                                string val = row[index].Replace("\"", "").Trim();
                                newRow[index] = val;
                            }
                            dt2.Rows.Add(newRow);
                        }
                    }
                    // From here on, gridControl2 shows dt2. The clear and save buttons act on it
                    // until the next read rebinds the detail table.
                    gridControl2.DataSource = dt2;
                    gridView2.OptionsBehavior.Editable = true;
                    gridView2.OptionsBehavior.ReadOnly = false;
                    gridControl2.RefreshDataSource();
                    lblStatus.Text = JALLETEC.Localizations.Localization.msg12;
                    lblSayacSayisi.Text = dt.Rows.Count.ToString();
                }
                catch (Exception)
                {
                    lblStatus.Text = JALLETEC.Localizations.Localization.msg13;
                }
            }
        }

        // HEX Kodları Kopyala
        private void simpleButton16_Click(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(rchHexKod.Text))
                {
                    // The copy runs only when the log has text. Clipboard failures are caught and
                    // reported on the status label instead of being thrown.
                    Clipboard.SetText(rchHexKod.Text);
                    lblStatus.Text = JALLETEC.Localizations.Localization.msg26;
                }
            }
            catch (Exception)
            {
                lblStatus.Text = JALLETEC.Localizations.Localization.msg27;
            }
        }

        #endregion

    }
}
