using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using JALLETEC.Localizations;
using JALLETEC.Properties;
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace JALLETEC
{
    public partial class frmMain : Form
    {
        private CancellationTokenSource _cts;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel lblStatus;
        private ToolStripStatusLabel lblDateAndTime;
        private ToolStripStatusLabel lblWebsite;
        private ComboBox cmbComPort;
        private Label label1;
        private PanelControl panelControl1;
        private PictureBox picLanguages;
        private PictureBox picExit;
        private ToolTip toolTip1;
        private Label label2;
        private ComboBox cmbBaudRate;
        private SimpleButton simpleButton1;
        private TextBox txtStopBit;
        private TextBox txtDataBits;
        private Label label5;
        private Label label4;
        private Label label3;
        private ComboBox cmbParity;
        private SimpleButton simpleButton2;
        private GridControl gridControl1;
        private GridView gridView1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem ekleToolStripMenuItem;
        private ToolStripMenuItem sonaEkleToolStripMenuItem;
        private ToolStripMenuItem readSlave;
        private ToolStripMenuItem deleteSlaveToolStripMenuItem;
        private ToolStripMenuItem clearSlavesToolStripMenuItem;
        private ToolStripMenuItem sNDNKEToAddrToolStripMenuItem;
        private ToolStripMenuItem sNDNKEToAllToolStripMenuItem;
        private ToolStripMenuItem applicationResetToAddrToolStripMenuItem;
        private ToolStripMenuItem applicationResetToAllToolStripMenuItem;
        private ToolStripMenuItem setAddrViaIDToolStripMenuItem;
        private ToolStripMenuItem setIDViaAddrToolStripMenuItem;
        private ToolStripMenuItem readPrimaryAddrToolStripMenuItem;
        private Label label6;
        private Label lblSayacSayisi;
        private SimpleButton simpleButton3;
        private SimpleButton simpleButton4;
        private SimpleButton simpleButton5;
        private SimpleButton simpleButton6;
        private SimpleButton simpleButton7;
        private SimpleButton simpleButton8;
        private CheckBox chkApplicationReset;
        private CheckBox chkSendNke;
        private CheckBox chkMultiTelegram;
        private Label lblButonStatus;
        private Label lblStatusIdle;
        private SimpleButton picCalis;
        private PanelControl panelControl2;
        private GridControl gridControl2;
        private GridView gridView2;
        private PanelControl panelControl3;
        private RichTextBox rchHexKod;
        private SimpleButton picBosta;
        private SimpleButton simpleButton11;
        private SimpleButton simpleButton10;
        private SimpleButton simpleButton9;
        private TextBox txtCsvAyraci;
        private Label label7;
        private Label label8;
        private TextBox txtNumberOfTry;
        private SimpleButton simpleButton14;
        private SimpleButton simpleButton13;
        private SimpleButton simpleButton12;
        private SimpleButton simpleButton15;
        private Label label9;
        private TextBox txtWaitTime;
        private SimpleButton simpleButton16;
        DataTable dt = new DataTable();
        DataTable dt2 = new DataTable();
        private bool iptalEdildi = false;
        private IContainer components = null;

        public frmMain()
        {
            InitializeComponent();
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
           
            // Set once at load; nothing here updates it afterwards.
            lblDateAndTime.Text = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
            lblWebsite.Text = Settings.Default.website;

            if (Settings.Default.language == 0)
            {
                this.Text = "Q-Metering M-bus Okuma " + Settings.Default.version;
                lblStatus.Text = Localization.statusOpen;
                picLanguages.Image = Resources.united_states_of_america;
            }
            else if (Settings.Default.language == 1)
            {
                this.Text = "Q-Metering M-bus Readout " + Settings.Default.version;
                lblStatus.Text = Localization.statusOpen;
                picLanguages.Image = Resources.turkey;
            }
            else
            {
                this.Text = "Q-Metering M-bus Okuma " + Settings.Default.version;
                lblStatus.Text = Localization.statusOpen;
                picLanguages.Image = Resources.united_states_of_america;
            }

            PortAyarlariOtomatik();
            cmbBaudRate.SelectedIndex = 1;
            cmbParity.SelectedIndex = 0;
            TabloOlustur();

            txtWaitTime.Text = Settings.Default.threadSleep.ToString();
            // Stored as text and shown as is, while the wait time is a number converted to text.
            txtNumberOfTry.Text = Settings.Default.numberOfTray;
        }

        /// <summary>
        /// Bu metot gridView'in verilerini oluşturur.
        /// </summary>
        private void TabloOlustur()
        {
            dt.Columns.Clear();
            dt.Rows.Clear();

            if (Settings.Default.language == 0)
            {
                dt.Columns.Add("Abone", typeof(string));
                dt.Columns.Add("Primary Adres", typeof(string));
                dt.Columns.Add("Seri No", typeof(string));
                dt.Columns.Add("Baud Hızı", typeof(string));
                dt.Columns.Add("Üretici", typeof(string));
                dt.Columns.Add("Versiyon", typeof(string));
                dt.Columns.Add("Cihaz Tipi", typeof(string));
                dt.Columns.Add("Data", typeof(string));
                dt.Columns.Add("Port", typeof(string));
            }
            else
            {
                dt.Columns.Add("Location", typeof(string));
                dt.Columns.Add("Primary Addres", typeof(string));
                dt.Columns.Add("Serial No", typeof(string));
                dt.Columns.Add("Baud Rate", typeof(string));
                dt.Columns.Add("Manufacturer", typeof(string));
                dt.Columns.Add("Version", typeof(string));
                dt.Columns.Add("Medium", typeof(string));
                dt.Columns.Add("Data", typeof(string));
                dt.Columns.Add("Port", typeof(string));
            }

            gridControl1.DataSource = dt;
            gridView1.BestFitColumns();
            // Each call adds one more RowStyle subscription. Only Load calls this method here.
            gridView1.RowStyle += gridView1_RowStyle;
        }

        /// <summary>
        /// Bu metot dt isimli DataTable'deki satırların arkaplan rengini
        /// dolu mu boş mu başarılı mı başarısız mı olduğuna göre belirler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gridView1_RowStyle(object sender, RowStyleEventArgs e)
        {
            // Negative handles belong to group and other non-data rows, which keep their default
            // look.
            if (e.RowHandle < 0) return;

            string cellValue = Convert.ToString(gridView1.GetRowCellValue(e.RowHandle, "Data"));
            // An empty Data cell keeps the default look, so freshly added rows stay uncoloured
            // until a reading fills them.
            if (string.IsNullOrEmpty(cellValue)) return;

            // Okunuyor arka plan rengi Mavi (Processing)
            if (cellValue.Contains("Okunuyor...") || cellValue.Contains("Reading..."))
            {
                e.Appearance.BackColor = Color.SteelBlue;
                e.Appearance.BackColor2 = Color.LightSteelBlue;
                e.Appearance.ForeColor = Color.White;
                e.HighPriority = true;
            }
            // Hata arkaplan rengi Kırmızı (Error)
            else if (cellValue.Contains("Hata") || cellValue.Contains("Seçilemedi"))
            {
                e.Appearance.BackColor = Color.Firebrick;
                e.Appearance.BackColor2 = Color.IndianRed;
                e.Appearance.ForeColor = Color.White;
                e.HighPriority = true;
            }
            // Başarılı okudum sayseline aslave'in gönderdiği data alanı doluyor. Bunun içinde rakam var.
            else if (Regex.IsMatch(cellValue, @"\d+") ||
                    cellValue.Contains("BAŞARILI") ||
                    cellValue.Contains("SUCCESSFUL") ||
                    cellValue.Contains("Yeni Bulundu") ||
                    cellValue.Contains("Newly Found") ||
                    cellValue.Contains("New Found"))
            {
                e.Appearance.BackColor = Color.ForestGreen;
                e.Appearance.BackColor2 = Color.DarkSeaGreen;
                e.Appearance.ForeColor = Color.White;
                e.HighPriority = true;
            }
            else
            {
                e.Appearance.BackColor = Color.Firebrick;
                e.Appearance.BackColor2 = Color.IndianRed;
                e.Appearance.ForeColor = Color.White;
                e.HighPriority = true;
            }
        }

        /// <summary>
        /// Bu metot "MouseEnter" eventı ile yazılmış bir metottur. 
        /// Mouse ile üzerine gelindiğinde mouse cursor'u
        /// el işareti'ne dönüşür ve tıklandığı anda url başlatılır.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lblWebsite_MouseEnter(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// <see cref="lblWebsite_MouseEnter(object, EventArgs)"/> metot açıklamasını okuyunuz.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lblWebsite_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start(lblWebsite.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Localization.linkHatasi + ex.Message);
            }
        }

        /// <summary>
        /// Bu metot bilgisayarda bulunan comportları okur ve comport combobox'ına ekler.
        /// </summary>
        private void PortAyarlariOtomatik()
        {
            cmbComPort.Items.Clear();
            string[] portlar = SerialPort.GetPortNames();
            foreach (string port in portlar)
            {
                cmbComPort.Items.Add(port);
            }

            if (cmbComPort.Items.Count > 0)
            {
                cmbComPort.SelectedIndex = 0;
            }
            else
            {
                // With no ports present, COM255 is listed so the combo always has a selection. The
                // port test rejects it because it is not among the system's port names.
                cmbComPort.Items.Add("COM255");
                cmbComPort.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Bu metot dil(Türkçe veya İngilizce) değişimini sağlar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void picLanguages_Click(object sender, EventArgs e)
        {
            // Any stored value other than 0 becomes 0, which brings an unknown setting back to
            // Turkish.
            if (Settings.Default.language == 0)
                Settings.Default.language = 1;
            else
                Settings.Default.language = 0;

            // Saved before the restart so the new process reads the new language. Column headers
            // and titles are only built at load time.
            Settings.Default.Save();
            Application.Restart();
        }

        /// <summary>
        /// Bu metot uygulamayı kapatma işlemlerini başlatır.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void picExit_Click(object sender, EventArgs e)
        {
            DialogResult result = MessageBox.Show(Localization.msg4, Localization.cap4,
            MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (result == DialogResult.Yes)
            {
                // Environment.Exit ends the process at once, without running the form's closing
                // events.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Bu metot fiziksel seri port'un otomatik olarak araştırılmasını sağlar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void simpleButton1_Click(object sender, EventArgs e)
        {
            PortAyarlariOtomatik();
        }

        /// <summary>
        /// Bu metot context menu strip'i(sağ tık menüsü) açmaya yarar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gridView1_PopupMenuShowing(object sender, DevExpress.XtraGrid.Views.Grid.PopupMenuShowingEventArgs e)
        {
            if (e.HitInfo.InRowCell)
            {
                contextMenuStrip1.Show(Cursor.Position);
            }
        }

        private void readSToolStripMenuItem_Click(object sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// Bu metot context menu(sağ tık menüsü) üzerinden slave'i
        /// gridview'e tek tek ekler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ekleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // This local shadows the field and reads whatever table is bound now, so it still
            // works after duplicate removal has replaced the field.
            DataTable dt = gridControl1.DataSource as DataTable;
            if (dt == null) return;

            // The focused row's index in dt, which differs from its row handle when the grid is
            // sorted or filtered.
            int seciliSatir = dt.Rows.IndexOf(gridView1.GetDataRow(gridView1.FocusedRowHandle));

            DataRow newRow = dt.NewRow();

            // Varsayılan değerlerin atanması
            if (dt.Columns.Count > 1) newRow[1] = "0";
            if (dt.Columns.Count > 2) newRow[2] = "00000000";
            if (dt.Columns.Count > 3) newRow[3] = cmbBaudRate.Text;
            if (dt.Columns.Count > 8) newRow[8] = cmbComPort.Text; // 8. Sütun Port

            // Seçili bir satır varsa (0'dan büyükse) araya ekle, yoksa en alta ekle.
            if (seciliSatir >= 0 && seciliSatir < dt.Rows.Count)
            {
                // The new row takes the focused row's index in dt.Rows and pushes that row down
                // by one.
                dt.Rows.InsertAt(newRow, seciliSatir);
                gridControl1.RefreshDataSource();
                gridView1.FocusedRowHandle = gridView1.GetRowHandle(seciliSatir); // Yeni eklenen satırı seçili tut
            }
            else
            {
                dt.Rows.Add(newRow);
                gridControl1.RefreshDataSource();
                // RowCount is read after the refresh, so the last handle is the row just added.
                gridView1.FocusedRowHandle = gridView1.RowCount - 1;
            }

            lblStatus.Text = Localization.InsertSlave;
            lblSayacSayisi.Text = dt.Rows.Count.ToString();
        }

        /// <summary>
        /// Bu metot onay alındıktan sonra gridview'deki tüm slave'leri siler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void clearSlavesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DataTable dt = gridControl1.DataSource as DataTable;
            if (dt == null) return;

            DialogResult result = MessageBox.Show(Localization.msg1, Localization.cap1,
            MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (result == DialogResult.Yes)
            {
                dt.Rows.Clear();
                gridControl1.RefreshDataSource();
                lblStatus.Text = Localization.st1;
                
            }

            // The count is refreshed even when the user answers No.
            lblSayacSayisi.Text = dt.Rows.Count.ToString();
        }

        /// <summary>
        /// Bu metot context menu(sağ tık menüsü) aracılığıyla slave'leri
        /// gridview'in en altına ekler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sonaEkleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DataTable dt = gridControl1.DataSource as DataTable;
            if (dt == null) return;

            DataRow newRow = dt.NewRow();
            if (dt.Columns.Count > 1) newRow[1] = "0";
            if (dt.Columns.Count > 2) newRow[2] = "00000000";
            if (dt.Columns.Count > 3) newRow[3] = cmbBaudRate.Text;
            if (dt.Columns.Count > 8) newRow[8] = cmbComPort.Text;
            dt.Rows.Add(newRow);

            gridControl1.RefreshDataSource();
            gridView1.FocusedRowHandle = gridView1.RowCount - 1;

            lblStatus.Text = Localization.InsertSlave;
            lblSayacSayisi.Text = dt.Rows.Count.ToString();
          
        }

        /// <summary>
        /// Bu metot context menu(sağ tık menüsü) aracılığıyla slave'leri
        /// gridview'de siler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void deleteSlaveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DataTable dt = gridControl1.DataSource as DataTable;
            if (dt == null) return;

            if (gridView1.SelectedRowsCount > 0)
            {
                DialogResult result = MessageBox.Show(Localization.msg2, Localization.cap2,
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result == DialogResult.Yes)
                {
                    // Removes the selected rows from the bound table as well as from the view.
                    gridView1.DeleteSelectedRows();
                    gridControl1.RefreshDataSource();
                    lblStatus.Text = Localization.st2;
                    
                }
            }
            else
            {
                MessageBox.Show(Localization.msg3, Localization.cap3,
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            // The count is refreshed after either branch, so it always matches the table.
            lblSayacSayisi.Text = dt.Rows.Count.ToString();
        }

        /// <summary>
        /// Bu metot chkApplicationReset chekbox'ının aslave'lere ApplicationReset
        /// telegram'ının gönderilmesini sağlar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkApplicationReset_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxBackColorChange(chkApplicationReset);
        }

        /// <summary>
        /// Bu metot ilgili checkbox'ın rengini günceller.
        /// </summary>
        /// <param name="cb"></param>
        private void CheckBoxBackColorChange(CheckBox cb)
        {
            if (cb != null)
            {
                if (cb.Checked)
                    cb.BackColor = Color.LightBlue;
                else
                    cb.BackColor = Color.Khaki;
            }
        }

        /// <summary>
        /// Bu metot chkSendNke chekbox'ının aslave'lere SendNke
        /// telegram'ının gönderilmesini sağlar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkSendNke_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxBackColorChange(chkSendNke);
        }

        /// <summary>
        /// Bu metot chkMultiTelegram chekbox'ının çoklu telegram okumaya
        /// imkan vermesi sağlanır.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkMultiTelegram_CheckedChanged(object sender, EventArgs e)
        {
            CheckBoxBackColorChange(chkMultiTelegram);
        }

        /// <summary>
        /// Bu metot seçili seri portun açılıp açılamadığını test eder.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void simpleButton2_Click(object sender, EventArgs e)
        {
            string selectedPort = cmbComPort.Text;

            // Sistemdeki mevcut Portları tekrar tara (unplug yapılmış mı?)
            string[] availablePorts = SerialPort.GetPortNames();

            // Seçili port bu listede yoksa -> Fiziksel olarak çıkarılmış demektir.
            if (!availablePorts.Contains(selectedPort))
            {
                lblStatus.Text = Localization.msg7; 
                return;
            }
            if (!string.IsNullOrEmpty(selectedPort))
            {
                using (SerialPort _test = new SerialPort(selectedPort))
                {
                    // A port that is listed but cannot be opened, for example one in use, stays
                    // closed and is reported with msg6.
                    try
                    {
                        _test.Open();
                    }
                    catch (Exception)
                    {
                    }

                    if (_test.IsOpen)
                    {
                        lblStatus.Text = Localization.msg5;
                        // Closed right after the check so the test does not keep the port from
                        // other users. The using block disposes it either way.
                        _test.Close();
                    }
                    else
                    {
                        lblStatus.Text = Localization.msg6;
                    }
                }
            }
        }

        /// <summary>
        /// Bu metot slave'lerin bulunduğu tabloyu .csv olarak dışarı aktarır.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void simpleButton10_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = Localization.cap7;
            sfd.Title = Localization.msg8;
            sfd.FileName = "Slaves.csv";

            if (sfd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // CSV Seçenekleri
                    DevExpress.XtraPrinting.CsvExportOptions opts = new DevExpress.XtraPrinting.CsvExportOptions();
                    // Import reads with UTF8 too, so Turkish characters survive a round trip.
                    opts.Encoding = Encoding.UTF8; // Türkçe karakterler için UTF8 şart

                    // Ayraç kontrolü (Boşsa ';' kullan, doluysa kullanıcının verdiğini al)
                    if (!string.IsNullOrEmpty(txtCsvAyraci.Text))
                        opts.Separator = txtCsvAyraci.Text;
                    else
                        opts.Separator = ";";

                    // GridView üzerinden export işlemi
                    gridView1.ExportToCsv(sfd.FileName, opts);

                    lblStatus.Text = Localization.msg9; // Kaydedildi
                }
                catch (Exception)
                {
                    lblStatus.Text = Localization.msg10; // Hata
                }
            }
        }

        /// <summary>
        /// Bu metot slave'lerin bulunduğu tabloyu .csv formatında dışarıdan
        /// ekleyebilmenizi sağlar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void simpleButton9_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = Localization.cap7;
            ofd.Title = Localization.cap8;

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // 1. Tüm dosyayı oku
                    // Encoding.UTF8 ile okuyoruz ki Türkçe karakterler bozulmasın
                    string[] lines = File.ReadAllLines(ofd.FileName, Encoding.UTF8);

                    // An empty file is refused before anything is cleared.
                    if (lines.Length == 0)
                    {
                        MessageBox.Show(Localization.msg11, Localization.cap4,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    // 2. DataTable'ı Temizle ve Başlıkları Oluştur
                    dt.Columns.Clear();
                    dt.Rows.Clear();

                    // CSV için delimiter (ayraç) belirle.
                    // txtCsvAyraci doluysa oradan alınır, yoksa ';' alıyoruz.
                    char delimiter = ';';
                    if (!string.IsNullOrEmpty(txtCsvAyraci.Text))
                    {
                        // Only the first character of the separator text is used for splitting,
                        // while export writes the whole text. A file exported with a longer
                        // separator does not split the same way here.
                        delimiter = txtCsvAyraci.Text[0];
                    }

                    // İlk satır başlıklardır (Header)
                    // Tırnak işaretlerini temizleyip sütunları ekliyoruz
                    string[] headers = lines[0].Split(delimiter);
                    foreach (string header in headers)
                    {
                        // Column names come straight from the file. Row colouring reads the "Data"
                        // column and duplicate removal needs the language-specific names, so both
                        // depend on these headers.
                        dt.Columns.Add(header.Replace("\"", "").Trim());
                    }

                    // 3. Diğer Satırları Ekle
                    // 0. indeks başlık olduğu için 1. indeksten başlıyoruz
                    for (int i = 1; i < lines.Length; i++)
                    {
                        // Blank and whitespace-only lines are skipped and do not count against the
                        // header.
                        if (string.IsNullOrWhiteSpace(lines[i])) continue; // Boş satırları atla

                        string[] rowValues = lines[i].Split(delimiter);

                        // Eğer satırdaki veri sayısı, sütun sayısı ile uyuşuyorsa ekle
                        if (rowValues.Length == headers.Length)
                        {
                            DataRow dr = dt.NewRow();
                            for (int j = 0; j < rowValues.Length; j++)
                            {
                                // Tırnak işaretlerini temizle
                                string cellValue = rowValues[j].Replace("\"", "").Trim();
                                dr[j] = cellValue;
                            }
                            dt.Rows.Add(dr);
                        }
                    }

                    // 4. Grid'i Yenile
                    gridControl1.DataSource = dt;

                    // The grid is made editable after an import regardless of its earlier
                    // settings.
                    gridView1.OptionsBehavior.Editable = true;
                    gridView1.OptionsBehavior.ReadOnly = false;

                    gridControl1.RefreshDataSource();

                    lblStatus.Text = Localization.msg12; // Liste Yüklendi
                    lblSayacSayisi.Text = dt.Rows.Count.ToString();
                }
                catch (Exception)
                {
                    lblStatus.Text = Localization.msg13; // Hata
                }
            }
        }

        /// <summary>
        /// Bu metot veri yönetimi yaparken uygulamada herhangi bir hatadan ötürü
        /// yanlışlıkla çift kayıt varsa onları silmeme yarar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void simpleButton11_Click(object sender, EventArgs e)
        {
            DataTable kaynak = gridControl1.DataSource as DataTable;

            if (kaynak != null && kaynak.Rows.Count > 0)
            {
                // The key columns are found by the names TabloOlustur gives in the current
                // language. A table imported with other headers, or built in the other language,
                // fails the check below and nothing is removed.
                string kontrolSutunu1 = Settings.Default.language == 0 ? "Seri No" : "Serial No";
                string kontrolSutunu2 = Settings.Default.language == 0 ? "Primary Adres" : "Primary Addres";

                if (!kaynak.Columns.Contains(kontrolSutunu1) || !kaynak.Columns.Contains(kontrolSutunu2))
                {
                    MessageBox.Show(Localization.msg15, Localization.cap6,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Rows are grouped by the pair of serial number and primary address. Anonymous
                // types compare by value, so each distinct pair keeps only its first row, in its
                // original order. For example, (12345678, "1"), (12345678, "1") and (12345678,
                // "2") leave two rows. Cells holding DBNull read as null, and all such rows group
                // together.
                var uniqueRows = kaynak.AsEnumerable()
                 .GroupBy(row => new
                 {
                     SeriNo = row.Field<string>(kontrolSutunu1),
                     PrimaryAdres = row.Field<string>(kontrolSutunu2)
                 })
                 .Select(g => g.First()); 

                // CopyToDataTable throws on an empty sequence. The Rows.Count > 0 check above
                // ensures at least one group, so it always has a row to copy. The result is a new
                // table with the same columns.
                DataTable unique = uniqueRows.CopyToDataTable();

                // The field now points at the new table. Import and later edits work on it, while
                // the original table object is left unbound.
                dt = unique;

                gridControl1.DataSource = dt;
                gridControl1.RefreshDataSource();

                lblStatus.Text = Localization.msg14;
                lblSayacSayisi.Text = dt.Rows.Count.ToString();
            }
        }

      
    }
}
