using System;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using RalnoNix.Data;

namespace RalnoNix
{
    /// <summary>
    /// The progress dialog of one read or write.
    /// </summary>
    public partial class Frm_Progress : Form
    {
        /// <summary>
        /// Write the tuning values.
        /// </summary>
        public static bool FlgSet = false;

        #region Result
        /// <summary>
        /// The protocol's answer, FAIL until it has one.
        /// </summary>
        public PROMPT Result = PROMPT.FAIL;
        /// <summary>
        /// What a read decoded.
        /// </summary>
        public DataSetApp ReadData = null;
        #endregion

        private string portName;
        private DataSetApp data;
        private OPT_DIR dir;
        private volatile DataProtocol protocol = null;
        private volatile bool finished = false;
        private string openError = null;

        #region Controls
        private Label lblState = new Label();
        private ProgressBar progressBar = new ProgressBar();
        private Button btnClose = new Button();
        private System.Windows.Forms.Timer timerProgress = new System.Windows.Forms.Timer();

        private void InitializeComponent()
        {
            lblState.SetBounds(12, 12, 336, 24);
            progressBar.SetBounds(12, 40, 336, 24);
            progressBar.Maximum = 1632;
            btnClose.SetBounds(268, 76, 80, 26);
            btnClose.Text = "Close";
            btnClose.Enabled = false;
            btnClose.DialogResult = DialogResult.OK;
            Controls.AddRange(new Control[] { lblState, progressBar, btnClose });
            timerProgress.Interval = 100;
            timerProgress.Tick += new EventHandler(timerProgress_Tick);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(360, 124);
        }
        #endregion

        /// <summary>
        /// The dialog of one read or write of data on the named port.
        /// </summary>
        public Frm_Progress(string portName, DataSetApp data, OPT_DIR dir)
        {
            InitializeComponent();
            this.portName = portName;
            this.data = data;
            this.dir = dir;
            Text = (dir == OPT_DIR.DIR_READ) ? "Read" : "Write";
            lblState.Text = ((dir == OPT_DIR.DIR_READ) ? "Reading from " : "Writing to ") + portName + "...";
        }

        /// <summary>
        /// Starts the operation on a worker thread, so that the window stays alive.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            new Thread(Work) { IsBackground = true }.Start();
            timerProgress.Start();
        }

        private void Work()
        {
            try
            {
                Result = RunOperation(portName, data, dir, p => protocol = p, out ReadData);
            }
            catch (Exception ex)
            {
                openError = ex.Message;
            }
            finished = true;
        }

        /// <summary>
        /// Follows eepAddr, then shows the result in words.
        /// </summary>
        private void timerProgress_Tick(object sender, EventArgs e)
        {
            if (protocol != null)
            {
                progressBar.Value = Math.Min(protocol.eepAddr, progressBar.Maximum);
            }
            if (!finished)
            {
                return;
            }
            timerProgress.Stop();
            if (openError != null)
            {
                lblState.Text = "Cannot open port " + portName + ": " + openError;
            }
            else if (Result == PROMPT.SUCCESS)
            {
                progressBar.Value = progressBar.Maximum;
                lblState.Text = "Success.";
            }
            else if (Result == PROMPT.PWD_ERR)
            {
                lblState.Text = "Password error.";
            }
            else if (Result == PROMPT.FAIL)
            {
                lblState.Text = "The radio did not answer.";
            }
            else
            {
                lblState.Text = "Bad data from the radio.";
            }
            btnClose.Enabled = true;
        }

        #region Operation
        /// <summary>
        /// Carries out one read or write: opens the port, discards what waits in its input (a
        /// late answer of the last operation), runs the protocol and closes the port.
        /// </summary>
        /// <param name="portName">the port's name</param>
        /// <param name="data">the data to write, or the window's data on a read</param>
        /// <param name="dir">read or write</param>
        /// <param name="started">told the protocol once it exists, to follow eepAddr; may be null</param>
        /// <param name="readData">what a read decoded</param>
        /// <returns>the protocol's answer</returns>
        internal static PROMPT RunOperation(string portName, DataSetApp data, OPT_DIR dir, Action<DataProtocol> started, out DataSetApp readData)
        {
            using (SerialPort sp = new SerialPort(portName, 9600, Parity.None, 8, StopBits.One))
            {
                sp.Open();
                sp.DiscardInBuffer();
                DataProtocol protocol = new DataProtocol(sp, data, dir);
                if (started != null)
                {
                    started(protocol);
                }
                PROMPT fres = protocol.DoIt();
                readData = protocol.bufForData;
                return fres;
            }
        }
        #endregion
    }
}
