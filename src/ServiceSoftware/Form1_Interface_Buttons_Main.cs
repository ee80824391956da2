/*
 * Handles the main form's button, key and timer events. Most handlers only set a bool request flag
 * on Module1 and return at once. The rest call a form method that does the work directly: import
 * and export, hex loading, CSV logging, or the RDP level read and set, which report their outcome
 * in a label or a message box. The login handler compares the entered text with a password from
 * the application's config file. On a match it adds the protected tab pages, shows the debug group
 * boxes and locks the login fields.
 */
using System;
using System.Configuration;
using System.Windows.Forms;

namespace ServiceSoftware
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Only raises the bool flag and starts no device traffic here. Clicking twice before
        /// anything acts on it has the same effect as clicking once, since a bool cannot count
        /// requests.
        /// </summary>
        private void button_ReadConfig_Click(object sender, EventArgs e)
        {
            Module1.ReadConfig_RequestGui = true;
        }

        private void button_WriteConfig_Click(object sender, EventArgs e)
        {
            Module1.WriteConfig_RequestGui = true;
        }

        /// <summary>
        /// Changes level of access to software after entering correct password, disabled login fields
        /// </summary>
        private void button_login_Click(object sender, EventArgs e)
        {
            // Read before the intern lookup below, which may replace the typed text with null.
            string val = textBox_login.Text;
            // The password is the setting ServicePassword of the program's own configuration file
            // (ServiceSoftware.exe.config), not a string in the program.
            string password = String.Intern(ConfigurationManager.OpenExeConfiguration(typeof(Form1).Assembly.Location).AppSettings.Settings["ServicePassword"].Value);
            // String.IsInterned returns the pooled instance when the text is already in the intern
            // pool, and null otherwise. The password was interned on the line above, so a correct
            // entry finds that copy. Text not in the pool becomes null and cannot match.
            val = String.IsInterned(val);
            // String == compares by value, so a null val is simply unequal and the protected
            // content stays hidden.
            if (val == password)
            {
                // The three pages are appended after the existing tabs. Disabling the login button
                // and text box at the end of this block keeps the user from adding them again
                // through the button or the Enter key.
                tabControl1.TabPages.Add(tabPage_ME);
                tabControl1.TabPages.Add(tabPage_Control);
                tabControl1.TabPages.Add(tabPage_Debug);
                groupBox_SystemDebugValues.Visible = true;
                groupBoxPowerStagePhaseMonitoring.Visible = true;
                groupBoxPowerStageTemperatureMonitoring.Visible = true;
                // Records the unlocked state in Module1, where code outside this handler can test
                // it.
                Module1.isLogin_Request_enablePasswordProtectedContentInCode = true;
                button_login.Enabled = false;
                textBox_login.Enabled = false;
            }
            // Runs on success and on failure alike, so the typed text never stays in the box.
            textBox_login.Text = "";
        }

        /* Button Import .ini/.csv offres possibility  to import verified shunt configuration by external source */
        private void button_ImportConfig_Click(object sender, EventArgs e)
        {
            ImportIniConfig();
        }

        /* Button Export .ini/.csv offres possibility to save shunt configuration for usage in other firmware */
        private void button_ExportConfig_Click(object sender, EventArgs e)
        {
            ExportIniConfig();
        }

        private void button_Reset_Click(object sender, EventArgs e)
        {
            // Sets ResetDevice_RequestGui. This is a different flag from
            // WriteResetDevice_RequestGui, which button_ResetDevice_Click sets.
            Module1.ResetDevice_RequestGui = true;
        }

        private void button_LoadHex_Click(object sender, EventArgs e)
        {
            LoadHexFile();
        }

        private void button_UpdateDevice_Click(object sender, EventArgs e)
        {
            // Both flags are set to true. The TCP "Start" command in TCPIF_Bootloader sets the
            // FromGui flag to false instead, which is the only difference between the two ways of
            // starting an update.
            Module1.isBootloader_StartCommand_FromGui = true;
            Module1.isBootloader_StartUpdateRequest = true;
        }

        private void button_ParRead_Click(object sender, EventArgs e)
        {
            Module1.PAR_ReadRequest_RequestGui = true;
        }

        private void button_SetAsFloat32Param_Click(object sender, EventArgs e)
        {
            Module1.isTxRequest_Float32 = true;
        }

        private void button_SetAsint32Param_Click(object sender, EventArgs e)
        {
            Module1.isTxRequest_Int32 = true;
        }

        /// <summary>
        /// Enterbutton on computer keyboard functions as the login button
        /// </summary>
        private void textBox_login_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys.Return is the Enter key. Marking it handled stops the text box from processing
            // that key any further.
            if (e.KeyCode == Keys.Return)
            {
                e.Handled = true;
                // Passing null for sender and args is harmless because button_login_Click reads
                // neither.
                button_login_Click(null, null);
            }
        }

        private void timer_SaveMoniData_Tick(object sender, EventArgs e)
        {
            // Every tick stores monitor data, so the timer's interval decides how often data is
            // written.
            CSV_SaveMonitorData_Run();
        }

        private void button_ResetDevice_Click(object sender, EventArgs e)
        {
            Module1.WriteResetDevice_RequestGui = true;
        }

        private void button_SetMonitorlogIntervall_Click(object sender, EventArgs e)
        {
            CSV_ChangeLogInterval();
        }

        private void button_ExportLoggedDataToCSV_Click(object sender, EventArgs e)
        {
            ExportCSV();
        }

        private void button_MeParCom_ReadLimit_Click(object sender, EventArgs e)
        {
            Module1.isMeParCom_ReadRequest = true;
        }

        private void button_SetDeviceAddressForServiceCom_Click(object sender, EventArgs e)
        {
            ChangeServiceCommunication();
        }

        private void button_SetAddress_Set_Click(object sender, EventArgs e)
        {
            Module1.WriteServiceCommAdress_RequestGui = true;
        }

        private void button_create_meparFile_Click(object sender, EventArgs e)
        {
            CreateFile_mepar();
        }

        private void button_Send_mepar_String_Click(object sender, EventArgs e)
        {
            Module1.isMeComStringTxRequest = true;
        }

        private void button_LUT_LoadCSVFile_Click_1(object sender, EventArgs e)
        {
            LUT_LoadCSVFile();
        }

        private void button_LUT_Download_Click_1(object sender, EventArgs e)
        {
            Module1.isLUT_Request = true;
        }

        private void button_ClearMonitorData_Click(object sender, EventArgs e)
        {
            CSV_ClearData();
        }
        private void button_ReadRdpLevel_Click(object sender, EventArgs e)
        {
            // The raw byte is shown as a number. TCPIF_JtagRdp treats 255 as a communication
            // error, but this label shows it as "255".
            byte RdpLevel = ComGetRdpLevel();
            label_RdpLevelOutput.Text = String.Format("{0}", RdpLevel);
        }

        private void button_SetRdpLevel0_Click(object sender, EventArgs e)
        {
            // A failed change to level 0 gets a warning icon rather than an error, because the
            // message says a mass erase during this change is expected and can make the call look
            // unsuccessful.
            if (ComSetRdpLevel(0) == true)
            {
                MessageBox.Show("Successful", "Set RDP Level", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("Could probably not set the desired RDP Level. But it is normal, that the device performs a Mass Erase.", "Set RDP Level", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void button_SetRdpLevel1_Click(object sender, EventArgs e)
        {
            // Levels 1 and 2 use the same pattern as level 0, but a failure is shown as an error
            // without the mass-erase remark.
            if (ComSetRdpLevel(1) == true)
            {
                MessageBox.Show("Successful", "Set RDP Level", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("Could probably not set the desired RDP Level. ", "Set RDP Level", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void button_SetRdpLevel2_Click(object sender, EventArgs e)
        {
            if (ComSetRdpLevel(2) == true)
            {
                MessageBox.Show("Successful", "Set RDP Level", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("Could probably not set the desired RDP Level. ", "Set RDP Level", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
