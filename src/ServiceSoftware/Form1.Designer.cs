using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ServiceSoftware
{
    partial class Form1
    {
        /* Combo box item lists; the parameter value is the item index */
        static readonly string[] OffOn = { "Off", "On" }, En = { "Disabled", "Enabled" }, NoYes = { "No", "Yes" };
        static readonly string[] TSrc = { "Ext. Temperature 1", "Ext. Temperature 2", "Device Temperature" };

        /* Places c in g at x/y with width w and grows the group boxes around it */
        void Put(Control g, Control c, int x, int y, int w)
        {
            c.SetBounds(x, y, w, c.Height);
            g.Controls.Add(c);
            for (Control p = c.Parent; p is GroupBox && c.Bottom + 8 > p.Height; c = p, p = p.Parent)
            {
                p.Height = c.Bottom + 8;
            }
        }

        /* y of the next row in g */
        int NextY(Control g)
        {
            int y = 20;
            foreach (Control c in g.Controls)
            {
                y = Math.Max(y, c.Bottom + 4);
            }
            return y;
        }

        TabPage Page(TabControl tc, string text)
        {
            TabPage p = new TabPage(text) { AutoScroll = true };
            if (tc != null)
            {
                tc.TabPages.Add(p);
            }
            return p;
        }

        TabControl Tabs(TabPage parent)
        {
            TabControl t = new TabControl { Dock = DockStyle.Fill };
            ((TabPage)parent).AutoScroll = false;
            parent.Controls.Add(t);
            return t;
        }

        /* Group box at column x of p, below what is already there */
        GroupBox Grp(Control p, string title, int x, int w = 400)
        {
            int y = p is GroupBox ? 20 : 6;
            foreach (Control c in p.Controls)
            {
                if (c.Left < x + w && c.Right > x)
                {
                    y = Math.Max(y, c.Bottom + 6);
                }
            }
            GroupBox g = new GroupBox { Text = title, Height = 24 };
            Put(p, g, x, y, w);
            return g;
        }

        Label Lbl(Control g, string text, int x, int y, int w)
        {
            Label l = new Label { Text = text, Height = 18 };
            Put(g, l, x, y + 3, w);
            return l;
        }

        Label Val(Control g, int x, int y, int w = 80)
        {
            return Lbl(g, "?", x, y, w);
        }

        Button Btn(Control g, string text, int x, int y, int w, EventHandler h)
        {
            Button b = new Button { Text = text, Height = 24 };
            b.Click += h;
            Put(g, b, x, y, w);
            return b;
        }

        ComboBox Cb(Control g, int x, int y, int w, string[] items)
        {
            ComboBox c = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            c.Items.AddRange(items);
            Put(g, c, x, y, w);
            return c;
        }

        CheckBox Chk(Control g, string text, int x, int y, int w)
        {
            CheckBox c = new CheckBox { Text = text };
            Put(g, c, x, y, w);
            return c;
        }

        TextBox Memo(Control g, int x, int y, int w, int h)
        {
            TextBox t = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Height = h };
            Put(g, t, x, y, w);
            return t;
        }

        PictureBox Pic(Control g, int x, int y, int w, int h)
        {
            PictureBox p = new PictureBox { BorderStyle = BorderStyle.FixedSingle, Height = h };
            Put(g, p, x, y, w);
            return p;
        }

        /* Input row: caption, input, value label */
        void Row(Control g, string cap, out TextBox t, out Label v)
        {
            int y = NextY(g);
            Lbl(g, cap, 8, y, 190);
            Put(g, t = new TextBox(), 200, y, 100);
            v = Val(g, 306, y);
        }

        void Row(Control g, string cap, out ComboBox c, out Label v, string[] items)
        {
            int y = NextY(g);
            Lbl(g, cap, 8, y, 190);
            c = Cb(g, 200, y, 100, items);
            v = Val(g, 306, y);
        }

        /* Caption and text box without value label */
        TextBox Tb(Control g, string cap, int w = 100)
        {
            int y = NextY(g);
            Lbl(g, cap, 8, y, 190);
            TextBox t = new TextBox();
            Put(g, t, 200, y, w);
            return t;
        }

        /* Monitor row: caption, value label */
        Label Mon(Control g, string cap)
        {
            int y = NextY(g);
            Lbl(g, cap, 8, y, 190);
            return Val(g, 200, y, 190);
        }

        /* GPIO table row */
        void Gpio(Control g, int n, out ComboBox ch, out Label chv, out ComboBox f, out Label fv, out ComboBox hw, out Label hwv, out ComboBox lg, out Label lgv, out Label st)
        {
            int y = NextY(g);
            Lbl(g, "GPIO " + n, 8, y, 60);
            ch = Cb(g, 70, y, 90, En);
            chv = Val(g, 164, y, 50);
            f = Cb(g, 220, y, 120, new[] { "None", "Output Enable", "Error Reset", "Error Output", "Ready Output" });
            fv = Val(g, 344, y, 50);
            hw = Cb(g, 400, y, 120, new[] { "Input", "Output Push-Pull", "Output Open-Drain" });
            hwv = Val(g, 524, y, 50);
            lg = Cb(g, 580, y, 100, new[] { "Active High", "Active Low" });
            lgv = Val(g, 684, y, 50);
            st = Val(g, 740, y, 50);
        }

        /* Measured I/V point row */
        void Pt(Control g, int n, out Label i, out Label v)
        {
            int y = NextY(g);
            Lbl(g, "Point " + n, 8, y, 70);
            i = Val(g, 80, y, 90);
            v = Val(g, 174, y, 90);
        }

        /* Model row: caption, calculated value, input, value label */
        void MRow(Control g, string cap, out Label c, out Label calc, out TextBox t, out Label v)
        {
            int y = NextY(g);
            c = Lbl(g, cap, 8, y, 170);
            calc = Val(g, 180, y);
            Put(g, t = new TextBox(), 264, y, 100);
            v = Val(g, 370, y);
        }

        void MHead(Control g)
        {
            int y = NextY(g);
            Lbl(g, "Calculated", 180, y, 80);
            Lbl(g, "Setting", 264, y, 100);
            Lbl(g, "Device", 370, y, 80);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeComponents();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            GroupBox g, h;
            TabPage p;
            int y;

            components = new Container();
            SuspendLayout();
            ClientSize = new Size(1260, 760);
            Text = "LDD Service Software";
            StartPosition = FormStartPosition.CenterScreen;
            FormClosing += Form1_FormClosing;

            /* Status and login bar */
            Put(this, panel_connect = new Panel { BackColor = Color.Red, Height = 20 }, 8, 8, 20);
            label_connect = Lbl(this, "Device:", 34, 6, 50);
            label_status = Lbl(this, "No connection", 86, 6, 250);
            button_ReadConfig = Btn(this, "Read Config", 350, 6, 110, button_ReadConfig_Click);
            button_WriteConfig = Btn(this, "Write Config", 466, 6, 110, button_WriteConfig_Click);
            Lbl(this, "Password:", 960, 6, 70);
            Put(this, textBox_login = new TextBox { UseSystemPasswordChar = true }, 1034, 6, 120);
            textBox_login.KeyDown += textBox_login_KeyDown;
            button_login = Btn(this, "Login", 1160, 6, 90, button_login_Click);
            button_ReadConfig.Enabled = button_WriteConfig.Enabled = false;
            tabControl1 = new TabControl { Height = 718 };
            Put(this, tabControl1, 4, 38, 1252);

            /* Monitor */
            p = tabPage_Monitor = Page(tabControl1, "Monitor");
            g = groupBox3 = Grp(p, "Firmware and Hardware Versions", 6);
            label_uc_Version = Mon(g, "Firmware Version");
            label_uc_BuildNumber = Mon(g, "Firmware Build Number");
            labelM_PAR_VER_HW_VERSION = Mon(g, "Hardware Version");
            labelM_PAR_VER_HW_SERNR = Mon(g, "Serial Number");
            label_Mon_PAR_DEVICE_TYPE = Mon(g, "Device Type");
            g = groupBox_Moni_Power = Grp(p, "Power Supplies and Temperature", 6);
            label_PAR_MPWR = Mon(g, "Driver Input Voltage (V)");
            label_PAR_M12V = Mon(g, "12V Internal Supply (V)");
            label_PAR_M5V = Mon(g, "5V Internal Supply (V)");
            label_PAR_M3V3 = Mon(g, "3.3V Internal Supply (V)");
            label_PAR_MN5V = Mon(g, "-5V Internal Supply (V)");
            label_MoniBasePlateTemp1 = Mon(g, "Device Temperature (°C)");
            g = groupBox76 = Grp(p, "Device Status", 6);
            label_DriverStatus = Mon(g, "Device Status");
            label_ErrorDescription = Mon(g, "Error Description");
            g = groupBox4 = Grp(p, "Error Status", 6);
            label_CurrentErrorNumber = Mon(g, "Error Number");
            label_PAR_ERROR_INSTANCE = Mon(g, "Error Instance");
            label_PAR_ERROR_PARAMETER = Mon(g, "Error Parameter");
            g = groupBox8 = Grp(p, "Output Stage Monitoring", 416);
            label_PAR_LDD_CURRENT_ACT_AVG = Mon(g, "Actual Output Current (A)");
            label_PAR_LDD_VOLTAGE_ACT_AVG = Mon(g, "Actual Output Voltage (V)");
            g = groupBox1 = Grp(p, "External Temperature Measurement 1", 416);
            label_PAR_EXTT_TEMPERATURE1 = Mon(g, "Temperature (°C)");
            label_PAR_EXTT_R1 = Mon(g, "Resistance (Ohm)");
            label_PAR_EXTT_RAW_ADC1 = Mon(g, "Raw ADC");
            g = groupBox7 = Grp(p, "External Temperature Measurement 2", 416);
            label_PAR_EXTT_TEMPERATURE2 = Mon(g, "Temperature (°C)");
            label_PAR_EXTT_R2 = Mon(g, "Resistance (Ohm)");
            label_PAR_EXTT_RAW_ADC2 = Mon(g, "Raw ADC");
            g = groupBox29 = Grp(p, "Analog Interfaces", 416);
            label_PAR_ANALOG_IN_VOLTAGE = Mon(g, "Input Voltage (V)");
            label_PAR_PHOTODIODE_CURRENT = Mon(g, "Photodiode Current (A)");
            g = groupBox46 = Grp(p, "System Counters", 416);
            label_PAR_CTR_OPERATING_T = Mon(g, "Operating Time");
            label_PAR_CTR_OPERATING_T_RUN = Mon(g, "Operating Time Running");
            label_PAR_CTR_EOUT_WATT_HOURS = Mon(g, "Total Output Energy (Wh)");
            label_PAR_CTR_QOUT_AMPERE_HOURS = Mon(g, "Total Output Current (Ah)");
            g = groupBox80 = Grp(p, "Monitor Logging", 826);
            y = NextY(g);
            Lbl(g, "Logging Interval (s)", 8, y, 190);
            Put(g, textBox_MonitorLoggingInterval = new TextBox { Text = "1" }, 200, y, 60);
            button_SetMonitorlogIntervall = Btn(g, "Set", 266, y, 50, button_SetMonitorlogIntervall_Click);
            label_MonitorLoggingInterval = Val(g, 322, y, 70);
            label_MonitorLoggingInterval.Text = "1 s";
            label_Logger_AnzEntries = Mon(g, "Logged Entries");
            checkBox_ExportAllValuesToCSV = Chk(g, "Export all values to CSV", 8, NextY(g), 380);
            y = NextY(g);
            button_ExportLoggedDataToCSV = Btn(g, "Export CSV", 8, y, 120, button_ExportLoggedDataToCSV_Click);
            button_ClearMonitorData = Btn(g, "Clear Data", 134, y, 120, button_ClearMonitorData_Click);
            g = groupBox_SystemDebugValues = Grp(p, "System Debug Values", 826);
            label_UniqueId = Mon(g, "Unique Id");
            label_PAR_MIN_FW_VERSION_Moni = Mon(g, "Min Firmware Version");
            label_PAR_DEBUG_CALC_INPUTCURRENT = Mon(g, "Calculated Input Current (A)");
            label_PAR_DEBUG_CALC_OUTPUTCURRENT = Mon(g, "Calculated Output Current (A)");
            g = groupBoxPowerStagePhaseMonitoring = Grp(p, "Power Stage Phase Monitoring", 826);
            label_PhaseCurrent1 = Mon(g, "Phase Current A (A)");
            label_PhaseCurrent2 = Mon(g, "Phase Current B (A)");
            label_PhaseCurrent3 = Mon(g, "Phase Current C (A)");
            label_PAR_DEBUG_SYMFACT_A = Mon(g, "Symmetrization Factor A");
            label_PAR_DEBUG_SYMFACT_B = Mon(g, "Symmetrization Factor B");
            label_PAR_DEBUG_SYMFACT_C = Mon(g, "Symmetrization Factor C");
            g = groupBoxPowerStageTemperatureMonitoring = Grp(p, "Power Stage Temperature Monitoring", 826);
            label_MoniPowerStageTemp1 = Mon(g, "Power Stage Temperature 1 (°C)");
            label_MoniPowerStageTemp2 = Mon(g, "Power Stage Temperature 2 (°C)");
            label_MoniPowerStageTemp3 = Mon(g, "Power Stage Temperature 3 (°C)");
            label_MoniPowerStageTemp4 = Mon(g, "Power Stage Temperature 4 (°C)");
            label_MoniPowerStageTemp5 = Mon(g, "Power Stage Temperature 5 (°C)");
            label_MoniPowerStageTemp6 = Mon(g, "Power Stage Temperature 6 (°C)");
            groupBox_SystemDebugValues.Visible = groupBoxPowerStagePhaseMonitoring.Visible = groupBoxPowerStageTemperatureMonitoring.Visible = false;

            /* Operation */
            p = tabPage_Operation = Page(tabControl1, "Operation");
            g = groupBox16 = Grp(p, "Input Source Selection", 6);
            Row(g, "Output Enable", out comboBox_PAR_LDD_OUTPUT_EN, out label_PAR_LDD_OUTPUT_EN, OffOn);
            Row(g, "Current Source", out comboBox_PAR_LDD_NOM_CURRENT_SOURCE, out label_PAR_LDD_NOM_CURRENT_SOURCE, new[] { "Internal", "Analog Input", "Lookup Table", "Signal Generator" });
            g = groupBox17 = Grp(p, "Nominal Output Current Values", 6);
            Row(g, "Set Current (A)", out textBox_PAR_LDD_NOM_CURRENT, out label_PAR_LDD_NOM_CURRENT);
            g = groupBox21 = Grp(p, "Output Monitoring", 6);
            label_PAR_LDD_NOM_CURRENT_RAMP = Mon(g, "Nominal Current Ramp (A)");
            label_PAR_LDD_OUTPUT_LEVEL_MONITOR = Mon(g, "Output Level");
            label_Bar_ActCurrent = Mon(g, "Actual Load Current");
            label_Bar_ActVoltage = Mon(g, "Actual Load Voltage");
            g = groupBox20 = Grp(p, "Current Controller Settings", 416);
            Row(g, "Kp", out textBox_PAR_LDD_PID_KP, out label_PAR_LDD_PID_KP);
            Row(g, "Ti", out textBox_PAR_LDD_PID_TI, out label_PAR_LDD_PID_TI);
            Row(g, "Td", out textBox_PAR_LDD_PID_TD, out label_PAR_LDD_PID_TD);
            Row(g, "Slope Limit (A/ms)", out textBox_PAR_LDD_NOM_SLOPE_LIMIT, out label_PAR_LDD_NOM_SLOPE_LIMIT);
            g = groupBox14 = Grp(p, "Current Limits", 416);
            Row(g, "Current Limit Max (A)", out textBox_PAR_LDD_CURRENT_LIMIT_MAX, out label_PAR_LDD_CURRENT_LIMIT_MAX);
            Row(g, "Current Limit Min (A)", out textBox_PAR_LDD_CURRENT_LIMIT_MIN, out label_PAR_LDD_CURRENT_LIMIT_MIN);

            /* Output limits */
            p = tabPage_OutputLimits = Page(tabControl1, "Limits");
            g = groupBox40 = Grp(p, "Voltage Limits", 6);
            Row(g, "Voltage Limit Max (V)", out textBox_PAR_LDD_VOLTAGE_LIMIT_MAX, out label_PAR_LDD_VOLTAGE_LIMIT_MAX);
            Row(g, "Voltage Limit Min (V)", out textBox_PAR_LDD_VOLTAGE_LIMIT_MIN, out label_PAR_LDD_VOLTAGE_LIMIT_MIN);
            g = groupBox43 = Grp(p, "Output Reset", 6);
            Row(g, "Output Off after Reset", out comboBox_PAR_LDD_OUTPUT_RESET_OFF, out label_PAR_LDD_OUTPUT_RESET_OFF, En);
            g = groupBox44 = Grp(p, "Error Detection", 416);
            Row(g, "Fast Current Error", out comboBox_PAR_LDD_CURRENT_ERROR_FAST, out label_PAR_LDD_CURRENT_ERROR_FAST, En);
            Row(g, "Current Error Threshold (A)", out textBox_PAR_LDD_CURRENT_ERROR_THRESH, out label_PAR_LDD_CURRENT_ERROR_THRESH);
            Row(g, "Voltage Error Threshold (V)", out textBox_PAR_LDD_VOLTAGE_ERROR_THRESH, out label_PAR_LDD_VOLTAGE_ERROR_THRESH);

            /* Analog interface */
            p = tabPage_Analog = Page(tabControl1, "Analog");
            g = groupBox25 = Grp(p, "Analog Output", 6);
            Row(g, "Signal Source", out comboBox_PAR_DAC_OUT_SOURCE, out label_PAR_DAC_OUT_SOURCE, new[] { "Set Value", "Output Current", "Output Voltage", "Photodiode Current" });
            Row(g, "Set Value (V)", out textBox_PAR_DAC_OUTPUT_VALUE, out label_PAR_DAC_OUTPUT_VALUE);
            Row(g, "Output Gain", out textBox_PAR_DAC_OUTPUT_GAIN, out label_PAR_DAC_OUTPUT_GAIN);
            g = groupBox23 = Grp(p, "Photodiode Input", 416);
            Row(g, "Light Power System Scale", out textBox_PAR_PHOTODIODE_LP_SYSTEMSCALE, out label_PAR_PHOTODIODE_LP_SYSTEMSCALE);

            /* Light power control */
            p = tabPage_LightPowerControl = Page(tabControl1, "Light Power");
            g = groupBox26 = Grp(p, "Nominal Light Power", 6);
            Row(g, "Set Power (W)", out textBox_PAR_LPC_NOM_POWER, out label_PAR_LPC_NOM_POWER);
            g = groupBox34 = Grp(p, "Power Input Source", 6);
            Row(g, "Power Source", out comboBox_PAR_LPC_NOM_POWER_SOURCE, out label_PAR_LPC_NOM_POWER_SOURCE, new[] { "Internal", "Analog Input" });
            Row(g, "Analog Current Factor", out textBox_PAR_ANALOG_CURRENT_FACTOR, out label_PAR_ANALOG_CURRENT_FACTOR);
            Row(g, "Analog Power Factor", out textBox_PAR_ANALOG_POWER_FACTOR, out label_PAR_ANALOG_POWER_FACTOR);
            g = groupBox31 = Grp(p, "Light Power Monitoring", 6);
            label_PAR_LPC_POWER_ACT_AVG = Mon(g, "Actual Light Power (W)");
            label_PAR_LPC_OUTPUT_LEVEL_MONITOR = Mon(g, "Output Level");
            g = groupBox28 = Grp(p, "Light Power Controller Settings", 416);
            Row(g, "Kp", out textBox_PAR_LPC_PID_KP, out label_PAR_LPC_PID_KP);
            Row(g, "Ti", out textBox_PAR_LPC_PID_TI, out label_PAR_LPC_PID_TI);
            Row(g, "Td", out textBox_PAR_LPC_PID_TD, out label_PAR_LPC_PID_TD);
            Row(g, "Slope Limit (W/ms)", out textBox_PAR_LPC_NOM_SLOPE_LIMIT, out label_PAR_LPC_NOM_SLOPE_LIMIT);
            g = groupBox30 = Grp(p, "Power Limits", 416);
            Row(g, "Power Limit Max (W)", out textBox_PAR_LPC_POWER_LIMIT_MAX, out label_PAR_LPC_POWER_LIMIT_MAX);
            Row(g, "Power Limit Min (W)", out textBox_PAR_LPC_POWER_LIMIT_MIN, out label_PAR_LPC_POWER_LIMIT_MIN);

            /* External temperature */
            p = tabPage_TemperatureExt = Page(tabControl1, "Ext. Temp.");
            g = groupBox36 = Grp(p, "Ext. Temperature 1 Limits", 6);
            Row(g, "Over Temperature (°C)", out textBox_PAR_EXTT_TEMP_OVER1, out label_PAR_EXTT_TEMP_OVER1);
            Row(g, "Under Temperature (°C)", out textBox_PAR_EXTT_TEMP_UNDER1, out label_PAR_EXTT_TEMP_UNDER1);
            g = groupBox5 = Grp(p, "Ext. Temperature 1 Observation", 6);
            Row(g, "Temperature Observation", out comboBox_PAR_EXTT_TEMP_OBSERVE1, out label_PAR_EXTT_TEMP_OBSERVE1, En);
            Row(g, "ADC Observation", out comboBox_PAR_EXTT_ADC_OBSERVE1, out label_PAR_EXTT_ADC_OBSERVE1, En);
            g = groupBox71 = Grp(p, "Ext. Temperature 1 Sensor Range", 6);
            label_PAR_EXTT_MIN_T1 = Mon(g, "Min Temperature (°C)");
            label_PAR_EXTT_MAX_T1 = Mon(g, "Max Temperature (°C)");
            label_PAR_EXTT_MIN_R1 = Mon(g, "Min Resistance (Ohm)");
            label_PAR_EXTT_MAX_R1 = Mon(g, "Max Resistance (Ohm)");
            g = groupBox37 = Grp(p, "Ext. Temperature 2 Limits", 416);
            Row(g, "Over Temperature (°C)", out textBox_PAR_EXTT_TEMP_OVER2, out label_PAR_EXTT_TEMP_OVER2);
            Row(g, "Under Temperature (°C)", out textBox_PAR_EXTT_TEMP_UNDER2, out label_PAR_EXTT_TEMP_UNDER2);
            g = groupBox6 = Grp(p, "Ext. Temperature 2 Observation", 416);
            Row(g, "Temperature Observation", out comboBox_PAR_EXTT_TEMP_OBSERVE2, out label_PAR_EXTT_TEMP_OBSERVE2, En);
            Row(g, "ADC Observation", out comboBox_PAR_EXTT_ADC_OBSERVE2, out label_PAR_EXTT_ADC_OBSERVE2, En);
            g = groupBox70 = Grp(p, "Ext. Temperature 2 Sensor Range", 416);
            label_PAR_EXTT_MIN_T2 = Mon(g, "Min Temperature (°C)");
            label_PAR_EXTT_MAX_T2 = Mon(g, "Max Temperature (°C)");
            label_PAR_EXTT_MIN_R2 = Mon(g, "Min Resistance (Ohm)");
            label_PAR_EXTT_MAX_R2 = Mon(g, "Max Resistance (Ohm)");
            g = groupBox19 = Grp(p, "Temperature Adjustment", 826);
            Row(g, "Ext. Temperature 1 Offset", out textBox_PAR_EXTT_TADJ_A01, out label_PAR_EXTT_TADJ_A01);
            Row(g, "Ext. Temperature 1 Gain", out textBox_PAR_EXTT_TADJ_A11, out label_PAR_EXTT_TADJ_A11);
            Row(g, "Ext. Temperature 2 Offset", out textBox_PAR_EXTT_TADJ_A02, out label_PAR_EXTT_TADJ_A02);
            Row(g, "Ext. Temperature 2 Gain", out textBox_PAR_EXTT_TADJ_A12, out label_PAR_EXTT_TADJ_A12);

            /* Load characterization */
            p = tabPage_LoadCharacterization = Page(tabControl1, "Load Char.");
            g = groupBox74 = Grp(p, "Auto Characterization", 6);
            Row(g, "Current Range Lower (A)", out textBox_PAR_IVCURVE_RANGE_LOWER, out label_PAR_IVCURVE_RANGE_LOWER);
            Row(g, "Current Range Upper (A)", out textBox_PAR_IVCURVE_RANGE_UPPER, out label_PAR_IVCURVE_RANGE_UPPER);
            label_PAR_IVCURVE_MPWR = Mon(g, "Measured Power (W)");
            y = NextY(g);
            button_AutoCharacterization_Start = Btn(g, "Start", 8, y, 100, button_AutoCharacterization_Start_Click);
            button_AutoCharacterization_Start.Enabled = false;
            Put(g, progressBar_AutoCharacterization = new ProgressBar(), 114, y, 276);
            label_AutoCharacterization_Status = Mon(g, "Tuning Status");
            checkBox_ImportExpertSettings_AChar = Chk(g, "Keep device values on import", 8, NextY(g), 380);
            g = groupBox39 = Grp(p, "I/V Curve Model", 6);
            Row(g, "Model", out comboBox_PAR_IVCURVE_MODEL, out label_PAR_IVCURVE_MODEL, new[] { "Linear", "Non-Linear" });
            g = groupBoxFeedForward = Grp(p, "Feed Forward", 6);
            Row(g, "Feed Forward", out comboBox_PAR_IVCURVE_ENABLE, out label_PAR_IVCURVE_ENABLE, En);
            Row(g, "Feed Forward Gain", out textBox_PAR_IVCURVE_FEEDFORWARD_GAIN, out label_PAR_IVCURVE_FEEDFORWARD_GAIN);
            Row(g, "Controller Option", out comboBox_PAR_IVCURVE_PID_OPTION, out label_PAR_IVCURVE_PID_OPTION, new[] { "PID + Feed Forward", "Feed Forward only" });
            Row(g, "Controller Freeze", out comboBox_PAR_IVCURVE_PID_FREEZE, out label_PAR_IVCURVE_PID_FREEZE, En);
            g = groupBoxFeedForwardPID = Grp(p, "Feed Forward Controller Settings", 6);
            Row(g, "Kp", out textBox_PAR_IVCURVE_PID_KP, out label_PAR_IVCURVE_PID_KP);
            Row(g, "Ti", out textBox_PAR_IVCURVE_PID_TI, out label_PAR_IVCURVE_PID_TI);
            Row(g, "Td", out textBox_PAR_IVCURVE_PID_TD, out label_PAR_IVCURVE_PID_TD);
            Row(g, "Slope Limit (A/ms)", out textBox_PAR_IVCURVE_SLOPE_LIMIT, out label_PAR_IVCURVE_SLOPE_LIMIT);
            g = groupBox47 = Grp(p, "Measured Points 1-10", 416, 272);
            y = NextY(g);
            Lbl(g, "Current (A)", 80, y, 90);
            Lbl(g, "Voltage (V)", 174, y, 90);
            Pt(g, 1, out label_I1, out label_V1);
            Pt(g, 2, out label_I2, out label_V2);
            Pt(g, 3, out label_I3, out label_V3);
            Pt(g, 4, out label_I4, out label_V4);
            Pt(g, 5, out label_I5, out label_V5);
            Pt(g, 6, out label_I6, out label_V6);
            Pt(g, 7, out label_I7, out label_V7);
            Pt(g, 8, out label_I8, out label_V8);
            Pt(g, 9, out label_I9, out label_V9);
            Pt(g, 10, out label_I10, out label_V10);
            g = groupBox48 = Grp(p, "Measured Points 11-20", 416, 272);
            Pt(g, 11, out label_I11, out label_V11);
            Pt(g, 12, out label_I12, out label_V12);
            Pt(g, 13, out label_I13, out label_V13);
            Pt(g, 14, out label_I14, out label_V14);
            Pt(g, 15, out label_I15, out label_V15);
            Pt(g, 16, out label_I16, out label_V16);
            Pt(g, 17, out label_I17, out label_V17);
            Pt(g, 18, out label_I18, out label_V18);
            Pt(g, 19, out label_I19, out label_V19);
            Pt(g, 20, out label_I20, out label_V20);
            g = groupBox_AutoCharacterization_Linear = Grp(p, "Linear Model", 696, 460);
            MHead(g);
            MRow(g, "Output Resistance Rd (Ohm)", out label_RD, out label_PAR_IVCURVE_CALC_OUTPUT_RESISTANCE, out textBox_PAR_IVCURVE_OUTPUT_RESISTANCE, out label_PAR_IVCURVE_OUTPUT_RESISTANCE);
            MRow(g, "Voltage Offset Vd0 (V)", out label_VD0, out label_PAR_IVCURVE_CALC_VOLTAGE_OFFSET, out textBox_PAR_IVCURVE_VOLTAGE_OFFSET, out label_PAR_IVCURVE_VOLTAGE_OFFSET);
            button_AutoCharacterization_Linear_Apply = Btn(g, "Apply", 264, NextY(g), 100, button_AutoCharacterization_Linear_Apply_Click);
            g = groupBox_AutoCharacterization_NonLinear = Grp(p, "Non-Linear Model", 696, 460);
            MHead(g);
            MRow(g, "Series Resistance Rs (Ohm)", out label_RS, out label_PAR_IVCURVE_CALC_SERIES_RESISTANCE, out textBox_PAR_IVCURVE_SERIES_RESISTANCE, out label_PAR_IVCURVE_SERIES_RESISTANCE);
            MRow(g, "Saturation Current Is (A)", out label_IS, out label_PAR_IVCURVE_CALC_SATURATION_CURRENT, out textBox_PAR_IVCURVE_SATURATION_CURRENT, out label_PAR_IVCURVE_SATURATION_CURRENT);
            MRow(g, "Thermal Voltage Vt (V)", out label_VT, out label_PAR_IVCURVE_CALC_THERMAL_VOLTAGE, out textBox_PAR_IVCURVE_THERMAL_VOLTAGE, out label_PAR_IVCURVE_THERMAL_VOLTAGE);
            button_AutoCharacterization_NonLinear_Apply = Btn(g, "Apply", 264, NextY(g), 100, button_AutoCharacterization_NonLinear_Apply_Click);

            /* Lookup table */
            p = tabPage_LookupTable = Page(tabControl1, "Lookup Table");
            g = groupBox85 = Grp(p, "Lookup Table Settings", 6);
            Row(g, "Run Mode", out comboBox_PAR_LUT_LOOP, out label_PAR_LUT_LOOP, new[] { "Single Run", "Loop" });
            Row(g, "Sample Interval (cycles)", out textBox_PAR_LUT_INTERVAL_CYCLES, out label_PAR_LUT_INTERVAL_CYCLES);
            g = groupBox87 = Grp(p, "Interval Calculation", 6);
            Row(g, "Sample Interval (ms)", out textBox_PAR_LUT_INTERVAL_MS, out label_PAR_LUT_INTERVAL_MS);
            button_LUT_Interval_Calculate = Btn(g, "Calculate Cycles", 200, NextY(g), 140, button_LUT_Interval_Calculate_Click);
            g = groupBox86 = Grp(p, "Lookup Table Download", 416);
            y = NextY(g);
            button_LUT_LoadCSVFile = Btn(g, "Load CSV File", 8, y, 130, button_LUT_LoadCSVFile_Click_1);
            button_LUT_Download = Btn(g, "Download", 144, y, 130, button_LUT_Download_Click_1);
            Put(g, progressBar_LUT_Download = new ProgressBar(), 8, NextY(g), 380);
            label_LUT_Download_Info = Lbl(g, "", 8, NextY(g), 380);

            /* Signal generator */
            p = tabPage_SignalGenerator = Page(tabControl1, "Signal Gen.");
            g = groupBox88 = Grp(p, "Signal Function", 6);
            Row(g, "Function", out comboBox_PAR_SIGGEN_FUNCTION, out label_PAR_SIGGEN_FUNCTION, new[] { "None", "Sine", "Square", "Triangle", "Custom" });
            comboBox_PAR_SIGGEN_FUNCTION.SelectedIndexChanged += comboBox_PAR_SIGGEN_FUNCTION_SelectedIndexChanged;
            Row(g, "Current High (A)", out textBox_PAR_SIGGEN_CURRENT_HIGH, out label_PAR_SIGGEN_CURRENT_HIGH);
            Row(g, "Current Low (A)", out textBox_PAR_SIGGEN_CURRENT_LOW, out label_PAR_SIGGEN_CURRENT_LOW);
            g = groupBox_CurrentGraph = Grp(p, "Current Graph", 6);
            pictureBox_SignalGeneratorNone = Pic(g, 8, 20, 200, 100);
            pictureBox_SignalGeneratorSine = Pic(g, 8, 20, 200, 100);
            pictureBox_SignalGeneratorSquare = Pic(g, 8, 20, 200, 100);
            pictureBox_SignalGeneratorTriangle = Pic(g, 8, 20, 200, 100);
            pictureBox_SignalGeneratorCustom = Pic(g, 8, 20, 200, 100);
            pictureBox_SignalGeneratorSine.Visible = pictureBox_SignalGeneratorSquare.Visible = pictureBox_SignalGeneratorTriangle.Visible = pictureBox_SignalGeneratorCustom.Visible = false;
            y = NextY(g);
            pictureBox_Bracket_SignalGeneratorPreset = Pic(g, 8, y, 16, 16);
            label_Desc_SignalGeneratorPreset = Lbl(g, "Preset signal period", 30, y - 3, 170);
            pictureBox_Bracket_SignalGeneratorCustom = Pic(g, 208, y, 16, 16);
            label_Desc_SignalGeneratorCustom = Lbl(g, "Custom signal times", 230, y - 3, 160);
            label_PAR_SIGGEN_CURRENT_HIGH_GRAPH = Mon(g, "Current High");
            label_PAR_SIGGEN_CURRENT_LOW_GRAPH = Mon(g, "Current Low");
            label_PAR_SIGGEN_PRESET_SIGNAL_GRAPH = Mon(g, "Preset Signal Period");
            label_PAR_SIGGEN_CUSTOM_HIGH_GRAPH = Mon(g, "Custom High Time");
            label_PAR_SIGGEN_CUSTOM_LOW_GRAPH = Mon(g, "Custom Low Time");
            label_PAR_SIGGEN_CUSTOM_RISE_GRAPH = Mon(g, "Custom Rise Time");
            label_PAR_SIGGEN_CUSTOM_FALL_GRAPH = Mon(g, "Custom Fall Time");
            h = groupBox89 = Grp(p, "Time Settings", 416);
            g = groupBox107 = Grp(h, "Custom Signal (ms)", 6, 388);
            Row(g, "High Time (ms)", out textBox_PAR_SIGGEN_CUSTOM_HIGH_MS, out label_PAR_SIGGEN_CUSTOM_HIGH_MS);
            Row(g, "Low Time (ms)", out textBox_PAR_SIGGEN_CUSTOM_LOW_MS, out label_PAR_SIGGEN_CUSTOM_LOW_MS);
            Row(g, "Rise Time (ms)", out textBox_PAR_SIGGEN_CUSTOM_RISE_MS, out label_PAR_SIGGEN_CUSTOM_RISE_MS);
            Row(g, "Fall Time (ms)", out textBox_PAR_SIGGEN_CUSTOM_FALL_MS, out label_PAR_SIGGEN_CUSTOM_FALL_MS);
            g = groupBox109 = Grp(h, "Preset Signal (ms)", 6, 388);
            Row(g, "Period (ms)", out textBox_PAR_SIGGEN_PRESET_SIGNAL_MS, out label_PAR_SIGGEN_PRESET_SIGNAL_MS);
            button_SignalGenerator_Time_Calculate = Btn(h, "Calculate Cycles", 200, NextY(h), 140, button_SignalGenerator_Time_Calculate_Click);
            h = groupBox105 = Grp(p, "Cycle Settings", 826);
            g = groupBox90 = Grp(h, "Custom Signal (cycles)", 6, 388);
            Row(g, "High Time (cycles)", out textBox_PAR_SIGGEN_CUSTOM_HIGH_CYCLES, out label_PAR_SIGGEN_CUSTOM_HIGH_CYCLES);
            Row(g, "Low Time (cycles)", out textBox_PAR_SIGGEN_CUSTOM_LOW_CYCLES, out label_PAR_SIGGEN_CUSTOM_LOW_CYCLES);
            Row(g, "Rise Time (cycles)", out textBox_PAR_SIGGEN_CUSTOM_RISE_CYCLES, out label_PAR_SIGGEN_CUSTOM_RISE_CYCLES);
            Row(g, "Fall Time (cycles)", out textBox_PAR_SIGGEN_CUSTOM_FALL_CYCLES, out label_PAR_SIGGEN_CUSTOM_FALL_CYCLES);
            g = groupBox96 = Grp(h, "Preset Signal (cycles)", 6, 388);
            Row(g, "Period (cycles)", out textBox_PAR_SIGGEN_PRESET_SIGNAL_CYCLES, out label_PAR_SIGGEN_PRESET_SIGNAL_CYCLES);

            /* Fans and pumps */
            p = tabPage_Fan = Page(tabControl1, "Cooling");
            g = groupBox97 = Grp(p, "Fan 1", 6);
            Row(g, "Fan 1", out comboBox_PAR_FAN_ENABLE1, out label_PAR_FAN_ENABLE1, En);
            g = groupBox98 = Grp(p, "Fan 1 Temperature Controller", 6);
            Row(g, "Actual Temperature Source", out comboBox_PAR_FAN_TEMP_ACT_SRC1, out label_PAR_FAN_TEMP_ACT_SRC1, TSrc);
            Row(g, "Target Temperature (°C)", out textBox_PAR_FAN_TEMP_TARGET1, out label_PAR_FAN_TEMP_TARGET1);
            Row(g, "Kp", out textBox_PAR_FAN_TEMPR_KP1, out label_PAR_FAN_TEMPR_KP1);
            Row(g, "Ti", out textBox_PAR_FAN_TEMPR_TI1, out label_PAR_FAN_TEMPR_TI1);
            Row(g, "Td", out textBox_PAR_FAN_TEMPR_TD1, out label_PAR_FAN_TEMPR_TD1);
            g = groupBox99 = Grp(p, "Fan 1 Speed Controller", 6);
            Row(g, "Min Speed (%)", out textBox_PAR_FAN_SPEED_MIN1, out label_PAR_FAN_SPEED_MIN1);
            Row(g, "Max Speed (%)", out textBox_PAR_FAN_SPEED_MAX1, out label_PAR_FAN_SPEED_MAX1);
            Row(g, "Kp", out textBox_PAR_FAN_SPEED_KP1, out label_PAR_FAN_SPEED_KP1);
            Row(g, "Ti", out textBox_PAR_FAN_SPEED_TI1, out label_PAR_FAN_SPEED_TI1);
            Row(g, "Td", out textBox_PAR_FAN_SPEED_TD1, out label_PAR_FAN_SPEED_TD1);
            Row(g, "Start Speed (%)", out textBox_PAR_FAN_SPEED_START1, out label_PAR_FAN_SPEED_START1);
            Row(g, "Stop Speed (%)", out textBox_PAR_FAN_SPEED_STOP1, out label_PAR_FAN_SPEED_STOP1);
            Row(g, "Speed Bypass", out comboBox_PAR_FAN_SPEED_BYPASS1, out label_PAR_FAN_SPEED_BYPASS1, En);
            Row(g, "Disable Fan Error", out comboBox_PAR_FAN_ERROR_DISABLE1, out label_PAR_FAN_ERROR_DISABLE1, NoYes);
            g = groupBox103 = Grp(p, "Fan 1 Monitoring", 6);
            label_PAR_FAN_ACT_SPEED1 = Mon(g, "Actual Speed (rpm)");
            label_PAR_FAN_REL_COOL_POWER1 = Mon(g, "Relative Cooling Power (%)");
            g = groupBox102 = Grp(p, "Fan 2", 416);
            Row(g, "Fan 2", out comboBox_PAR_FAN_ENABLE2, out label_PAR_FAN_ENABLE2, En);
            g = groupBox101 = Grp(p, "Fan 2 Temperature Controller", 416);
            Row(g, "Actual Temperature Source", out comboBox_PAR_FAN_TEMP_ACT_SRC2, out label_PAR_FAN_TEMP_ACT_SRC2, TSrc);
            Row(g, "Target Temperature (°C)", out textBox_PAR_FAN_TEMP_TARGET2, out label_PAR_FAN_TEMP_TARGET2);
            Row(g, "Kp", out textBox_PAR_FAN_TEMPR_KP2, out label_PAR_FAN_TEMPR_KP2);
            Row(g, "Ti", out textBox_PAR_FAN_TEMPR_TI2, out label_PAR_FAN_TEMPR_TI2);
            Row(g, "Td", out textBox_PAR_FAN_TEMPR_TD2, out label_PAR_FAN_TEMPR_TD2);
            g = groupBox100 = Grp(p, "Fan 2 Speed Controller", 416);
            Row(g, "Min Speed (%)", out textBox_PAR_FAN_SPEED_MIN2, out label_PAR_FAN_SPEED_MIN2);
            Row(g, "Max Speed (%)", out textBox_PAR_FAN_SPEED_MAX2, out label_PAR_FAN_SPEED_MAX2);
            Row(g, "Kp", out textBox_PAR_FAN_SPEED_KP2, out label_PAR_FAN_SPEED_KP2);
            Row(g, "Ti", out textBox_PAR_FAN_SPEED_TI2, out label_PAR_FAN_SPEED_TI2);
            Row(g, "Td", out textBox_PAR_FAN_SPEED_TD2, out label_PAR_FAN_SPEED_TD2);
            Row(g, "Start Speed (%)", out textBox_PAR_FAN_SPEED_START2, out label_PAR_FAN_SPEED_START2);
            Row(g, "Stop Speed (%)", out textBox_PAR_FAN_SPEED_STOP2, out label_PAR_FAN_SPEED_STOP2);
            Row(g, "Speed Bypass", out comboBox_PAR_FAN_SPEED_BYPASS2, out label_PAR_FAN_SPEED_BYPASS2, En);
            Row(g, "Disable Fan Error", out comboBox_PAR_FAN_ERROR_DISABLE2, out label_PAR_FAN_ERROR_DISABLE2, NoYes);
            g = groupBox104 = Grp(p, "Fan 2 Monitoring", 416);
            label_PAR_FAN_ACT_SPEED2 = Mon(g, "Actual Speed (rpm)");
            label_PAR_FAN_REL_COOL_POWER2 = Mon(g, "Relative Cooling Power (%)");
            g = groupBox108 = Grp(p, "Fan PWM", 826);
            Row(g, "PWM Frequency", out comboBox_PAR_FAN_SPEED_FPWM, out label_PAR_FAN_SPEED_FPWM, new[] { "Low", "High" });
            g = groupBox115 = Grp(p, "Pump 1", 826);
            Row(g, "Temperature Source", out comboBox_PAR_PUMP_TEMP_SRC1, out label_PAR_PUMP_TEMP_SRC1, TSrc);
            Row(g, "On Threshold (°C)", out textBox_PAR_PUMP_ON_THRESHOLD1, out label_PAR_PUMP_ON_THRESHOLD1);
            Row(g, "Off Threshold (°C)", out textBox_PAR_PUMP_OFF_THRESHOLD1, out label_PAR_PUMP_OFF_THRESHOLD1);
            g = groupBox117 = Grp(p, "Pump 2", 826);
            Row(g, "Temperature Source", out comboBox_PAR_PUMP_TEMP_SRC2, out label_PAR_PUMP_TEMP_SRC2, TSrc);
            Row(g, "On Threshold (°C)", out textBox_PAR_PUMP_ON_THRESHOLD2, out label_PAR_PUMP_ON_THRESHOLD2);
            Row(g, "Off Threshold (°C)", out textBox_PAR_PUMP_OFF_THRESHOLD2, out label_PAR_PUMP_OFF_THRESHOLD2);

            /* Feature unlock */
            p = tabPage_FeatureUnlock = Page(tabControl1, "Features");
            g = groupBox42 = Grp(p, "License", 6, 500);
            y = NextY(g);
            Lbl(g, "License Key", 8, y, 190);
            Put(g, textBox_PAR_FKU_STORE = new TextBox(), 200, y, 196);
            button_Apply_License = Btn(g, "Apply License", 402, y, 90, button_Apply_License_Click);
            button_Apply_License.Enabled = false;
            label_PAR_FKU_STATUS = Mon(g, "License Status");
            g = groupBox45 = Grp(p, "Features", 6, 500);
            label_PAR_FKU_LPC_Status = Mon(g, "Light Power Control");
            label_FKU_LPC_TimeRemaining = Mon(g, "LPC Time Remaining");
            label_PAR_FKU_FeedForward_Status = Mon(g, "Feed Forward");
            label_FKU_FeedForward_TimeRemaining = Mon(g, "Feed Forward Time Remaining");

            /* Maintenance */
            p = tabPage_Maintenance = Page(tabControl1, "Maintenance");
            g = groupBox81 = Grp(p, "Service Communication", 6);
            y = NextY(g);
            label_ServiceSoftware_Connection = Lbl(g, "Connection", 8, y, 190);
            comboBox_ServiceSoftware_Connection = Cb(g, 200, y, 100, new[] { "USB", "Ethernet" });
            comboBox_ServiceSoftware_Connection.SelectedIndex = 0;
            y = NextY(g);
            label_Ethernet_IP = Lbl(g, "Ethernet IP Address", 8, y, 190);
            Put(g, textBox_Ethernet_IP = new TextBox(), 200, y, 100);
            textBox_Ethernet_IP.Text = "127.0.0.1";
            y = NextY(g);
            label_DeviceAddressForServiceCom = Lbl(g, "Device Address", 8, y, 190);
            Put(g, textBox_DeviceAddressForServiceCom = new TextBox(), 200, y, 100);
            textBox_DeviceAddressForServiceCom.Text = "1";
            button_SetDeviceAddressForServiceCom = Btn(g, "Set", 200, NextY(g), 100, button_SetDeviceAddressForServiceCom_Click);
            textBox_ApplicationArguments = Tb(g, "Application Arguments", 186);
            textBox_ApplicationArguments.ReadOnly = true;
            g = groupBox15 = Grp(p, "USB Communication Speed", 6);
            textBox_InitialComSpeed = Tb(g, "Initial Speed (baud)");
            textBox_InitialComSpeed.Text = "57600";
            textBox_HiComSpeed = Tb(g, "High Speed (baud)");
            textBox_HiComSpeed.Text = "1000000";
            checkBox_DisableSericeCom = Chk(g, "Pause service requests (monitoring)", 8, NextY(g), 380);
            g = groupBox18 = Grp(p, "Device Configuration", 6);
            y = NextY(g);
            button_ImportConfig = Btn(g, "Import Config", 8, y, 120, button_ImportConfig_Click);
            button_ExportConfig = Btn(g, "Export Config", 134, y, 120, button_ExportConfig_Click);
            button_Reset = Btn(g, "Reset LDD", 260, y, 120, button_Reset_Click);
            button_ExportConfig.Enabled = false;
            g = groupBox52 = Grp(p, "Firmware Update", 416);
            textBox_BootloaderPath = Tb(g, "Firmware File", 186);
            y = NextY(g);
            button_LoadHex = Btn(g, "Choose File", 8, y, 120, button_LoadHex_Click);
            button_UpdateDevice = Btn(g, "Update Device", 134, y, 120, button_UpdateDevice_Click);
            button_UpdateDevice.Enabled = false;
            Put(g, progressBar_Bootloader = new ProgressBar(), 8, NextY(g), 380);
            label_BootloaderStatus = Mon(g, "Update Status");
            g = groupBox2 = Grp(p, "Readout Protection", 416);
            y = NextY(g);
            button_ReadRdpLevel = Btn(g, "Read Level", 8, y, 88, button_ReadRdpLevel_Click);
            button_SetRdpLevel0 = Btn(g, "Set Level 0", 100, y, 88, button_SetRdpLevel0_Click);
            button_SetRdpLevel1 = Btn(g, "Set Level 1", 192, y, 88, button_SetRdpLevel1_Click);
            button_SetRdpLevel2 = Btn(g, "Set Level 2", 284, y, 88, button_SetRdpLevel2_Click);
            label_RdpLevelOutput = Mon(g, "Readout Protection Level");
            g = groupBox91 = Grp(p, "Set Address by Serial Number", 416);
            checkBox_Enable_SetAddress = Chk(g, "Enable", 8, NextY(g), 380);
            textBox_SetAddress_SN = Tb(g, "Serial Number");
            textBox_SetAddress_DevType = Tb(g, "Device Type");
            textBox_SetAddress_NewAddress = Tb(g, "New Address");
            textBox_SetAddress_Option = Tb(g, "Option");
            button_SetAddress_Set = Btn(g, "Set Address", 200, NextY(g), 100, button_SetAddress_Set_Click);
            g = groupBox92 = Grp(p, "mepar File", 826);
            button_create_meparFile = Btn(g, "Create mepar File", 8, NextY(g), 160, button_create_meparFile_Click);
            button_create_meparFile.Enabled = false;
            g = groupBox93 = Grp(p, "Send mepar String", 826);
            textBox_Send_mepar_FileString = Memo(g, 8, NextY(g), 384, 200);
            button_Send_mepar_String = Btn(g, "Send", 8, NextY(g), 100, button_Send_mepar_String_Click);
            button_Send_mepar_String.Enabled = false;

            /* Advanced with expert pages */
            p = tabPage_Advanced = Page(tabControl1, "Advanced");
            tabControl_Expert = Tabs(p);
            p = tabPage_TempMeas = Page(tabControl_Expert, "Ext. Temperature Measurement");
            g = groupBox61 = Grp(p, "ExtT1 Calibration", 6);
            Row(g, "Offset", out textBox_PAR_EXTT_ADCADJ_A01, out label_PAR_EXTT_ADCADJ_A01);
            Row(g, "Gain", out textBox_PAR_EXTT_ADCADJ_A11, out label_PAR_EXTT_ADCADJ_A11);
            g = groupBox60 = Grp(p, "ExtT2 Calibration", 6);
            Row(g, "Offset", out textBox_PAR_EXTT_ADCADJ_A02, out label_PAR_EXTT_ADCADJ_A02);
            Row(g, "Gain", out textBox_PAR_EXTT_ADCADJ_A12, out label_PAR_EXTT_ADCADJ_A12);
            checkBox_ImportExpertSettings_EXTT = Chk(p, "Keep device calibration on import", 12, NextY(p) + 6, 380);
            g = groupBox62 = Grp(p, "ExtT1 NTC Table", 416);
            Row(g, "T1 (°C)", out textBox_PAR_EXTT_NTC_T11, out label_PAR_EXTT_NTC_T11);
            Row(g, "R1 (Ohm)", out textBox_PAR_EXTT_NTC_R11, out label_PAR_EXTT_NTC_R11);
            Row(g, "T2 (°C)", out textBox_PAR_EXTT_NTC_T21, out label_PAR_EXTT_NTC_T21);
            Row(g, "R2 (Ohm)", out textBox_PAR_EXTT_NTC_R21, out label_PAR_EXTT_NTC_R21);
            Row(g, "T3 (°C)", out textBox_PAR_EXTT_NTC_T31, out label_PAR_EXTT_NTC_T31);
            Row(g, "R3 (Ohm)", out textBox_PAR_EXTT_NTC_R31, out label_PAR_EXTT_NTC_R31);
            g = groupBox63 = Grp(p, "ExtT2 NTC Table", 826);
            Row(g, "T1 (°C)", out textBox_PAR_EXTT_NTC_T12, out label_PAR_EXTT_NTC_T12);
            Row(g, "R1 (Ohm)", out textBox_PAR_EXTT_NTC_R12, out label_PAR_EXTT_NTC_R12);
            Row(g, "T2 (°C)", out textBox_PAR_EXTT_NTC_T22, out label_PAR_EXTT_NTC_T22);
            Row(g, "R2 (Ohm)", out textBox_PAR_EXTT_NTC_R22, out label_PAR_EXTT_NTC_R22);
            Row(g, "T3 (°C)", out textBox_PAR_EXTT_NTC_T32, out label_PAR_EXTT_NTC_T32);
            Row(g, "R3 (Ohm)", out textBox_PAR_EXTT_NTC_R32, out label_PAR_EXTT_NTC_R32);

            p = tabPage_LddMeas = Page(tabControl_Expert, "LDD Measurement");
            g = groupBox9 = Grp(p, "Current Calibration", 6);
            Row(g, "Offset", out textBox_PAR_LDD_CURRENT_CAL_A0, out label_PAR_LDD_CURRENT_CAL_A0);
            Row(g, "Gain", out textBox_PAR_LDD_CURRENT_CAL_A1, out label_PAR_LDD_CURRENT_CAL_A1);
            g = groupBox12 = Grp(p, "Voltage Calibration", 6);
            Row(g, "Offset", out textBox_PAR_LDD_VOLTAGE_CAL_A0, out label_PAR_LDD_VOLTAGE_CAL_A0);
            Row(g, "Gain", out textBox_PAR_LDD_VOLTAGE_CAL_A1, out label_PAR_LDD_VOLTAGE_CAL_A1);
            checkBox_ImportExpertSettings_LddMeas = Chk(p, "Keep device calibration on import", 12, NextY(p) + 6, 380);

            p = tab_DAC = Page(tabControl_Expert, "Analog Interface");
            g = groupBox24 = Grp(p, "Output Calibration", 6);
            Row(g, "Offset", out textBox_PAR_DAC_ADJ_A0, out label_PAR_DAC_ADJ_A0);
            Row(g, "Gain", out textBox_PAR_DAC_ADJ_A1, out label_PAR_DAC_ADJ_A1);
            g = groupBox33 = Grp(p, "Photodiode Input", 6);
            Row(g, "Rs (Ohm)", out textBox_PAR_PHOTODIODE_RS, out label_PAR_PHOTODIODE_RS);
            checkBox_ImportExpertSettings_AIO = Chk(p, "Keep device calibration on import", 12, NextY(p) + 6, 380);
            checkBox_ImportExpertSettings_EXTT.Checked = checkBox_ImportExpertSettings_LddMeas.Checked = checkBox_ImportExpertSettings_AIO.Checked = checkBox_ImportExpertSettings_AChar.Checked = true;

            p = tabPage_GPIO = Page(tabControl_Expert, "GPIO");
            tabControl_GPIO = Tabs(p);
            p = tabPage_GPIOGeneral = Page(tabControl_GPIO, "General");
            g = groupBox137 = Grp(p, "GPIO Configuration", 6, 800);
            y = NextY(g);
            Lbl(g, "Channel", 70, y, 90);
            Lbl(g, "Function", 220, y, 120);
            Lbl(g, "Hardware", 400, y, 120);
            Lbl(g, "Logic", 580, y, 100);
            Lbl(g, "Input", 740, y, 50);
            Gpio(g, 1, out comboBox_PAR_GPIO_CHANNEL1, out label_PAR_GPIO_CHANNEL1, out comboBox_PAR_PBC_GPIO_FUNC1, out label_PAR_PBC_GPIO_FUNC1, out comboBox_PAR_PBC_GPIO_HWCONF1, out label_PAR_PBC_GPIO_HWCONF1, out comboBox_PAR_PBC_GPIO_LOGIC1, out label_PAR_PBC_GPIO_LOGIC1, out label_PAR_PBC_GPIO1_InputState);
            Gpio(g, 2, out comboBox_PAR_GPIO_CHANNEL2, out label_PAR_GPIO_CHANNEL2, out comboBox_PAR_PBC_GPIO_FUNC2, out label_PAR_PBC_GPIO_FUNC2, out comboBox_PAR_PBC_GPIO_HWCONF2, out label_PAR_PBC_GPIO_HWCONF2, out comboBox_PAR_PBC_GPIO_LOGIC2, out label_PAR_PBC_GPIO_LOGIC2, out label_PAR_PBC_GPIO2_InputState);
            Gpio(g, 3, out comboBox_PAR_GPIO_CHANNEL3, out label_PAR_GPIO_CHANNEL3, out comboBox_PAR_PBC_GPIO_FUNC3, out label_PAR_PBC_GPIO_FUNC3, out comboBox_PAR_PBC_GPIO_HWCONF3, out label_PAR_PBC_GPIO_HWCONF3, out comboBox_PAR_PBC_GPIO_LOGIC3, out label_PAR_PBC_GPIO_LOGIC3, out label_PAR_PBC_GPIO3_InputState);
            Gpio(g, 4, out comboBox_PAR_GPIO_CHANNEL4, out label_PAR_GPIO_CHANNEL4, out comboBox_PAR_PBC_GPIO_FUNC4, out label_PAR_PBC_GPIO_FUNC4, out comboBox_PAR_PBC_GPIO_HWCONF4, out label_PAR_PBC_GPIO_HWCONF4, out comboBox_PAR_PBC_GPIO_LOGIC4, out label_PAR_PBC_GPIO_LOGIC4, out label_PAR_PBC_GPIO4_InputState);
            Gpio(g, 5, out comboBox_PAR_GPIO_CHANNEL5, out label_PAR_GPIO_CHANNEL5, out comboBox_PAR_PBC_GPIO_FUNC5, out label_PAR_PBC_GPIO_FUNC5, out comboBox_PAR_PBC_GPIO_HWCONF5, out label_PAR_PBC_GPIO_HWCONF5, out comboBox_PAR_PBC_GPIO_LOGIC5, out label_PAR_PBC_GPIO_LOGIC5, out label_PAR_PBC_GPIO5_InputState);
            Gpio(g, 6, out comboBox_PAR_GPIO_CHANNEL6, out label_PAR_GPIO_CHANNEL6, out comboBox_PAR_PBC_GPIO_FUNC6, out label_PAR_PBC_GPIO_FUNC6, out comboBox_PAR_PBC_GPIO_HWCONF6, out label_PAR_PBC_GPIO_HWCONF6, out comboBox_PAR_PBC_GPIO_LOGIC6, out label_PAR_PBC_GPIO_LOGIC6, out label_PAR_PBC_GPIO6_InputState);
            Gpio(g, 7, out comboBox_PAR_GPIO_CHANNEL7, out label_PAR_GPIO_CHANNEL7, out comboBox_PAR_PBC_GPIO_FUNC7, out label_PAR_PBC_GPIO_FUNC7, out comboBox_PAR_PBC_GPIO_HWCONF7, out label_PAR_PBC_GPIO_HWCONF7, out comboBox_PAR_PBC_GPIO_LOGIC7, out label_PAR_PBC_GPIO_LOGIC7, out label_PAR_PBC_GPIO7_InputState);
            Gpio(g, 8, out comboBox_PAR_GPIO_CHANNEL8, out label_PAR_GPIO_CHANNEL8, out comboBox_PAR_PBC_GPIO_FUNC8, out label_PAR_PBC_GPIO_FUNC8, out comboBox_PAR_PBC_GPIO_HWCONF8, out label_PAR_PBC_GPIO_HWCONF8, out comboBox_PAR_PBC_GPIO_LOGIC8, out label_PAR_PBC_GPIO_LOGIC8, out label_PAR_PBC_GPIO8_InputState);
            Gpio(g, 9, out comboBox_PAR_GPIO_CHANNEL9, out label_PAR_GPIO_CHANNEL9, out comboBox_PAR_PBC_GPIO_FUNC9, out label_PAR_PBC_GPIO_FUNC9, out comboBox_PAR_PBC_GPIO_HWCONF9, out label_PAR_PBC_GPIO_HWCONF9, out comboBox_PAR_PBC_GPIO_LOGIC9, out label_PAR_PBC_GPIO_LOGIC9, out label_PAR_PBC_GPIO9_InputState);
            Gpio(g, 10, out comboBox_PAR_GPIO_CHANNEL10, out label_PAR_GPIO_CHANNEL10, out comboBox_PAR_PBC_GPIO_FUNC10, out label_PAR_PBC_GPIO_FUNC10, out comboBox_PAR_PBC_GPIO_HWCONF10, out label_PAR_PBC_GPIO_HWCONF10, out comboBox_PAR_PBC_GPIO_LOGIC10, out label_PAR_PBC_GPIO_LOGIC10, out label_PAR_PBC_GPIO10_InputState);
            p = tabPage_GPIODetail = Page(tabControl_GPIO, "Input States");
            g = groupBox50 = Grp(p, "GPIO Input States", 6);
            label_PAR_PBC_RES_InputState = Mon(g, "Input State Mask");

            p = tabPage_TempCorr = Page(tabControl_Expert, "Temperature Correction");
            g = groupBox22 = Grp(p, "Current Temperature Correction", 6);
            Row(g, "Temperature Source", out comboBox_PAR_LDD_T_CORR_SOURCE, out label_PAR_LDD_T_CORR_SOURCE, new[] { "None", "Ext. Temperature 1", "Ext. Temperature 2", "Device Temperature" });
            Row(g, "Gain (A/°C)", out textBox_PAR_LDD_T_CORR_GAIN, out label_PAR_LDD_T_CORR_GAIN);
            Row(g, "Offset (°C)", out textBox_PAR_LDD_T_CORR_OFFSET, out label_PAR_LDD_T_CORR_OFFSET);

            p = tabPage_Sys = Page(tabControl_Expert, "System");
            g = groupBox110 = Grp(p, "System", 6);
            Row(g, "Auto Reset Time (s)", out textBox_PAR_AUTORESET_TIME, out label_PAR_AUTORESET_TIME);
            g = groupBox113 = Grp(p, "Connection Watchdog", 6);
            Row(g, "Watchdog Time (s)", out textBox_PAR_CONNECT_WATCH_DOG, out label_PAR_CONNECT_WATCH_DOG);
            g = groupBox38 = Grp(p, "Flash", 6);
            label_PAR_MEPARFLASHV2_WRITECYCLES = Mon(g, "Write Cycles");
            g = groupBox35 = Grp(p, "CANopen", 6);
            Row(g, "CAN 1", out comboBox_PAR_CANOPEN_CAN1EN, out label_PAR_CANOPEN_CAN1EN, En);
            Row(g, "Node ID", out textBox_PAR_CANOPEN_NODEID, out label_PAR_CANOPEN_NODEID);
            Row(g, "Bitrate (kbit/s)", out textBox_PAR_CANOPEN_BITRATE, out label_PAR_CANOPEN_BITRATE);
            g = groupBox13 = Grp(p, "UART 1", 416);
            Row(g, "Baudrate", out textBox_PAR_UART_BAUDRATE1, out label_PAR_UART_BAUDRATE1);
            g = groupBox126 = Grp(p, "UART 3", 416);
            Row(g, "Baudrate", out textBox_PAR_UART_BAUDRATE3, out label_PAR_UART_BAUDRATE3);
            Row(g, "Reply Delay (ms)", out textBox_PAR_UART_DELAY3, out label_PAR_UART_DELAY3);
            g = groupBox125 = Grp(p, "RS485 Channel 1", 416);
            Row(g, "Address", out textBox_PAR_RS485_1_ADDRESS, out label_PAR_RS485_1_ADDRESS);
            Row(g, "Reply Delay (ms)", out textBox_PAR_RS485_1_RPL_DELAY, out label_PAR_RS485_1_RPL_DELAY);
            y = NextY(g);
            label_RS485_CH1_BaudRate = Lbl(g, "Baudrate", 8, y, 190);
            Put(g, textBox_RS485_CH1_BaudRate = new TextBox(), 200, y, 100);
            g = groupBox148 = Grp(p, "FreeRTOS Statistics", 826);
            button_LoadFreeRtosStatistics = Btn(g, "Load Statistics", 8, NextY(g), 130, button_LoadFreeRtosStatistics_Click);
            textBox_FreeRtosStatistics = Memo(g, 8, NextY(g), 384, 400);

            /* Login pages (added to tabControl1 by the login) */
            p = tabPage_ME = Page(null, "ME");
            g = groupBox32 = Grp(p, "System Settings", 6);
            Row(g, "Hardware Version", out textBox_PAR_VER_HW_VERSION, out label_PAR_VER_HW_VERSION);
            Row(g, "Serial Number", out textBox_PAR_VER_HW_SERNR, out label_PAR_VER_HW_SERNR);
            Row(g, "Device Type", out textBox_PAR_DEVICE_TYPE, out label_PAR_DEVICE_TYPE);
            g = groupBox142 = Grp(p, "Hardware Tests", 6);
            Row(g, "Hardware Test Mode", out comboBox_PAR_HW_TEST_MODE, out label_PAR_HW_TEST_MODE, En);
            Row(g, "Hardware Test State", out comboBox_PAR_HWTEST_STATE, out label_PAR_HWTEST_STATE, new[] { "Idle", "Running", "Passed", "Failed" });
            Row(g, "GPIO Error Enable", out textBox_PAR_HWTEST_GPIO_ERR_EN, out label_PAR_HWTEST_GPIO_ERR_EN);
            Row(g, "COMM Error Enable", out textBox_PAR_HWTEST_COMM_ERR_EN, out label_PAR_HWTEST_COMM_ERR_EN);
            g = groupBox143 = Grp(p, "Bootloader", 6);
            Row(g, "Ignore Branch ID", out comboBox_PAR_IGNORE_BRANCH_ID, out label_PAR_IGNORE_BRANCH_ID, NoYes);
            Row(g, "Ignore Feature FW Limit", out comboBox_PAR_IGNORE_FEATURE_FIRMW_LIM, out label_PAR_IGNORE_FEATURE_FIRMW_LIM, NoYes);
            g = groupBox49 = Grp(p, "Limitations", 6);
            Row(g, "Min Firmware Version", out textBox_PAR_MIN_FW_VERSION, out label_PAR_MIN_FW_VERSION);
            g = groupBox41 = Grp(p, "Hardware Configuration", 416);
            Row(g, "Shunt Resistance (Ohm)", out textBox_PAR_LDD_SHUNT_RESISTANCE, out label_PAR_LDD_SHUNT_RESISTANCE);
            Row(g, "Input Current Gain", out textBox_PAR_LDD_INA_GAIN, out label_PAR_LDD_INA_GAIN);
            Row(g, "Temperature Limit (°C)", out textBox_PAR_LDD_TEMP_LIMIT, out label_PAR_LDD_TEMP_LIMIT);
            Row(g, "Input Current Limit (A)", out textBox_PAR_LDD_IN_CURRENT_LIMIT, out label_PAR_LDD_IN_CURRENT_LIMIT);
            Row(g, "Nom Current Limit (A)", out textBox_PAR_LDD_NOM_CURRENT_LIMIT, out label_PAR_LDD_NOM_CURRENT_LIMIT);
            Row(g, "Error Current Limit (A)", out textBox_PAR_LDD_ERROR_CURRENT_LIMIT, out label_PAR_LDD_ERROR_CURRENT_LIMIT);
            Row(g, "Error Voltage Limit (V)", out textBox_PAR_LDD_ERROR_VOLTAGE_LIMIT, out label_PAR_LDD_ERROR_VOLTAGE_LIMIT);

            p = tabPage_Control = Page(null, "Control");
            g = groupBox53 = Grp(p, "Parameter Access", 6);
            textBox_PramID = Tb(g, "Parameter ID");
            textBox_ParInst = Tb(g, "Instance");
            textBox_ParValue = Tb(g, "Value", 186);
            y = NextY(g);
            button_ParRead = Btn(g, "Read", 8, y, 90, button_ParRead_Click);
            button_SetAsint32Param = Btn(g, "Set as Int32", 102, y, 90, button_SetAsint32Param_Click);
            button_SetAsFloat32Param = Btn(g, "Set as Float32", 196, y, 100, button_SetAsFloat32Param_Click);
            button_MeParCom_ReadLimit = Btn(g, "Read Limits", 300, y, 90, button_MeParCom_ReadLimit_Click);
            g = groupBox10 = Grp(p, "Device Reset", 6);
            button_ResetDevice = Btn(g, "Send Reset", 8, NextY(g), 120, button_ResetDevice_Click);
            g = groupBox11 = Grp(p, "Query Result", 416, 600);
            Put(g, listBox_QueryResult = new ListBox { IntegralHeight = false, Height = 400 }, 8, 20, 584);

            p = tabPage_Debug = Page(null, "Debug");
            g = groupBox84 = Grp(p, "Debug Output", 6, 810);
            checkBox_EnableDebugOutput = Chk(g, "Enable debug output", 8, NextY(g), 380);
            textBox_debug = Memo(g, 8, NextY(g), 794, 560);
            g = groupBox27 = Grp(p, "Current Measurement", 826);
            label_PAR_LDD_CURRENT_NOISE = Mon(g, "LDD Current Noise (A)");

            /* Timers, dialogs, data */
            timer_com = new Timer(components) { Interval = 50 };
            timer_com.Tick += timer_com_Tick;
            timer_SaveMoniData = new Timer(components) { Interval = 1000 };
            timer_SaveMoniData.Tick += timer_SaveMoniData_Tick;
            timer_ChartRun = new Timer(components);
            const string ini = "Configuration (*.ini)|*.ini|All files (*.*)|*.*";
            openFileDialog_Ini = new OpenFileDialog { Filter = ini };
            saveFileDialog_Ini = new SaveFileDialog { Filter = ini };
            openFileDialog_hex = new OpenFileDialog { Filter = "Firmware (*.hex)|*.hex|All files (*.*)|*.*" };
            saveFileDialog_CSV = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv" };
            openFileDialog_LUT = new OpenFileDialog { Filter = "CSV (*.csv)|*.csv|All files (*.*)|*.*" };
            saveFileDialog_mepar = new SaveFileDialog { Filter = "mepar (*.mepar)|*.mepar" };
            dataSet1 = new DataSet();
            dataTable_Monitor = new DataTable("TMonitor");
            dataSet1.Tables.Add(dataTable_Monitor);

            /* Each control's Name is its field name */
            foreach (FieldInfo f in typeof(Form1).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Control c = f.GetValue(this) as Control;
                if (c != null)
                {
                    c.Name = f.Name;
                }
            }
            ResumeLayout(false);
            timer_com.Enabled = timer_SaveMoniData.Enabled = true;
        }
    }
}
