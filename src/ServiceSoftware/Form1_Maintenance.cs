using System;
using System.Windows.Forms;

namespace ServiceSoftware
{
    public partial class Form1 : Form
    {
        /* Bodies: issue 9 (readout protection, statistics, feature unlock) */
        private byte ComGetRdpLevel() { return 255; }
        private bool ComSetRdpLevel(byte Level) { return false; }
        private void FreeRtosStatistics_Load() { }
        private void FeatureUnlock_UpdateLicenseStatus() { }
        private void FeatureUnlock_UpdateFeatureStatus(int StatusId, int TimeId, Label Status, Label TimeRemaining, Control[] controls, int Feature) { }
        private void FeatureUnlock_ApplyLicense() { }
        private void button_LoadFreeRtosStatistics_Click(object sender, EventArgs e) { }
        private void button_Apply_License_Click(object sender, EventArgs e) { }
    }
}
