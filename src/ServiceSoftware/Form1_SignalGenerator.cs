using System;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace ServiceSoftware
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Sets the visible state of all provided graphical components (normarlly inside of the signal myTraces tab)
        /// </summary>
        /// <param name="graph_components"> Graphical components</param>
        /// <param name="visible">Value which will be set to the components visible property</param>
        void SignalGenerator_GraphSetVisible(Control[] graph_components, bool visible)
        {
            int i;

            for (i = 0; i < graph_components.Length; i++)
            {
                graph_components[i].Visible = visible;
            }
        }

        /// <summary>
        /// Copy label content from one label to Destination Label including Unit conversion (to make sure one unit is used (A, ms, etc.)
        /// </summary>
        /// <param name="Src">The label that should be copied </param>
        /// <param name="Dest">The label into which Src should be copied</param>
        void SignalGenerator_CopyGraphCurrent(Label Src, Label Dest)
        {
            /* don't use ".Tag", because it is not set e.g. when the Signal is Pulsed  (cause the uI label text is not updated automatically) */
            double val = Convert.ToDouble(Src.Text);
            var unit = "A";

            if (val < 0.1)
            {
                val *= 1000;
                unit = "mA";
            }

            Dest.Text = val.ToString("F1") + " " + unit;
        }

        /// <summary>
        /// Copy label content from one label to Destination Label including Unit conversion (to make sure one unit is used (A, ms, etc.))
        /// </summary>
        /// <param name="Src">The label that should be copied </param>
        /// <param name="Dest">The label into which Src should be copied</param>
        void SignalGenerator_CopyGraphTime(Label Src, Label Dest, bool signal_is_custom)
        {
            double time_ms;

            double cycle_duration_ms = SignalGenerator_GetCycleDuration(signal_is_custom);

            time_ms = (Convert.ToDouble(Src.Text) * cycle_duration_ms);

            var unit = "ms";

            if (time_ms >= 10000)
            {
                time_ms /= 1000;
                unit = "s";
            }

            Dest.Text = time_ms.ToString("F3") + " " + unit;
        }
      
       /// <summary>
       /// Duration of one graph sample in ms
       /// </summary>
       /// <param name="signal_is_custom">True if the custom signal is shown</param>
       double SignalGenerator_GetCycleDuration(bool signal_is_custom)
        {
            if (signal_is_custom == true)
            {
                return 0.02285714;
            }
            return 0.09142856;
        }

    }
}
