using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace ServiceSoftware
{
    public partial class Form1 : Form
    {
        /* Configuration file: plain text, one "NAME=value" line per input (NAME = PAR_Table name,
           value as PAR_GetInputValue gives it, invariant culture); other lines and empty values are ignored. */

        /* Checkbox of an expert (calibration) class, null for other classes */
        private CheckBox Ini_ExpertCheckBox(ParClass c)
        {
            switch (c)
            {
                case ParClass.ExpertEXTT: return checkBox_ImportExpertSettings_EXTT;
                case ParClass.ExpertLddMeas: return checkBox_ImportExpertSettings_LddMeas;
                case ParClass.ExpertAIO: return checkBox_ImportExpertSettings_AIO;
                case ParClass.ExpertAChar: return checkBox_ImportExpertSettings_AChar;
            }
            return null;
        }

        private bool Ini_InFile(ParEntry p)
        {
            return PAR_IsConfig(p) && PAR_GetInput(p) != null;
        }

        private void Ini_Write(string FileName)
        {
            StringBuilder sb = new StringBuilder();
            foreach (ParEntry p in PAR_Table)
            {
                if (Ini_InFile(p))
                    sb.Append(p.Name).Append('=').Append(PAR_GetInputValue(p)).Append("\r\n");
            }
            File.WriteAllText(FileName, sb.ToString());
        }

        /* Fills the inputs only; a ticked expert checkbox keeps the device's calibration of its page */
        private void Ini_Read(string FileName)
        {
            foreach (string line in File.ReadAllLines(FileName))
            {
                int i = line.IndexOf('=');
                if (i < 1)
                    continue;
                string name = line.Substring(0, i).Trim(), value = line.Substring(i + 1).Trim();
                foreach (ParEntry p in PAR_Table)
                {
                    CheckBox keep = Ini_ExpertCheckBox(p.Class);
                    if (p.Name == name && value != "" && Ini_InFile(p) && (keep == null || !keep.Checked))
                        PAR_SetInputValue(p, value);
                }
            }
        }

        private void ImportIniConfig()
        {
            if (openFileDialog_Ini.ShowDialog() != DialogResult.OK)
                return;
            try
            {
                Ini_Read(openFileDialog_Ini.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Cannot read the configuration file: " + ex.Message, "Import Configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ExportIniConfig()
        {
            if (saveFileDialog_Ini.ShowDialog() != DialogResult.OK)
                return;
            try
            {
                Ini_Write(saveFileDialog_Ini.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Cannot write the configuration file: " + ex.Message, "Export Configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void TCPIF_ImportConfig(string[] Fields)
        {
            TCPIF_IniFile(Fields, false);
        }

        private void TCPIF_ExportConfig(string[] Fields)
        {
            TCPIF_IniFile(Fields, true);
        }

        private void TCPIF_IniFile(string[] Fields, bool Export)
        {
            if (Fields.Length < 2 || Fields[1].Trim() == "")
            {
                SeSoTCP_AddTxMessage("Error Field 1 file path missing");
                return;
            }
            try
            {
                if (Export)
                    Ini_Write(Fields[1].Trim());
                else
                    Ini_Read(Fields[1].Trim());
                SeSoTCP_AddTxMessage("OK");
            }
            catch (Exception ex)
            {
                SeSoTCP_AddTxMessage("ERROR " + ex.Message);
            }
        }

        /* Writes each "id;inst;I|F;value" line of textBox_Send_mepar_FileString (the CreateFile_mepar format) */
        private void Send_mepar_FileString()
        {
            const string title = "Send mepar String";
            string[] lines = textBox_Send_mepar_FileString.Text.Split('\n');
            int n = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line == "")
                    continue;
                string[] f = line.Split(';');
                int id, inst;
                if (f.Length != 4 || !int.TryParse(f[0], out id) || !int.TryParse(f[1], out inst) || (f[2] != "I" && f[2] != "F"))
                {
                    MessageBox.Show(String.Format("Line {0} is not \"id;inst;I|F;value\": {1}", i + 1, line), title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                COM_LastError = 0;
                if (!PAR_WriteValue(id, inst, f[2] == "F" ? ParType.Float : ParType.Int, f[3].Trim()))
                {
                    string err = COM_LastError != 0 ? ServerErrorCodeToText(COM_LastError) : "no valid value or no communication";
                    MessageBox.Show(String.Format("Line {0} ({1}) not written: {2}", i + 1, line, err), title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                n++;
            }
            MessageBox.Show(String.Format("{0} values written.", n), title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /* Monitor log: one row per tick of timer_SaveMoniData, Time plus the Tag of each monitor label and the device status */
        private static string CSV_Column(ParEntry p)
        {
            return p.Name.StartsWith("label_") ? p.Name.Substring(6) : p.Name;
        }

        private void CSV_SaveMonitorData_Run()
        {
            if (!Module1.isDeviceConnected)
                return;
            DataTable t = dataSet1.Tables["TMonitor"];
            if (!t.Columns.Contains("Time"))
                t.Columns.Add("Time");
            foreach (ParEntry p in PAR_Table)
            {
                if ((p.Class == ParClass.Monitor || p.Id == 113) && !t.Columns.Contains(CSV_Column(p)))
                    t.Columns.Add(CSV_Column(p));
            }
            CSV_MonitorDataRow = t.NewRow();
            CSV_MonitorDataRow["Time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            foreach (ParEntry p in PAR_Table)
            {
                Label l = PAR_GetLabel(p);
                if (l != null && t.Columns.Contains(CSV_Column(p)))
                    CSV_MonitorDataRow[CSV_Column(p)] = l.Tag as string;
            }
            t.Rows.Add(CSV_MonitorDataRow);
            label_Logger_AnzEntries.Text = t.Rows.Count.ToString();
        }

        private void CSV_ChangeLogInterval()
        {
            double s;
            if (!double.TryParse(textBox_MonitorLoggingInterval.Text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out s)
                || s <= 0 || s > 86400)
            {
                MessageBox.Show("Enter the logging interval in seconds: a number greater than 0 and at most 86400.", "Monitor Logging Interval", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            timer_SaveMoniData.Interval = Math.Max(1, (int)Math.Round(s * 1000));
            timer_SaveMoniData.Enabled = true;
            label_MonitorLoggingInterval.Text = s.ToString(CultureInfo.InvariantCulture) + " s";
        }

        /* Header line, then one line per row; AllValues false: Time, device status, actual current and voltage */
        private void CSV_DataTableToCSVFile(DataTable table, string FileName, bool AllValues)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                var cols = new System.Collections.Generic.List<DataColumn>();
                foreach (DataColumn c in table.Columns)
                {
                    bool main = c.ColumnName == "Time";
                    foreach (ParEntry p in PAR_Table)
                        main |= CSV_Column(p) == c.ColumnName && (p.Id == 113 || p.Id == 2100 || p.Id == 2101);
                    if (AllValues || main)
                        cols.Add(c);
                }
                for (int i = 0; i < cols.Count; i++)
                    sb.Append(i > 0 ? ";" : "").Append(cols[i].ColumnName);
                sb.Append("\r\n");
                foreach (DataRow r in table.Rows)
                {
                    for (int i = 0; i < cols.Count; i++)
                        sb.Append(i > 0 ? ";" : "").Append(Convert.ToString(r[cols[i]], CultureInfo.InvariantCulture));
                    sb.Append("\r\n");
                }
                File.WriteAllText(FileName, sb.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Cannot write the CSV file: " + ex.Message, "Export CSV", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
