/*
 * Maps the device's parameters to the form's controls. PAR_Build turns a text table into one entry
 * per parameter instance. Controls are found by name convention through reflection and cached.
 * PAR_Config(n) runs one step per call: 9 identifies the device, 0 reads config values and their
 * limits into labels and inputs, 2 checks and snapshots the inputs, 1 writes that snapshot, 10
 * appends it to meparData, 4 reads monitor values, and 8 colours the inputs by validity. Step 2
 * must come before 1, 10 and the flash save, which share its PAR_WriteRefused result and snapshot
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;

namespace ServiceSoftware
{
    /* Kind of value of a parameter: Choice is the index of its combo box */
    enum ParType { Int, Float, Choice }

    /* Which reads, writes and imports take a parameter */
    enum ParClass { Identity, Config, Monitor, ME, Result, ExpertEXTT, ExpertLddMeas, ExpertAIO, ExpertAChar }

    /// <summary>
    /// One entry per parameter instance, so a table line with instances 1-10 yields ten entries.
    /// </summary>
    struct ParEntry
    {
        public string Name;     /* control name after "_PAR_" (or a full label name starting with "label") */
        public int Id;
        public int Instance;
        public ParType Type;
        public ParClass Class;
    }

    public partial class Form1 : Form
    {
        /* Parameter table: "Name Id Instances TypeClass" per line. A '#' in the name stands for the instance
           (instances "1-10" make one entry each). Type: I int, F float, C choice (combo index).
           Class: I Identity, C Config, M Monitor, E ME (after login), R Result (read by other code),
           T ExpertEXTT, L ExpertLddMeas, A ExpertAIO, K ExpertAChar. Id 0: no device parameter.
           Ids by area: 100 system, 1000 monitor, 2000 LDD, 3000 LPC, 4000 analog I/O, 5000 ext. temperature,
           6000 fans and pumps, 7000 interfaces, 8000 GPIO, 9000 I/V curve, 10000 signal generator and LUT,
           53000 auto characterization, 54000 feature unlock. Monitor values of an area at +100. */
        private ParEntry[] PAR_Table = PAR_Build(@"
DEVICE_TYPE 100 1 IE
VER_HW_VERSION 101 1 IE
VER_HW_SERNR 103 1 IE
label_Mon_PAR_DEVICE_TYPE 100 1 II
labelM_PAR_VER_HW_VERSION 101 1 II
labelM_PAR_VER_HW_SERNR 103 1 II
label_uc_Version 102 1 II
label_uc_BuildNumber 104 1 II
label_UniqueId 105 1-3 II
label_CurrentErrorNumber 110 1 II
ERROR_INSTANCE 111 1 IM
ERROR_PARAMETER 112 1 IM
label_DriverStatus 113 1 II
MIN_FW_VERSION 120 1 IE
MIN_FW_VERSION_Moni 120 1 IC
IGNORE_BRANCH_ID 121 1 CE
IGNORE_FEATURE_FIRMW_LIM 122 1 CE
MEPARFLASHV2_WRITECYCLES 123 1 IE
HW_TEST_MODE 130 1 CE
HWTEST_STATE 131 1 CE
HWTEST_GPIO_ERR_EN 132 1 IE
HWTEST_COMM_ERR_EN 133 1 IE
AUTORESET_TIME 140 1 IC
CONNECT_WATCH_DOG 141 1 IC
MPWR 1000 1 FM
M12V 1001 1 FM
M5V 1002 1 FM
M3V3 1003 1 FM
MN5V 1004 1 FM
label_MoniBasePlateTemp1 1010 1 FM
label_MoniPowerStageTemp# 1011 1-6 FM
label_PhaseCurrent# 1020 1-3 FM
DEBUG_SYMFACT_A 1021 1 FM
DEBUG_SYMFACT_B 1021 2 FM
DEBUG_SYMFACT_C 1021 3 FM
DEBUG_CALC_INPUTCURRENT 1022 1 FM
DEBUG_CALC_OUTPUTCURRENT 1023 1 FM
CTR_OPERATING_T 1080 1 IR
CTR_OPERATING_T_RUN 1081 1 IR
CTR_EOUT_WATT_HOURS 1082 1 FM
CTR_QOUT_AMPERE_HOURS 1083 1 FM
LDD_OUTPUT_EN 2000 1 CC
LDD_NOM_CURRENT 2001 1 FC
LDD_NOM_CURRENT_SOURCE 2002 1 CC
LDD_NOM_SLOPE_LIMIT 2003 1 FC
LDD_CURRENT_LIMIT_MAX 2004 1 FC
LDD_CURRENT_LIMIT_MIN 2005 1 FC
LDD_VOLTAGE_LIMIT_MAX 2006 1 FC
LDD_VOLTAGE_LIMIT_MIN 2007 1 FC
LDD_CURRENT_ERROR_THRESH 2008 1 FC
LDD_VOLTAGE_ERROR_THRESH 2009 1 FC
LDD_CURRENT_ERROR_FAST 2010 1 CC
LDD_OUTPUT_RESET_OFF 2011 1 CC
LDD_PID_KP 2020 1 FC
LDD_PID_TI 2021 1 FC
LDD_PID_TD 2022 1 FC
LDD_T_CORR_SOURCE 2030 1 CC
LDD_T_CORR_GAIN 2031 1 FC
LDD_T_CORR_OFFSET 2032 1 FC
LDD_SHUNT_RESISTANCE 2040 1 FE
LDD_INA_GAIN 2041 1 FE
LDD_TEMP_LIMIT 2042 1 FE
LDD_IN_CURRENT_LIMIT 2043 1 FE
LDD_NOM_CURRENT_LIMIT 2044 1 FE
LDD_ERROR_CURRENT_LIMIT 2045 1 FE
LDD_ERROR_VOLTAGE_LIMIT 2046 1 FE
LDD_CURRENT_CAL_A0 2050 1 FL
LDD_CURRENT_CAL_A1 2051 1 FL
LDD_VOLTAGE_CAL_A0 2052 1 FL
LDD_VOLTAGE_CAL_A1 2053 1 FL
LDD_CURRENT_ACT_AVG 2100 1 FM
LDD_VOLTAGE_ACT_AVG 2101 1 FM
LDD_CURRENT_NOISE 2102 1 FM
LDD_OUTPUT_LEVEL_MONITOR 2103 1 FM
LDD_NOM_CURRENT_RAMP 2104 1 FM
LPC_NOM_POWER 3000 1 FC
LPC_NOM_POWER_SOURCE 3001 1 CC
LPC_NOM_SLOPE_LIMIT 3002 1 FC
LPC_POWER_LIMIT_MAX 3003 1 FC
LPC_POWER_LIMIT_MIN 3004 1 FC
LPC_PID_KP 3010 1 FC
LPC_PID_TI 3011 1 FC
LPC_PID_TD 3012 1 FC
LPC_POWER_ACT_AVG 3100 1 FM
LPC_OUTPUT_LEVEL_MONITOR 3101 1 FM
ANALOG_CURRENT_FACTOR 4000 1 FC
ANALOG_POWER_FACTOR 4001 1 FC
DAC_OUT_SOURCE 4002 1 CC
DAC_OUTPUT_VALUE 4003 1 FC
DAC_OUTPUT_GAIN 4004 1 FC
PHOTODIODE_LP_SYSTEMSCALE 4005 1 FC
DAC_ADJ_A0 4010 1 FA
DAC_ADJ_A1 4011 1 FA
PHOTODIODE_RS 4012 1 FA
ANALOG_IN_VOLTAGE 4100 1 FM
PHOTODIODE_CURRENT 4101 1 FM
EXTT_TEMP_OVER# 5000 1-2 FC
EXTT_TEMP_UNDER# 5001 1-2 FC
EXTT_TEMP_OBSERVE# 5002 1-2 CC
EXTT_ADC_OBSERVE# 5003 1-2 CC
EXTT_NTC_T1# 5010 1-2 FC
EXTT_NTC_T2# 5011 1-2 FC
EXTT_NTC_T3# 5012 1-2 FC
EXTT_NTC_R1# 5013 1-2 FC
EXTT_NTC_R2# 5014 1-2 FC
EXTT_NTC_R3# 5015 1-2 FC
EXTT_ADCADJ_A0# 5020 1-2 FT
EXTT_ADCADJ_A1# 5021 1-2 FT
EXTT_TADJ_A0# 5022 1-2 FT
EXTT_TADJ_A1# 5023 1-2 FT
EXTT_MAX_R# 5030 1-2 FC
EXTT_MIN_R# 5031 1-2 FC
EXTT_MAX_T# 5032 1-2 FC
EXTT_MIN_T# 5033 1-2 FC
EXTT_TEMPERATURE# 5100 1-2 FM
EXTT_R# 5101 1-2 FM
EXTT_RAW_ADC# 5102 1-2 IM
FAN_ENABLE# 6000 1-2 CC
FAN_ERROR_DISABLE# 6001 1-2 CC
FAN_SPEED_BYPASS# 6002 1-2 CC
FAN_SPEED_FPWM 6003 1 CC
FAN_SPEED_KP# 6004 1-2 FC
FAN_SPEED_TI# 6005 1-2 FC
FAN_SPEED_TD# 6006 1-2 FC
FAN_SPEED_MAX# 6007 1-2 FC
FAN_SPEED_MIN# 6008 1-2 FC
FAN_SPEED_START# 6009 1-2 FC
FAN_SPEED_STOP# 6010 1-2 FC
FAN_TEMPR_KP# 6011 1-2 FC
FAN_TEMPR_TI# 6012 1-2 FC
FAN_TEMPR_TD# 6013 1-2 FC
FAN_TEMP_ACT_SRC# 6014 1-2 CC
FAN_TEMP_TARGET# 6015 1-2 FC
PUMP_ON_THRESHOLD# 6020 1-2 FC
PUMP_OFF_THRESHOLD# 6021 1-2 FC
PUMP_TEMP_SRC# 6022 1-2 CC
FAN_ACT_SPEED# 6100 1-2 FM
FAN_REL_COOL_POWER# 6101 1-2 FM
UART_BAUDRATE1 7000 1 IC
UART_BAUDRATE3 7000 3 IC
UART_DELAY3 7001 3 IC
RS485_1_ADDRESS 7002 1 IC
RS485_1_RPL_DELAY 7003 1 IC
CANOPEN_CAN1EN 7010 1 CC
CANOPEN_NODEID 7011 1 IC
CANOPEN_BITRATE 7012 1 IC
GPIO_CHANNEL# 8000 1-10 CC
PBC_GPIO_FUNC# 8001 1-10 CC
PBC_GPIO_HWCONF# 8002 1-10 CC
PBC_GPIO_LOGIC# 8003 1-10 CC
PBC_RES_InputState 8100 1 IM
PBC_GPIO#_InputState 0 1-10 IR
IVCURVE_ENABLE 9000 1 CC
IVCURVE_MODEL 9001 1 CC
IVCURVE_FEEDFORWARD_GAIN 9002 1 FC
IVCURVE_RANGE_LOWER 9003 1 FC
IVCURVE_RANGE_UPPER 9004 1 FC
IVCURVE_SLOPE_LIMIT 9005 1 FC
IVCURVE_PID_OPTION 9006 1 CC
IVCURVE_PID_FREEZE 9007 1 CC
IVCURVE_PID_KP 9008 1 FC
IVCURVE_PID_TI 9009 1 FC
IVCURVE_PID_TD 9010 1 FC
IVCURVE_OUTPUT_RESISTANCE 9020 1 FK
IVCURVE_VOLTAGE_OFFSET 9021 1 FK
IVCURVE_SATURATION_CURRENT 9022 1 FK
IVCURVE_THERMAL_VOLTAGE 9023 1 FK
IVCURVE_SERIES_RESISTANCE 9024 1 FK
IVCURVE_MPWR 9100 1 FM
SIGGEN_FUNCTION 10000 1 CC
SIGGEN_CURRENT_HIGH 10001 1 FC
SIGGEN_CURRENT_LOW 10002 1 FC
SIGGEN_PRESET_SIGNAL_CYCLES 10003 1 IC
SIGGEN_PRESET_SIGNAL_MS 10004 1 FC
SIGGEN_CUSTOM_RISE_CYCLES 10005 1 IC
SIGGEN_CUSTOM_HIGH_CYCLES 10006 1 IC
SIGGEN_CUSTOM_FALL_CYCLES 10007 1 IC
SIGGEN_CUSTOM_LOW_CYCLES 10008 1 IC
SIGGEN_CUSTOM_RISE_MS 10009 1 FC
SIGGEN_CUSTOM_HIGH_MS 10010 1 FC
SIGGEN_CUSTOM_FALL_MS 10011 1 FC
SIGGEN_CUSTOM_LOW_MS 10012 1 FC
LUT_INTERVAL_CYCLES 10020 1 IC
LUT_INTERVAL_MS 10021 1 FC
LUT_LOOP 10022 1 CC
SIGGEN_CURRENT_HIGH_GRAPH 0 1 FR
SIGGEN_CURRENT_LOW_GRAPH 0 1 FR
SIGGEN_PRESET_SIGNAL_GRAPH 0 1 FR
SIGGEN_CUSTOM_RISE_GRAPH 0 1 FR
SIGGEN_CUSTOM_HIGH_GRAPH 0 1 FR
SIGGEN_CUSTOM_FALL_GRAPH 0 1 FR
SIGGEN_CUSTOM_LOW_GRAPH 0 1 FR
IVCURVE_CALC_OUTPUT_RESISTANCE 53050 1 FR
IVCURVE_CALC_VOLTAGE_OFFSET 53051 1 FR
IVCURVE_CALC_SATURATION_CURRENT 53052 1 FR
IVCURVE_CALC_THERMAL_VOLTAGE 53053 1 FR
IVCURVE_CALC_SERIES_RESISTANCE 53054 1 FR
FKU_STORE 54000 1 IR
FKU_STATUS 54001 1 IR
FKU_LPC_Status 54010 1 IR
FKU_FeedForward_Status 54015 1 IR");

        /// <summary>
        /// Invariant culture keeps the decimal point as '.' on every system locale, both for
        /// parsing inputs and for formatting values.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Also caches null for names that have no field, so a missing control costs one reflection
        /// lookup only.
        /// </summary>
        private Dictionary<string, Control> PAR_Controls = new Dictionary<string, Control>();
        /// <summary>
        /// With instances below 256 the keys cannot collide, e.g. id 2001 instance 1 gives
        /// 2001*256+1 = 512257.
        /// </summary>
        private Dictionary<int, double[]> PAR_Limits = new Dictionary<int, double[]>();   /* key id*256+inst: min, max */
        /// <summary>
        /// PAR_WriteEntries and PAR_WriteValues are parallel lists filled by step 2; index i of one
        /// matches index i of the other.
        /// </summary>
        private List<ParEntry> PAR_WriteEntries = new List<ParEntry>();
        private List<string> PAR_WriteValues = new List<string>();
        private bool PAR_WriteRefused;  /* set by PAR_Config(2) on invalid inputs: 1, 10 and the flash save then do nothing */

        /// <summary>
        /// Fields are separated by single spaces, so the table must not use double spaces or tabs.
        /// A range "1-2" or a single "1" both work, because the loop ends at the last part of the
        /// split. For example, "EXTT_TEMP_OVER# 5000 1-2 FC" gives EXTT_TEMP_OVER1 and
        /// EXTT_TEMP_OVER2, each with Id 5000, Type Float ('F' is index 1 of "IFC") and Class
        /// Config ('C' is index 1 of "ICMERTLAK"). Both letter strings must stay in the enum order.
        /// </summary>
        private static ParEntry[] PAR_Build(string spec)
        {
            List<ParEntry> list = new List<ParEntry>();
            // Splitting on both '\r' and '\n' and dropping empty entries handles CRLF and the
            // blank first line of the verbatim string.
            foreach (string line in spec.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] f = line.Split(' ');
                string[] r = f[2].Split('-');
                for (int i = int.Parse(r[0]); i <= int.Parse(r[r.Length - 1]); i++)
                {
                    list.Add(new ParEntry { Name = f[0].Replace("#", i.ToString()), Id = int.Parse(f[1]), Instance = i,
                        Type = (ParType)"IFC".IndexOf(f[3][0]), Class = (ParClass)"ICMERTLAK".IndexOf(f[3][1]) });
                }
            }
            return list.ToArray();
        }

        /* Control field of Form1 by name (cached), or null */
        private Control PAR_Control(string name)
        {
            // Designer control fields are private instance fields, which is why the lookup uses
            // NonPublic | Instance.
            Control c;
            if (!PAR_Controls.TryGetValue(name, out c))
            {
                FieldInfo fi = typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                c = fi == null ? null : fi.GetValue(this) as Control;
                // A field that exists but is still null, or holds no Control, is not cached, so it
                // is looked up again on the next call.
                if (c != null || fi == null)
                    PAR_Controls[name] = c;
            }
            return c;
        }

        private Label PAR_GetLabel(ParEntry p)
        {
            // A full "label..." name is used as it stands; any other name gets the "label_PAR_"
            // prefix.
            return PAR_Control(p.Name.StartsWith("label") ? p.Name : "label_PAR_" + p.Name) as Label;
        }

        private Control PAR_GetInput(ParEntry p)
        {
            // Entries named as labels are display-only and have no input control.
            if (p.Name.StartsWith("label"))
                return null;
            // A text box takes precedence; the combo box is tried only when no text box of that
            // name exists.
            return PAR_Control("textBox_PAR_" + p.Name) ?? PAR_Control("comboBox_PAR_" + p.Name);
        }

        private string PAR_GetInputValue(ParEntry p)
        {
            Control c = PAR_GetInput(p);
            ComboBox cb = c as ComboBox;
            // The combo value is its index as text, "-1" when nothing is chosen.
            if (cb != null)
                return cb.SelectedIndex.ToString();
            return c == null ? "" : c.Text.Trim();
        }

        private void PAR_SetInputValue(ParEntry p, string Value)
        {
            Control c = PAR_GetInput(p);
            ComboBox cb = c as ComboBox;
            int i;
            // A value that does not parse, or is outside the item range, clears the selection
            // (-1).
            if (cb != null)
                cb.SelectedIndex = int.TryParse(Value, NumberStyles.Integer, Inv, out i) && i >= 0 && i < cb.Items.Count ? i : -1;
            else if (c != null)
                c.Text = Value;
        }

        /* Text in invariant culture -> raw 32 bits of the device value */
        private static bool PAR_Parse(ParType Type, string s, out uint Raw)
        {
            // Float text becomes its IEEE single bits, e.g. "1.5" -> 0x3FC00000. "1,5" is rejected
            // because invariant parsing without AllowThousands does not accept the comma. NaN and
            // infinities are refused.
            Raw = 0;
            if (Type == ParType.Float)
            {
                float f;
                if (!float.TryParse(s, NumberStyles.Float, Inv, out f) || float.IsNaN(f) || float.IsInfinity(f))
                    return false;
                Raw = BitConverter.ToUInt32(BitConverter.GetBytes(f), 0);
                return true;
            }
            long l;
            // Integers from int.MinValue to uint.MaxValue are accepted, so "-1" and "4294967295"
            // both give 0xFFFFFFFF.
            if (!long.TryParse(s, NumberStyles.Integer, Inv, out l) || l < int.MinValue || l > uint.MaxValue)
                return false;
            Raw = (uint)l;
            return true;
        }

        private static double PAR_ToDouble(bool isFloat, uint Raw)
        {
            // Integer raws are read as signed, so 0xFFFFFFFF becomes -1; this matches how
            // PAR_Format shows them.
            return isFloat ? BitConverter.ToSingle(BitConverter.GetBytes(Raw), 0) : (double)(int)Raw;
        }

        private static string PAR_Format(ParType Type, uint Raw)
        {
            return Type == ParType.Float ? BitConverter.ToSingle(BitConverter.GetBytes(Raw), 0).ToString(Inv) : ((int)Raw).ToString(Inv);
        }

        private static void PAR_SetLabel(Label l, string Text, string Tag)
        {
            if (l == null)
                return;
            // Tag is always updated; Text is assigned only when it differs, so an unchanged value
            // causes no Text change.
            l.Tag = Tag;
            if (l.Text != Text)
                l.Text = Text;
        }

        /* Value -> label: Tag = value string, Text = value (choice: the item text of its combo box) */
        private void PAR_Show(ParEntry p, uint Raw)
        {
            // A choice with a combo box shows the item text, e.g. raw 2 shows item 2. A raw
            // outside the items, or no combo box, shows the number. The Tag keeps the number in
            // every case.
            string s = PAR_Format(p.Type, Raw);
            ComboBox cb = PAR_GetInput(p) as ComboBox;
            int i = (int)Raw;
            PAR_SetLabel(PAR_GetLabel(p), cb != null && i >= 0 && i < cb.Items.Count ? cb.Items[i].ToString() : s, s);
        }

        private static bool PAR_IsInputClass(ParClass c)
        {
            // Depends on the enum order: Config, ME and every Expert class from ExpertEXTT on are
            // inputs, while Identity, Monitor and Result are not.
            return c == ParClass.Config || c == ParClass.ME || c >= ParClass.ExpertEXTT;
        }

        /* Read by PAR_Config(0), written by 1 (ME only after login) */
        private static bool PAR_IsConfig(ParEntry p)
        {
            // ME entries join config reads and writes only while the login flag is set.
            return PAR_IsInputClass(p.Class) && (p.Class != ParClass.ME || Module1.isLogin_Request_enablePasswordProtectedContentInCode);
        }

        /* Input parses and lies in the range read from the device (combo: an item chosen) */
        private bool PAR_IsValid(ParEntry p, Control c)
        {
            uint raw;
            ComboBox cb = c as ComboBox;
            if (cb != null)
            {
                // A combo box with no item chosen counts as invalid.
                if (cb.SelectedIndex < 0)
                    return false;
                raw = (uint)cb.SelectedIndex;
            }
            else if (!PAR_Parse(p.Type, c.Text.Trim(), out raw))
                return false;
            double[] lim;
            // When no limits have been read for this instance yet, any value that parses is
            // accepted.
            if (!PAR_Limits.TryGetValue(p.Id * 256 + p.Instance, out lim))
                return true;
            double v = PAR_ToDouble(p.Type == ParType.Float, raw);
            return v >= lim[0] && v <= lim[1];
        }

        private bool PAR_Read(ParEntry p)
        {
            uint v;
            if (!COM_ReadPar(p.Id, p.Instance, out v))
                return false;
            PAR_Show(p, v);
            return true;
        }

        /// <summary>
        /// Each number selects one step. Steps 0, 1 and 4 stop at the first communication error
        /// after calling CommError, so the entries after it keep their old values.
        /// </summary>
        private void PAR_Config(int n)
        {
            switch (n)
            {
                case 9:
                    PAR_Identify();
                    break;
                case 0:
                    foreach (ParEntry p in PAR_Table)
                    {
                        if (!PAR_IsConfig(p))
                            continue;
                        uint v, min = 0, max = 0;
                        byte t = 0;
                        int key = p.Id * 256 + p.Instance;
                        // Limits are fetched only the first time per instance; later reads reuse
                        // the cached range until PAR_Identify clears it.
                        if (!COM_ReadPar(p.Id, p.Instance, out v) ||
                            (!PAR_Limits.ContainsKey(key) && !COM_ReadLimits(p.Id, p.Instance, out t, out min, out max)))
                        {
                            CommError();
                            return;
                        }
                        if (!PAR_Limits.ContainsKey(key))
                            PAR_Limits[key] = new[] { PAR_ToDouble(t == 1, min), PAR_ToDouble(t == 1, max) };
                        PAR_Show(p, v);
                        PAR_SetInputValue(p, PAR_Format(p.Type, v));
                    }
                    break;
                case 2:
                    // Every input is snapshotted even when some are invalid; bad only collects
                    // names for the message and sets the refused flag.
                    List<string> bad = new List<string>();
                    PAR_WriteEntries.Clear();
                    PAR_WriteValues.Clear();
                    foreach (ParEntry p in PAR_Table)
                    {
                        Control c = PAR_IsConfig(p) ? PAR_GetInput(p) : null;
                        if (c == null)
                            continue;
                        if (!PAR_IsValid(p, c))
                            bad.Add(p.Name);
                        PAR_WriteEntries.Add(p);
                        PAR_WriteValues.Add(PAR_GetInputValue(p));
                    }
                    PAR_WriteRefused = bad.Count > 0;
                    if (PAR_WriteRefused)
                    {
                        MessageBox.Show("Invalid or out of range input, nothing written:\n" + string.Join(", ", bad.ToArray()),
                            "Write Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    break;
                case 1:
                    // A refused snapshot writes nothing. A write failure stops midway, and values
                    // written before it stay on the device.
                    if (PAR_WriteRefused)
                        return;
                    for (int i = 0; i < PAR_WriteEntries.Count; i++)
                    {
                        ParEntry p = PAR_WriteEntries[i];
                        uint v;
                        // The snapshot text has already passed PAR_IsValid in step 2, so it parses
                        // here.
                        PAR_Parse(p.Type, PAR_WriteValues[i], out v);
                        if (!COM_WritePar(p.Id, p.Instance, v))
                        {
                            DebugMsg("Write " + p.Name + " failed: " + ServerErrorCodeToText(COM_LastError));
                            CommError();
                            return;
                        }
                        PAR_Show(p, v);
                    }
                    break;
                case 10:
                    // Step 10 clears the refused flag, so the next step 2 starts over.
                    if (PAR_WriteRefused)
                    {
                        PAR_WriteRefused = false;
                        return;
                    }
                    for (int i = 0; i < PAR_WriteEntries.Count; i++)
                    {
                        ParEntry p = PAR_WriteEntries[i];
                        meparData += p.Id + ";" + p.Instance + ";" + (p.Type == ParType.Float ? "F" : "I") + ";" + PAR_WriteValues[i] + "\r\n";
                    }
                    break;
                case 4:
                    foreach (ParEntry p in PAR_Table)
                    {
                        if (p.Class == ParClass.Monitor && !PAR_Read(p))
                        {
                            CommError();
                            return;
                        }
                    }
                    // Runs only when every monitor read succeeded.
                    ServiceCom_UpdatePbcResxPins();
                    break;
                case 8:
                    foreach (ParEntry p in PAR_Table)
                    {
                        // Colours every input-class input, including ME inputs while logged out;
                        // an input without read limits only needs to parse.
                        Control c = PAR_IsInputClass(p.Class) ? PAR_GetInput(p) : null;
                        if (c == null)
                            continue;
                        Color col = PAR_IsValid(p, c) ? SystemColors.Window : Color.Orange;
                        if (c.BackColor != col)
                            c.BackColor = col;
                    }
                    break;
            }
        }

        /* Reads 100..106: device type, hw version, fw version, serial, build, unique id (skipped), mode */
        private void PAR_Identify()
        {
            uint[] v = new uint[7];
            // Index 5 (unique id) is skipped and stays 0; UpdateUniqueId reads it.
            for (int i = 0; i < 7; i++)
            {
                if (i != 5 && !COM_ReadPar(100 + i, 1, out v[i]))
                {
                    CommError();
                    return;
                }
            }
            // Limits are cleared only after a successful identify, so a newly connected device has
            // its ranges read again.
            PAR_Limits.Clear();
            PAR_SetLabel(label_PAR_DEVICE_TYPE, v[0].ToString(), v[0].ToString());
            PAR_SetLabel(label_Mon_PAR_DEVICE_TYPE, v[0].ToString(), v[0].ToString());
            PAR_SetLabel(labelM_PAR_VER_HW_VERSION, PAR_Version(v[1]), PAR_Version(v[1]));
            PAR_SetLabel(label_uc_Version, PAR_Version(v[2]), PAR_Version(v[2]));
            PAR_SetLabel(labelM_PAR_VER_HW_SERNR, v[3].ToString(), v[3].ToString());
            PAR_SetLabel(label_uc_BuildNumber, v[4].ToString(), v[4].ToString());
            Module1.isBootloaderConnected = v[6] == 1;
            // A supported device needs a mode other than 1, type 1500 and firmware 100 or higher
            // (1.00 as PAR_Version shows it); anything else that is not the bootloader is a wrong
            // version.
            Module1.isDeviceConnected = !Module1.isBootloaderConnected && v[0] == 1500 && v[2] >= 100;
            Module1.isWrongVersionConnected = !Module1.isBootloaderConnected && !Module1.isDeviceConnected;
            if (Module1.isWrongVersionConnected)
            {
                label_status.Text = "Wrong device or firmware version";
                panel_connect.BackColor = Color.Orange;
            }
        }

        private static string PAR_Version(uint v)
        {
            // The hundreds are the major part and the last two digits the minor part, e.g. 205 ->
            // "2.05" and 1012 -> "10.12".
            return (v / 100) + "." + (v % 100).ToString("00");
        }

        private bool PAR_Set(int ParId, int Instance, int Value)
        {
            // A negative Value is sent as its two's complement bits, e.g. -1 -> 0xFFFFFFFF.
            return COM_WritePar(ParId, Instance, (uint)Value);
        }

        private bool PAR_WriteValue(int ParId, int Instance, ParType Type, string Value)
        {
            uint v;
            // False when the trimmed text does not parse for Type or when the write fails.
            return PAR_Parse(Type, Value.Trim(), out v) && COM_WritePar(ParId, Instance, v);
        }

        private void PAR_TriggerSaveToFlash()
        {
            // A refused step 2 skips the save once and clears the flag.
            if (PAR_WriteRefused)
            {
                PAR_WriteRefused = false;
                return;
            }
            if (!COM_SaveToFlash())
                CommError();
        }

        /* Flash status 107: the reset button is enabled only while the flash is ready */
        private void GetFlashStatus()
        {
            uint v;
            // A failed read also disables the button.
            button_Reset.Enabled = COM_ReadPar(107, 1, out v) && v == 0;
        }

        private static readonly string[] PAR_StatusText = { "Init", "Ready", "Running", "Error" };
        private static readonly string[] PAR_ErrorText = { "No error", "Overtemperature", "Output overcurrent", "Output overvoltage",
            "Supply voltage out of range", "Fan failure", "External temperature out of range", "Communication watchdog", "Hardware test failed" };

        /* Device status (113) and error number (110) with its text; a state text while no supported device is connected */
        private void SetStateInfo()
        {
            uint err, st;
            if (Module1.isDeviceConnected)
            {
                // If either read fails, the labels keep their previous values.
                if (!COM_ReadPar(110, 1, out err) || !COM_ReadPar(113, 1, out st))
                    return;
                // Status or error numbers beyond the text arrays are shown as unknown rather than
                // indexed.
                string s = st < PAR_StatusText.Length ? PAR_StatusText[st] : "Unknown (" + st + ")";
                PAR_SetLabel(label_DriverStatus, s, s);
                PAR_SetLabel(label_CurrentErrorNumber, err.ToString(), err.ToString());
                label_ErrorDescription.Text = err < PAR_ErrorText.Length ? PAR_ErrorText[err] : "Unknown error";
                return;
            }
            string t = Module1.isWrongVersionConnected ? "Wrong device or firmware version" : Module1.isBootloaderConnected ? "Bootloader" : "Not connected";
            PAR_SetLabel(label_DriverStatus, t, t);
            PAR_SetLabel(label_CurrentErrorNumber, "-", "");
            label_ErrorDescription.Text = "";
            // Without a supported device, reset is offered only in bootloader mode.
            button_Reset.Enabled = Module1.isBootloaderConnected;
        }

        /* Unique id 105 instances 1..3 as hex */
        private void UpdateUniqueId()
        {
            string s = "";
            for (int i = 1; i <= 3; i++)
            {
                uint v;
                // Any failed read leaves the label unchanged rather than showing a partial id.
                if (!COM_ReadPar(105, i, out v))
                    return;
                // Each word becomes 8 hex digits joined by '-', e.g. 255 -> "000000FF".
                s += (i > 1 ? "-" : "") + v.ToString("X8");
            }
            PAR_SetLabel(label_UniqueId, s, s);
        }

        /* Output enable (2000) -> its label, and the load bar in grey while the output is off */
        private void UpdateOutputEnableState()
        {
            uint v;
            // Looks up the table entry so that the label and combo text follow the same rules as
            // the other parameters.
            ParEntry p = Array.Find(PAR_Table, e => e.Id == 2000);
            if (!COM_ReadPar(p.Id, p.Instance, out v))
                return;
            PAR_Show(p, v);
            // Both bars use normal text colour only when the output reads 1.
            label_Bar_ActCurrent.ForeColor = label_Bar_ActVoltage.ForeColor = v == 1 ? SystemColors.ControlText : SystemColors.GrayText;
        }

        /* Seconds -> e.g. "2 days, 3 hours" (first two units from the first non-zero) */
        private unsafe string Counter_FormatTime(int s)
        {
            // c is shared by all four part calls through its address, so each part sees the state
            // the earlier parts left. For example, 183600 s gives 2 days and 3 hours (183600/3600
            // = 51, and 51 % 24 = 3), with zero minutes and seconds.
            int c = -1;
            return Counter_TimeFormatPart(s / 86400, "day", &c, false) + Counter_TimeFormatPart(s / 3600 % 24, "hour", &c, false)
                + Counter_TimeFormatPart(s / 60 % 60, "minute", &c, false) + Counter_TimeFormatPart(s % 60, "second", &c, true);
        }

        /* Counter in seconds -> label, Tag = seconds */
        private void Counter_FormatLabel(int ParId, Label label)
        {
            uint v;
            if (!COM_ReadPar(ParId, 1, out v))
                return;
            // The Tag holds the signed seconds, so a raw above int.MaxValue appears as a negative
            // number.
            PAR_SetLabel(label, Counter_FormatTime((int)v), ((int)v).ToString());
        }
    }
}
