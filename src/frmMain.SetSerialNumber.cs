/*
 * Assigns a new secondary ID to each selected meter over M-Bus on a serial port, one meter at a
 * time on a worker task. The menu handler reads its settings and builds a fresh result table on
 * the UI thread. The worker then walks the selected grid rows: it reads each row through Invoke,
 * checks the primary address and new ID, opens the row's port, and sends a query frame. Only if
 * the meter answers does it send a long frame carrying the new ID, retrying up to the configured
 * count. Every grid, table and log update goes back to the UI thread through an IProgress<Action>.
 * The shared _cts field marks a run in progress and carries cancellation, and the finally block
 * disposes it and reports the outcome.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.Utils;
using System.Windows.Forms;
using DevExpress.XtraPrinting;
using System.Data;
using JALLETEC.Localizations;
using System.Reflection;
using DevExpress.Skins;

namespace JALLETEC
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Being async void, the handler returns to the message loop at the await, so the form
        /// stays responsive while the worker talks to the meters. Exceptions other than
        /// cancellation that escape the worker are not caught here.
        /// </summary>
        private async void setIDViaAddrToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (gridView1.SelectedRowsCount == 0)
            {
                MessageBox.Show(Localization.msg28, Localization.cap4, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // A non-null _cts means an earlier run has not reached its finally block yet. A second
            // click in that time returns silently instead of starting a parallel run on the same
            // grid rows and ports.
            if (_cts != null)
                return;

            _cts = new CancellationTokenSource();
            // The token is copied to a local so the worker and the finally block can keep using it
            // after _cts is disposed and set to null.
            var token = _cts.Token;

            // basariliSayac is incremented only on the worker. It is read in the finally block
            // after the await has finished, so the worker never updates it at the same time as
            // that read.
            int basariliSayac = 0;
            int toplamSecilen = gridView1.SelectedRowsCount;
            Cursor.Current = Cursors.WaitCursor;

            // Column names depend on the language and on which primary-address spelling the table
            // has.
            string serialColumnName = dt.Columns.Contains("Seri No") ? "Seri No" : "Serial No";
            string primaryColumnName = dt.Columns.Contains("Primary Adres") ? "Primary Adres" : "Primary Addres";
            string dataColumnName = "Data";
            string portColumnName = "Port";
            string baudColumnName = dt.Columns.Contains("Baud Hızı") ? "Baud Hızı" : "Baud Rate";

            // A new detail table is bound on every run, so gridControl2 shows only the results of
            // this run. Each meter adds one row: success, validation failure, final failure or
            // connection error.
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

            // The handles are captured once on the UI thread, so changing the selection during the
            // run does not change which meters are processed.
            int[] selectedRowHandles = gridView1.GetSelectedRows();
            int denemeSayisi = 3;
            // int.TryParse writes 0 when the text does not parse, so a non-numeric entry gives 0
            // tries. Enumerable.Range(1, 0) is then empty, and each valid row ends with the
            // default failure text without any frame being sent.
            if (!string.IsNullOrEmpty(txtNumberOfTry.Text)) int.TryParse(txtNumberOfTry.Text, out denemeSayisi);

            int waitTime = 100;
            // An unparsable entry leaves 0 here. The post-set wait below is clamped to at least
            // 150 ms, so very small or zero values still pause 150 ms.
            if (!string.IsNullOrEmpty(txtWaitTime.Text)) int.TryParse(txtWaitTime.Text, out waitTime);

            // Progress captures the UI SynchronizationContext when it is created here on the UI
            // thread. Each Report therefore posts its action to the UI thread and returns without
            // waiting. The worker can move on before an update has run, which is why each action
            // captures its own values.
            IProgress<Action> progress = new Progress<Action>(action => action());

            try
            {
                // Passing the token means Task.Run throws OperationCanceledException if
                // cancellation happens before the task starts. The catch below swallows that
                // exception. Cancellation after the start is handled by the token checks inside
                // the loop.
                await Task.Run(() =>
                {
                    foreach (int rowHandle in selectedRowHandles)
                    {
                        if (token.IsCancellationRequested) return;
                        // Negative handles are group rows in the XtraGrid view and hold no data
                        // row.
                        if (rowHandle < 0) continue;

                        DataRow row = null;
                        string locationStr = string.Empty;
                        Invoke((Action)(() => 
                        {
                             // Grid reads must happen on the UI thread, so they run inside an
                             // Invoke, which waits for them, rather than on the worker.
                             row = gridView1.GetDataRow(rowHandle);
                             var locObj = gridView1.GetRowCellValue(rowHandle, gridView1.GetVisibleColumn(0));
                             locationStr = locObj != null ? locObj.ToString() : string.Empty;
                        }));

                        // Invoke has run the lookup, so row is null only for a handle that shows no data
                        // row. That meter is skipped without a result row.
                        if (row == null) continue;

                        // Indexing a column that the table lacks throws ArgumentException here,
                        // outside the per-meter try blocks.
                        string yeniSerialNo = Convert.ToString(row[serialColumnName])?.Trim() ?? string.Empty;
                        string portAdi = Convert.ToString(row[portColumnName])?.Trim() ?? string.Empty;

                        int primaryAdres = 0;
                        // If the table has neither primary-address spelling, primaryAdres stays 0
                        // and the row fails the check below.
                        if (dt.Columns.Contains(primaryColumnName))
                        {
                            int.TryParse(Convert.ToString(row[primaryColumnName]), out primaryAdres);
                        }

                        int baudRateSayac = 2400;
                        string baudStr = Convert.ToString(row[baudColumnName]);
                        // A failed TryParse sets baudRateSayac to 0, so both an unparsable value
                        // and a non-positive one fall back to 2400.
                        if (!int.TryParse(baudStr, out baudRateSayac) || baudRateSayac <= 0) baudRateSayac = 2400;

                        // The address must lie in 1 to 250, and the ID must fit eight characters,
                        // because it is sent below as four bytes of two hex digits each.
                        if (primaryAdres <= 0 || primaryAdres > 250 || string.IsNullOrEmpty(portAdi) || string.IsNullOrEmpty(yeniSerialNo) || yeniSerialNo.Length > 8)
                        {
                            string hataMesaji = "";
                            if (Settings.Default.language == 0) hataMesaji = "Geçersiz ID/Bilgi!";
                            else hataMesaji = "Invalid ID/Information!";

                            progress.Report(() =>
                            {
                                row[dataColumnName] = hataMesaji;
                                DataRow detailRow = dtDetay.NewRow();
                                detailRow["Location"] = locationStr;
                                detailRow["ID-no."] = yeniSerialNo;
                                if (Settings.Default.language == 0) detailRow["Description"] = "Primary Adres (1-250) Geçersiz Veya Yeni ID Formatı Hatalı (Maks 8 karakter)!";
                                else detailRow["Description"] = "Primary Address (1-250) is invalid or the new ID format is incorrect (max 8 characters)!";
                                detailRow["Date"] = DateTime.Now.ToShortDateString();
                                detailRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                dtDetay.Rows.Add(detailRow);
                                gridView1.RefreshRow(rowHandle);
                                gridView2.BestFitColumns();
                            });
                            continue;
                        }

                        bool setSuccess = false;
                        string sonHataMesaji = "";
                        
                        if (Settings.Default.language == 0) sonHataMesaji = "ID Atama Başarısız!";
                        else sonHataMesaji = "ID Assignment Failed!";

                        // One SerialCommunication instance is used for every frame sent to this
                        // meter on this port.
                        SerialCommunication serialComm = new SerialCommunication();

                        // The port is opened at 8 data bits, even parity and one stop bit, and the
                        // using block disposes it once the meter is done.
                        using (SerialPort port = new SerialPort(portAdi, baudRateSayac, Parity.Even, 8, StopBits.One))
                        {
                            try
                            {
                                port.ReadTimeout = 2500;
                                port.WriteTimeout = 2500;
                                port.Open();
                                // Short pause after opening, before the first frame is written.
                                Thread.Sleep(100);

                                foreach (int deneme in System.Linq.Enumerable.Range(1, denemeSayisi))
                                {
                                    // Cancellation stops the retries between tries. It cannot
                                    // interrupt a send or read that is already blocking.
                                    if (token.IsCancellationRequested) break;

                                    progress.Report(() => 
                                    { 
                                        if (Settings.Default.language == 0)
                                        {
                                            row[dataColumnName] = deneme == 1 ? "ID Atanıyor..." : $"ID Atama (Deneme {deneme})...";
                                            gridView1.RefreshRow(rowHandle);
                                        }
                                        else
                                        {
                                            row[dataColumnName] = deneme == 1 ? "Assigning ID..." : $"ID Assignment (Try Count {deneme})...";
                                            gridView1.RefreshRow(rowHandle);
                                        }
                                        
                                    });

                                    try
                                    {
                                        if (port.IsOpen)
                                        {
                                            // Both buffers are cleared before each try, so bytes
                                            // left from an earlier try or a late reply are not
                                            // read as this try's response.
                                            port.DiscardInBuffer();
                                            port.DiscardOutBuffer();
                                        }

                                        bool requestSent = false;
                                        byte primaryId = (byte)primaryAdres;

                                        // The short frame is sent to the meter's primary address
                                        // as a query. Its only role is to confirm that the meter
                                        // answers before the ID-setting frame is sent.
                                        byte[] requestFrame = MBusFrameBuilder.CreateShortFrame(0x7B, primaryId);
                                        progress.Report(() => 
                                        { 
                                            if (Settings.Default.language == 0) LogHaberlesme(rchHexKod, $"TX-buffer (Sorgu Deneme {deneme}):", requestFrame, Color.Blue); 
                                            else LogHaberlesme(rchHexKod, $"TX-buffer (Query Try Count {deneme}):", requestFrame, Color.Blue);
                                        });

                                        byte[] rawDataPacket = serialComm.SendAndReceiveData(port, requestFrame);
                                        
                                        // A null or empty reply counts as no answer. Before the
                                        // last try, the code sleeps 400 ms and uses continue,
                                        // which also skips the 500 ms pause at the end of the
                                        // loop. On the last try, requestSent stays false and the
                                        // loop ends with the timeout message.
                                        if (rawDataPacket != null && rawDataPacket.Length > 0)
                                        {
                                            progress.Report(() => 
                                            { 
                                                if (Settings.Default.language == 0) LogHaberlesme(rchHexKod, $"RX-buffer (Sorgu Deneme {deneme}):", rawDataPacket, Color.Green); 
                                                else LogHaberlesme(rchHexKod, $"RX-buffer (Query Try Count {deneme}):", rawDataPacket, Color.Green);
                                            });
                                            requestSent = true;
                                        }
                                        else
                                        {
                                            if (Settings.Default.language == 0) sonHataMesaji = "Sayaçtan Yanıt Alınamadı (Sorgu Timeout)!";
                                            else sonHataMesaji = "No Response Received from the Counter (Query Timeout)!";
                                            if (deneme < denemeSayisi) { Thread.Sleep(400); continue; }
                                        }

                                        if (requestSent)
                                        {
                                            // A short gap between the query reply and the
                                            // ID-setting frame.
                                            Thread.Sleep(150);

                                            // The ID is left-padded to eight characters and split
                                            // into hex pairs, least significant first. For
                                            // example, "1234" becomes "00001234", giving bytes
                                            // 0x34, 0x12, 0x00, 0x00. A character that is not a
                                            // hex digit makes Convert.ToByte throw
                                            // FormatException, which the catch below records as
                                            // the error for this try.
                                            string snStr = yeniSerialNo.PadLeft(8, '0');
                                            byte[] snBytes = new byte[4];
                                            snBytes[0] = Convert.ToByte(snStr.Substring(6, 2), 16);
                                            snBytes[1] = Convert.ToByte(snStr.Substring(4, 2), 16);
                                            snBytes[2] = Convert.ToByte(snStr.Substring(2, 2), 16);
                                            snBytes[3] = Convert.ToByte(snStr.Substring(0, 2), 16);

                                            // This is an M-Bus long frame: a start byte, the
                                            // length twice, the start byte again, then 13 bytes
                                            // (index 4 to 16), checksum, stop byte. 0x0D is 13,
                                            // the count of bytes from the control byte through the
                                            // four 0xFF bytes.
                                            byte[] setSecondaryFrame = new byte[19];
                                            setSecondaryFrame[0] = 0x68;
                                            setSecondaryFrame[1] = 0x0D;
                                            setSecondaryFrame[2] = 0x0D;
                                            setSecondaryFrame[3] = 0x68;
                                            setSecondaryFrame[4] = 0x73;  
                                            setSecondaryFrame[5] = primaryId;  
                                            setSecondaryFrame[6] = 0x51;
                                            setSecondaryFrame[7] = 0x07;
                                            setSecondaryFrame[8] = 0x79;  
                                            setSecondaryFrame[9] = snBytes[0];
                                            setSecondaryFrame[10] = snBytes[1];
                                            setSecondaryFrame[11] = snBytes[2];
                                            setSecondaryFrame[12] = snBytes[3];
                                            setSecondaryFrame[13] = 0xFF;
                                            setSecondaryFrame[14] = 0xFF;
                                            setSecondaryFrame[15] = 0xFF;
                                            setSecondaryFrame[16] = 0xFF;
                                            byte checkSum = 0;
                                            // The checksum is the sum of bytes 4 to 16 kept to a
                                            // byte. Byte addition wraps in the default unchecked
                                            // context, so a sum of 0x1F3 stores 0xF3.
                                            for (int i = 4; i <= 16; i++) checkSum += setSecondaryFrame[i];
                                            setSecondaryFrame[17] = checkSum;
                                            setSecondaryFrame[18] = 0x16;

                                            progress.Report(() => 
                                            { 
                                                LogHaberlesme(rchHexKod, $"TX-buffer (Set ID):", setSecondaryFrame, Color.Blue); 
                                            });

                                            byte[] setSecondaryResponse = serialComm.SendAndReceiveData(port, setSecondaryFrame);

                                            progress.Report(() => 
                                            { 
                                                LogHaberlesme(rchHexKod, $"RX-buffer (Set ID):", setSecondaryResponse, Color.Green); 
                                            });

                                            // The configured wait applies after the set reply,
                                            // with a minimum of 150 ms. For example, a wait of 100
                                            // still sleeps 150 ms.
                                            Thread.Sleep((waitTime) < 150 ? 150 : waitTime);
                                            
                                            // Only a reply whose first byte is 0xE5, the M-Bus
                                            // single-character acknowledgement, counts as success.
                                            // Any other reply, or none, keeps the timeout message
                                            // and goes to the next try.
                                            if (setSecondaryResponse != null && setSecondaryResponse[0] == 0xE5)
                                            {
                                                progress.Report(() => {
                                                    if (Settings.Default.language == 0) row[dataColumnName] = "BAŞARILI";
                                                    else row[dataColumnName] = "SUCCESSFUL";
                                                    DataRow detailRow = dtDetay.NewRow();
                                                    detailRow["Location"] = locationStr;
                                                    detailRow["Addr."] = primaryAdres;
                                                    detailRow["ID-no."] = yeniSerialNo;
                                                    if (Settings.Default.language == 0) detailRow["Description"] = "Sayacın İkincil Adresi (Secondary ID) Başarıyla Güncellendi.";
                                                    else detailRow["Description"] = "The Meter's Secondary ID Has Been Successfully Updated.";
                                                    detailRow["Date"] = DateTime.Now.ToShortDateString();
                                                    detailRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                                    dtDetay.Rows.Add(detailRow);
                                                    gridView2.BestFitColumns();
                                                });
                                                basariliSayac++;
                                                setSuccess = true;
                                                // break ends the retries for this meter, so
                                                // setSuccess is true at most once per meter.
                                                break;
                                            }
                                            else
                                            {
                                                if (Settings.Default.language == 0) sonHataMesaji = "ID Atama Paketine Yanıt Alınamadı (Timeout)!"; 
                                                else sonHataMesaji = "No Response Received from the ID Assignment Package (Timeout)!";
                                            }
                                        }
                                    }
                                    catch (Exception exLoop)
                                    {
                                        // A failure within one try, such as a timeout exception or
                                        // a bad hex ID, is recorded as the last error and the loop
                                        // goes on to the next try. Only the message from the final
                                        // failing try reaches the grid.
                                        sonHataMesaji = exLoop.Message;
                                        progress.Report(() => 
                                        { 
                                            if (Settings.Default.language == 0) LogHaberlesme(rchHexKod, $"Deneme {deneme} Hatası: {exLoop.Message}", null, Color.Red); 
                                            else LogHaberlesme(rchHexKod, $"Try Count {deneme} Error: {exLoop.Message}", null, Color.Red);
                                        });
                                    }

                                    // The 500 ms pause runs after a failed try, except the last
                                    // one and except the no-answer path, which has already used
                                    // continue.
                                    if (!setSuccess && deneme < denemeSayisi)
                                    { 
                                        Thread.Sleep(500); 
                                    }
                                }

                                // A meter interrupted by cancellation gets no failure row. The
                                // cancellation message in the finally block reports the stop
                                // instead.
                                if (!setSuccess && !token.IsCancellationRequested)
                                {
                                    progress.Report(() =>
                                    {
                                        row[dataColumnName] = sonHataMesaji;
                                        DataRow detailRow = dtDetay.NewRow();
                                        detailRow["Location"] = locationStr;
                                        detailRow["ID-no."] = yeniSerialNo;
                                        detailRow["Description"] = sonHataMesaji;
                                        detailRow["Date"] = DateTime.Now.ToShortDateString();
                                        detailRow["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                        dtDetay.Rows.Add(detailRow);
                                        gridView2.BestFitColumns();
                                    });
                                }
                            }
                            catch (Exception exHata)
                            {
                                string hataStr = exHata.Message;
                                progress.Report(() => 
                                { 
                                    row[dataColumnName] = hataStr; 
                                    DataRow detailRow = dtDetay.NewRow(); 
                                    detailRow["Location"] = locationStr; 
                                    detailRow["ID-no."] = yeniSerialNo; 
                                    if (Settings.Default.language == 0) detailRow["Description"] = "Bağlantı Hatası: " + hataStr; 
                                    else detailRow["Description"] = "Connection Erro: " + hataStr;
                                    detailRow["Date"] = DateTime.Now.ToShortDateString(); 
                                    detailRow["Time"] = DateTime.Now.ToString("HH:mm:ss"); 
                                    dtDetay.Rows.Add(detailRow); 
                                    gridView2.BestFitColumns(); 
                                });
                            }
                            finally
                            {
                                // Closing in finally releases the port before the next row, even
                                // if one row shares a port name with another.
                                if (port.IsOpen) port.Close();
                            }

                            // Posted after every meter that passed validation, whatever the
                            // outcome, so the main grid shows the final Data text and refits its
                            // columns.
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
            { }
            finally
            {
                // This runs on the UI thread after the await, even if the worker stopped early.
                Cursor.Current = Cursors.Default;
                gridView1.LayoutChanged();

                // If cancellation was requested, the warning is shown instead of the summary. The
                // success count is then not written to lblStatus.
                if (token.IsCancellationRequested)
                {
                    MessageBox.Show(Localization.msg23, Localization.cap9, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    if (Settings.Default.language == 0)
                    {
                        // toplamSecilen counts every selected row, including group rows and rows
                        // that failed validation, so the two numbers differ whenever any meter did
                        // not succeed.
                        lblStatus.Text = $"Seçilen {toplamSecilen} adet sayaçtan {basariliSayac} tanesinin İkincil ID Adresi başarıyla güncellendi.";
                        MessageBox.Show("İkincil Sayaç Numarası (ID) atama işlemi tamamlandı.", "İşlem Sonucu", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        lblStatus.Text = $"Secondary ID successfully changed for {basariliSayac} of {toplamSecilen} selected meters.";
                        MessageBox.Show("The process of assigning a secondary meter number (ID) has been completed.", "Transaction Result", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                // Setting _cts back to null clears the in-progress guard at the top, so the next
                // click can start a new run.
                _cts.Dispose();
                _cts = null;
            }
        }
    }
}
