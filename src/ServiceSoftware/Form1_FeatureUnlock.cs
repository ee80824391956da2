using System;
using System.Windows.Forms;

namespace ServiceSoftware
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Function handles the monitoring process and changing to other features
        /// </summary>
        private void FeatureUnlock_Functions()
        {
            Control[] FF_controls = new Control[] { tabPage_LoadCharacterization, groupBoxFeedForward, groupBoxFeedForwardPID };
            Control[] LPC_controls = new Control[] { tabPage_LightPowerControl };

            FeatureUnlock_UpdateLicenseStatus();

            FeatureUnlock_UpdateFeatureStatus(54010, 54012, label_PAR_FKU_LPC_Status, label_FKU_LPC_TimeRemaining, LPC_controls, 160);
            FeatureUnlock_UpdateFeatureStatus(54015, 54017, label_PAR_FKU_FeedForward_Status, label_FKU_FeedForward_TimeRemaining, FF_controls, 161);
        }

        /// <summary>
        /// Creates and shows an Messagebox
        /// </summary>
        /// <param name="msg" > The errormessage that will be used to inform user</param>
        void FeatureUnlock_ErrorMsg(string msg)
        {
            MessageBox.Show(msg, "Feature License Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

    }
}
