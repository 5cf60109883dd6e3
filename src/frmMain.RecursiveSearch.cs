/*
 * Runs an M-Bus wildcard search for meters on a serial port and lists each meter found in two
 * grids. The button handler asks whether to clear the main list, checks the port and baud choices,
 * builds the detail table and runs the search on a background task. The search sends selection
 * frames whose ID mask ends in F wildcard digits: an acknowledged selection is followed by a data
 * request, and a readable reply records a meter, while an acknowledgement without usable data
 * extends the mask by one digit and searches deeper. All grid, log and label changes are posted
 * back through a Progress<Action> created on the UI thread, and _cts guards against two searches
 * running at once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraPrinting;
using DevExpress.Utils;
using System.Data.SqlClient;
using JALLETEC.Localizations;

namespace JALLETEC
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Depth-first search over ID prefixes that runs on the worker thread; bulunanlarHafiza and
        /// bulunanSayacSayisi are shared by every level of the recursion, and dtDetay and
        /// dtAnaTablo are only touched inside posted progress actions.
        /// </summary>
        private void MbusGercekRecursiveWildcardArama(
                string mevcutPrefix,
                SerialPort port,
                SerialCommunication seriCom,
                CancellationToken token,
                IProgress<Action> progress,
                int waitTime,
                HashSet<string> bulunanlarHafiza,
                ref int bulunanSayacSayisi,
                string serialColumnName,
                string primaryColumnName,
                string portColumnName,
                string baudColumnName,
                string dataColumnName,
                string portName,
                int baudRate,
                DataTable dtDetay,
                DataTable dtAnaTablo)
        {
            // Checked on entry and again for each digit, so a cancel stops the whole recursion
            // within one exchange.
            if (token.IsCancellationRequested) return;

            // A prefix of 8 digits leaves no wildcard, so the deepest call returns at once and
            // recursion is at most 8 levels deep.
            if (mevcutPrefix.Length < 8)
            {
                // Tries decimal digits only; F is left as the wildcard for the digits not yet
                // fixed.
                for (int i = 0; i <= 9; i++)
                {
                    if (token.IsCancellationRequested) return;

                    string testMask = mevcutPrefix + i.ToString();
                    // Example: prefix "4" and i = 7 give testMask "47" and the mask "47FFFFFF".
                    string maskeGosterimStr = testMask.PadRight(8, 'F');

                    // Tarama denemelerini Log ekranına bas
                    progress.Report(() =>
                    {
                        LogHaberlesme(rchHexKod, maskeGosterimStr, null, Color.DarkGray);
                    });

                    // Selection frame layout: start 0x68, length twice, 0x68, C, A, CI, four ID
                    // bytes (7–10), four wildcard bytes (11–14), checksum (15) and stop byte 0x16;
                    // the length 0x0B counts the 11 bytes from index 4 to 14.
                    byte[] selectionFrame = new byte[17];
                    selectionFrame[0] = 0x68; // MBUSHDR
                    selectionFrame[1] = 0x0B; // ZLENGTH
                    selectionFrame[2] = 0x0B; // ZLENGTH
                    selectionFrame[3] = 0x68; // MBUSHDR
                    selectionFrame[4] = 0x73; // C_FIELD (SND_UD - Seçim Çerçevesi)
                    selectionFrame[5] = 0xFD; // A_FIELD (Ağ katmanı seçim adresi)
                    selectionFrame[6] = 0x52; // CI_FIELD (Selection)
                    selectionFrame[11] = 0xFF; // Üretici/Versiyon/Ortam joker
                    selectionFrame[12] = 0xFF; // Üretici/Versiyon/Ortam joker
                    selectionFrame[13] = 0xFF; // Üretici/Versiyon/Ortam joker
                    selectionFrame[14] = 0xFF; // Üretici/Versiyon/Ortam joker

                    // Fills bytes 7–10 from the mask; it must run before the checksum is summed.
                    ApplyMaskToFrameFixed(selectionFrame, maskeGosterimStr);

                    // The byte sum wraps modulo 256, which is the single-byte checksum over C
                    // through the last wildcard byte.
                    byte checksum = 0;
                    for (int k = 4; k <= 14; k++) checksum += selectionFrame[k];
                    selectionFrame[15] = checksum;
                    selectionFrame[16] = 0x16;

                    progress.Report(() =>
                    {
                        LogHaberlesme(rchHexKod, "TX-buffer:", selectionFrame, Color.Blue);
                    });

                    byte[] ackResponse = null;
                    bool txError = false;
                    try
                    {
                        if (port.IsOpen)
                        {
                            // Stale bytes from an earlier exchange would otherwise be read as part
                            // of this reply.
                            port.DiscardInBuffer();
                            port.DiscardOutBuffer();
                        }
                        // Any exception from the exchange, such as a timeout, is swallowed and
                        // only marks txError, so this digit is skipped and the loop moves on.
                        ackResponse = seriCom.SendAndReceiveData(port, selectionFrame);
                    }
                    catch { txError = true; }

                    // Pause of waitTime milliseconds after every exchange, whether it failed or
                    // not.
                    Thread.Sleep(waitTime);

                    // A reply counts as an acknowledgement if any byte is 0xE5, even when other
                    // bytes surround it; no reply or no 0xE5 means no meter matched, and the digit
                    // is dropped without recursing.
                    bool isAck = (ackResponse != null && ackResponse.Any(b => b == 0xE5));

                    if (txError) // Timeout ise bu ön rakamla hiç eşleşen sayaç yok, diğer prefiye geç
                    {
                    }
                    else if (isAck) // Seçim Başarılı!
                    {
                        progress.Report(() =>
                        {
                            LogHaberlesme(rchHexKod, "RX-buffer:", ackResponse, Color.Green);
                        });

                        Thread.Sleep(100); // Cihaz req_ud2'yi hazırlasın

                        // Data request sent to address 0xFD, which reaches whichever meter the
                        // preceding selection frame selected.
                        byte[] requestFrame = MBusFrameBuilder.CreateShortFrame(0x7B, 0xFD);

                        progress.Report(() =>
                        {
                            LogHaberlesme(rchHexKod, "TX-buffer:", requestFrame, Color.Blue);
                        });

                        byte[] rawDataPacket = null;
                        // A failed request leaves rawDataPacket null, which sends control to the
                        // deeper search below.
                        try { rawDataPacket = seriCom.SendAndReceiveData(port, requestFrame); }
                        catch { }

                        // Same fixed pause as after the selection frame.
                        Thread.Sleep(waitTime);

                        // Cihazdan REQ_UD2'ye karşılık tam bir veri paketi geldi mi?
                        if (rawDataPacket != null && rawDataPacket.Length > 15)
                        {
                            string dinamikBulunanID = "";
                            int dinamikMbusAdresi = 0;
                            try
                            {
                                // Parser failures are swallowed so that the raw-byte fallback
                                // below still gives an ID.
                                List<MBusDataRecord> records = MBusParserFixed.ParseResponse(rawDataPacket);
                                if (records != null && records.Count > 0)
                                {
                                    // Only the first record is used for the ID and the address.
                                    dinamikBulunanID = records[0].IdNo;
                                    dinamikMbusAdresi = records[0].Addr;
                                }
                            }
                            catch { }

                            // Fallback when parsing gave no ID: bytes 10, 9, 8, 7 in that order as
                            // two-digit hex, so ID bytes 0x78 0x56 0x34 0x12 at indexes 7–10 read
                            // as "12345678"; byte 5 is taken as the address.
                            if (string.IsNullOrEmpty(dinamikBulunanID) || dinamikBulunanID == "UNKNOWN")
                            {
                                dinamikBulunanID = string.Format("{0:X2}{1:X2}{2:X2}{3:X2}",
                                    rawDataPacket[10], rawDataPacket[9], rawDataPacket[8], rawDataPacket[7]);
                                dinamikMbusAdresi = rawDataPacket[5];
                            }

                            // Keeps one row and one count per ID within this search run.
                            if (!bulunanlarHafiza.Contains(dinamikBulunanID))
                            {
                                bulunanlarHafiza.Add(dinamikBulunanID);
                                // Counted on the worker thread before the UI action runs, so the
                                // final summary sees it once the task has finished.
                                bulunanSayacSayisi++;

                                // Posted to the UI thread without waiting; the action captures
                                // this iteration's own ID, address and packet, because they are
                                // declared inside the loop body.
                                progress.Report(() =>
                                {
                                    LogHaberlesme(rchHexKod, "RX-buffer:", rawDataPacket, Color.Green);
                                    rchHexKod.SelectionColor = Color.Purple;


                                    // Language setting 0 selects Turkish text; any other value
                                    // gives English.
                                    if (Settings.Default.language == 0)
                                        rchHexKod.AppendText("*** Sayaç bulundu ID No (sayaç no) " + dinamikBulunanID + "\n");
                                    else
                                        rchHexKod.AppendText("*** Slave found at ID (secondary adress) " + dinamikBulunanID + "\n");

                                    // Tam bir satır olacak şekilde 1. Tablo (Detay) için:
                                    DataRow newRowDetay = dtDetay.NewRow();
                                    // Marks rows that came from the wildcard search; only
                                    // Location, Addr., ID-no., Description, Date and Time are
                                    // filled, and the other detail columns stay empty.
                                    newRowDetay["Location"] = "WILDCHAR";
                                    newRowDetay["Addr."] = dinamikMbusAdresi;
                                    newRowDetay["ID-no."] = dinamikBulunanID;
                                    if (Settings.Default.language == 0)
                                    {
                                        newRowDetay["Description"] = "Sayaç Bulundu.";
                                        newRowDetay["Date"] = DateTime.Now.ToShortDateString();
                                        newRowDetay["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                    }
                                    else
                                    {
                                        newRowDetay["Description"] = "Meter Found.";
                                        newRowDetay["Date"] = DateTime.Now.ToShortDateString();
                                        newRowDetay["Time"] = DateTime.Now.ToString("HH:mm:ss");
                                    }
                                    dtDetay.Rows.Add(newRowDetay);

                                    // 2. Tablo (Ana Liste) için kendi sütun yapımıza uygun doldurma:
                                    DataRow newRowAna = dtAnaTablo.NewRow();

                                    // Each main-table column is written only if it exists under
                                    // the name chosen by the caller, so a missing column just
                                    // stays empty instead of throwing.
                                    if (dtAnaTablo.Columns.Contains(serialColumnName))
                                        newRowAna[serialColumnName] = dinamikBulunanID;

                                    if (dtAnaTablo.Columns.Contains(primaryColumnName))
                                        newRowAna[primaryColumnName] = dinamikMbusAdresi.ToString();

                                    if (dtAnaTablo.Columns.Contains(portColumnName))
                                        newRowAna[portColumnName] = portName;

                                    if (dtAnaTablo.Columns.Contains(baudColumnName))
                                        newRowAna[baudColumnName] = baudRate.ToString();

                                    if (Settings.Default.language == 0)
                                    {
                                        if (dtAnaTablo.Columns.Contains(dataColumnName))
                                            newRowAna[dataColumnName] = "Yeni Bulundu";
                                    }
                                    else
                                    {
                                        if (dtAnaTablo.Columns.Contains(dataColumnName))
                                            newRowAna[dataColumnName] = "New Found";
                                    }

                                    dtAnaTablo.Rows.Add(newRowAna);

                                    // Refits both grids after every added meter so new values are
                                    // not cut off.
                                    gridView1.BestFitColumns();
                                    gridView2.BestFitColumns();
                                });
                            }
                        }
                        else
                        {
                            // Geçerli veri paketi gelmedi: ön eki bir hane uzatıp aramayı derinleştir
                            MbusGercekRecursiveWildcardArama(testMask, port, seriCom, token, progress, waitTime, bulunanlarHafiza, ref bulunanSayacSayisi, serialColumnName, primaryColumnName, portColumnName, baudColumnName, dataColumnName, portName, baudRate, dtDetay, dtAnaTablo);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes an up to 8-character hex mask into ID bytes 7–10, with the first two characters
        /// going to byte 10; a shorter mask is padded with F, and only the first 8 characters are
        /// used.
        /// </summary>
        private void ApplyMaskToFrameFixed(byte[] frame, string mask)
        {
            string padded = mask.PadRight(8, 'F');
            // Example: mask "47" becomes "47FFFFFF", giving frame[10]=0x47 and frame[9], frame[8],
            // frame[7]=0xFF.
            frame[10] = Convert.ToByte(padded.Substring(0, 2), 16);
            frame[9] = Convert.ToByte(padded.Substring(2, 2), 16);
            frame[8] = Convert.ToByte(padded.Substring(4, 2), 16);
            frame[7] = Convert.ToByte(padded.Substring(6, 2), 16);
        }

        /// <summary>
        /// async void click handler: it awaits the background search, then restores the cursor and
        /// shows a summary, a cancel notice, or nothing when an error box has already been shown.
        /// </summary>
        private async void simpleButton4_Click(object sender, EventArgs e)
        {
            // 1. Bendeki tabloyu Temizle ve Yeni Satırlar Oluşturmak İçin onay sorusu 

            bool listeyiTemizle = false;

            // The question is only asked when the main table already has rows; an empty or null
            // table skips it and nothing is cleared.
            if (dt != null && dt.Rows.Count > 0)
            {
                DialogResult secim = MessageBox.Show(Settings.Default.language == 0 ? "Mevcut sayaç listesi silinsin mi?\n\n[Evet]: Listeyi temizler ve yeni bulunanları ekler.\n[Hayır]: Mevcut listeyi korur, bulunanları altına ekler." : "Do you want to clear the current meter list?\n\n[Yes]: Clears the list and adds newly found ones.\n[No]: Keeps the current list and appends new ones.",
                                                     Localization.cap9,
                                                     MessageBoxButtons.YesNoCancel, // <-- 3 SEÇENEK: Evet, Hayır, İptal
                                                     MessageBoxIcon.Question);

                // İPTAL BUTONU SEÇİLİRSE: Hiçbir şey yapma, taramadan çık
                if (secim == DialogResult.Cancel)
                {
                    // Returns before _cts is created, so the button stays usable for a later try.
                    return;
                }

                // EVET BUTONU SEÇİLİRSE: Listeyi temizleme işaretini aç
                if (secim == DialogResult.Yes)
                {
                    // Only records the choice; the rows are cleared later, after the port and baud
                    // checks pass.
                    listeyiTemizle = true;
                }
                // Hayır seçilirse listeyiTemizle false kalır, tablo dokunulmadan bırakılır.
            }

            // 2. Port ve Baud validasyonu
            if (!(cmbComPort.SelectedItem != null && !string.IsNullOrEmpty(cmbComPort.Text) &&
                  cmbBaudRate.SelectedItem != null && !string.IsNullOrEmpty(cmbBaudRate.Text)))
            {
                // Both a selected item and non-empty text are required for the port and the baud
                // rate.
                if (Settings.Default.language == 0)
                {
                    MessageBox.Show("Lütfen geçerli bir Seri Port (COM) ve Baud Hızı seçiniz!", Localization.cap4, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    MessageBox.Show("Please select a valid serial port (COM) and baud rate!", Localization.cap4, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                return;
            }

            // A non-null _cts means a search is still running, so a second click does nothing.
            if (_cts != null) return;

            _cts = new CancellationTokenSource();
            CancellationToken token = _cts.Token;

            // Passed by ref into the recursive search and read in finally after the await.
            int bulunanSayacSayisi = 0; // Kaç sayaç bulunduğunu yerel olarak say

            // Restored in finally, whatever way the search ends.
            Cursor.Current = Cursors.WaitCursor;

            string portName = cmbComPort.Text.Trim();
            int baudRate = 2400;

            // The TryParse result is not checked.
            int.TryParse(cmbBaudRate.Text, out baudRate);

            int waitTime = 100;
            // Wait time in milliseconds used for Thread.Sleep after every frame exchange.
            if (!string.IsNullOrEmpty(txtWaitTime.Text)) int.TryParse(txtWaitTime.Text, out waitTime);

            // Each name is chosen to match the main table's column if it has one; otherwise the
            // English name is used, and a row is then filled only if that column exists.
            string serialColumnName = dt.Columns.Contains("Seri No") ? "Seri No" : "Serial No";
            string primaryColumnName = dt.Columns.Contains("Primary Adres") ? "Primary Adres" : "Primary Addres";
            string portColumnName = "Port";
            string baudColumnName = dt.Columns.Contains("Baud Hızı") ? "Baud Hızı" : "Baud Rate";
            string dataColumnName = "Data"; // Ana tablodaki Data kolonu          

            // New detail table for each search, so earlier detail rows are not kept.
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

            // Bound before the search starts, so rows added from progress actions show up live.
            gridControl2.DataSource = dtDetay; // Controle bağla ki dolsun
            // tablo temizleme eğer kullanıcı "Evet" dediyse
            if (listeyiTemizle && dt != null)
            {
                // Cleared on the UI thread before the task starts, so new rows are never mixed
                // with the old ones.
                dt.Rows.Clear();
            }
            // Built on the UI thread, so each reported action runs there; the worker posts these
            // actions and does not wait for them.
            IProgress<Action> progress = new Progress<Action>(action => action());
            // Set by the worker when the port or the search fails; its error box then stands
            // instead of the summary.
            bool aramaHatasi = false;

            try
            {
                // Passing the token means a search already cancelled before the task starts throws
                // OperationCanceledException, which the empty catch below absorbs.
                await Task.Run(() =>
                {
                    using (SerialCommunication seriCom = new SerialCommunication())
                    {
                        // On failure the worker sets the error flag and returns, so the finally
                        // block shows neither the summary nor a second message.
                        if (!seriCom.OpenPort(portName, baudRate))
                        {
                            aramaHatasi = true;
                            if (Settings.Default.language == 0)
                            {
                                Invoke((Action)(() => lblStatus.Text = portName + " Port Bağlantı Hatası !"));
                                progress.Report(() => { lblStatus.Text = portName + " Port Bağlantı Hatası !"; });
                                progress.Report(() => { MessageBox.Show("PORT BAĞLANTI HATASI !", Localization.cap9, MessageBoxButtons.OK, MessageBoxIcon.Information); });
                            }
                            else
                            {
                                Invoke((Action)(() => lblStatus.Text = portName + " Port Connection Error !"));
                                progress.Report(() => { lblStatus.Text = portName + " Port Connection Error !"; });
                                progress.Report(() => { MessageBox.Show("PORT CONNECTION ERROR !", Localization.cap9, MessageBoxButtons.OK, MessageBoxIcon.Information); });
                            }

                            return;
                        }
                        try
                        {
                            // A fresh set per search, so IDs found in earlier runs are reported
                            // again.
                            HashSet<string> bulunanlarHafiza = new HashSet<string>();

                            // SADECE 1 TAKIM RECURSIVE WILDCARD SELECTION TARAMA!
                            MbusGercekRecursiveWildcardArama("",
                                seriCom.CurrentPort,
                                seriCom,
                                token,
                                progress,
                                waitTime,
                                bulunanlarHafiza,
                                ref bulunanSayacSayisi,
                                serialColumnName,
                                primaryColumnName,
                                portColumnName,
                                baudColumnName,
                                dataColumnName,
                                portName,
                                baudRate,
                                dtDetay,
                                dt);

                            // Also reached after a cancel, because the recursion returns normally
                            // instead of throwing.
                            seriCom.ClosePort();

                            // Groups are expanded and columns refit on the UI thread once the
                            // search ends.
                            progress.Report(() => {
                                gridView2.ExpandAllGroups();
                                gridView2.OptionsView.AllowHtmlDrawGroups = true;
                                gridView2.BestFitColumns();
                            });
                        }
                        catch (Exception seriEx)
                        {
                            // Suppresses the completion summary, because the warning box below
                            // already reports the exception text.
                            aramaHatasi = true;
                            progress.Report(() =>
                            {
                                MessageBox.Show("M-Bus Sorgulama Hatası: " + seriEx.Message, Localization.cap8, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            });
                        }
                    } // SerialCommunication 'using' sonu
                }, token);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Runs after success, cancel or error, because the await only ends when the task
                // has finished.
                Cursor.Current = Cursors.Default;
                gridView1.LayoutChanged();

                // Cancel takes precedence: its notice is shown even if some meters were found.
                if (token.IsCancellationRequested)
                {
                    MessageBox.Show(Localization.msg23,
                                    Localization.cap9,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
                }
                else if (!aramaHatasi)
                {
                    // ==========================================
                    // NİHAİ SONUÇ ÖZETİ
                    // ==========================================
                    if (Settings.Default.language == 0)
                        lblStatus.Text = $"Primary tarama tamamlandı. Toplam {bulunanSayacSayisi} adet aktif sayaç keşfedildi.";
                    else
                        lblStatus.Text = $"Primary address search finished. Total {bulunanSayacSayisi} active slaves discovered.";

                    // Success box shown only when the search was neither cancelled nor stopped by
                    // an error.
                    MessageBox.Show(Settings.Default.language == 0 ? "Birincil adres tarama işlemi başarıyla tamamlandı." : "Primary address search operation successfully completed.",
                                    Settings.Default.language == 0 ? "Arama Sonucu" : "Search Result",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);

                }
                // Resetting _cts to null lets the next click pass the guard and start a new
                // search.
                _cts.Dispose();
                _cts = null;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the components container only when called with disposing true, before the
            // base class releases its own resources.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
