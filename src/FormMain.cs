using System;
using System.Windows.Forms;
using RalnoNix.Data;

namespace RalnoNix
{
    /// <summary>
    /// The main window.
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
    }
}
