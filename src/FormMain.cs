using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Windows.Forms;
using RalnoNix.Data;

namespace RalnoNix
{
    /// <summary>
    /// The main window: the port, the password, Read and Write, the radio's data and the write options.
    /// </summary>
    public partial class FormMain : Form
    {
        #region Options read by DataProtocol
        /// <summary>
        /// The password typed for this read or write.
        /// </summary>
        public static string OptPwd = "";
        /// <summary>
        /// The new password, written when FlgPwd is set.
        /// </summary>
        public static string newPwd = "";
        public static bool FlgPwd = false;
        /// <summary>
        /// Write the hopping code JmpCode.
        /// </summary>
        public static bool FlgSet = false;
        public static int JmpCode = 0;
        #endregion

        /// <summary>
        /// What the window shows, and what Write sends.
        /// </summary>
        private DataSetApp dataSetApp = new DataSetApp();

        #region Controls
        private ComboBox cmbPort = new ComboBox();
        private TextBox txtPwd = new TextBox();
        private TextBox txtNewPwd = new TextBox();
        private CheckBox chkNewPwd = new CheckBox();
        private CheckBox chkJmpCode = new CheckBox();
        private CheckBox chkTune = new CheckBox();
        private DataGridView gridChannel = new DataGridView();
        private DataGridView gridPower = new DataGridView();
        private DataGridView gridSql = new DataGridView();
        private PropertyGrid propSysFunc = new PropertyGrid();
        private PropertyGrid prop1846S = new PropertyGrid();
        private TabControl tabMain = new TabControl();

        private void InitializeComponent()
        {
            Panel panelTop = new Panel();
            panelTop.Dock = DockStyle.Top;
            panelTop.Height = 68;
            AddControl(panelTop, new Label(), "Port:", 8, 10, 40);
            AddControl(panelTop, cmbPort, "", 50, 6, 170);
            cmbPort.Items.AddRange(SerialPort.GetPortNames());
            if (cmbPort.Items.Count > 0)
            {
                cmbPort.SelectedIndex = 0;
            }
            AddControl(panelTop, new Label(), "Password:", 236, 10, 70);
            AddControl(panelTop, txtPwd, "", 310, 6, 90);
            Button btnRead = new Button();
            AddControl(panelTop, btnRead, "Read", 416, 5, 80);
            btnRead.Click += new EventHandler(btnRead_Click);
            Button btnWrite = new Button();
            AddControl(panelTop, btnWrite, "Write", 504, 5, 80);
            btnWrite.Click += new EventHandler(btnWrite_Click);
            AddControl(panelTop, chkNewPwd, "New password:", 8, 38, 110);
            AddControl(panelTop, txtNewPwd, "", 120, 38, 90);
            txtNewPwd.MaxLength = 6;
            AddControl(panelTop, chkJmpCode, "Write hopping code", 236, 38, 150);
            AddControl(panelTop, chkTune, "Write tuning values", 400, 38, 150);

            tabMain.Dock = DockStyle.Fill;
            AddTab("Channels", gridChannel);
            AddTab("Settings and hopping code", propSysFunc);
            AddTab("Power table", gridPower);
            AddTab("Squelch table", gridSql);
            AddTab("1846S and VOX", prop1846S);
            Controls.Add(tabMain);
            Controls.Add(panelTop);
            Text = "RalnoNix";
            ClientSize = new System.Drawing.Size(800, 560);
        }

        private void AddControl(Control parent, Control control, string text, int x, int y, int width)
        {
            control.Text = text;
            control.SetBounds(x, y, width, 24);
            parent.Controls.Add(control);
        }

        private void AddTab(string text, Control control)
        {
            TabPage page = new TabPage(text);
            control.Dock = DockStyle.Fill;
            DataGridView grid = control as DataGridView;
            if (grid != null)
            {
                grid.AllowUserToAddRows = false;
                grid.AllowUserToDeleteRows = false;
                grid.RowHeadersWidth = 60;
                grid.DataBindingComplete += new DataGridViewBindingCompleteEventHandler(grid_DataBindingComplete);
            }
            page.Controls.Add(control);
            tabMain.TabPages.Add(page);
        }
        #endregion

        public FormMain()
        {
            InitializeComponent();
            ShowData();
        }

        /// <summary>
        /// Binds the controls to dataSetApp. The tables go through a BindingList, which Mono's
        /// grid needs to edit them; it edits the same objects.
        /// </summary>
        private void ShowData()
        {
            gridChannel.DataSource = new BindingList<DataChannel>(dataSetApp.dataChannel);
            propSysFunc.SelectedObject = dataSetApp.dataSysFunc;
            gridPower.DataSource = new BindingList<DataPowerInfor>(dataSetApp.dataPowerInfor);
            gridSql.DataSource = new BindingList<DataSqlInfor>(dataSetApp.dataSqlInfor);
            prop1846S.SelectedObject = dataSetApp.data1846S;
        }

        /// <summary>
        /// Numbers the rows from 1.
        /// </summary>
        private void grid_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            foreach (DataGridViewRow row in ((DataGridView)sender).Rows)
            {
                row.HeaderCell.Value = (row.Index + 1).ToString();
            }
        }

        /// <summary>
        /// Sets the options that DataProtocol reads and runs one operation in Frm_Progress.
        /// </summary>
        private Frm_Progress RunProgress(OPT_DIR dir)
        {
            OptPwd = txtPwd.Text;
            newPwd = txtNewPwd.Text;
            FlgPwd = chkNewPwd.Checked;
            FlgSet = chkJmpCode.Checked;
            JmpCode = dataSetApp.dataSysFunc.Jmpcode;
            Frm_Progress.FlgSet = chkTune.Checked;
            Frm_Progress frm = new Frm_Progress(cmbPort.Text, dataSetApp, dir);
            frm.ShowDialog(this);
            frm.Dispose();
            return frm;
        }

        /// <summary>
        /// Shows what a successful read decoded: the channels, the settings and the hopping code.
        /// The radio's tuning values are not read, so the window keeps its own.
        /// </summary>
        private void btnRead_Click(object sender, EventArgs e)
        {
            Frm_Progress frm = RunProgress(OPT_DIR.DIR_READ);
            if (frm.Result == PROMPT.SUCCESS)
            {
                dataSetApp.dataChannel = frm.ReadData.dataChannel;
                dataSetApp.dataSysFunc = frm.ReadData.dataSysFunc;
                ShowData();
            }
        }

        private void btnWrite_Click(object sender, EventArgs e)
        {
            RunProgress(OPT_DIR.DIR_WRITE);
        }
    }
}
