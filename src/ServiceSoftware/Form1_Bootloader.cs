using System;
using System.Windows.Forms;

namespace ServiceSoftware
{
    public partial class Form1 : Form
    {
        /* Body: issue 8 (firmware update) */
        private void BootloaderExec() { }
    }
}
