using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ServiceSoftware.Tests
{
    /* Auto characterization, lookup table, signal generator */
    public class CharacterizationTests
    {
        /// <summary>
        /// Both Apply buttons must copy the calculated results into the editable boxes once the run
        /// has finished.
        /// </summary>
        [Fact]
        public void AutoCharacterization_Reaches100_ApplyCopiesValues()
        {
            using (var app = new App())
            {
                app.StartDevice();
                app.Connect();
                app.Click("button_AutoCharacterization_Start");
                // The series resistance label showing "0.2" marks the end of the run. The
                // progress, status and I20/V20 checks below rely on this wait, which is limited to
                // 15 s.
                app.Until(() => app.Text("label_PAR_IVCURVE_CALC_SERIES_RESISTANCE") == "0.2", 15, "characterization results");
                Assert.Equal(100, app.Get<ProgressBar>("progressBar_AutoCharacterization").Value);
                Assert.Equal("Done", app.Text("label_AutoCharacterization_Status"));
                Assert.Equal("10", app.Text("label_I20"));
                Assert.NotEqual("0", app.Text("label_V20"));
                // Both Apply buttons are clicked before checking, so the test does not tie either
                // copied value to one particular button.
                app.Click("button_AutoCharacterization_Linear_Apply");
                app.Click("button_AutoCharacterization_NonLinear_Apply");
                Assert.Equal(app.Text("label_PAR_IVCURVE_CALC_OUTPUT_RESISTANCE"), app.Text("textBox_PAR_IVCURVE_OUTPUT_RESISTANCE"));
                Assert.Equal("0.2", app.Text("textBox_PAR_IVCURVE_SERIES_RESISTANCE"));
            }
        }

        [Fact]
        public void LookupTable_50Samples_Downloaded()
        {
            using (var app = new App())
            {
                app.StartDevice();
                app.Connect();
                // Builds 50 rows of "i;i*0.5" ending in CRLF, for example "3;1.5", with "49;24.5"
                // as the last row.
                string csv = string.Concat(Enumerable.Range(0, 50).Select(i => i + ";" + (i * 0.5) + "\r\n"));
                Assert.True((bool)app.Call("LUT_LoadCSV", App.TempFile(csv)));
                app.Call("button_LUT_Download_Click_1", null, System.EventArgs.Empty);
                // The transfer is over once isLUT_Request clears, within 10 s.
                app.Until(() => !Module1.isLUT_Request, 10, "download");
                Assert.Equal(100, app.Get<ProgressBar>("progressBar_LUT_Download").Value);
                Assert.Equal("50 of 50 samples downloaded", app.Text("label_LUT_Download_Info"));
                Assert.Equal(50u, app.Dev.GetValue(52000, 1));
                // The raw value at 50049 is read back bit for bit as a float and must equal the
                // last row's 24.5 (49 × 0.5).
                Assert.Equal(24.5f, System.BitConverter.ToSingle(System.BitConverter.GetBytes(app.Dev.GetValue(50049, 1)), 0));
            }
        }

        [Fact]
        public void LookupTable_BadCsv_Refused()
        {
            using (var app = new App())
            {
                Assert.False((bool)app.Call("LUT_LoadCSV", App.TempFile("1.0\r\nabc\r\n")));
                Assert.Contains("Lookup Table Error: Line 2 is not a sample", app.Messages[0]);
            }
        }

        [Fact]
        public void SignalGenerator_FunctionShowsGraphAndLabels()
        {
            using (var app = new App())
            {
                app.Set("textBox_PAR_SIGGEN_CURRENT_HIGH", "1.5");
                app.Set("textBox_PAR_SIGGEN_CURRENT_LOW", "0.05");
                app.Set("textBox_PAR_SIGGEN_PRESET_SIGNAL_MS", "9.142856");
                app.Get<ComboBox>("comboBox_PAR_SIGGEN_FUNCTION").SelectedIndex = 2;
                app.Click("button_SignalGenerator_Time_Calculate");
                Assert.Equal("100", app.Text("textBox_PAR_SIGGEN_PRESET_SIGNAL_CYCLES"));
                Assert.True(app.Shown("pictureBox_SignalGeneratorSquare"));
                Assert.False(app.Shown("pictureBox_SignalGeneratorSine"));
                Assert.Equal("1.5 A", app.Text("label_PAR_SIGGEN_CURRENT_HIGH_GRAPH"));
                // Values under 1 A are shown in mA with one decimal (0.05 A becomes "50.0 mA").
                // The time is rounded to three decimals (9.142856 becomes "9.143 ms").
                Assert.Equal("50.0 mA", app.Text("label_PAR_SIGGEN_CURRENT_LOW_GRAPH"));
                Assert.Equal("9.143 ms", app.Text("label_PAR_SIGGEN_PRESET_SIGNAL_GRAPH"));
                Assert.False(app.Shown("label_PAR_SIGGEN_CUSTOM_HIGH_GRAPH"));
            }
        }
    }
}
