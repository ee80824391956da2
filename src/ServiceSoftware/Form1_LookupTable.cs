using System;
using System.Windows.Forms;

namespace ServiceSoftware
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Called when a lut update is triggered.
        /// It starts the download process which will update the drivers memory with the user injected samples & their characteristics
        /// </summary>
        private void LUT_Run()
        {
            LUT_DownloadManager();
        }

        /// <summary>
        /// Shows an errormessage for the lut tab in an seperate window
        /// </summary>
        ///<param name="msg">Errormessage which will be displayed to the user</param>
        private void LUT_ErrorMsg(string msg)
        {
            MessageBox.Show(msg, "Lookup Table Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
