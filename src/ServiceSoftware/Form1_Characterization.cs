using System;
using System.Windows.Forms;

namespace ServiceSoftware
{
    public partial class Form1 : Form
    {
        /* Bodies: issue 10 (auto characterization, lookup table, signal generator) */
        private bool AutoCharacterization_UpdateProgressBar() { return false; }
        private bool AutoCharacterization_UpdateTuningStatus() { return false; }
        private void AutoCharacterization_UpdateMatrix() { }
        private void LUT_DownloadManager() { }
        private void button_AutoCharacterization_Start_Click(object sender, EventArgs e) { }
        private void button_AutoCharacterization_Linear_Apply_Click(object sender, EventArgs e) { }
        private void button_AutoCharacterization_NonLinear_Apply_Click(object sender, EventArgs e) { }
        private void button_LUT_Interval_Calculate_Click(object sender, EventArgs e) { }
        private void button_SignalGenerator_Time_Calculate_Click(object sender, EventArgs e) { }
        private void comboBox_PAR_SIGGEN_FUNCTION_SelectedIndexChanged(object sender, EventArgs e) { }
    }
}
