/*
 * Serves text commands that arrive over the TCP interface by driving the same form controls a user
 * would. Each handler gets the command already split into Fields and reads its arguments from
 * Fields[1] and Fields[2]. Replies go out through SeSoTCP_AddTxMessage as "OK", a value, or an
 * error text. Set commands write a text box or a combo box and judge success from the control's
 * state afterwards. Get commands return a label's Tag string, and the other handlers cover
 * calibration import choices, flash readiness, the RDP level, and bootloader start and status.
 * Exceptions from missing fields or bad numbers become error replies, except in
 * TCPIF_IsFlashReady, which has no try.
 */
using System;
using System.Drawing;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace ServiceSoftware
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Fields[1] is a dotted parameter path and Fields[2] the value. If Fields has fewer than
        /// three elements, the index throws IndexOutOfRangeException and the catch replies "ERROR
        /// Exception:" with its message.
        /// </summary>
        private void TCPIF_SetParameter(string[] Fields)
        {
            string s;
            string paramter;
            try
            {
                paramter = Fields[1];

                /* Check if "${char 3E}" is used in Parameter Value string and replaced it, with ">" */
                s = Fields[2];
                // Only the value is decoded, not the parameter name. Every "$3E" becomes ">", so
                // "$3E5" reaches the control as ">5".
                s = s.Replace("$3E", ">");

                /*  Set Parameter as selected and write Parameter in ComboBox/TextBox */
                if (paramter == "Operation.Input Source Selection.Output Enable")
                {
                    // Names are compared with ordinary case-sensitive string equality in this
                    // order, and the first match wins. Spaces and capitals must match exactly.
                    // Combo-box parameters must name an existing list item, while text-box
                    // parameters accept any text and leave the range check to SeSoTCP_SetTextBox.
                    SeSoTCP_SetComboBox(comboBox_PAR_LDD_OUTPUT_EN, s);
                }
                else if (paramter == "Operation.Nominal Output Current Values.Set Current")
                {
                    // The current setpoint goes through the text-box path, so its "OK" or
                    // out-of-range reply comes from the colour check after PAR_Config.
                    SeSoTCP_SetTextBox(textBox_PAR_LDD_NOM_CURRENT, s);
                }

                /*  Operation - Advanced - PID Settings --------------------------------------------------------------------------------- */
                else if (paramter == "Operation.Current Controller Settings.Kp")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_LDD_PID_KP, s);
                }
                else if (paramter == "Operation.Current Controller Settings.Ti")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_LDD_PID_TI, s);
                }
                else if (paramter == "Operation.Current Controller Settings.Td")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_LDD_PID_TD, s);
                }

                /*  Operation - Advanced - Analog Interface ----------------------------------------------------------------------------- */
                else if (paramter == "AnalogInterface.SignalSource")
                {
                    // The signal source is a list choice, so a value that is not one of the combo
                    // box's items is answered with "Error value not available".
                    SeSoTCP_SetComboBox(comboBox_PAR_DAC_OUT_SOURCE, s);
                }
                else if (paramter == "AnalogInterface.SetValue")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_DAC_OUTPUT_VALUE, s);
                }

                /*  Advanced - LDD Measurement ------------------------------------------------------------------------------------------ */
                else if (paramter == "Advanced.Ldd Measurement.Current Calibration.Offset")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_LDD_CURRENT_CAL_A0, s);
                }
                else if (paramter == "Advanced.Ldd Measurement.Current Calibration.Gain")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_LDD_CURRENT_CAL_A1, s);
                }
                else if (paramter == "Advanced.Ldd Measurement.Voltage Calibration.Offset")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_LDD_VOLTAGE_CAL_A0, s);
                }
                else if (paramter == "Advanced.Ldd Measurement.Voltage Calibration.Gain")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_LDD_VOLTAGE_CAL_A1, s);
                }

                /*  Advanced - AIO  ----------------------------------------------------------------------------------------------------- */
                else if (paramter == "Advanced.Analog Interface.Output Calibration.Offset")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_DAC_ADJ_A0, s);
                }
                else if (paramter == "Advanced.Analog Interface.Output Calibration.Gain")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_DAC_ADJ_A1, s);
                }
                else if (paramter == "Advanced.Analog Interface.Photodiode Input.Rs")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_PHOTODIODE_RS, s);
                }

                /*  Advanced - External Temperature Sensor  ------------------------------------------------------------------------------ */
                else if (paramter == "Advanced.External Measurement.ExtT1 Calibration.Offset")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_EXTT_ADCADJ_A01, s);
                }
                else if (paramter == "Advanced.External Measurement.ExtT1 Calibration.Gain")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_EXTT_ADCADJ_A11, s);
                }
                else if (paramter == "Advanced.External Measurement.ExtT2 Calibration.Offset")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_EXTT_ADCADJ_A02, s);
                }
                else if (paramter == "Advanced.External Measurement.ExtT2 Calibration.Gain")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_EXTT_ADCADJ_A12, s);
                }

                /*  Measurement Equipment - System --------------------------------------------------------------------------------------------------------- */
                else if (paramter == "ME.System Settings.Hardware Version")
                {
                    // Version, serial number and device type are written like any other text box
                    // and get the same colour-based reply.
                    SeSoTCP_SetTextBox(textBox_PAR_VER_HW_VERSION, s);
                }
                else if (paramter == "ME.System Settings.Serial Number")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_VER_HW_SERNR, s);
                }
                else if (paramter == "ME.System Settings.Device Type")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_DEVICE_TYPE, s);
                }
                /*  Measurement Equipment - Test ----------------------------------------------------------------------------------------------------------- */
                else if (paramter == "ME.Hardware Tests")
                {
                    // The hardware test mode, test state and bootloader options are combo boxes,
                    // so their values must match an item's text exactly.
                    SeSoTCP_SetComboBox(comboBox_PAR_HW_TEST_MODE, s);
                }
                /*  Measurement Equipment - Limitation ----------------------------------------------------------------------------------------------------- */
                else if (paramter == "ME.Limitations.Min Firmware Version")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_MIN_FW_VERSION, s);
                }
                else if (paramter == "ME.Hardware Test State")
                {
                    SeSoTCP_SetComboBox(comboBox_PAR_HWTEST_STATE, s);
                }
                else if (paramter == "ME.Hardware Test GPIO Err En")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_HWTEST_GPIO_ERR_EN, s);
                }
                else if (paramter == "ME.Hardware Test COMM Err En")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_HWTEST_COMM_ERR_EN, s);
                }
                else if (paramter == "ME.Bootloader.Ignore Branch ID")
                {
                    SeSoTCP_SetComboBox(comboBox_PAR_IGNORE_BRANCH_ID, s);
                }
                else if (paramter == "ME.Bootloader.Ignore Feature FW Limit")
                {
                    SeSoTCP_SetComboBox(comboBox_PAR_IGNORE_FEATURE_FIRMW_LIM, s);
                }
                else if (paramter == "ME.Hardware Configuration.Shunt Resistance")
                {
                    // These hardware-configuration names are accepted both here and by
                    // TCPIF_GetParameter. Here they write text boxes, while the get command reads
                    // the matching labels.
                    SeSoTCP_SetTextBox(textBox_PAR_LDD_SHUNT_RESISTANCE, s);
                }
                else if (paramter == "ME.Hardware Configuration.Input Current Gain")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_LDD_INA_GAIN, s);
                }
                else if (paramter == "ME.Hardware Configuration.Temperature Limit")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_LDD_TEMP_LIMIT, s);
                }
                else if (paramter == "ME.Hardware Configuration.Input Current Limit")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_LDD_IN_CURRENT_LIMIT, s);
                }
                else if (paramter == "ME.Hardware Configuration.Nom Current Lim")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_LDD_NOM_CURRENT_LIMIT, s);
                }
                else if (paramter == "ME.Hardware Configuration.Err Current Lim")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_LDD_ERROR_CURRENT_LIMIT, s);
                }
                else if (paramter == "ME.Hardware Configuration.Err Voltage Lim")
                {
                    SeSoTCP_SetTextBox(textBox_PAR_LDD_ERROR_VOLTAGE_LIMIT, s);
                }
                else
                {
                    // Reached for any name not listed, including a correct name with different
                    // capitals. No control is changed in that case.
                    SeSoTCP_AddTxMessage("Error Parameter not supported");
                }

            }
            catch (Exception ex)
            {
                // Also catches anything thrown by the setters, including PAR_Config, so every
                // failure inside this method leaves as a single reply.
                SeSoTCP_AddTxMessage("ERROR Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// The text is written before validation and stays in the box even when it is rejected.
        /// </summary>
        void SeSoTCP_SetTextBox(TextBox textBoxVal, string Value)
        {
            textBoxVal.Text = Value;
            // Must run between the write and the colour test, because the test reads the
            // background colour as it is after this call.
            PAR_Config(8);
            // Any background other than SystemColors.Window is reported as out of range. For
            // example, a box left in a warning colour by PAR_Config answers "Error value out of
            // Range".
            if (textBoxVal.BackColor == SystemColors.Window)
            {
                SeSoTCP_AddTxMessage("OK");
            }
            else
            {
                SeSoTCP_AddTxMessage("Error value out of Range");
            }
        }

        void SeSoTCP_SetComboBox(ComboBox comboBoxValue, string Value)
        {
            // Selects the list item equal to Value. The two checks below decide whether that
            // actually happened.
            comboBoxValue.SelectedItem = Value;

            // A null selection means no item is selected after the assignment.
            if (comboBoxValue.SelectedItem != null)
            {
                // A non-null selection can still differ from Value, so its text is compared as
                // well. For example, Value "On" while "Off" is selected gives "Error value not
                // available".
                if (Convert.ToString(comboBoxValue.SelectedItem) == Value)
                {
                    SeSoTCP_AddTxMessage("OK");
                }
                else
                {
                    SeSoTCP_AddTxMessage("Error value not available");
                }
            }
            else
            {
                // Both failure paths send the same text, so a client cannot tell an empty
                // selection from a different one.
                SeSoTCP_AddTxMessage("Error value not available");
            }
        }


        /// <summary>
        /// Only Fields[1] is used, and a missing element throws into the catch. The reply is the
        /// label's Tag, not its visible Text, so it is whatever value was last stored in Tag.
        /// </summary>
        private void TCPIF_GetParameter(string[] Fields)
        {
            string parameter;

            try
            {
                parameter = Fields[1];
                /* Monitoring Status */
                if (parameter == "Device Status")
                {
                    // Same exact, case-sensitive, first-match chain as TCPIF_SetParameter.
                    SeSoTCP_ReadLabel(label_DriverStatus);
                }
                else if (parameter == "Monitor.Firmware and Hardware Versions.Firmware Version")
                {
                    SeSoTCP_ReadLabel(label_uc_Version);
                }
                else if (parameter == "Monitor.Firmware and Hardware Versions.Firmware Build Number")
                {
                    SeSoTCP_ReadLabel(label_uc_BuildNumber);
                }
                else if (parameter == "Monitor.Firmware and Hardware Versions.Hardware Version")
                {
                    SeSoTCP_ReadLabel(labelM_PAR_VER_HW_VERSION);
                }
                else if (parameter == "Monitor.Firmware and Hardware Versions.Serial Number")
                {
                    SeSoTCP_ReadLabel(labelM_PAR_VER_HW_SERNR);
                }
                else if (parameter == "Monitor.Power Supplies and Temperature.Driver Input Voltage")
                {
                    SeSoTCP_ReadLabel(label_PAR_MPWR);
                }
                else if (parameter == "Monitor.Power Supplies and Temperature.12V Internal Supply")
                {
                    SeSoTCP_ReadLabel(label_PAR_M12V);
                }
                else if (parameter == "Monitor.Power Supplies and Temperature.5V Internal Supply")
                {
                    SeSoTCP_ReadLabel(label_PAR_M5V);
                }
                else if (parameter == "Monitor.Power Supplies and Temperature.3.3V Internal Supply")
                {
                    SeSoTCP_ReadLabel(label_PAR_M3V3);
                }
                else if (parameter == "Monitor.Power Supplies and Temperature.-5V Internal Supply")
                {
                    SeSoTCP_ReadLabel(label_PAR_MN5V);
                }
                else if (parameter == "Monitor.Power Supplies and Temperature.Device Temperature")
                {
                    SeSoTCP_ReadLabel(label_MoniBasePlateTemp1);
                }
                else if (parameter == "Monitor.Error Status.Error Number")
                {
                    SeSoTCP_ReadLabel(label_CurrentErrorNumber);
                }
                else if (parameter == "Monitor.Error Status.Error Instance")
                {
                    SeSoTCP_ReadLabel(label_PAR_ERROR_INSTANCE);
                }
                else if (parameter == "Monitor.Error Status.Error Parameter")
                {
                    SeSoTCP_ReadLabel(label_PAR_ERROR_PARAMETER);
                }
                else if (parameter == "Monitor.Output Stage Monitoring.Actual Output Current")
                {
                    SeSoTCP_ReadLabel(label_PAR_LDD_CURRENT_ACT_AVG);
                }
                else if (parameter == "Monitor.Output Stage Monitoring.Actual Output Voltage")
                {
                    SeSoTCP_ReadLabel(label_PAR_LDD_VOLTAGE_ACT_AVG);
                }

                /* Output measurement from the powerstage */
                else if (parameter == "Monitor.Power Stage Phase Monitoring.Phase Current A")
                {
                    SeSoTCP_ReadLabel(label_PhaseCurrent1);
                }
                else if (parameter == "Monitor.Power Stage Phase Monitoring.Phase Current B")
                {
                    SeSoTCP_ReadLabel(label_PhaseCurrent2);
                }
                else if (parameter == "Monitor.Power Stage Phase Monitoring.Phase Current C")
                {
                    SeSoTCP_ReadLabel(label_PhaseCurrent3);
                }
                else if (parameter == "Monitor.Power Stage Phase Monitoring.Phase Symmetrization Factor A")
                {
                    SeSoTCP_ReadLabel(label_PAR_DEBUG_SYMFACT_A);
                }
                else if (parameter == "Monitor.Power Stage Phase Monitoring.Phase Symmetrization Factor B")
                {
                    SeSoTCP_ReadLabel(label_PAR_DEBUG_SYMFACT_B);
                }
                else if (parameter == "Monitor.Power Stage Phase Monitoring.Phase Symmetrization Factor C")
                {
                    SeSoTCP_ReadLabel(label_PAR_DEBUG_SYMFACT_C);
                }

                /* Analog Interface monitor */
                else if (parameter == "Monitor.Analog Interfaces.Input Voltage")
                {
                    SeSoTCP_ReadLabel(label_PAR_ANALOG_IN_VOLTAGE);
                }
                else if (parameter == "Monitor.Analog Interfaces.Photodiode Current")
                {
                    SeSoTCP_ReadLabel(label_PAR_PHOTODIODE_CURRENT);
                }

                /* External temperature sensor */
                else if (parameter == "Monitor.External Temperature Measurement 1.Resistance")
                {
                    SeSoTCP_ReadLabel(label_PAR_EXTT_R1);
                }
                else if (parameter == "Monitor.External Temperature Measurement 2.Resistance")
                {
                    SeSoTCP_ReadLabel(label_PAR_EXTT_R2);
                }
                else if (parameter == "Monitor.External Temperature Measurement 1.RawADC")
                {
                    SeSoTCP_ReadLabel(label_PAR_EXTT_RAW_ADC1);
                }
                else if (parameter == "Monitor.External Temperature Measurement 2.RawADC")
                {
                    SeSoTCP_ReadLabel(label_PAR_EXTT_RAW_ADC2);
                }
                else if (parameter == "Debug.Current Measurement.LDD Current Noise")
                {
                    // This name starts with "Debug." although it sits in the monitor chain. It
                    // must be sent with that prefix.
                    SeSoTCP_ReadLabel(label_PAR_LDD_CURRENT_NOISE);
                }
                /* Monitor serial number */
                else if (parameter == "Monitor.UniqueId")
                {
                    SeSoTCP_ReadLabel(label_UniqueId);
                }

                /*  Measurement Equipment - Configuration --------- */
                else if (parameter == "ME.Hardware Configuration.Shunt Resistance")
                {
                    // These names match those accepted by TCPIF_SetParameter, but they read labels
                    // rather than the text boxes the set command writes. The reply is therefore
                    // the label's Tag, not the text just set.
                    SeSoTCP_ReadLabel(label_PAR_LDD_SHUNT_RESISTANCE);
                }
                else if (parameter == "ME.Hardware Configuration.Input Current Gain")
                {
                    SeSoTCP_ReadLabel(label_PAR_LDD_INA_GAIN);
                }
                else if (parameter == "ME.Hardware Configuration.Temperature Limit")
                {
                    SeSoTCP_ReadLabel(label_PAR_LDD_TEMP_LIMIT);
                }
                else if (parameter == "ME.Hardware Configuration.Input Current Limit")
                {
                    SeSoTCP_ReadLabel(label_PAR_LDD_IN_CURRENT_LIMIT);
                }
                else if (parameter == "ME.Hardware Configuration.Nom Current Lim")
                {
                    SeSoTCP_ReadLabel(label_PAR_LDD_NOM_CURRENT_LIMIT);
                }
                else if (parameter == "ME.Hardware Configuration.Err Current Lim")
                {
                    SeSoTCP_ReadLabel(label_PAR_LDD_ERROR_CURRENT_LIMIT);
                }
                else if (parameter == "ME.Hardware Configuration.Err Voltage Lim")
                {
                    SeSoTCP_ReadLabel(label_PAR_LDD_ERROR_VOLTAGE_LIMIT);
                }

                /* Driver COUNTER Monitoring  ------------ */
                else if (parameter == "Monitor.System Counters.Operating Time")
                {
                    // The counter labels are the ones Counter_Format fills. The reply is their
                    // Tag, so it does not carry the formatted text.
                    SeSoTCP_ReadLabel(label_PAR_CTR_OPERATING_T);
                }
                else if (parameter == "Monitor.System Counters.Operating Time Running")
                {
                    SeSoTCP_ReadLabel(label_PAR_CTR_OPERATING_T_RUN);
                }
                else if (parameter == "Monitor.System Counters.Total Output Energy")
                {
                    SeSoTCP_ReadLabel(label_PAR_CTR_EOUT_WATT_HOURS);
                }
                else if (parameter == "Monitor.System Counters.Total Output Current")
                {
                    SeSoTCP_ReadLabel(label_PAR_CTR_QOUT_AMPERE_HOURS);
                }
                else
                {
                    // Any unlisted name gets this reply, and no label is read.
                    SeSoTCP_AddTxMessage("Error Parameter not supported");
                }

            }
            catch (Exception ex)
            {
                SeSoTCP_AddTxMessage("ERROR Exception: " + ex.Message);
            }
        }

        private void TCPIF_ReadMeComParameter(string[] Fields)
        {
            try
            {
                // Both fields are parsed as unsigned integers. Values such as "-1" or "abc" throw
                // FormatException or OverflowException, and the catch reports them.
                uint ParId = Convert.ToUInt32(Fields[1]);
                uint Instance = Convert.ToUInt32(Fields[2]);

                // The result of the read is sent by SeSoTCP_ReadMeComPar. This method adds no
                // reply of its own on success.
                SeSoTCP_ReadMeComPar((int)ParId, (int)Instance);
            }
            catch (Exception ex)
            {
                SeSoTCP_AddTxMessage("ERROR Exception: " + ex.Message);
            }
        }

        /* Copy content from labelValue to Tx textBox */
        void SeSoTCP_ReadLabel(Label labelValue)
        {
            // Tag is cast, not converted. A Tag holding a non-string object throws
            // InvalidCastException, which the calling handler's catch reports.
            SeSoTCP_AddTxMessage((string)labelValue.Tag);
        }

        /// <summary>
        /// Fields[1] selects one of three import checkboxes, and Fields[2] must be exactly "Yes" or
        /// "No".
        /// </summary>
        private void TCPIF_ImportCalibration(string[] Fields)
        {
            try
            {
                if (Fields[1] == "Ext Temp")
                {
                    if (Fields[2] == "Yes")
                    {
                        // "Yes" clears the checkbox and "No" checks it, so the box always holds
                        // the opposite of the answer sent. The same mapping is used for all three
                        // groups.
                        checkBox_ImportExpertSettings_EXTT.Checked = false;
                        SeSoTCP_AddTxMessage("OK");
                    }
                    else if (Fields[2] == "No")
                    {
                        checkBox_ImportExpertSettings_EXTT.Checked = true;
                        SeSoTCP_AddTxMessage("OK");
                    }
                    else
                    {
                        SeSoTCP_AddTxMessage("Error Field 2 Parameter not supported");
                    }
                }
                else if (Fields[1] == "LDD Measurement")
                {
                    if (Fields[2] == "Yes")
                    {
                        // Same mapping as the external-temperature group.
                        checkBox_ImportExpertSettings_LddMeas.Checked = false;
                        SeSoTCP_AddTxMessage("OK");
                    }
                    else if (Fields[2] == "No")
                    {
                        checkBox_ImportExpertSettings_LddMeas.Checked = true;
                        SeSoTCP_AddTxMessage("OK");
                    }
                    else
                    {
                        SeSoTCP_AddTxMessage("Error Field 2 Parameter not supported");
                    }
                }
                else if (Fields[1] == "Analog Interface")
                {
                    if (Fields[2] == "Yes")
                    {
                        // Same mapping again for the analog interface checkbox.
                        checkBox_ImportExpertSettings_AIO.Checked = false;
                        SeSoTCP_AddTxMessage("OK");
                    }
                    else if (Fields[2] == "No")
                    {
                        checkBox_ImportExpertSettings_AIO.Checked = true;
                        SeSoTCP_AddTxMessage("OK");
                    }
                    else
                    {
                        SeSoTCP_AddTxMessage("Error Field 2 Parameter not supported");
                    }
                }
                else
                {
                    // An unknown group name leaves all three checkboxes unchanged.
                    SeSoTCP_AddTxMessage("Error Field 1 Parameter not supported");
                }

            }
            catch (Exception ex)
            {
                SeSoTCP_AddTxMessage("ERROR Exception: " + ex.Message);
            }
        }


        /// <summary>
        /// Fields is ignored. Readiness is taken from whether button_Reset is enabled, and with no
        /// try here any exception leaves the method without a reply.
        /// </summary>
        private void TCPIF_IsFlashReady(string[] Fields)
        {
            if (button_Reset.Enabled == true)
            {
                SeSoTCP_AddTxMessage("Yes");
            }
            else
            {
                SeSoTCP_AddTxMessage("No");
            }
        }

        private void TCPIF_JtagRdp(string[] Fields)
        {
            int RdpLevel;
            byte RdpLevelToSet;
            string mess;

            try
            {
                mess = Fields[1];

                if (mess == "Get RDP Level")
                {
                    // The byte from ComGetRdpLevel is widened to int. 0, 1 and 2 are named, 255 is
                    // reported as a communication error, and any other value as unknown.
                    RdpLevel = ComGetRdpLevel();

                    switch (RdpLevel)
                    {
                        case 2:
                            SeSoTCP_AddTxMessage("RDP Level 2");
                                break;
                        case 0:
                            SeSoTCP_AddTxMessage("RDP Level 0");
                            break;
                        case 1:
                            SeSoTCP_AddTxMessage("RDP Level 1");
                            break;
                        case 255:
                            SeSoTCP_AddTxMessage("LDD Com Error");
                            break;
                        default:
                            SeSoTCP_AddTxMessage("RDP Level unknown");
                            break;
                    }
                }



                // This is a separate if rather than an else-if. A mess matching neither string
                // gets no reply at all, and since the two strings differ, at most one branch runs.
                if (mess == "Set RDP Level")
                {
                    // Fields[2] is read only for Set. A Set command with only two fields throws
                    // and gets the exception reply.
                    if (Fields[2] == "RDP Level 0")
                    {
                        RdpLevelToSet = 0;
                    }
                    else if (Fields[2] == "RDP Level 1")
                    {
                        RdpLevelToSet = 1;
                    }
                    else if (Fields[2] == "RDP Level 2")
                    {
                        RdpLevelToSet = 2;
                    }
                    else
                    {
                        SeSoTCP_AddTxMessage("Unknown RDP Level");
                        // Returning here skips ComSetRdpLevel, so no level change is attempted for
                        // an unrecognised name.
                        return;
                    }

                    // Only true counts as success. Any other result sends the failure text, even
                    // for level 0, where the button handler treats failure as possibly expected.
                    if (ComSetRdpLevel(RdpLevelToSet) == true)
                    {
                        SeSoTCP_AddTxMessage("OK");
                    }
                    else
                    {
                        SeSoTCP_AddTxMessage("Set RDP Level not successful!");
                    }
                }
            }
            catch (Exception ex)
            {
                SeSoTCP_AddTxMessage("ERROR Exception: " + ex.Message);
            }
        }

        private void TCPIF_Bootloader(string[] Fields)
        {
            string s;
            try
            {
                // Fields[1] is the sub-command. Fields[2] is read only by "Start", so "Get Status"
                // works with two fields.
                s = Fields[1];
                if (s == "Start")
                {
                    // The update uses the path from Fields[2] through the path text box. The
                    // FromGui flag is false here, unlike button_UpdateDevice_Click, which sets
                    // both flags to true.
                    textBox_BootloaderPath.Text = Fields[2];
                    Module1.isBootloader_StartCommand_FromGui = false;
                    Module1.isBootloader_StartUpdateRequest = true;
                    SeSoTCP_AddTxMessage("OK");
                }
                else if (s == "Get Status")
                {
                    // Enum.GetName returns the member name, or null if the current value is not a
                    // defined member. In that case the concatenation below leaves the first field
                    // empty.
                    String bootloaderStatusString = Enum.GetName(typeof(BootloaderSeSoTcpStatuses), BootloaderSeSoTcpStatus);
                    // A null error text becomes empty. Each "\n" becomes ". " so the reply stays
                    // on one line, for example "a\nb" becomes "a. b"; any "\r" is kept.
                    string errorString = (BootloaderSeSoTcpErrorText ?? "").Replace("\n", ". ");
                    // For example, Value 30 and Maximum 120 give 30 × (100 / 120) = 25. F0 then
                    // rounds, so 1 of 3 is sent as "33".
                    double percent = progressBar_Bootloader.Value * (100.0 / progressBar_Bootloader.Maximum);

                    // The reply has three fields separated by "|": the status name, the
                    // percentage, and the error text. With no error it ends in "|", for example
                    // "name|25|".
                    SeSoTCP_AddTxMessage(bootloaderStatusString + "|" + String.Format("{0:F0}", percent) + "|" + errorString);
                }
                else
                {
                    // The unknown sub-command is echoed back so the client can see what was
                    // received.
                    SeSoTCP_AddTxMessage("Unknown sub command: " + s);
                }
            }
            catch (Exception ex)
            {
                // This handler prefixes errors with "SeSo Exception:" rather than "ERROR
                // Exception:", so clients that match on the prefix see a different text here.
                SeSoTCP_AddTxMessage("SeSo Exception: " + ex.Message);
            }
        }
    }
}
