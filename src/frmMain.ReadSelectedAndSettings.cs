/*
 * Reads meter data over serial ports for the rows selected in the main grid, fills a detail table
 * with one row per parsed record, and keeps the retry settings. readSlave_Click copies the
 * selected handles and settings on the UI thread, then does all port I/O in a Task.Run loop. That
 * loop reads grid rows through Invoke and sends every grid or table write back through a
 * Progress<Action> that posts to the UI thread. The shared _cts field marks a read in progress and
 * carries the cancellation that simpleButton8_Click requests; the read's finally block disposes it
 * and sets it to null. Two text boxes hold the retry count and the wait time, with a lower bound
 * enforced on every change, and both are saved to settings when the form closes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraSplashScreen;
using System.Threading.Tasks;
using System.IO;
using System.IO.Ports;
namespace JALLETEC
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Each selected meter is tried up to the retry count, and its result goes both into its
        /// own row in the main grid and into the detail grid below.
        /// </summary>
        private async void readSlave_Click(object sender, EventArgs e)
        {
            // Returns before _cts is set, so no state needs resetting when nothing is selected.
            if (gridView1.SelectedRowsCount == 0)
            {
                MessageBox.Show(Localizations.Localization.msg28, Localizations.Localization.cap4, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // A non-null _cts means a read is already running, so a second click does nothing; the
            // field is cleared only in the finally block at the end.
            if (_cts != null) return;
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            // basariliSayac is incremented on the worker thread and read only after the await,
            // once the loop has finished.
            int basariliSayac = 0;
            // Counted before the loop, so the final status also includes rows that are later
            // skipped for having no data row or no port.
            int toplamSecilen = gridView1.SelectedRowsCount;

            Cursor.Current = Cursors.WaitCursor;
            // Kolon isimleri GridView1 DataTable elemanlarına göre tespit edilir
            string serialColumnName = dt.Columns.Contains("Seri No") ? "Seri No" : "Serial No";
            // If dt has neither primary header, the check made for each row finds no such column,
            // so every meter is read by serial number.
            string primaryColumnName = dt.Columns.Contains("Primary Adres") ? "Primary Adres" : "Primary Addres";
            string dataColumnName = "Data";
            string portColumnName = "Port";
            string baudColumnName = dt.Columns.Contains("Baud Hızı") ? "Baud Hızı" : "Baud Rate";

            // Detay Tablosu Hazırlığı
            DataTable dtDetay = new DataTable();
            // Addr., No, Module, St.-No. and Tariff are int columns, so error rows, which never
            // set them, hold DBNull there.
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
            
            // Bound before the loop so each row a progress callback adds shows up at once; the
            // previous run's details are replaced by this new table.
            gridControl2.DataSource = dtDetay;

            // UI thread'den seçili satır indekslerini al
            int[] selectedRowHandles = gridView1.GetSelectedRows();

            // The defaults of 3 attempts and 100 ms apply only when a box is empty; the
            // TextChanged handlers keep the typed values at or above these floors.
            int denemeSayisi = 3;
            if (!string.IsNullOrEmpty(txtNumberOfTry.Text)) 
            {
                int.TryParse(txtNumberOfTry.Text, out denemeSayisi);
            }
            
            int waitTime = 100;
            if (!string.IsNullOrEmpty(txtWaitTime.Text)) 
            {
                int.TryParse(txtWaitTime.Text, out waitTime);
            }
            
            // Progress<T> captures the UI synchronization context when it is built here, so each
            // reported Action runs later on the UI thread. Report posts and returns at once, so
            // the worker never waits for a grid update.
            IProgress<Action> progress = new Progress<Action>(action => action());
            
            try 
            {
                // Passing token makes Task.Run throw OperationCanceledException if cancel comes
                // before the task starts; once it is running, the loop checks the token itself and
                // returns normally.
                await Task.Run(() => 
                {
                    foreach (int rowHandle in selectedRowHandles)
                    {
                        // Checked between meters, so a cancel takes effect once the current meter
                        // is finished or its attempt loop sees the token.
                        if (token.IsCancellationRequested) return;
                        // Negative handles do not point to data rows and are skipped.
                        if (rowHandle < 0) continue;

                        DataRow row = null;
                        string locationStr = string.Empty;
                        // Invoke runs the lookup on the UI thread and waits for it, so row and
                        // locationStr are set when this call returns, however busy the UI is.
                        Invoke((Action)(() => 
                        {
                            row = gridView1.GetDataRow(rowHandle);
                            // Location is taken from whichever column is first visible, not from a
                            // fixed field, so reordering the columns changes what it holds.
                            object locObj = gridView1.GetRowCellValue(rowHandle, gridView1.GetVisibleColumn(0));
                            locationStr = locObj != null ? locObj.ToString() : string.Empty;
                        }));
                        
                        // Invoke has run the lookup, so row is null only for a handle that shows no data
                        // row. That meter is skipped without a detail row.
                        if (row == null) continue; // Eğer null ise bu satırı atla

                        // Convert.ToString turns DBNull into an empty string, so a missing cell
                        // becomes "" here.
                        string serialNo = Convert.ToString(row[serialColumnName])?.Trim() ?? string.Empty;
                        string portName = Convert.ToString(row[portColumnName])?.Trim() ?? string.Empty;
                        
                        int primaryAdres = 0;
                        if (dt.Columns.Contains(primaryColumnName))
                        {
                            // A failed parse leaves primaryAdres at 0, which selects secondary
                            // addressing by serial number.
                            int.TryParse(Convert.ToString(row[primaryColumnName]), out primaryAdres);
                        }
                        
                        // An empty, non-numeric or non-positive baud cell falls back to 2400; for
                        // example "9600" stays 9600 and "0" becomes 2400.
                        int baudRate = 2400;
                        string baudStr = Convert.ToString(row[baudColumnName]);
                        if (!int.TryParse(baudStr, out baudRate) || baudRate <= 0)
                            baudRate = 2400;

                        // Every row needs a port. A primary address above 0 takes precedence;
                        // without one, secondary addressing needs a serial number.
                        if (string.IsNullOrEmpty(portName) || (primaryAdres <= 0 && string.IsNullOrEmpty(serialNo)))
                        {
                            string hataMesaji = Localizations.Localization.msg18;
                            // Row and grid changes are sent through progress because the DataRow
                            // and the grids belong to the UI thread.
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

                        bool basarili = false;
                        // Starts as msg22, and each failing step overwrites it, so the reported
                        // message is the one from the last attempt.
                        string sonHataMesaji = Localizations.Localization.msg22;
                        SerialCommunication serialComm = new SerialCommunication();

                        // A port is opened for each meter with even parity, 8 data bits and 1 stop
                        // bit; the finally block closes it and the using block then disposes it.
                        using (SerialPort port = new SerialPort(portName, baudRate, Parity.Even, 8, StopBits.One))
                        {
                            try
                            {
                                port.ReadTimeout = 2500; // 2.5 saniye (Line-Powered sayaçlar için kritik)
                                port.WriteTimeout = 2500;
                                port.Open();
                                Thread.Sleep(100); // Portun açılıp stabilize olması için
                                
                                // Deneme Döngüsü
                                foreach (int deneme in Enumerable.Range(1, denemeSayisi))
                                {
                                    // break rather than return, so the code after the loop still
                                    // runs, the port is closed and the row is refreshed; the
                                    // failure report is skipped for a cancelled read.
                                    if (token.IsCancellationRequested) break;
                                    
                                    progress.Report(() =>
                                    {
                                        if (Settings.Default.language == 0)
                                        {
                                            row[dataColumnName] = deneme == 1 ? "Okunuyor..." : $"Okunuyor (Deneme {deneme})...";
                                            gridView1.RefreshRow(rowHandle);
                                        }
                                        else
                                        {
                                            row[dataColumnName] = deneme == 1 ? "Reading..." : $"Reading (Try Count {deneme})...";
                                            gridView1.RefreshRow(rowHandle);
                                        }
                                    });

                                    try
                                    {
                                        // Yazmadan önce tamponu hızlıca boşaltır (çöp veriler için)
                                        if (port.IsOpen)
                                        {
                                            port.DiscardInBuffer();
                                            port.DiscardOutBuffer();
                                        }

                                        byte[] rawDataPacket = null;

                                        // A positive primary address skips the selection step and
                                        // requests data directly from that address.
                                        if (primaryAdres > 0)
                                        {
                                            byte addr = (byte)primaryAdres;
                                            // On this path no acknowledgement is checked; only
                                            // whether a data packet comes back counts.
                                            byte[] requestFrame = MBusFrameBuilder.CreateShortFrame(0x7B, addr);
                                            
                                            progress.Report(() => { LogHaberlesme(rchHexKod, "TX (Primary Adr " + primaryAdres + "):", requestFrame, Color.Blue); });
                                            rawDataPacket = serialComm.SendAndReceiveData(port, requestFrame);
                                            Thread.Sleep(waitTime);
                                        }
                                        else
                                        {
                                            // 1. Aşama: SND_NKE (ID Seçimi / Reset)
                                            byte[] selectFrame = MBusFrameBuilder.CreateSelectionFrame(serialNo);
                                            progress.Report(() => 
                                            { 
                                                if (Settings.Default.language == 0)
                                                    LogHaberlesme(rchHexKod, $"TX-buffer (Deneme {deneme}):", selectFrame, Color.Blue);
                                                else
                                                    LogHaberlesme(rchHexKod, $"TX-buffer (Try Count {deneme}):", selectFrame, Color.Blue);
                                            });
                                            // With secondary addressing, the selection frame built
                                            // from the serial number goes first, and its reply
                                            // decides whether data is requested.
                                            byte[] ackResponse = serialComm.SendAndReceiveData(port, selectFrame);
                                            
                                            progress.Report(() => 
                                            { 
                                                if (Settings.Default.language == 0)
                                                    LogHaberlesme(rchHexKod, $"RX-buffer (Deneme {deneme}):", ackResponse, Color.Green);
                                                else
                                                    LogHaberlesme(rchHexKod, $"RX-buffer (Try Count {deneme}):", ackResponse, Color.Green);
                                            });
                                            
                                            Thread.Sleep(150); // ACK sonrası kısa bir gecikme
                                            
                                            // 2. Aşama: Data Talebi (0x7B)
                                            if (ackResponse != null && ackResponse[0] == 0xE5)
                                            {
                                                // Only a reply whose first byte is 0xE5 counts as
                                                // accepted; the data request then goes to address
                                                // 0xFD instead of a primary address.
                                                byte[] requestFrame = MBusFrameBuilder.CreateShortFrame(0x7B, 0xFD);
                                                progress.Report(() => { LogHaberlesme(rchHexKod, "TX-buffer:", requestFrame, Color.Blue); });
                                                
                                                rawDataPacket = serialComm.SendAndReceiveData(port, requestFrame);
                                                // The wait here is at least 150 ms: a waitTime of
                                                // 100 sleeps 150, while 400 sleeps 400.
                                                Thread.Sleep(waitTime < 150 ? 150 : waitTime); // Sayacın cevap vermesi için
                                            }
                                            else
                                            {
                                                // ACK dönmezse kalan deneme hakkı varsa tekrar denenir.
                                                sonHataMesaji = Localizations.Localization.msg22;
                                                
                                                // With attempts left, it sleeps 500 ms and
                                                // continues, which skips the 500 ms pause at the
                                                // bottom. On the last attempt it falls through with
                                                // rawDataPacket still null, so msg21 below replaces
                                                // msg22.
                                                if (deneme < denemeSayisi)
                                                {
                                                    Thread.Sleep(500);
                                                    continue; // Döngü içindeki sonraki deneme
                                                }
                                            }
                                        }

                                        if (rawDataPacket != null)
                                        {
                                            progress.Report(() => { LogHaberlesme(rchHexKod, "RX-buffer:", rawDataPacket, Color.Green); });
                                            // The parsed list drives both the detail rows and the
                                            // update to the main row; a null or empty list counts
                                            // as a failed attempt and the loop goes on.
                                            var ayrismisKayitlar = MBusParserFixed.ParseResponse(rawDataPacket);
                                            
                                            if (ayrismisKayitlar != null && ayrismisKayitlar.Count > 0)
                                            {
                                                // The posted action captures ayrismisKayitlar, row
                                                // and locationStr, so it still fills the right
                                                // meter's rows after the worker has moved on.
                                                progress.Report(() =>
                                                {
                                                    foreach (var kayit in ayrismisKayitlar)
                                                    {
                                                        DataRow detayRow = dtDetay.NewRow();
                                                        detayRow["Location"] = locationStr;
                                                        detayRow["Addr."] = kayit.Addr;
                                                        detayRow["ID-no."] = kayit.IdNo;
                                                        detayRow["Man"] = kayit.Man;
                                                        detayRow["No"] = kayit.RecordNo;
                                                        detayRow["Value"] = kayit.ValueString;
                                                        detayRow["Unit"] = kayit.Unit;
                                                        detayRow["Description"] = kayit.Type;
                                                        detayRow["Type"] = kayit.Function;
                                                        detayRow["Module"] = kayit.Device;
                                                        detayRow["St.-No."] = kayit.StorageNo;
                                                        detayRow["Tariff"] = kayit.Tariff;
                                                        detayRow["Date"] = DateTime.Now.ToShortDateString();
                                                        detayRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                                        
                                                        dtDetay.Rows.Add(detayRow);
                                                    }
                                                    
                                                    // Only the first record's header fields update the
                                                    // main row, each written under whichever Turkish or
                                                    // English column exists, and skipped if neither
                                                    // exists.
                                                    var ilkKayit = ayrismisKayitlar[0];
                                                    if (dt.Columns.Contains("Primary Adres")) row["Primary Adres"] = ilkKayit.Addr.ToString();
                                                    else if (dt.Columns.Contains("Primary Addres")) row["Primary Addres"] = ilkKayit.Addr.ToString();
                                                    
                                                    if (dt.Columns.Contains("Seri No")) row["Seri No"] = ilkKayit.IdNo;
                                                    else if (dt.Columns.Contains("Serial No")) row["Serial No"] = ilkKayit.IdNo;
                                                    if (dt.Columns.Contains("Üretici")) row["Üretici"] = ilkKayit.Man;
                                                    else if (dt.Columns.Contains("Manufacturer")) row["Manufacturer"] = ilkKayit.Man;
                                                    if (dt.Columns.Contains("Versiyon")) row["Versiyon"] = ilkKayit.Version;
                                                    else if (dt.Columns.Contains("Version")) row["Version"] = ilkKayit.Version;
                                                    if (dt.Columns.Contains("Cihaz Tipi")) row["Cihaz Tipi"] = ilkKayit.Medium;
                                                    else if (dt.Columns.Contains("Medium")) row["Medium"] = ilkKayit.Medium;
                                                    // On success the Data cell holds the number of
                                                    // parsed records, for example 12, instead of a
                                                    // status text.
                                                    row[dataColumnName] = ayrismisKayitlar.Count;
                                                    gridView2.BestFitColumns();
                                                });
                                                // Counts meters, not records: it goes up once per
                                                // meter, just before the break.
                                                basariliSayac++;
                                                basarili = true;
                                                break; // Başarılı olduğu için döngüden çık
                                            }
                                            else
                                            {
                                                sonHataMesaji = Localizations.Localization.msg19;
                                                // Parse hatası alındıysa bu da bir denemedir, döngü devam eder.
                                            }
                                        }
                                        else
                                        {
                                            sonHataMesaji = Localizations.Localization.msg21;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // An exception inside one attempt does not end the meter's
                                        // loop; its message is kept, logged in red, and the next
                                        // attempt follows after the 500 ms pause.
                                        sonHataMesaji = ex.Message;
                                        progress.Report(() => 
                                        { 
                                            if (Settings.Default.language == 0)
                                                LogHaberlesme(rchHexKod, $"Deneme {deneme} Hatası: {ex.Message}", null, Color.Red); 
                                            else
                                                LogHaberlesme(rchHexKod, $"Try {deneme} Error: {ex.Message}", null, Color.Red); 
                                        });
                                    }
                                    
                                    // Pauses come only between attempts: 3 tries give at most two
                                    // pauses and none after the last.
                                    if (!basarili && deneme < denemeSayisi)
                                    {
                                        Thread.Sleep(500); // Denemeler arasında fiziksel bekleme
                                    }
                                }
                                
                                // Tüm denemeler tükendiyse (başarısız)
                                if (!basarili && !token.IsCancellationRequested)
                                {
                                    progress.Report(() =>
                                    {
                                        row[dataColumnName] = sonHataMesaji; 
                                        DataRow detayRow = dtDetay.NewRow();
                                        detayRow["Location"] = locationStr;
                                        // Error rows name the meter as "Addr: n" when a primary
                                        // address was used, otherwise by its serial number.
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
                                // Errors inside an attempt are caught within the loop, so this
                                // catch is reached mainly when setting up or opening the port
                                // fails.
                                string hataStr;
                                bool isTr = Settings.Default.language == 0;

                                // IOException and ArgumentException are both reported as a missing
                                // port, UnauthorizedAccessException as access denied or in use,
                                // and anything else by its exception type name.
                                if (ex is System.IO.IOException || ex is ArgumentException)
                                    hataStr = isTr ? "Bağlantı Hatası: '" + portName + "' bağlantı noktası yok." : "Connection Error: The port '" + portName + "' does not exist.";
                                else if (ex is UnauthorizedAccessException)
                                    hataStr = isTr ? "Bağlantı Hatası: '" + portName + "' bağlantı noktasına erişim engellendi veya kullanımda." : "Connection Error: Access to '" + portName + "' is denied or already in use.";
                                else
                                    hataStr = isTr ? "Bağlantı Hatası: Cihaz ile iletişim kurulamadı (" + ex.GetType().Name + ")." : "Connection Error: Failed to communicate with device (" + ex.GetType().Name + ").";
                                    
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
                                // Closing here frees the port even after an exception, before the
                                // next meter may open the same port name.
                                if (port.IsOpen) port.Close();
                            }

                            // Runs after each meter that reaches the port stage, whether it
                            // succeeded or failed, to redraw its row and refit the column widths.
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
                // Kullanıcı iptal etti
            }
            finally
            {
                // Runs whether the worker finished, was cancelled or threw, restoring the cursor
                // and resetting state so the button works again.
                Cursor.Current = Cursors.Default;
                gridView1.LayoutChanged();
                
                // A cancelled run shows msg23 and leaves the status label unchanged; otherwise the
                // label compares selected and successful meters, for example "Selected 5 meters
                // processed, 3 read successfully."
                if (token.IsCancellationRequested)
                {
                    MessageBox.Show(Localizations.Localization.msg23, Localizations.Localization.cap9, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    if (Settings.Default.language == 0)
                        lblStatus.Text = string.Format("Seçilen {0} adet sayaçtan {1} tanesi başarıyla okundu.", toplamSecilen, basariliSayac);
                    else
                        lblStatus.Text = string.Format("Selected {0} meters processed, {1} read successfully.", toplamSecilen, basariliSayac);

                    MessageBox.Show(Localizations.Localization.msg29, Localizations.Localization.cap10, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                
                // Disposing and clearing _cts lets readSlave_Click start again and turns the stop
                // button into a no-op.
                _cts.Dispose();
                _cts = null;
            }
        }

        /// <summary>
        /// Only requests cancellation; the worker notices at its next token check, so the current
        /// attempt runs to its end first.
        /// </summary>
        private void simpleButton8_Click(object sender, EventArgs e)
        {
            if (_cts != null)
            {
                _cts.Cancel();
            }
        }

        /// <summary>
        /// Saves both boxes so they survive a restart: the wait time is stored as an int, the retry
        /// count as its raw text.
        /// </summary>
        private void frmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtWaitTime.Text))
                Settings.Default.threadSleep = Convert.ToInt32(txtWaitTime.Text);
            
            if (!string.IsNullOrEmpty(txtNumberOfTry.Text))
                Settings.Default.numberOfTray = txtNumberOfTry.Text;
                
            Settings.Default.Save();
            System.Threading.Thread.Sleep(50);
        }

        /// <summary>
        /// Control characters pass, which includes Backspace and Ctrl+V, so pasted text reaches
        /// TextChanged, where it is checked.
        /// </summary>
        private void txtNumberOfTry_KeyPress(object sender, KeyPressEventArgs e)
        {
             // Sadece rakam (0-9) ve kontrol tuşlarına (Backspace, Delete ok tuşları) izin ver
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Setting Text here raises TextChanged again, but "3" parses as 3 and passes, so it stops
        /// after one step. Typing "1" becomes "3", and clearing the box also gives "3".
        /// </summary>
        private void txtNumberOfTry_TextChanged(object sender, EventArgs e)
        {
            if (int.TryParse(txtNumberOfTry.Text, out int val))
            {
                if (val < 3) // Alt sınır kontrolü
                {
                    txtNumberOfTry.Text = "3";
                }
            }
            else
            {
                txtNumberOfTry.Text = "3";
            }
        }

        private void txtWaitTime_KeyPress(object sender, KeyPressEventArgs e)
        {
             // Sadece rakam (0-9) ve kontrol tuşlarına (Backspace, Delete ok tuşları) izin ver
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same pattern with a floor of 100: "50" becomes "100", and an empty box is filled with
        /// "100".
        /// </summary>
        private void txtWaitTime_TextChanged(object sender, EventArgs e)
        {
            if (int.TryParse(txtWaitTime.Text, out int val))
            {
                if (val < 100) // Alt sınır kontrolü (Line-powered mantığı hızlı hata vermemesi için)
                {
                    txtWaitTime.Text = "100";
                }
            }
            else
            {
                // Sayı olmayan bir şey yapıştırılırsa
                txtWaitTime.Text = "100";
            }
        }
    }
}
