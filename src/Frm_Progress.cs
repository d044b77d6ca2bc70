using System;
using System.IO.Ports;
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
