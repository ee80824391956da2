using System;
using System.Data;
using System.Windows.Forms;

namespace ServiceSoftware
{
    public partial class Form1 : Form
    {
        /* Bodies: issue 7 (files) */
        private void ImportIniConfig() { }
        private void ExportIniConfig() { }
        private void TCPIF_ImportConfig(string[] Fields) { }
        private void TCPIF_ExportConfig(string[] Fields) { }
        private void Send_mepar_FileString() { }
        private void CSV_SaveMonitorData_Run() { }
        private void CSV_ChangeLogInterval() { }
        private void CSV_DataTableToCSVFile(DataTable table, string FileName, bool AllValues) { }
    }
}
