using System;
using System.Windows.Forms;

namespace ServiceSoftware
{
    public partial class Form1 : Form
    {


        /// <summary>
        /// Calls the update function of the timer to ensure timer is up-to-date.
        /// </summary>
        void Counter_Format()
        {
            Counter_FormatLabel(1080, label_PAR_CTR_OPERATING_T);
            Counter_FormatLabel(1081, label_PAR_CTR_OPERATING_T_RUN);
        }

        /// <summary>
        /// Formats time depends on its length, with this we ensure a more user friendly reading
        /// </summary>
        /// <param name="amount">Amount of seconds which passed after beginning of measurement</param>
        /// <param name="name">Suffix that should be added after the amount </param>
        /// <param name="counter">Pointer at the base time which is the remaining from a higher unit</param>
        /// <param name="last">Activates usage of an 0 value</param>
        private unsafe string Counter_TimeFormatPart(int amount, string name, int* counter, bool last)
        {
            // *counter is -1 until a part is written. The first part sets it to 1, and each later
            // part takes one, so at most two parts appear. Leading zero amounts are skipped unless
            // last is set. Example: 0 days, 2 hours, 1 minute, 5 seconds gives "2 hours, 1
            // minute".
            string Part = "";

            if (*counter > 0 || (*counter == -1 && (amount > 0 || last)))
            {
                if (*counter != -1)
                {
                    *counter -= 1;
                    Part += ", ";
                }
                else
                {
                    *counter = 1;
                }
                Part += amount + " " + name;
                // The plural "s" is added for every amount except 1, including 0.
                if (amount != 1)
                {
                    Part += "s";
                }
            }
            return Part;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
        }

        /* Ends the timer resolution period and closes the device connection */
        private unsafe void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // 7777u marks that no timer period is active, so timeEndPeriod is only called
            // otherwise.
            if (Module1.bSeSoTimerHandle != 7777u)
            {
                Module1.timeEndPeriod(Module1.bSeSoTimerHandle);
            }

            if (Module1.ftHandle != null)
            {
                // The port is reset before it is closed. The handle is then set to null so a
                // repeated close skips this block.
                Module1.FT_ResetPort(Module1.ftHandle);
                Module1.FT_Close(Module1.ftHandle);
                Module1.ftHandle = null;
            }
        }

        private void timer_com_Tick(object sender, EventArgs e)
        {
            CommunicationManagement();
        }
    }

}
