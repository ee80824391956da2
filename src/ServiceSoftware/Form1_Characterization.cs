/*
 * Handles the auto characterization, lookup-table and signal generator parts of the form. The
 * characterization is polled: after the start button sets AC_Running, the progress and status
 * readers run until the status leaves Running, and a Done status sets AC_MatrixPending so
 * UpdateMatrix reads the points and results once. A lookup table is loaded from a CSV into
 * LUT_Samples and then written in chunks of ten parameter writes per call of LUT_DownloadManager,
 * ending with the sample count. The signal generator part converts millisecond entries into cycle
 * counts and copies the values onto the graph labels of the chosen function.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace ServiceSoftware
{
    public partial class Form1 : Form
    {
        /* Auto characterization: device ids 53000..53054 (spec.md) */
        private bool AC_Running;        /* measurement started or running: poll progress and status */
        /// <summary>
        /// Cleared again only when every point and result has been read, so a failed read retries
        /// all of them.
        /// </summary>
        private bool AC_MatrixPending;  /* measurement done: read points and results once */

        private bool AutoCharacterization_UpdateProgressBar()
        {
            uint v;
            /* wait until AutoCharacterization_ButtonClick has sent the start; read once more after the end, which can
               come between the progress and the status read */
            if (!(AC_Running || AC_MatrixPending) || Module1.isStartMeasurement_Status)
                return false;
            // A failed read returns true and leaves the flags as they are, so polling goes on.
            if (!COM_ReadPar(53001, 1, out v))
                return true;
            // The device value is clamped to 100 so the progress bar never gets a value above its
            // range.
            progressBar_AutoCharacterization.Value = (int)Math.Min(v, 100u);
            return false;
        }

        private bool AutoCharacterization_UpdateTuningStatus()
        {
            uint v;
            if (!AC_Running || Module1.isStartMeasurement_Status)
                return false;
            if (!COM_ReadPar(53002, 1, out v))
                return true;
            string[] names = { "Idle", "Running", "Done", "Error" };
            label_AutoCharacterization_Status.Text = v < 4 ? names[v] : "Unknown (" + v + ")";
            // Running keeps polling; Idle, Error and unknown values stop it without reading
            // results, and only Done (2) queues them.
            if (v == 1)
                return false;
            AC_Running = false;
            AC_MatrixPending = (v == 2);
            return true; /* points and results are read in the next pass */
        }

        private void AutoCharacterization_UpdateMatrix()
        {
            uint v;
            if (!AC_MatrixPending)
                return;
            // Ids 53010..53029 are currents for label_I1..label_I20 and 53030..53049 voltages for
            // label_V1..label_V20: k = 25 reads 53035 into label_V6.
            for (int k = 0; k < 40; k++)
            {
                if (!COM_ReadPar(53010 + k, 1, out v))
                    return;
                string name = (k < 20 ? "label_I" : "label_V") + (k % 20 + 1);
                PAR_Control(name).Text = PAR_Format(ParType.Float, v);
            }
            foreach (ParEntry p in PAR_Table)
            {
                // PAR_Read is only called for entries with the IVCURVE_CALC_ prefix, since &&
                // stops at the name test.
                if (p.Name.StartsWith("IVCURVE_CALC_") && !PAR_Read(p))
                    return;
            }
            AC_MatrixPending = false;
        }

        private void button_AutoCharacterization_Start_Click(object sender, EventArgs e)
        {
            progressBar_AutoCharacterization.Value = 0;
            label_AutoCharacterization_Status.Text = "Starting";
            // Drops any unread result of an earlier run so it cannot overwrite the new one.
            AC_MatrixPending = false;
            AC_Running = true;
            Module1.isStartMeasurement_Status = true;
        }

        private void button_AutoCharacterization_Linear_Apply_Click(object sender, EventArgs e)
        {
            // Copies the computed values shown in the labels into the parameter text boxes;
            // nothing is written to the device here.
            textBox_PAR_IVCURVE_OUTPUT_RESISTANCE.Text = label_PAR_IVCURVE_CALC_OUTPUT_RESISTANCE.Text;
            textBox_PAR_IVCURVE_VOLTAGE_OFFSET.Text = label_PAR_IVCURVE_CALC_VOLTAGE_OFFSET.Text;
        }

        private void button_AutoCharacterization_NonLinear_Apply_Click(object sender, EventArgs e)
        {
            textBox_PAR_IVCURVE_SATURATION_CURRENT.Text = label_PAR_IVCURVE_CALC_SATURATION_CURRENT.Text;
            textBox_PAR_IVCURVE_THERMAL_VOLTAGE.Text = label_PAR_IVCURVE_CALC_THERMAL_VOLTAGE.Text;
            textBox_PAR_IVCURVE_SERIES_RESISTANCE.Text = label_PAR_IVCURVE_CALC_SERIES_RESISTANCE.Text;
        }

        /* Lookup table: samples to 50000+i, count to 52000 */
        private float[] LUT_Samples;
        /// <summary>
        /// Next position to write; positions 0..Length-1 are samples and position Length is the
        /// count write.
        /// </summary>
        private int LUT_Pos;

        /* Chooses and loads the lookup-table CSV (for button_LUT_LoadCSVFile) */
        private void LUT_LoadCSVFile()
        {
            if (openFileDialog_LUT.ShowDialog() == DialogResult.OK)
                LUT_LoadCSV(openFileDialog_LUT.FileName);
        }

        /// <summary>
        /// Loads a CSV of samples: one per line, either "value" or "index;value" (invariant culture,
        /// empty lines skipped, 1..2000 samples). A bad file is refused with LUT_ErrorMsg.
        /// </summary>
        private bool LUT_LoadCSV(string path)
        {
            // A refused file leaves the samples loaded before unchanged.
            var list = new System.Collections.Generic.List<float>();
            string[] lines;
            try
            {
                lines = File.ReadAllLines(path);
            }
            catch (Exception ex)
            {
                LUT_ErrorMsg("Cannot read the file: " + ex.Message);
                return false;
            }
            for (int n = 0; n < lines.Length; n++)
            {
                string s = lines[n].Trim();
                if (s.Length == 0)
                    continue;
                float f;
                // Only the text after the last ';' is parsed, or the whole line without one:
                // "3;1.5" gives 1.5; the index is not checked and samples keep file order.
                if (!float.TryParse(s.Substring(s.LastIndexOf(';') + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                {
                    // The line number counts empty lines too, so it matches the file.
                    LUT_ErrorMsg("Line " + (n + 1) + " is not a sample: " + s);
                    return false;
                }
                list.Add(f);
            }
            if (list.Count == 0 || list.Count > 2000)
            {
                LUT_ErrorMsg("The file must hold 1 to 2000 samples (found " + list.Count + ").");
                return false;
            }
            // A running download stops and restarts from position 0 on the next request with the
            // new data.
            Module1.isLUT_Request = false;
            LUT_Samples = list.ToArray();
            LUT_Pos = 0;
            progressBar_LUT_Download.Value = 0;
            label_LUT_Download_Info.Text = LUT_Samples.Length + " samples loaded";
            return true;
        }

        private void LUT_DownloadManager()
        {
            if (!Module1.isLUT_Request)
                return;
            if (LUT_Samples == null)
            {
                Module1.isLUT_Request = false;
                LUT_ErrorMsg("Load a CSV file first.");
                return;
            }
            int n = LUT_Samples.Length;
            // A table of n samples takes n + 1 writes: with n = 25 the calls cover positions 0-9,
            // 10-19 and 20-25.
            for (int k = 0; k < 10 && LUT_Pos <= n; k++, LUT_Pos++)
            {
                // A sample is sent as the raw bits of its float, not as a converted integer.
                bool ok = LUT_Pos < n
                    ? COM_WritePar(50000 + LUT_Pos, 1, BitConverter.ToUInt32(BitConverter.GetBytes(LUT_Samples[LUT_Pos]), 0))
                    : COM_WritePar(52000, 1, (uint)n);
                if (!ok)
                {
                    Module1.isLUT_Request = false;
                    // After a failure the next request starts again from the first sample.
                    LUT_Pos = 0;
                    label_LUT_Download_Info.Text = "Download failed";
                    LUT_ErrorMsg("Download failed: " + COM_ErrorText());
                    return;
                }
            }
            // Divides by n + 1 to count the final count write: after the first call of 25 samples,
            // 10 * 100 / 26 gives 38.
            progressBar_LUT_Download.Value = Math.Min(100, LUT_Pos * 100 / (n + 1));
            label_LUT_Download_Info.Text = Math.Min(LUT_Pos, n) + " of " + n + " samples downloaded";
            if (LUT_Pos > n)
            {
                Module1.isLUT_Request = false;
                LUT_Pos = 0;
            }
        }

        /* ms text -> cycles text; false on invalid input */
        private bool SG_MsToCycles(TextBox ms, TextBox cycles, bool custom)
        {
            double d;
            // An empty field counts as valid and leaves its cycles as they are.
            if (ms.Text.Trim().Length == 0)
                return true; /* unused field */
            if (!double.TryParse(ms.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out d) || d < 0)
                return false;
            // Math.Round rounds halves to even: with a cycle duration of 0.5, 2.25 gives 4.5 and
            // becomes 4.
            cycles.Text = Math.Round(d / SignalGenerator_GetCycleDuration(custom)).ToString(CultureInfo.InvariantCulture);
            return true;
        }

        private void button_LUT_Interval_Calculate_Click(object sender, EventArgs e)
        {
            // Unlike SG_MsToCycles, an empty interval is reported as an error here.
            if (textBox_PAR_LUT_INTERVAL_MS.Text.Trim().Length == 0
                || !SG_MsToCycles(textBox_PAR_LUT_INTERVAL_MS, textBox_PAR_LUT_INTERVAL_CYCLES, false))
                LUT_ErrorMsg("Invalid interval: enter a time in ms.");
        }

        /* Signal generator */
        private readonly Label SG_Tmp = new Label();

        /* kind 0: current, 1: preset time, 2: custom time */
        private void SG_Copy(TextBox src, Label dest, int kind)
        {
            double d;
            // A value that is not a number shows "-" on the graph instead of being copied.
            if (!double.TryParse(src.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                dest.Text = "-";
                return;
            }
            SG_Tmp.Text = src.Text;
            if (kind == 0)
                SignalGenerator_CopyGraphCurrent(SG_Tmp, dest);
            else
                SignalGenerator_CopyGraphTime(SG_Tmp, dest, kind == 2);
        }

        private void button_SignalGenerator_Time_Calculate_Click(object sender, EventArgs e)
        {
            // Uses & instead of && so all five fields are converted even after one fails.
            if (!(SG_MsToCycles(textBox_PAR_SIGGEN_PRESET_SIGNAL_MS, textBox_PAR_SIGGEN_PRESET_SIGNAL_CYCLES, false)
                & SG_MsToCycles(textBox_PAR_SIGGEN_CUSTOM_HIGH_MS, textBox_PAR_SIGGEN_CUSTOM_HIGH_CYCLES, true)
                & SG_MsToCycles(textBox_PAR_SIGGEN_CUSTOM_LOW_MS, textBox_PAR_SIGGEN_CUSTOM_LOW_CYCLES, true)
                & SG_MsToCycles(textBox_PAR_SIGGEN_CUSTOM_RISE_MS, textBox_PAR_SIGGEN_CUSTOM_RISE_CYCLES, true)
                & SG_MsToCycles(textBox_PAR_SIGGEN_CUSTOM_FALL_MS, textBox_PAR_SIGGEN_CUSTOM_FALL_CYCLES, true)))
                MessageBox.Show("Some times are not valid numbers in ms; their cycles were not changed.",
                    "Signal Generator Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            // Redraws the graph labels with the new cycle values.
            comboBox_PAR_SIGGEN_FUNCTION_SelectedIndexChanged(null, null);
        }

        private void comboBox_PAR_SIGGEN_FUNCTION_SelectedIndexChanged(object sender, EventArgs e)
        {
            int sel = comboBox_PAR_SIGGEN_FUNCTION.SelectedIndex; /* None, Sine, Square, Triangle, Custom */
            PictureBox[] pics = { pictureBox_SignalGeneratorNone, pictureBox_SignalGeneratorSine,
                pictureBox_SignalGeneratorSquare, pictureBox_SignalGeneratorTriangle, pictureBox_SignalGeneratorCustom };
            for (int i = 0; i < pics.Length; i++)
                SignalGenerator_GraphSetVisible(new Control[] { pics[i] }, i == (sel < 0 ? 0 : sel));
            Control[] custom = { label_PAR_SIGGEN_CUSTOM_HIGH_GRAPH, label_PAR_SIGGEN_CUSTOM_LOW_GRAPH,
                label_PAR_SIGGEN_CUSTOM_RISE_GRAPH, label_PAR_SIGGEN_CUSTOM_FALL_GRAPH };
            SignalGenerator_GraphSetVisible(new Control[] { label_PAR_SIGGEN_CURRENT_HIGH_GRAPH, label_PAR_SIGGEN_CURRENT_LOW_GRAPH }, sel > 0);
            SignalGenerator_GraphSetVisible(new Control[] { label_PAR_SIGGEN_PRESET_SIGNAL_GRAPH }, sel > 0 && sel < 4);
            SignalGenerator_GraphSetVisible(custom, sel == 4);
            // With None or no selection the labels are hidden, so they are not refreshed.
            if (sel <= 0)
                return;
            SG_Copy(textBox_PAR_SIGGEN_CURRENT_HIGH, label_PAR_SIGGEN_CURRENT_HIGH_GRAPH, 0);
            SG_Copy(textBox_PAR_SIGGEN_CURRENT_LOW, label_PAR_SIGGEN_CURRENT_LOW_GRAPH, 0);
            SG_Copy(textBox_PAR_SIGGEN_PRESET_SIGNAL_CYCLES, label_PAR_SIGGEN_PRESET_SIGNAL_GRAPH, 1);
            SG_Copy(textBox_PAR_SIGGEN_CUSTOM_HIGH_CYCLES, label_PAR_SIGGEN_CUSTOM_HIGH_GRAPH, 2);
            SG_Copy(textBox_PAR_SIGGEN_CUSTOM_LOW_CYCLES, label_PAR_SIGGEN_CUSTOM_LOW_GRAPH, 2);
            SG_Copy(textBox_PAR_SIGGEN_CUSTOM_RISE_CYCLES, label_PAR_SIGGEN_CUSTOM_RISE_GRAPH, 2);
            SG_Copy(textBox_PAR_SIGGEN_CUSTOM_FALL_CYCLES, label_PAR_SIGGEN_CUSTOM_FALL_GRAPH, 2);
        }
    }
}
