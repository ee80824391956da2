/*
 * Handles the maintenance page: reading and writing the readout protection level (parameter 108),
 * loading the device's task statistics text on request, and licence handling. Button clicks only
 * set request flags, and the periodic pass does the device traffic later.
 * FeatureUnlock_UpdateLicenseStatus sets FKU_Due about once a second, and the feature status
 * updates in the same pass act only while it is set. Applying a key resets the timer, so the
 * status is read again on the next pass.
 */
using System;
using System.Windows.Forms;

namespace ServiceSoftware
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// FreeRtos_LoadRequest is set by the button and cleared by the next load; FKU_Due holds
        /// this pass's result of the one-second check.
        /// </summary>
        bool FreeRtos_LoadRequest, FKU_Due;
        DateTime FKU_Next;

        /* Readout protection level (parameter 108); 255 = communication error */
        private byte ComGetRdpLevel()
        {
            uint v;
            return COM_ReadPar(108, 1, out v) ? (byte)v : (byte)255;
        }

        private bool ComSetRdpLevel(byte Level)
        {
            return COM_WritePar(108, 1, Level);
        }

        /* Runs every pass; loads the device's task statistics text when the button asked for it */
        private void FreeRtosStatistics_Load()
        {
            string t;
            if (!FreeRtos_LoadRequest)
            {
                return;
            }
            FreeRtos_LoadRequest = false;
            // Line ends are normalized for the multi-line TextBox: CRLF, a lone LF and a lone CR
            // each become one CRLF.
            textBox_FreeRtosStatistics.Text = COM_ReadText(1, out t) ? t.Replace("\r", "").Replace("\n", "\r\n") : "Cannot load the statistics";
        }

        private void button_LoadFreeRtosStatistics_Click(object sender, EventArgs e)
        {
            FreeRtos_LoadRequest = true;
        }

        private void button_Apply_License_Click(object sender, EventArgs e)
        {
            Module1.isApplyLicense_Request = true;
        }

        private void FeatureUnlock_ApplyLicense()
        {
            // MinValue makes the next status check due at once, so the new licence state shows on
            // the following pass.
            FKU_Next = DateTime.MinValue;
            if (!COM_WriteText(54000, 1, textBox_PAR_FKU_STORE.Text))
            {
                FeatureUnlock_ErrorMsg("The licence key was not accepted: " + COM_ErrorText());
            }
        }

        /* Called first each pass: reads the status about once a second (FKU_Due also gates the features) */
        private void FeatureUnlock_UpdateLicenseStatus()
        {
            uint v;
            FKU_Due = DateTime.Now >= FKU_Next;
            if (!FKU_Due)
            {
                return;
            }
            // The next read is scheduled before reading, so a failed read also waits a second and
            // leaves the label unchanged.
            FKU_Next = DateTime.Now.AddSeconds(1);
            if (COM_ReadPar(54001, 1, out v))
            {
                // Any value other than 1 or 2 is shown as no licence.
                label_PAR_FKU_STATUS.Text = v == 1 ? "Valid licence" : v == 2 ? "Invalid key entered" : "No licence";
            }
        }

        /* Shows a feature's status and time remaining; hides its controls (tab pages leave their TabControl) while locked */
        private void FeatureUnlock_UpdateFeatureStatus(int StatusId, int TimeId, Label Status, Label TimeRemaining, Control[] controls, int Feature)
        {
            uint s, t;
            // Nothing changes unless this pass is due and both the status and the remaining time
            // were read.
            if (!FKU_Due || !COM_ReadPar(StatusId, 1, out s) || !COM_ReadPar(TimeId, 1, out t))
            {
                return;
            }
            bool on = s == 1;
            Status.Text = on ? "Unlocked" : "Locked";
            TimeRemaining.Text = Counter_FormatTime((int)t);
            foreach (Control x in controls)
            {
                TabPage p = x as TabPage;
                if (p == null)
                {
                    x.Visible = on;
                }
                else if (!on && p.Parent is TabControl)
                {
                    // The page keeps its TabControl in Tag so it can be put back later; Add
                    // appends it, so a page shown again becomes the last tab.
                    p.Tag = p.Parent;
                    ((TabControl)p.Parent).TabPages.Remove(p);
                }
                else if (on && p.Parent == null && p.Tag is TabControl)
                {
                    ((TabControl)p.Tag).TabPages.Add(p);
                }
            }
        }
    }
}
