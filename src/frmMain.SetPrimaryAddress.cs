/*
 * Assigns a new M-Bus primary address to every meter selected in the main grid, one meter at a
 * time, and reports each outcome in a fresh results table. The menu handler checks the selection,
 * reads the retry count and wait time from the form, then runs the serial work on a background
 * task. Each meter's serial number, port, baud rate and target address come from its data row. On
 * each attempt the meter is first selected by serial number and then sent a set-address frame. UI
 * changes are marshalled back through a progress callback, and the shared cancellation source
 * stays set until the run ends so that a second click is ignored.
 */
using System;
using System.Data;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace JALLETEC
{
    public partial class frmMain : System.Windows.Forms.Form
    {
        #region M-Bus Adres (Primary Address) Atama İşlemleri

        private async void setAddrViaIDToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Seçim kontrolü
            if (gridView1.SelectedRowsCount == 0)
            {
                // With nothing selected the handler stops here, before the cancellation source is
                // created, so no cleanup is needed.
                MessageBox.Show(JALLETEC.Localizations.Localization.msg28, JALLETEC.Localizations.Localization.cap4, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Art arda tıklanıp asenkron işlemi tetiklemesini önlemek için
            if (_cts != null) return;
            // The field being non-null is what blocks a second click; the outer finally disposes
            // it and sets it back to null so the next run can start.
            _cts = new CancellationTokenSource();
            CancellationToken token = _cts.Token;

            int basariliSayac = 0;
            // This counts every selected row, including rows later skipped or refused, so the
            // final status compares successes against the full selection.
            int toplamSecilen = gridView1.SelectedRowsCount;
            Cursor.Current = Cursors.WaitCursor;

            // Sütun başlıkları
            string serialColumnName = dt.Columns.Contains("Seri No") ? "Seri No" : "Serial No";
            // Accepts either column spelling. If neither column exists, every row is refused as
            // having no valid address.
            string primaryColumnName = dt.Columns.Contains("Primary Adres") ? "Primary Adres" : "Primary Addres";
            string dataColumnName = "Data";
            string portColumnName = "Port";
            // Column names follow the language the loaded table has, so they match its headers.
            string baudColumnName = dt.Columns.Contains("Baud Hızı") ? "Baud Hızı" : "Baud Rate";

            // A new table is bound to the results grid on every run, so results from an earlier
            // run are no longer shown.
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

            // The handles are captured on the UI thread before the background task starts;
            // negative handles are skipped inside the loop.
            int[] selectedRowHandles = gridView1.GetSelectedRows();
            int denemeSayisi = 3;
            // An empty box keeps 3, and text that does not parse resets it to 3. A parsed 0 gives
            // an empty retry range, so the meter is reported with the generic failure message. A
            // negative value makes Enumerable.Range throw, and that is reported through the
            // connection-error handler.
            if (!string.IsNullOrEmpty(txtNumberOfTry.Text) && !int.TryParse(txtNumberOfTry.Text, out denemeSayisi)) denemeSayisi = 3;
            int waitTime = 100;
            // TryParse sets waitTime to 0 on bad text, and an empty box keeps 100; both are later
            // raised to the 150 ms minimum.
            if (!string.IsNullOrEmpty(txtWaitTime.Text)) int.TryParse(txtWaitTime.Text, out waitTime);

            // Progress is created on the UI thread, so each reported action is posted back to that
            // thread. This lets the background loop write grid cells and log entries without
            // touching controls directly.
            IProgress<Action> progress = new Progress<Action>(action => action());

            try
            {
                // Passing the token only matters if cancellation happens before the task starts;
                // after that the loop checks the token itself between meters and between attempts.
                await Task.Run(() =>
                {
                    foreach (var rowHandle in selectedRowHandles)
                    {
                        if (token.IsCancellationRequested) break;
                        if (rowHandle < 0) continue;

                        DataRow row = null;
                        string locationStr = string.Empty;

                        // Invoke waits until the UI thread has run the lookup.
                        Invoke((Action)(() =>
                        {
                            row = gridView1.GetDataRow(rowHandle);
                            // The location shown in the results is whatever the first visible
                            // column of the grid holds for that row.
                            object locVal = gridView1.GetRowCellValue(rowHandle, gridView1.GetVisibleColumn(0));
                            locationStr = locVal != null ? locVal.ToString() : string.Empty;
                        }));

                        // Invoke has run the lookup, so row is null only for a handle that shows no data
                        // row. That meter is skipped without a result entry.
                        if (row == null) continue;

                        // A DBNull cell converts to an empty string, which the validation below
                        // refuses. A missing serial, port or baud column throws here, outside the
                        // per-meter try, so the exception leaves the background task and only the
                        // outer finally runs.
                        string serialNo = Convert.ToString(row[serialColumnName])?.Trim() ?? string.Empty;
                        string portName = Convert.ToString(row[portColumnName])?.Trim() ?? string.Empty;

                        // A missing column or a cell that is not a number gives -1, which the range
                        // check below refuses.
                        int yeniPrimaryAdres = -1;
                        if (dt.Columns.Contains(primaryColumnName))
                        {
                            if (!int.TryParse(Convert.ToString(row[primaryColumnName]), out yeniPrimaryAdres)) yeniPrimaryAdres = -1;
                        }

                        int baudRate = 2400;
                        string baudRateStr = Convert.ToString(row[baudColumnName]);
                        // A value such as "9600" is used as is, while "abc", "0" or "-1" falls
                        // back to 2400.
                        if (!int.TryParse(baudRateStr, out baudRate) || baudRate <= 0) baudRate = 2400;

                        // Primary adres 0 ile 250 arasında olmalıdır, dışındaki değerler için uyarı verilir
                        if (string.IsNullOrEmpty(serialNo) || string.IsNullOrEmpty(portName) || yeniPrimaryAdres < 0 || yeniPrimaryAdres > 250)
                        {
                            // The refused meter gets a status in the main grid and a results row
                            // without an address, then the loop moves to the next meter without
                            // opening a port.
                            string hataMesaji = Settings.Default.language == 0 ? "Geçersiz Adres/Bilgi!" : "Invalid Address/Information!";
                            progress.Report(() =>
                            {
                                row[dataColumnName] = hataMesaji;
                                DataRow newRow = dtDetay.NewRow();
                                newRow["Location"] = locationStr;
                                newRow["ID-no."] = serialNo;
                                newRow["Description"] = Settings.Default.language == 0 ? "Seri No Eksik Veya Hedef Adres (0-250) Sınırları Dışında!" : "Serial Number Missing or Outside the Target Address Range (0–250)!";
                                newRow["Date"] = DateTime.Now.ToShortDateString();
                                newRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                dtDetay.Rows.Add(newRow);

                                gridView1.RefreshRow(rowHandle);
                                gridView2.BestFitColumns();
                            });
                            continue;
                        }

                        bool basarili = false;
                        string sonHataMesaji = Settings.Default.language == 0 ? "Adres Atama Başarısız!" : "Address Assignment Failed!";
                        // A new communication helper is created for each meter and is used only
                        // for that meter's port.
                        SerialCommunication serialComm = new SerialCommunication();

                        // Even parity, 8 data bits and one stop bit are the standard M-Bus
                        // character format; only the port name and baud rate vary per row.
                        using (SerialPort port = new SerialPort(portName, baudRate, Parity.Even, 8, StopBits.One))
                        {
                            try
                            {
                                // With 2.5-second timeouts, a meter that never answers blocks at
                                // most that long per read or write.
                                port.ReadTimeout = 2500;
                                port.WriteTimeout = 2500;
                                port.Open();
                                // A short pause follows opening, before the first frame is sent.
                                Thread.Sleep(100);

                                // DENEME DÖNGÜSÜ
                                foreach (int deneme in Enumerable.Range(1, denemeSayisi))
                                {
                                    // A cancellation stops further attempts, but the port is still
                                    // closed by the finally block and the grid row is refreshed.
                                    if (token.IsCancellationRequested) break;

                                    progress.Report(() =>
                                    {
                                        if (Settings.Default.language == 0)
                                        {
                                            row[dataColumnName] = deneme == 1 ? "Adres Atanıyor..." : $"Adres Atama (Deneme {deneme})...";
                                            gridView1.RefreshRow(rowHandle);
                                        }
                                        else
                                        {
                                            row[dataColumnName] = deneme == 1 ? "Assigning Address..." : $"Address Assignment (Try Count {deneme})...";
                                            gridView1.RefreshRow(rowHandle);
                                        }
                                    });

                                    try
                                    {
                                        if (port.IsOpen)
                                        {
                                            // Clearing both buffers before each attempt keeps a
                                            // late or leftover byte from an earlier attempt from
                                            // being read as this attempt's reply.
                                            port.DiscardInBuffer();
                                            port.DiscardOutBuffer();
                                        }

                                        bool seciliPrimary = false;
                                        
                                        // SELECT FRAME (Adres atamadan (Set / 0x51) Önce Sayaç Seçimi Yapılıyor)
                                        byte[] selectFrame = MBusFrameBuilder.CreateSelectionFrame(serialNo);
                                        progress.Report(() => {
                                            if (Settings.Default.language == 0) LogHaberlesme(rchHexKod, $"TX-buffer (Seçim Deneme {deneme}):", selectFrame, System.Drawing.Color.Blue);
                                            else LogHaberlesme(rchHexKod, $"TX-buffer (Election Simulation {deneme}):", selectFrame, System.Drawing.Color.Blue);
                                        });

                                        // The select frame is built from the serial number alone,
                                        // so the meter is addressed by secondary address whatever
                                        // its current primary address is.
                                        byte[] ackResponse = serialComm.SendAndReceiveData(port, selectFrame);
                                        progress.Report(() => {
                                            if (Settings.Default.language == 0) LogHaberlesme(rchHexKod, $"RX-buffer (Seçim Deneme {deneme}):", ackResponse, System.Drawing.Color.Green);
                                            else LogHaberlesme(rchHexKod, $"RX-buffer (Selection Try Count {deneme}):", ackResponse, System.Drawing.Color.Green);
                                        });

                                        // 0xE5 is the M-Bus single-character acknowledgement; any
                                        // other first byte, or no reply, counts as a failed
                                        // selection.
                                        if (ackResponse != null && ackResponse[0] == 0xE5)
                                        {
                                            seciliPrimary = true;
                                        }
                                        else
                                        {
                                            sonHataMesaji = Settings.Default.language == 0 ? "Sayaç Seçilemedi (E5 Alınamadı)!" : "Meter Could Not Be Selected (E5 Could Not Be Retrieved)!";
                                            // Before the last attempt, a failed selection waits
                                            // 400 ms and restarts the loop, skipping the 500 ms
                                            // pause at the end. On the last attempt it falls
                                            // through with seciliPrimary false, so no set-address
                                            // frame is sent and the loop ends with the selection
                                            // error as the last message.
                                            if (deneme < denemeSayisi) { Thread.Sleep(400); continue; }
                                        }

                                        if (seciliPrimary)
                                        {
                                            // Seçim hafızaya yazıldıktan sonra sayacın uyanması için ufak bir mola
                                            Thread.Sleep(150);

                                            // =========================================================================
                                            // ÖNCE SEÇ, SONRA ADRESLE KOMUTU: Set Primary Address Frame
                                            // 12-byte Long Frame (68 06 06 68 73 FD 51 01 7A [Yeni Adres] [CS] 16)
                                            // Bu komut SADECE seçili (Selected) sayaca yeni adresini atar.
                                            // =========================================================================
                                            byte[] setPrimaryFrame = new byte[12];
                                            setPrimaryFrame[0] = 0x68;
                                            setPrimaryFrame[1] = 0x06;
                                            setPrimaryFrame[2] = 0x06;
                                            setPrimaryFrame[3] = 0x68;
                                            setPrimaryFrame[4] = 0x73; // Control
                                            setPrimaryFrame[5] = 0xFD; // Address Byte (Selection token)
                                            setPrimaryFrame[6] = 0x51; // CI Field (Data Send - Mode 1)
                                            setPrimaryFrame[7] = 0x01; // DIF (8-bit Integer)
                                            setPrimaryFrame[8] = 0x7A; // VIF (Bus Address)
                                            // The range check earlier keeps this between 0 and
                                            // 250, so the cast to byte never truncates.
                                            setPrimaryFrame[9] = (byte)yeniPrimaryAdres; // Yeni Primary Adres
                                            
                                            byte cs = 0;
                                            // The checksum is the byte sum of the control through
                                            // data bytes, wrapping at 256. For address 5 it is
                                            // 0x73+0xFD+0x51+0x01+0x7A+0x05 = 577, and 577 − 512 =
                                            // 65, which gives 0x41.
                                            for(int i=4; i<=9; i++) cs += setPrimaryFrame[i];
                                            setPrimaryFrame[10] = cs;
                                            setPrimaryFrame[11] = 0x16;

                                            progress.Report(() => {
                                                LogHaberlesme(rchHexKod, "TX-buffer (Set Primary):", setPrimaryFrame, System.Drawing.Color.Blue);
                                            });

                                            // Because the frame is sent to address 0xFD, only the
                                            // meter acknowledged in the selection step should act
                                            // on it.
                                            byte[] setPrimaryResponse = serialComm.SendAndReceiveData(port, setPrimaryFrame);
                                            progress.Report(() => {
                                                LogHaberlesme(rchHexKod, "RX-buffer (Set Primary):", setPrimaryResponse, System.Drawing.Color.Green);
                                            });

                                            // Bekledikten sonra yanıtın E5 olup olmadığı kontrol edilir
                                            Thread.Sleep(waitTime < 150 ? 150 : waitTime); // Kullanıcının girdiği bekleme süresi
                                            
                                            // Only an 0xE5 reply counts as success. The status
                                            // cell shows the new address, a results row records
                                            // it, and the break leaves the retry loop, so no
                                            // further attempts are sent to this meter.
                                            if (setPrimaryResponse != null && setPrimaryResponse[0] == 0xE5)
                                            {
                                                progress.Report(() => {
                                                    row[dataColumnName] = Settings.Default.language == 0 ? "Atandı (" + yeniPrimaryAdres.ToString() + ")" : "Appointed (" + yeniPrimaryAdres.ToString() + ")";
                                                    
                                                    DataRow newRow = dtDetay.NewRow();
                                                    newRow["Location"] = locationStr;
                                                    newRow["Addr."] = yeniPrimaryAdres; // TEST SONUÇLARI KISMINA SAYACIN YENİ ADRESİ YAZILIR
                                                    newRow["ID-no."] = serialNo;
                                                    newRow["Description"] = Settings.Default.language == 0 ? "Yeni Birincil (Primary) Adres Başarıyla Hafızaya Yazıldı." : "A new primary address has been successfully saved.";
                                                    newRow["Date"] = DateTime.Now.ToShortDateString();
                                                    newRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                                    dtDetay.Rows.Add(newRow);
                                                    
                                                    gridView2.BestFitColumns();
                                                });
                                                // This counter is written only on the background
                                                // task and is read in the outer finally after the
                                                // await, so the success count is complete when the
                                                // status is shown.
                                                basariliSayac++;
                                                basarili = true;
                                                break; 
                                            }
                                            else
                                            {
                                                sonHataMesaji = Settings.Default.language == 0 ? "Adres Paketine Yanıt Alınamadı (Timeout)!" : "No Response Received for the Address Packet (Timeout)!";
                                            }
                                        }
                                    }
                                    catch (Exception exSend)
                                    {
                                        // A timeout or I/O error during one attempt is kept as the
                                        // last message and logged, and the loop goes on to the
                                        // next attempt instead of abandoning the meter.
                                        sonHataMesaji = exSend.Message;
                                        progress.Report(() => {
                                            if (Settings.Default.language == 0) LogHaberlesme(rchHexKod, $"Deneme {deneme} Hatası: {exSend.Message}", null, System.Drawing.Color.Red);
                                            else LogHaberlesme(rchHexKod, $"Try Count {deneme} Error: {exSend.Message}", null, System.Drawing.Color.Red);
                                        });
                                    }

                                    // Failed attempts other than the last wait 500 ms before
                                    // retrying; a failed selection never reaches this point
                                    // because it continues earlier.
                                    if (!basarili && deneme < denemeSayisi)
                                    {
                                        Thread.Sleep(500); // Tekrar denemeden önce bekleme
                                    }
                                }

                                // A cancelled meter gets no failure row; only meters that used up
                                // all attempts are reported, using the message from their last
                                // attempt.
                                if (!basarili && !token.IsCancellationRequested)
                                {
                                    progress.Report(() =>
                                    {
                                        row[dataColumnName] = sonHataMesaji;
                                        DataRow newRow = dtDetay.NewRow();
                                        newRow["Location"] = locationStr;
                                        newRow["ID-no."] = serialNo;
                                        newRow["Description"] = sonHataMesaji;
                                        newRow["Date"] = DateTime.Now.ToShortDateString();
                                        newRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                        dtDetay.Rows.Add(newRow);
                                        gridView2.BestFitColumns();
                                    });
                                }
                            }
                            catch (Exception exInner)
                            {
                                // This catches failures outside the attempt loop, for example a
                                // port that cannot be opened, and reports the meter as a
                                // connection error.
                                string hataStr = exInner.Message;
                                progress.Report(() =>
                                {
                                    row[dataColumnName] = hataStr;
                                    DataRow newRow = dtDetay.NewRow();
                                    newRow["Location"] = locationStr;
                                    newRow["ID-no."] = serialNo;
                                    newRow["Description"] = Settings.Default.language == 0 ? "Bağlantı Hatası: " + hataStr : "Connection Error: " + hataStr;
                                    newRow["Date"] = DateTime.Now.ToShortDateString();
                                    newRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                    dtDetay.Rows.Add(newRow);
                                    gridView2.BestFitColumns();
                                });
                            }
                            finally
                            {
                                // Closing here releases the port even after an error, so the next
                                // meter can open the same port name.
                                if (port.IsOpen) port.Close();
                            }

                            // The status cell is refreshed and the columns re-fitted after each
                            // meter, whatever its outcome.
                            progress.Report(() =>
                            {
                                gridView1.RefreshRow(rowHandle);
                                gridView1.BestFitColumns();
                            });
                        }
                    }
                }, token);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // After the await this runs back on the UI thread, so it can reset the cursor and
                // show message boxes directly.
                Cursor.Current = Cursors.Default;
                gridView1.LayoutChanged();

                // Aktiviteyi temizle
                if (token.IsCancellationRequested)
                {
                    // A cancelled run shows only the cancellation warning, without the success
                    // count.
                    MessageBox.Show(JALLETEC.Localizations.Localization.msg23, JALLETEC.Localizations.Localization.cap9, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    if (Settings.Default.language == 0)
                    {
                        lblStatus.Text = $"Seçilen {toplamSecilen} adet sayaçtan {basariliSayac} tanesinin Birincil Adresi başarıyla güncellendi.";
                        MessageBox.Show($"Birincil Adres (Primary Address) atama işlemi tamamlandı.", "İşlem Sonucu", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        lblStatus.Text = $"Primary Address successfully changed for {basariliSayac} of {toplamSecilen} selected meters.";
                        MessageBox.Show($"The Primary Address assignment process is complete.", "Transaction Result", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                
                // Disposing and clearing the field re-enables the handler; this runs even when the
                // background task ended with an exception.
                _cts.Dispose();
                _cts = null;
            }
        }

        #endregion M-Bus Adres (Primary Address) Atama İşlemleri
    }
}
