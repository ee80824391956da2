/*
 * Checks the monitor logger and its CSV export, the configuration file round trip and the mepar
 * parameter string. The logger test sets a 0.2 s interval, waits for rows in dataTable_Monitor and
 * writes them out with CSV_DataTableToCSVFile. The config test exports a file over TCP, edits it
 * and imports it with and without the expert calibration box ticked. The mepar test builds the
 * string with PAR_Config, sends it through the form and checks the device value.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ServiceSoftware.Tests
{
    /* Monitor log and CSV, configuration file export/import, mepar */
    public class FileTests
    {
        [Fact]
        public void MonitorLog_RowPerInterval_CsvHeaderAndRows()
        {
            using (var app = new App())
            {
                app.StartDevice();
                app.Connect();
                var t = app.Get<DataTable>("dataTable_Monitor");
                app.Set("textBox_MonitorLoggingInterval", "0.2");
                app.Click("button_SetMonitorlogIntervall");
                // Clearing after the interval change starts the count from zero at the new rate,
                // so 5 rows within 2 s must come from the 0.2 s timer.
                app.Click("button_ClearMonitorData");
                Assert.Equal("0.2 s", app.Text("label_MonitorLoggingInterval"));
                app.Until(() => t.Rows.Count >= 5, 2, "5 rows at 0.2 s");
                // The entry counter label mirrors the table's row count.
                Assert.Equal(t.Rows.Count.ToString(), app.Text("label_Logger_AnzEntries"));
                string path = App.TempFile();
                app.Call("CSV_DataTableToCSVFile", t, path, false);
                string[] lines = File.ReadAllLines(path);
                // The file holds one header line plus one line per row, with fields split on ';'.
                Assert.Equal(t.Rows.Count + 1, lines.Length);
                // Column order is not fixed, so the header names are compared after sorting.
                Assert.Equal(new[] { "DriverStatus", "LDD_CURRENT_ACT_AVG", "LDD_VOLTAGE_ACT_AVG", "Time" }, lines[0].Split(';').OrderBy(x => x));
                // The first data row's DriverStatus field, found by its header position, reads
                // Ready.
                Assert.Equal("Ready", lines[1].Split(';')[lines[0].Split(';').ToList().IndexOf("DriverStatus")]);
                // With true as the third argument, the header also carries MPWR.
                app.Call("CSV_DataTableToCSVFile", t, path, true);
                Assert.Contains(";MPWR", File.ReadAllLines(path)[0]);
            }
        }

        [Fact]
        public void MonitorLog_BadInterval_Refused()
        {
            using (var app = new App())
            {
                int before = app.Get<Timer>("timer_SaveMoniData").Interval;
                string label = app.Text("label_MonitorLoggingInterval");
                // An interval of 0 is refused with a message, and both the timer interval and its
                // label keep their old values.
                app.Set("textBox_MonitorLoggingInterval", "0");
                app.Click("button_SetMonitorlogIntervall");
                Assert.Contains("Monitor Logging Interval: Enter the logging interval", app.Messages[0]);
                Assert.Equal(before, app.Get<Timer>("timer_SaveMoniData").Interval);
                Assert.Equal(label, app.Text("label_MonitorLoggingInterval"));
            }
        }

        [Fact]
        public void ConfigFile_ExportImport_ExpertCheckboxKeepsCalibration()
        {
            using (var app = new App(true))
            {
                app.StartDevice();
                app.Connect();
                string path = App.TempFile();
                Assert.Equal("OK", app.Tcp("Export Config|" + path));
                string text = File.ReadAllText(path);
                // Export writes NAME=value lines ending in CRLF. The replacements below match only
                // with those exact endings.
                Assert.Contains("LDD_NOM_CURRENT=1\r\n", text);
                Assert.Contains("EXTT_ADCADJ_A01=0\r\n", text);
                File.WriteAllText(path, text.Replace("LDD_NOM_CURRENT=1\r\n", "LDD_NOM_CURRENT=3.5\r\n").Replace("EXTT_ADCADJ_A01=0\r\n", "EXTT_ADCADJ_A01=9\r\n"));
                var keep = app.Get<CheckBox>("checkBox_ImportExpertSettings_EXTT");
                // With the box ticked, the import takes 3.5 for the nominal current but leaves
                // EXTT_ADCADJ_A01 at 0. Import Calibration for Ext Temp with Yes clears the tick,
                // so the next import loads 9.
                keep.Checked = true;
                Assert.Equal("OK", app.Tcp("Import Config|" + path));
                Assert.Equal("3.5", app.Text("textBox_PAR_LDD_NOM_CURRENT"));
                Assert.Equal("0", app.Text("textBox_PAR_EXTT_ADCADJ_A01"));
                Assert.Equal("OK", app.Tcp("Import Calibration|Ext Temp|Yes"));
                Assert.False(keep.Checked);
                Assert.Equal("OK", app.Tcp("Import Config|" + path));
                Assert.Equal("9", app.Text("textBox_PAR_EXTT_ADCADJ_A01"));
            }
        }

        [Fact]
        public void Mepar_CreatedAndSent_ChangesDevice()
        {
            using (var app = new App())
            {
                app.StartDevice();
                app.Connect();
                app.Set("textBox_PAR_LDD_NOM_CURRENT", "4.25");
                // meparData is emptied through reflection so that the asserted text can only come
                // from the PAR_Config calls that follow, made with 2 and then 10.
                typeof(Form1).GetField("meparData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(app.Form, "");
                app.Call("PAR_Config", 2);
                app.Call("PAR_Config", 10);
                string mepar = app.Get<string>("meparData");
                // A line such as 2001;1;F;4.25 starts with the same ID and instance that Read
                // MeComParameter takes.
                Assert.Contains("2001;1;F;4.25\r\n", mepar);
                app.Set("textBox_Send_mepar_FileString", mepar);
                app.Click("button_Send_mepar_String");
                app.Pass();
                Assert.Contains("values written", app.Messages.Last());
                Assert.Equal(4.25f, app.DevFloat(2001));
            }
        }
    }
}
