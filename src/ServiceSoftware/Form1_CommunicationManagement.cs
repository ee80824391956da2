/*
 * Runs the device link for the service GUI. Each timer_com tick calls CommunicationManagement,
 * which runs the Ethernet or USB link management, enables the config buttons from
 * Module1.isDeviceConnected, and steps the bootloader, the service work, the control requests and
 * a loopback TCP command server, in that order. The GUI, the TCP handlers and this pass share
 * Module1 flags: a handler sets a request flag, and a later pass clears it and does the work. The
 * query and set wrappers lead to the Ethernet or FTDI transport functions with '#' or '%' as the
 * type character. CommError tears the link down once per failure and sets the reconnect delay. The
 * hex and CRC helpers work on byte buffers through pointers.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ServiceSoftware
{
	public partial class Form1 : Form
	{
		/// <summary>
		/// String.Format runs only when debug output is enabled, so a disabled checkbox skips the
		/// formatting cost as well as the append.
		/// </summary>
		private void DebugMsg(String format, params Object[] args)
		{
            if(checkBox_EnableDebugOutput.Checked == true)
            {
                textBox_debug.AppendText(String.Format(format, args) + Environment.NewLine);
            }
        }

        private void DebugMsg(String s)
        {
            if (checkBox_EnableDebugOutput.Checked == true)
            {
                textBox_debug.AppendText(s + Environment.NewLine);
            }
        }

		/// <summary>
		/// Maps a server error byte to the name of its EER member. Any other byte gives its decimal
		/// value, so 200 becomes "Unknown Server Error Code 200".
		/// </summary>
		private string ServerErrorCodeToText(byte code)
		{
			string errorText;
			switch (code)
			{
				case (byte)EER.EER_CMD_NOT_AVAILABLE: errorText = "EER_CMD_NOT_AVAILABLE";  break;
				case (byte)EER.EER_DEVICE_BUSY: errorText = "EER_DEVICE_BUSY";              break;
				case (byte)EER.ERR_GENERAL_COM: errorText = "ERR_GENERAL_COM";              break;
				case (byte)EER.EER_FORMAT: errorText = "EER_FORMAT";                        break;
				case (byte)EER.EER_PAR_NOT_AVAILABLE: errorText = "EER_PAR_NOT_AVAILABLE";  break;
				case (byte)EER.EER_PAR_NOT_WRITABLE: errorText = "EER_PAR_NOT_WRITABLE";    break;
				case (byte)EER.EER_PAR_OUT_OF_RANGE: errorText = "EER_PAR_OUT_OF_RANGE";    break;
				case (byte)EER.EER_PAR_INST_NOT_AVAILABLE: errorText = "EER_PAR_INST_NOT_AVAILABLE";    break;
				case (byte)EER.ERR_PAR_GENERAL_FAILURE: errorText = "ERR_PAR_GENERAL_FAILURE";      break;
				default: errorText = String.Format("Unknown Server Error Code {0}", code);  break;
			}

			return errorText;
		}

		/// <summary>
		/// Feeds one 32-bit word into a running CRC, most significant bit first, with the CRC-32
		/// polynomial 0x04C11DB7. There is no bit reflection and no final XOR. The caller chains
		/// calls by passing the previous result back in, and an input of CRC 0 with Data 0 stays 0.
		/// </summary>
		private uint CRC32Calc(uint CRC, uint Data)
		{
			CRC = CRC ^ Data; 
			uint i = 32;
			do
			{
				if ((CRC & 0x80000000) != 0)
				{
					CRC = (CRC << 1) ^ 0x04C11DB7;
				}
				else
				{
					CRC = CRC << 1;
				}
				i--;
			} while (i > 0);
			return CRC;
		}

        /// <summary>
        /// Converts one ASCII hex digit, upper or lower case, to its value 0 to 15. Any other byte
        /// returns 0 with no error, so malformed input cannot be told apart from '0'.
        /// </summary>
        private byte HEXtoNr(byte uc)
		{
			switch (uc)
			{
				case (byte)'0': return 0;
				case (byte)'1': return 1;
				case (byte)'2': return 2;
				case (byte)'3': return 3;
				case (byte)'4': return 4;
				case (byte)'5': return 5;
				case (byte)'6': return 6;
				case (byte)'7': return 7;
				case (byte)'8': return 8;
				case (byte)'9': return 9;
				case (byte)'a':
				case (byte)'A': return 10;
				case (byte)'b':
				case (byte)'B': return 11;
				case (byte)'c':
				case (byte)'C': return 12;
				case (byte)'d':
				case (byte)'D': return 13;
				case (byte)'e':
				case (byte)'E': return 14;
				case (byte)'f':
				case (byte)'F': return 15;
			}
			return 0;
		}

        /// <summary>
        /// Combines two hex characters, high digit first. For example '3' and 'f' give 3 * 16 + 15
        /// = 63.
        /// </summary>
        private byte HEXtoChar(byte uchigh, byte uclow)
		{
			return (byte)(HEXtoNr(uchigh) * 16 + HEXtoNr(uclow));
		}

		unsafe private byte HexToDigit(byte* uc)
		{
			return HEXtoNr(*uc);
		}

		unsafe private byte HexToUc(byte* uc)
		{
			return HEXtoChar(*uc, *(uc + 1));
		}

		/// <summary>
		/// Reads four hex characters as a big-endian 16-bit value. For example "12AB" gives 0x12 *
		/// 256 + 0xAB = 0x12AB.
		/// </summary>
		unsafe private uint HexToUi(byte* uc)
		{
			return (uint)(HexToUc(uc) * 256 + HexToUc(uc + 2));
		}

		/// <summary>
		/// Reads eight hex characters as a 32-bit value: the first four give the upper half and the
		/// next four the lower half.
		/// </summary>
		unsafe private uint HexToUl(byte* @in)
		{
			return (HexToUi(@in) << 16) + HexToUi(@in + 4);
		}

		/// <summary>
		/// Decodes Length bytes from 2 * Length hex characters. Both buffers must be that large,
		/// because no bounds are checked. A Length of 0 writes nothing.
		/// </summary>
		unsafe private void HexToUcArray(sbyte* array, byte* InputArray, uint Length)
		{
			if (0 < Length)
			{
				uint i = Length;
				do
				{
					*array = (sbyte)HexToUc(InputArray); 
					array++;
					InputArray += 2;
					i--;
				} while (i > 0);
			}
		}

        /// <summary>
        /// The reverse direction of HexToUcArray. The output pointer moves two positions per input
        /// byte, so the output buffer needs 2 * Length bytes. A Length of 0 leaves it untouched.
        /// </summary>
        unsafe private void AddScArrayHex(byte* array, sbyte* InputArray, uint Length)
        {
            if (0 < Length)
            {
                uint i = Length;
                do
                {
                    AddUcHex(array, (byte)*InputArray);
                    array += 2;
                    InputArray++;
                    i--;
                } while (i > 0);
            }
        }

        /// <summary>
        /// Compares uiLength bytes of two buffers and returns false at the first difference. A
        /// length of 0 counts as equal.
        /// </summary>
        unsafe private bool IsArrayEqual(uint uiLength, byte* uc1, byte* uc2)
		{
			uint count = 0;
			if (0 < uiLength)
			{
				// dif is the byte distance between the two buffers, so *(uc2 + dif) is the uc1
				// byte at the same index as *uc2. Only one pointer then has to be advanced.
				long dif = uc1 - uc2;
				do
				{
					if (*(uc2 + dif) != *uc2)
						return false;
					uc2++;
					count++;
				} while (count < uiLength);
			}
			return true;
		}

        /// <summary>
        /// Every query and set wrapper below returns success (true or 1) without transmitting when
        /// Module1.isServiceComValid is false. Callers cannot tell that case apart from a real reply.
        /// </summary>
        unsafe private bool BL_Query(byte adress, uint Length, byte* ucTx_Data)
		{
			if(Module1.isServiceComValid == false)
            {
				return true;
            }

			return ME_Query(adress, Length, ucTx_Data);
        }

        /// <summary>
        /// BL_Query and ME_Query both lead to Control_Query, so all three send a '#' query. Each
        /// level repeats the Module1.isServiceComValid check.
        /// </summary>
        unsafe private bool ME_Query(byte adress, uint Length, byte* ucTx_Data)
		{
			if(Module1.isServiceComValid == false)
            {
				return true;
            }

			return Control_Query(adress, Length, ucTx_Data);
		}

        /// <summary>
        /// Service traffic uses the '%' type character, and control traffic uses '#'.
        /// </summary>
        unsafe private bool Service_Query(byte adress, uint Length, byte* ucTx_Data)
		{
			if(Module1.isServiceComValid == false)
            {
				return true;
            }

			return _Query((sbyte)'%', adress, Length, ucTx_Data);
		}

		/// <summary>
		/// The set wrappers return a byte status from the transport, and 1 when service
		/// communication is not valid.
		/// </summary>
		unsafe private byte Service_Set(byte adress, uint Length, byte* ucTx_Buffer)
		{
			if(Module1.isServiceComValid == false)
            {
				return 1;
            }

            return SetTransport((sbyte)'%', adress, Length, ucTx_Buffer);
		}

		unsafe private bool Control_Query(byte adress, uint Length, byte* ucTx_Data)
		{
			if(Module1.isServiceComValid == false)
            {
				return true;
            }

			return _Query((sbyte)'#', adress, Length, ucTx_Data);
		}

		unsafe private byte Control_Set(byte adress, uint ucLength, byte* ucTx_Buffer)
		{
			if(Module1.isServiceComValid == false)
            {
				return 1;
            }

            return SetTransport((sbyte)'#', adress, ucLength, ucTx_Buffer);
		}

        unsafe private bool _Query(sbyte type, byte adress, uint Length, byte* ucTx_Data)
		{
			if(Module1.isServiceComValid == false)
            {
				return true;
            }

			// The adress argument is not used here; the target address always comes from
			// Module1.DeviceAddress.
			byte adr = (byte)Module1.DeviceAddress;

            if (Module1.isEthernetSelected)
            {
                return ETH_Query(type, adr, Length, ucTx_Data);
            }

            return FTDI_Query(type, adr, Length, ucTx_Data);
		}

        unsafe private byte SetTransport(sbyte type, byte adress, uint ucLength, byte* ucTx_Buffer)
		{
			if( Module1.isServiceComValid == false)
            {
				return 1;
            }

		    // Address 255 passes through unchanged, while every other value is replaced by
		    // Module1.DeviceAddress.
		    if (adress != 255)
            {
                adress = (byte)Module1.DeviceAddress;
            }

            // Module1.isEthernetSelected selects the Ethernet path. Otherwise the USB path through FTDI D2XX is
            // used.
            if (Module1.isEthernetSelected)
            {
                return ETH_Set(type, adress, ucLength, ucTx_Buffer);
            }

            return FTDI_Set(type, adress, ucLength, ucTx_Buffer);
		}

		/// <summary>
		/// Bootloader mode waits only 1 ms. Otherwise the wait is 100 plus Module1.rand() modulo
		/// 100, which is 100 to 199 ms for a non-negative rand result.
		/// </summary>
		private int FTDI_GetRandomTimeToWaitForUSB()
		{
			if (Module1.isBootloaderMode == true)
            {
				//When we are in bootloader mode, we have to be aggresive, because
				//The bl does only answer (what should be rare), to communication
				return 1;
            }

			return (Module1.rand() % 100) + 100;
        }

        private int FTDI_GetTimeToWaitForUSB()
		{
			int ms;

			// The reconnect delay is 2000 ms, but only 1 ms while Module1.isBootloaderMode is set.
			if (Module1.isBootloaderMode != true)
            {
				ms = 2000;
            }
			else
            {
				ms = 1;
            }

			return ms;
        }

        /// <summary>
        /// The port is reset before it is closed.
        /// </summary>
        unsafe private void FTDI_CommError()
		{
            //lets close the USB communication.
			if (Module1.ftHandle != null) 
			{
				Module1.FT_ResetPort(Module1.ftHandle); /* Reset USB device                           */
				Module1.FT_Close(Module1.ftHandle); /* Close USB device                           */
				// Clearing the handle makes the null check skip a second reset and close if this
				// runs again.
				Module1.ftHandle = null;
			}
		}

        /// <summary>
        /// ETHCom is always closed. netStream is closed only when it exists.
        /// </summary>
        private void ETH_CommError()
        {
            ETHCom.Close();
            if (netStream != null)
            {
                netStream.Close();
            }
        }

        /// <summary>
        /// This runs from timer_com. The timer stays off for the whole pass so a slow transfer
        /// cannot re-enter, and it is re-enabled at the end from Module1.isTimerComEnabled.
        /// </summary>
        private void CommunicationManagement()
		{
			//Initialization
			timer_com.Enabled = false;

            if (Module1.isEthernetSelected == true)
            {
                ETH_ComManagement();
            }
            else
            {
                FTDI_ComManagement();
            }

			// The five config and action buttons follow Module1.isDeviceConnected on every pass,
			// so they turn off in the same tick that CommError clears the flag.
			if (Module1.isDeviceConnected)
			{
				button_ReadConfig.Enabled = true;
				button_WriteConfig.Enabled = true;
                button_Send_mepar_String.Enabled = true;
                button_Apply_License.Enabled = true;
				button_AutoCharacterization_Start.Enabled = true;
			}
			else
			{
				//No connection.
				button_ReadConfig.Enabled = false;
				button_WriteConfig.Enabled = false;
				button_Send_mepar_String.Enabled = false;
                button_Apply_License.Enabled = false;
				button_AutoCharacterization_Start.Enabled = false;
			}

			PAR_Config(8);

			// The bootloader step runs before any service traffic. A pending reset request
			// (Module1.ResetDevice_RequestGui) is turned into Module1.isResetPending, throttled timeouts, and a device reset.
			if (Module1.isDeviceConnected || Module1.isBootloaderConnected)
			{
				BootloaderRun();
				if (Module1.ResetDevice_RequestGui == true)
				{
					Module1.ResetDevice_RequestGui = false;
					Module1.isResetPending = true;
					CommSetTimeout(STimeout.STIME_THROTTLE);
					ResetTheDevice();
				}

				if(Module1.isDeviceConnected)
				{

					// When the disable checkbox is checked, the whole service block is skipped,
					// but ControlEvents still runs for a connected device.
					if (checkBox_DisableSericeCom.Checked == false)
					{
						//Bootloader is not needed here.
						PAR_Config(4);
						ServiceEvents();
						ServiceSpecialFunctions();
						AutoCharacterization_Run();
						GetFlashStatus();
						ServiceSpecialFunctions();
						FreeRtosStatistics_Load();
						LUT_Run();

						UpdateOutputEnableState();
                        FeatureUnlock_Functions();
						Counter_Format();

					}
					ControlEvents();
				}

			}

			// SetStateInfo and SeSoTCP_Run run on every tick, connected or not, so a TCP client
			// still gets replies such as "ERROR COM" while the device is away.
			SetStateInfo();

			SeSoTCP_Run();

			timer_com.Enabled = Module1.isTimerComEnabled;
        }

		/// <summary>
		/// Marks the link as connected. For a device that is not a bootloader, it also runs
		/// PAR_Config(0), the same step a Read Config request runs, and enables the export and
		/// mepar file buttons.
		/// </summary>
		private void initialise_service()
		{
			panel_connect.BackColor = Color.Lime;
			label_status.Text = "Connected";
			PAR_Config(9);
			if (Module1.isDeviceConnected)
            {
				PAR_Config(0);
				UpdateUniqueId();
                button_ExportConfig.Enabled = true;
                button_create_meparFile.Enabled = true;
                // Clearing Module1.isResetPending here cancels a pending reset once a good read has succeeded.
                Module1.isResetPending = false; //reset is OK now! /* If a reset is pending, the pending reset gets canceled now. */
            }
        }

		/// <summary>
		/// The body only runs once per failure, because Module1.isServiceComValid is cleared first; later calls do
		/// nothing until the link is up again. While a reset is pending (Module1.isResetPending), the link is
		/// not torn down or reported.
		/// </summary>
		private void CommError()
		{
			//Service Communcation is valid
			if(Module1.isServiceComValid)
			{
				//lets set all flags to false
				Module1.isDeviceConnected = false;
				Module1.isWrongVersionConnected = false;
				Module1.isBootloaderConnected = false;
				Module1.isServiceComValid = false;

				if(Module1.isResetPending == false)
				{
					label_status.Text = "Communication error with Device";
					panel_connect.BackColor = Color.Red;

                    if (Module1.isEthernetSelected == true)
                    {
                        ETH_CommError();
                    }
                    else
                    {
                        FTDI_CommError();
                    }

					// After a real failure, the timer is restarted with the reconnect delay: 2000
					// ms, or 1 ms in bootloader mode. While a reset is pending, the timer is left
					// as it is.
					timer_com.Enabled = true;
					timer_com.Interval = FTDI_GetTimeToWaitForUSB();
				}
			}
		}

		/// <summary>
		/// Sets the reply timeout and total timeout as a pair. STIME_LONG allows 10000 and 32000,
		/// while the other cases keep a total of 3000.
		/// </summary>
		private void CommSetTimeout(STimeout Timeout)
		{
			switch(Timeout)
			{
				case STimeout.STIME_READBACK:
					Module1.ReplyTimeout = 300;
					Module1.TotalTimeout = 3000;
					break;
				case STimeout.STIME_THROTTLE:
					Module1.ReplyTimeout = 100;
					Module1.TotalTimeout = 3000;
					break;
				case STimeout.STIME_LONG:
					Module1.ReplyTimeout = 10000;
					Module1.TotalTimeout = 32000;
					break;
				case STimeout.STIME_NORMAL:
					Module1.ReplyTimeout = 1000;
					Module1.TotalTimeout = 3000;
					break;
				// An unknown value only shows a message box, and both timeouts keep their previous
				// values.
				default:
					MessageBox.Show("CommSetTimeout: unexpected case!", "LDD Service Software", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					break;
			}
        }

		/// <summary>
		/// Handles the read and write config requests set by the buttons or the TCP server. Each
		/// flag is cleared before its work, so a failed request is reported once and is not retried
		/// on the next tick.
		/// </summary>
		private void ServiceEvents()
		{
			if (Module1.ReadConfig_RequestGui == true)
			{
				// A failure shows up through Module1.isDeviceConnected, which CommError clears.
				Module1.ReadConfig_RequestGui = false;
				PAR_Config(0);
				if(Module1.isDeviceConnected == false)
                {
					MessageBox.Show("Read Configuration Error", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
			}
   
			// The order is PAR_Config(2) then PAR_Config(1). Flash is only saved if Module1.isDeviceConnected is
			// still set after both steps.
			if (Module1.WriteConfig_RequestGui == true)
			{
				Module1.WriteConfig_RequestGui = false;
				PAR_Config(2);
				PAR_Config(1);
				if(Module1.isDeviceConnected == true){
					PAR_TriggerSaveToFlash();
				}

				// Because this check comes after the flash step, a failure during the save is also
				// reported as a write error.
				if(Module1.isDeviceConnected == false)
                {
					MessageBox.Show("Write Configuration Error", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
			}
        }

		/// <summary>
		/// Copies the averaged current and voltage labels onto the load bar and adds their units.
		/// </summary>
		private void ServiceSpecialFunctions()
		{
			//adjust Actula Load data on the loadbar
			label_Bar_ActCurrent.Text = label_PAR_LDD_CURRENT_ACT_AVG.Text + " A" ;
			label_Bar_ActVoltage.Text = label_PAR_LDD_VOLTAGE_ACT_AVG.Text + " V" ;
        }

		/// <summary>
		/// Splits the PBC input-state number into ten GPIO labels, with bit 0 for GPIO1 up to bit 9
		/// for GPIO10. For example "5" (binary 101) sets GPIO1 and GPIO3 to "1" and the rest to
		/// "0".
		/// </summary>
		private void ServiceCom_UpdatePbcResxPins()
		{
			//Details korrigieren
			uint ui;

			if (label_PAR_PBC_RES_InputState.Text != "?")
			{
				// Any text other than "?" must parse as an unsigned integer, because
				// Convert.ToUInt32 throws otherwise.
				ui = Convert.ToUInt32(label_PAR_PBC_RES_InputState.Text);
				if (0 != (ui & 1))
					label_PAR_PBC_GPIO1_InputState.Text = "1";
				else
					label_PAR_PBC_GPIO1_InputState.Text = "0";

				if (0 != (ui & 2))
					label_PAR_PBC_GPIO2_InputState.Text = "1";
				else
					label_PAR_PBC_GPIO2_InputState.Text = "0";

				if (0 != (ui & 4))
					label_PAR_PBC_GPIO3_InputState.Text = "1";
				else
					label_PAR_PBC_GPIO3_InputState.Text = "0";

				if (0 != (ui & 8))
					label_PAR_PBC_GPIO4_InputState.Text = "1";
				else
					label_PAR_PBC_GPIO4_InputState.Text = "0";

				if (0 != (ui & 16))
					label_PAR_PBC_GPIO5_InputState.Text = "1";
				else
					label_PAR_PBC_GPIO5_InputState.Text = "0";

				if (0 != (ui & 32))
					label_PAR_PBC_GPIO6_InputState.Text = "1";
				else
					label_PAR_PBC_GPIO6_InputState.Text = "0";

				if (0 != (ui & 64))
					label_PAR_PBC_GPIO7_InputState.Text = "1";
				else
					label_PAR_PBC_GPIO7_InputState.Text = "0";

				if (0 != (ui & 128))
					label_PAR_PBC_GPIO8_InputState.Text = "1";
				else
					label_PAR_PBC_GPIO8_InputState.Text = "0";

				if (0 != (ui & 256))
					label_PAR_PBC_GPIO9_InputState.Text = "1";
				else
					label_PAR_PBC_GPIO9_InputState.Text = "0";

				if (0 != (ui & 512))
					label_PAR_PBC_GPIO10_InputState.Text = "1";
				else
					label_PAR_PBC_GPIO10_InputState.Text = "0";
			}
			else
			{
				label_PAR_PBC_GPIO1_InputState.Text = "?";
				label_PAR_PBC_GPIO2_InputState.Text = "?";
				label_PAR_PBC_GPIO3_InputState.Text = "?";
				label_PAR_PBC_GPIO4_InputState.Text = "?";
				label_PAR_PBC_GPIO5_InputState.Text = "?";
				label_PAR_PBC_GPIO6_InputState.Text = "?";
				label_PAR_PBC_GPIO7_InputState.Text = "?";
				label_PAR_PBC_GPIO8_InputState.Text = "?";
				label_PAR_PBC_GPIO9_InputState.Text = "?";
				label_PAR_PBC_GPIO10_InputState.Text = "?";
			}
        }

		/// <summary>
		/// Handles at most one of the first five control requests per tick. Each flag is cleared
		/// first, and the method returns when its action reports true. An action that returns false
		/// lets the next pending request run in the same tick.
		/// </summary>
		private void ControlEvents()
		{
			Module1.ke = 0;

			if (Module1.PAR_ReadRequest_RequestGui)
            {
                Module1.PAR_ReadRequest_RequestGui = false;
                if (Control_ReadParameter())
                {
                    return;
                }

                /* if not done, next one */
            }

            if (Module1.isTxRequest_Float32)
            {
                Module1.isTxRequest_Float32 = false;
                if (Control_SetAsFloatParameter())
                {
                    return;
                }
                /* if not done, next one */
            }

            if (Module1.isTxRequest_Int32)
            {
                Module1.isTxRequest_Int32 = false;
                if (Control_SetAsintParameter())
                {
                    return;
                }

                /* if not done, next one */
            }

            if (Module1.WriteResetDevice_RequestGui)
            {
                Module1.WriteResetDevice_RequestGui = false;
                if (Control_SendReset())
                {
                    return;
                }
                /* if not done, next one */
            }

            if (Module1.isMeParCom_ReadRequest)
            {
                Module1.isMeParCom_ReadRequest = false;
                if (Control_ReadLimit())
                {
                    return;
                }

                /* if not done, next one */
            }

            // The mepar string send and the license apply do not end the pass, so both can run in
            // the same tick when reached.
            if (Module1.isMeComStringTxRequest)
            {
                Module1.isMeComStringTxRequest = false;

                Send_mepar_FileString();
            }

            if( Module1.isApplyLicense_Request )
            {
                Module1.isApplyLicense_Request = false;
                FeatureUnlock_ApplyLicense();
            }
		}

		/// <summary>
		/// Only "true", "True" and "TRUE" give true. Every other spelling, such as "tRue", gives
		/// false, and a null value throws because CompareTo is called on it.
		/// </summary>
		private bool ConvToBool(string value)
		{
			if (value.CompareTo("true") == 0)
            {
				return true;
            }
            if (value.CompareTo("True") == 0)
            {
				return true;
            }
            if (value.CompareTo("TRUE") == 0)
            {
				return true;
            }
			return false;
		}

		private void LoadHexFile()
		{
			if (openFileDialog_hex.ShowDialog() == DialogResult.OK)
			{
				textBox_BootloaderPath.Text = openFileDialog_hex.FileName;
				// Selecting the last character brings the end of a long path into view in the text
				// box.
				textBox_BootloaderPath.Select(textBox_BootloaderPath.Text.Length - 1, 1);
				openFileDialog_hex.InitialDirectory = "";
				button_UpdateDevice.Enabled = true;
			}
        }

		/// <summary>
		/// BootloaderExec gets up to 10 calls per timer tick. The loop keeps counting even after
		/// Module1.isBootloader_Running clears, but calls nothing more.
		/// </summary>
		private void BootloaderRun()
		{
			uint Count = 10;
			do
			{
				if (Module1.isBootloader_Running)
				{
					BootloaderExec();
				}
				Count--;
			} while (0 < Count);
			// The status label is set to "Idle" only when the bootloader is not running after the
			// ten calls.
			if (!Module1.isBootloader_Running)
			{
				label_BootloaderStatus.Text = "Idle";
			}
        }

		/// <summary>
		/// The error state is set before the text is stored, so a TCP client that reads the Error
		/// status also finds this message.
		/// </summary>
		private void BootloaderErrorGeneral(string text)
		{
			BootloaderErrorSetState();
			string ErrorMessage = "Firmware Update Error\n" + text;

			// The error text is always stored for the TCP client; a message box is shown only when
			// Module1.isBootloader_StartCommand_FromGui is set.
			BootloaderSeSoTcpErrorText = ErrorMessage;
			if (Module1.isBootloader_StartCommand_FromGui)
			{
				MessageBox.Show(ErrorMessage, "Bootloader Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
        }

		/// <summary>
		/// Only the first set flag, in the order checked here, produces a message. For example,
		/// flags with both the CRC and AES bits set report only the CRC error. FLAG_ERROR is
		/// checked last, as the general case.
		/// </summary>
		private bool BootloaderCheckAndOutputErrors(int flags)
		{
			// The flags are shown in hex, so 18 appears as "0x12".
			string flagText = string.Format("0x{0:X}", flags);
			if (0 != (flags & (int)BootloaderErrorStatuses.FLAG_CRC_ERROR))
			{
				string ErrorMessage = "Firmware Update Error:\n" + "CRC error detected in the downloaded file.\nPlease 'Reset LDD' and try again." + "\nFlags: " + flagText;
				BootloaderSeSoTcpErrorText = ErrorMessage;
				if (Module1.isBootloader_StartCommand_FromGui)
				{
					MessageBox.Show(ErrorMessage, "Bootloader Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			else if (0 != (flags & (int)BootloaderErrorStatuses.FLAG_SERVICE_ID_STRING_ERROR))
			{
				string ErrorMessage = "Firmware Update Error:\n" + "The Firmware Identification String does not match. The downloaded firmware is not intended for this device.\nPlease 'Reset LDD'." + "\nFlags: " + flagText;
				BootloaderSeSoTcpErrorText = ErrorMessage;
				if (Module1.isBootloader_StartCommand_FromGui)
				{
					MessageBox.Show(ErrorMessage, "Bootloader Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			else if (0 != (flags & (int)BootloaderErrorStatuses.FLAG_FIRMWAREBRANCH_ERROR))
			{
				string ErrorMessage = "Firmware Update Error:\n" + "This firmware is not made for this firmware branch.\nPlease 'Reset LDD'." + "\nFlags: " + flagText;
				BootloaderSeSoTcpErrorText = ErrorMessage;
				if (Module1.isBootloader_StartCommand_FromGui)
				{
					MessageBox.Show(ErrorMessage, "Bootloader Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			else if (0 != (flags & (int)BootloaderErrorStatuses.FLAG_VERSION_TOO_OLD))
			{
				string ErrorMessage = "Firmware Update Error:\n" + "The firmware is too old for this device.\nPlease 'Reset LDD'." + "\nFlags: " + flagText;
				BootloaderSeSoTcpErrorText = ErrorMessage;
				if (Module1.isBootloader_StartCommand_FromGui)
				{
					MessageBox.Show(ErrorMessage, "Bootloader Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			else if (0 != (flags & (int)BootloaderErrorStatuses.FLAG_AES_DECRYPTION_ERROR))
			{
				string ErrorMessage = "Firmware Update Error:\n" + "AES decryption failure.\nThe code was encrypted with an different key.\nPlease 'Reset LDD'." + "\nFlags: " + flagText;
				BootloaderSeSoTcpErrorText = ErrorMessage;
				if (Module1.isBootloader_StartCommand_FromGui)
				{
					MessageBox.Show(ErrorMessage, "Bootloader Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			else if (0 != (flags & (int)BootloaderErrorStatuses.FLAG_SERT_VERSION_ERROR))
			{
				string ErrorMessage = "Firmware Update Error:\n" + "This firmware is too new for the currently installed firmware version.\nPlease check the Software Release Notes. An intermediate firmware might be needed.\nPlease 'Reset LDD'." + "\nFlags: " + flagText;
				BootloaderSeSoTcpErrorText = ErrorMessage;
				if (Module1.isBootloader_StartCommand_FromGui)
				{
					MessageBox.Show(ErrorMessage, "Bootloader Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			else if (0 != (flags & (int)BootloaderErrorStatuses.FLAG_TOO_OLD_FW))
			{
				string ErrorMessage = "Firmware Update Error:\n" + "Unencrypted firmware file detected.\nIt is not possible to install this firmware anymore. Please contact the manufacturer.\nPlease 'Reset LDD'." + "\nFlags: " + flagText;
				BootloaderSeSoTcpErrorText = ErrorMessage;
				if (Module1.isBootloader_StartCommand_FromGui)
				{
					MessageBox.Show(ErrorMessage, "Bootloader Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			else if (0 != (flags & (int)BootloaderErrorStatuses.FLAG_TOO_OLD_FW_RESTRICTION))
			{
				string ErrorMessage = "Firmware Update Error:\n" + "Feature Firmware Update Limit reached. The downloaded file contains a too old firmware.\nPlease 'Reset LDD'." + "\nFlags: " + flagText;
				BootloaderSeSoTcpErrorText = ErrorMessage;
				if (Module1.isBootloader_StartCommand_FromGui)
				{
					MessageBox.Show(ErrorMessage, "Bootloader Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			else if (0 != (flags & (int)BootloaderErrorStatuses.FLAG_TOO_NEW_FW_RESTRICTION))
			{
				string ErrorMessage = "Firmware Update Error:\n" + "Feature Firmware Update Limit reached. The downloaded file contains a too new firmware.\nPlease 'Reset LDD'." + "\nFlags: " + flagText;
				BootloaderSeSoTcpErrorText = ErrorMessage;
				if (Module1.isBootloader_StartCommand_FromGui)
				{
					MessageBox.Show(ErrorMessage, "Bootloader Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			
			else if (0 != (flags & (int)BootloaderErrorStatuses.FLAG_ERROR))
			{
				string ErrorMessage = "Firmware Update Error:\n" + "Unspecified error" + "\nFlags: " + flagText;
				BootloaderSeSoTcpErrorText = ErrorMessage;
				if (Module1.isBootloader_StartCommand_FromGui)
				{
					MessageBox.Show(ErrorMessage, "Bootloader Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			else
			{
				// With no known error bit set, nothing is stored or changed, and the caller may
				// continue the update.
				return false;
			}

			// The error state is applied only after a message has been stored.
			BootloaderErrorSetState();
			return true;
		}

		/// <summary>
		/// Stops the bootloader, empties the progress bar and sets the TCP-visible status to Error.
		/// The timer interval goes back to the reconnect delay.
		/// </summary>
		private void BootloaderErrorSetState()
		{
			timer_com.Interval = FTDI_GetTimeToWaitForUSB();
			Module1.isBootloader_Running = false;
			progressBar_Bootloader.Value = 0;
			progressBar_Bootloader.Style = ProgressBarStyle.Continuous;
			BootloaderSeSoTcpStatus = BootloaderSeSoTcpStatuses.Error;
		}

		private bool FirmwareSource_fopen()
		{
			try
			{
				// Any exception, such as a missing path or a file in use, returns false, and
				// BootloaderBinaryReader keeps its previous value.
				BootloaderBinaryReader = new BinaryReader(File.Open(textBox_BootloaderPath.Text, FileMode.Open, FileAccess.Read));
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns true once the position reaches the stream length, so an empty file is at its end
		/// at once.
		/// </summary>
		private bool FirmwareSource_IsEndOfFile()
		{
			if (BootloaderBinaryReader.BaseStream.Position < BootloaderBinaryReader.BaseStream.Length)
            {
				return false;
            }

			return true;
		}

		/// <summary>
		/// ReadChar decodes one character with the reader's encoding (UTF-8 by default), so ASCII
		/// input yields one byte per call. It throws at end of stream, which is why callers check
		/// FirmwareSource_IsEndOfFile first.
		/// </summary>
		private sbyte FirmwareSource_fgetc()
		{
			return (sbyte)BootloaderBinaryReader.ReadChar();
		}

		/// <summary>
		/// The position is absolute, counted in bytes from the start of the file.
		/// </summary>
		private void FirmwareSource_fseek(uint position)
		{
			BootloaderBinaryReader.BaseStream.Position = position;
        }

		private void FirmwareSource_fclose()
		{
			BootloaderBinaryReader.Close();
		}

		private void ExportCSV()
		{
			saveFileDialog_CSV.FileName = "Monitor History";
			if (saveFileDialog_CSV.ShowDialog()==DialogResult.OK)
			{
				CSV_DataTableToCSVFile(dataSet1.Tables["TMonitor"], saveFileDialog_CSV.FileName, checkBox_ExportAllValuesToCSV.Checked);
			}
        }

		private void CSV_ClearData()
		{
			dataSet1.Tables["TMonitor"].Rows.Clear();
			GC.Collect();
		}

		private void CreateFile_mepar()
		{
			if (saveFileDialog_mepar.ShowDialog() != DialogResult.OK)
			{
				return;
			}

			// meparData is emptied first, so the file receives only what it holds after
			// PAR_Config(2) and PAR_Config(10).
			meparData = "";
			PAR_Config(2);
			PAR_Config(10);
			// The StreamWriter replaces an existing file rather than appending to it.
			StreamWriter of1 = new StreamWriter(saveFileDialog_mepar.FileName);
			
			of1.Write(meparData);
			of1.Close();
        }

		/// <summary>
		/// Local TCP command server with four states. 0 starts listening on loopback, 1 accepts a
		/// client, 2 reads a request (or closes the client it has lost and returns to 1), and 3
		/// sends the reply. Each timer tick advances it by at most one step.
		/// </summary>
		private void SeSoTCP_Run()
		{
			if (Module1.isSeSoTCP_Enabled)
			{
				switch (Module1.SeSoTCP_State)
				{
					case 0:
						// The listener accepts only loopback connections, on the port in
						// Module1.SeSoTCP_Port.
						SeSoTCP_Listener = new TcpListener(IPAddress.Loopback, Module1.SeSoTCP_Port);
						SeSoTCP_Listener.Start();
						Module1.SeSoTCP_State = 1;
						break;
					case 1:
						// Pending is checked first because AcceptTcpClient would otherwise block
						// the UI thread until a client connects.
						if (SeSoTCP_Listener.Pending() == true)
						{
							SeSoTCP_Client = SeSoTCP_Listener.AcceptTcpClient();
							SeSoTCP_Stream = SeSoTCP_Client.GetStream();
							SeSoTCP_RxMessage = "";
							Module1.SeSoTCP_State = 2;
						}
						break;
					case 2:
						{
							// Every reply starts with '>', and SeSoTCP_AddTxMessage appends the
							// answers after it. The reset happens on each tick spent waiting in
							// this state.
							SeSoTCP_TxMesssage = ">";
							if (SeSoTCP_Stream.DataAvailable == true)
							{
								byte[] bRead = new byte[1024];
								// A read returns up to 1024 bytes. These are added to any partial
								// request kept from earlier ticks, so a request can arrive over
								// several ticks.
								int NrOfBytes = SeSoTCP_Stream.Read(bRead, 0, bRead.Length);
								SeSoTCP_RxMessage += Encoding.ASCII.GetString(bRead, 0, NrOfBytes);

                                // A frame runs from the last '>' before the first '\r' up to that
                                // '\r'. For example "ab>Is Connected\r" gives Start 2 and End 15,
                                // so the text handled is "Is Connected".
                                int Start = -1;
								int End = -1;
								for (int i = 0; i < SeSoTCP_RxMessage.Length; i++)
								{
									if (SeSoTCP_RxMessage[i] == '>')
										Start = i;
									if (SeSoTCP_RxMessage[i] == '\r')
									{
										End = i;
										break;
									}
								}
								// If the first '\r' has no '>' before it, nothing is handled and
								// the buffer is kept.
								if ((-1 != Start) && (-1 != End) && (Start < End)) 
								{
									Start = Start + 1;
									ProcessMessage(SeSoTCP_RxMessage.Substring(Start, End - Start));
									// The whole buffer is dropped once a frame is handled,
									// including any bytes after the '\r' from the same read.
									SeSoTCP_RxMessage = "";
									Module1.SeSoTCP_State = 3;
								}
							}
							else if (SeSoTCP_Client.Client.Poll(0, SelectMode.SelectRead) && SeSoTCP_Client.Available == 0)
							{
								// Readable with nothing to read: the client has closed.
								SeSoTCP_Client.Close();
								Module1.SeSoTCP_State = 1;
							}
						}
						break;
					case 3:
						// The placeholder is resolved here, on the next tick. By then that tick's
						// ServiceEvents has already run any Read or Write Config request queued by
						// the TCP handlers, so "OK" reflects the result of that request.
						if (Module1.isDeviceConnected)
							SeSoTCP_TxMesssage = SeSoTCP_TxMesssage.Replace("!OK_IF_NO_COM_ERROR!", "OK");
						else if (Module1.isWrongVersionConnected == true)
							SeSoTCP_TxMesssage = SeSoTCP_TxMesssage.Replace("!OK_IF_NO_COM_ERROR!", "WORNG_VERSION_CONNECTED");
						else
							SeSoTCP_TxMesssage = SeSoTCP_TxMesssage.Replace("!OK_IF_NO_COM_ERROR!", "ERROR COM");

						// This removes the trailing '<' added after the last answer, so ">OK<" is
						// sent as ">OK" plus a newline. With no answers, the '>' itself is removed
						// and only a newline goes out.
						SeSoTCP_TxMesssage = SeSoTCP_TxMesssage.Substring(0, SeSoTCP_TxMesssage.Length - 1);

						SeSoTCP_TxMesssage += Environment.NewLine;
						byte[] Msg = Encoding.ASCII.GetBytes(SeSoTCP_TxMesssage);
						// After replying, the server goes back to reading on the same client
						// connection.
						SeSoTCP_Stream.Write(Msg, 0, Msg.Length);
						Module1.SeSoTCP_State = 2;
						break;
				}
            }
        }

		/// <summary>
		/// Each answer ends with '&lt;', the same separator that ProcessMessage splits requests on.
		/// </summary>
		private void SeSoTCP_AddTxMessage(string NewSub)
		{
			SeSoTCP_TxMesssage += NewSub + "<";
        }

		/// <summary>
		/// A request may hold several commands separated by '&lt;', and each command has fields
		/// separated by '|'. Field 0 names the command, matched exactly and case-sensitively. For
		/// example "Is Connected&lt;Read Config" produces two answers, in order.
		/// </summary>
		private void ProcessMessage(string RxMessage)
		{
			string[] ParameterList;
			string[] SubstrArray = RxMessage.Split('<');
			for (int i = 0; i < SubstrArray.Length; i++)
			{
				ParameterList = SubstrArray[i].Split('|');
				if (ParameterList[0] == "Import Config")
				{
					TCPIF_ImportConfig(ParameterList);
				}
				else if (ParameterList[0] == "Export Config")
				{
					TCPIF_ExportConfig(ParameterList);
				}
				else if (ParameterList[0] == "Write Config")
				{
					TCPIF_WriteConfig(ParameterList);
				}
				else if (ParameterList[0] == "Read Config")
				{
					TCPIF_ReadConfig(ParameterList);
				}
				else if (ParameterList[0] == "Reset LDD")
				{
					TCPIF_ResetLDD(ParameterList);
				}
				else if (ParameterList[0] == "Is Connected")
				{
					TCPIF_IsConnected(ParameterList);
				}
				else if (ParameterList[0] == "Set Parameter")
				{
					TCPIF_SetParameter(ParameterList);
				}
				else if (ParameterList[0] == "Get Parameter")
				{
					TCPIF_GetParameter(ParameterList);
				}
				else if (ParameterList[0] == "Import Calibration")
				{
					TCPIF_ImportCalibration(ParameterList);
				}
				else if (ParameterList[0] == "IsFlashReady")
				{
					TCPIF_IsFlashReady(ParameterList);
				}
				else if (ParameterList[0] == "Read MeComParameter")
				{
					TCPIF_ReadMeComParameter(ParameterList);
				}
				else if (ParameterList[0] == "JTAG RDP")
				{
					TCPIF_JtagRdp(ParameterList);
				}
				else if (ParameterList[0] == "Bootloader")
				{
					TCPIF_Bootloader(ParameterList);
				}
				else
				{
					// An unknown name still adds an answer, so the reply keeps one entry per
					// command.
					SeSoTCP_AddTxMessage("Command not supported");
				}
			}
		}

		/// <summary>
		/// Only queues the write. ServiceEvents does it on the next pass, and the placeholder then
		/// reports the outcome.
		/// </summary>
		private void TCPIF_WriteConfig(string[] Fields)
		{
			SeSoTCP_AddTxMessage("!OK_IF_NO_COM_ERROR!");
			Module1.WriteConfig_RequestGui = true;
		}

		/// <summary>
		/// Only queues the read. The placeholder is resolved after ServiceEvents has handled it.
		/// </summary>
		private void TCPIF_ReadConfig(string[] Fields)
		{
			SeSoTCP_AddTxMessage("!OK_IF_NO_COM_ERROR!");
			Module1.ReadConfig_RequestGui = true;
		}

		/// <summary>
		/// Replies "OK" at once, without the placeholder. The reset itself happens in
		/// CommunicationManagement, and only while a device or bootloader is connected.
		/// </summary>
		private void TCPIF_ResetLDD(string[] Fields)
		{
			Module1.ResetDevice_RequestGui = true;
			SeSoTCP_AddTxMessage("OK");
		}

		/// <summary>
		/// While a reset is pending, the reply says so instead of reporting the link state.
		/// </summary>
		private void TCPIF_IsConnected(string[] Fields)
		{
			if (Module1.isResetPending == true)
			{
				SeSoTCP_AddTxMessage("Reset is pending");
			}
			else
			{
				SeSoTCP_AddTxMessage("!OK_IF_NO_COM_ERROR!");
			}
		}
	}
}
