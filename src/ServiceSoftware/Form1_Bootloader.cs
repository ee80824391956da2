/*
 * Sends a firmware file to the device one step per call. BootloaderStartRequest opens the file and
 * resets the BL_ fields. After that, each call of BootloaderExec does one step: the bootloader
 * start with the file length, one data frame of up to 64 bytes, or the end frame. The end frame
 * carries a CRC32 over the data, taken as little-endian 32-bit words with the last word padded
 * with 0xFF. Every failure reports its text and goes through BootloaderClose, which closes the
 * file and clears the running and mode flags.
 */
using System;
using System.Windows.Forms;

namespace ServiceSoftware
{
    public partial class Form1 : Form
    {
        /* Firmware update state: file length, bytes sent, running CRC32 and the word being built */
        uint BL_Length, BL_Offset, BL_Crc, BL_Word;
        /// <summary>
        /// False until the device has confirmed the bootloader start; it selects the first step of
        /// BootloaderExec.
        /// </summary>
        bool BL_Started;

        /* Opens the chosen firmware file and starts the update (requested by the GUI or TCP) */
        private void BootloaderStartRequest()
        {
            // The request is consumed first, so it is not retried when it is refused or the file
            // cannot be opened.
            Module1.isBootloader_StartUpdateRequest = false;
            // A request during a running update is ignored rather than restarting it.
            if (Module1.isBootloader_Running)
            {
                return;
            }
            BootloaderSeSoTcpErrorText = "";
            if (!FirmwareSource_fopen())
            {
                BootloaderErrorGeneral("Cannot open " + textBox_BootloaderPath.Text);
                return;
            }
            BL_Length = (uint)BootloaderBinaryReader.BaseStream.Length;
            BL_Offset = 0;
            BL_Crc = 0xFFFFFFFF;
            BL_Started = false;
            Module1.isBootloader_Running = true;
            Module1.isBootloaderMode = true;
            BootloaderSeSoTcpStatus = BootloaderSeSoTcpStatuses.Running;
            progressBar_Bootloader.Minimum = 0;
            progressBar_Bootloader.Maximum = 100;
            progressBar_Bootloader.Value = 0;
            label_BootloaderStatus.Text = "Starting";
            if (!Module1.isDeviceConnected && !Module1.isBootloaderConnected)
            {
                /* Wrong device or firmware version: enter the bootloader now, so BootloaderRun takes over */
                BootloaderExec();
            }
        }

        /* One step of the update: start, one data frame of 64 bytes, or the end with the CRC */
        private void BootloaderExec()
        {
            // The start step only sends the length and returns; data frames begin with the next
            // call.
            if (!BL_Started)
            {
                if (!COM_BootloaderStart(BL_Length))
                {
                    BootloaderFail("The device did not enter its bootloader");
                    return;
                }
                BL_Started = true;
                Module1.isDeviceConnected = false;
                Module1.isWrongVersionConnected = false;
                Module1.isBootloaderConnected = true;
                return;
            }
            if (!FirmwareSource_IsEndOfFile())
            {
                byte[] d = new byte[64];
                int n = 0;
                while (n < 64 && !FirmwareSource_IsEndOfFile())
                {
                    d[n] = (byte)FirmwareSource_fgetc();
                    // Bytes enter from the top, so after four bytes the first one sits lowest: 01
                    // 02 03 04 gives 0x04030201.
                    BL_Word = (BL_Word >> 8) | ((uint)d[n] << 24);
                    // The CRC takes the word when its fourth byte arrives; frames hold 64 bytes,
                    // so words stay aligned across frames.
                    if (((BL_Offset + n) & 3) == 3)
                    {
                        BL_Crc = CRC32Calc(BL_Crc, BL_Word);
                    }
                    n++;
                }
                if (!COM_BootloaderData(BL_Offset, d, n))
                {
                    BootloaderFail("Data transfer failed at byte " + BL_Offset);
                    return;
                }
                BL_Offset += (uint)n;
                // The product is computed in 64 bits so Offset * 100 cannot overflow: 32768 of
                // 65536 bytes gives 50.
                int pc = (int)((ulong)BL_Offset * 100 / BL_Length);
                progressBar_Bootloader.Value = pc;
                label_BootloaderStatus.Text = "Downloading " + pc + " %";
                return;
            }
            uint crc = BL_Crc, w = BL_Word, flags;
            // Fills the last partial word with 0xFF bytes: with 10 bytes sent, i runs 2 and 3, and
            // the CRC takes the word at i == 3; local copies leave BL_Crc and BL_Word unchanged.
            for (uint i = BL_Offset & 3; i != 0 && i < 4; i++)
            {
                w = (w >> 8) | 0xFF000000;
                if (i == 3)
                {
                    crc = CRC32Calc(crc, w);
                }
            }
            if (!COM_BootloaderEnd(crc, out flags))
            {
                BootloaderFail("The device did not confirm the end of the transfer");
                return;
            }
            // Non-zero flags end the update without the Done status.
            if (flags != 0)
            {
                if (!BootloaderCheckAndOutputErrors((int)flags))
                {
                    BootloaderErrorGeneral(string.Format("Flags: 0x{0:X}", flags));
                }
                BootloaderClose();
                return;
            }
            BootloaderClose();
            BootloaderSeSoTcpStatus = BootloaderSeSoTcpStatuses.Done;
            progressBar_Bootloader.Value = 100;
            label_BootloaderStatus.Text = "Done";
            initialise_service(); /* identify again: the Monitor shows the new version */
            if (Module1.isBootloader_StartCommand_FromGui)
            {
                MessageBox.Show("Firmware update done.", "Bootloader", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Appends the text for COM_LastError when the last transfer left one.
        /// </summary>
        private void BootloaderFail(string text)
        {
            if (COM_LastError != 0)
            {
                text += ": " + ServerErrorCodeToText(COM_LastError);
            }
            BootloaderErrorGeneral(text);
            BootloaderClose();
        }

        private void BootloaderClose()
        {
            FirmwareSource_fclose();
            Module1.isBootloader_Running = false;
            Module1.isBootloaderMode = false;
        }
    }
}
