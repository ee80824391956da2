/*
 * Drives the main form through the App fixture against a started device, and checks reading,
 * writing and range checking of the configuration and the monitor page. Each test starts the
 * device and connects. It then acts either by clicking a form button or by sending a text command
 * through app.Tcp. Finally it asserts on control texts, shown messages and the values the device
 * holds. Pass is called between an action and the asserts that depend on its result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace ServiceSoftware.Tests
{
    /* Read and write configuration, out-of-range input, monitoring */
    public class ConfigTests
    {
        [Fact]
        public void ReadConfig_ButtonAndTcp_FillInputsAndLabels()
        {
            using (var app = new App(true))
            {
                app.StartDevice();
                app.Connect();
                // Both the input box and its label are emptied first, so the asserts after the
                // click can only pass if the read filled them again.
                app.Set("textBox_PAR_LDD_NOM_CURRENT", "");
                app.Set("label_PAR_LDD_NOM_CURRENT", "");
                app.Click("button_ReadConfig");
                app.Pass();
                Assert.Equal("1", app.Text("textBox_PAR_LDD_NOM_CURRENT"));
                Assert.Equal("1", app.Text("label_PAR_LDD_NOM_CURRENT"));
                // The output-enable label shows a word such as Off rather than the raw number.
                Assert.Equal("Off", app.Text("label_PAR_LDD_OUTPUT_EN"));
                // The box is emptied again so that the TCP Read Config command is seen to refill
                // it on its own, without the button.
                app.Set("textBox_PAR_LDD_PID_KP", "");
                Assert.Equal("OK", app.Tcp("Read Config"));
                Assert.Equal("0.5", app.Text("textBox_PAR_LDD_PID_KP"));
            }
        }

        [Fact]
        public void WriteConfig_SavedValueSurvivesDeviceReset()
        {
            using (var app = new App(true))
            {
                app.StartDevice();
                app.Connect();
                app.Set("textBox_PAR_LDD_NOM_CURRENT", "2.5");
                app.Click("button_WriteConfig");
                app.Pass();
                Assert.Empty(app.Messages);
                // The nominal current box lands in device parameter 2001, read back as a float:
                // typing 2.5 gives 2.5f.
                Assert.Equal(2.5f, app.DevFloat(2001));
                Assert.Equal("OK", app.Tcp("Reset LDD"));
                // First wait for the reset to show as pending, then for a link with nothing
                // pending. Waiting only for connected could pass on the link from before the
                // reset.
                app.Until(() => Module1.isResetPending, 5, "reset");
                app.Until(() => Module1.isDeviceConnected && !Module1.isResetPending, 10, "reconnect after reset");
                // The same value after the reset and reconnect shows that the write outlasted the
                // reset, and the label is refilled from the device.
                Assert.Equal(2.5f, app.DevFloat(2001));
                Assert.Equal("2.5", app.Text("label_PAR_LDD_NOM_CURRENT"));
                app.Set("textBox_PAR_LDD_PID_KP", "0.75");
                // Write Config over TCP takes the current box values as the button does. PID KP
                // goes to parameter 2020.
                Assert.Equal("OK", app.Tcp("Write Config"));
                Assert.Equal(0.75f, app.DevFloat(2020));
            }
        }

        [Fact]
        public void OutOfRangeInput_ColouredAndRefused()
        {
            using (var app = new App(true))
            {
                app.StartDevice();
                app.Connect();
                var box = app.Get<TextBox>("textBox_PAR_LDD_NOM_CURRENT");
                // 99 lies above the 0 to 10 limit of parameter 2001 (see ControlTests). The box is
                // recoloured after Pass, without any click.
                box.Text = "99";
                app.Pass();
                Assert.NotEqual(SystemColors.Window, box.BackColor);
                // The write is refused as a whole: an error message is shown and parameter 2001
                // keeps its value of 1.
                app.Click("button_WriteConfig");
                app.Pass();
                Assert.Contains("Write Configuration Error", app.Messages[0]);
                Assert.Equal(1f, app.DevFloat(2001));
                // Set Parameter names a value by its page, group and label path. -1 is below the
                // range and refused. The accepted 3 also returns the box to the window colour, so
                // the command updates the box as well.
                Assert.Equal("Error value out of Range", app.Tcp("Set Parameter|Operation.Nominal Output Current Values.Set Current|-1"));
                Assert.Equal("OK", app.Tcp("Set Parameter|Operation.Nominal Output Current Values.Set Current|3"));
                Assert.Equal(SystemColors.Window, box.BackColor);
            }
        }

        [Fact]
        public void Monitor_ShowsValuesStatusCountersIdGpioAndFlash()
        {
            using (var app = new App(true))
            {
                app.StartDevice();
                app.Connect();
                // Index 1 of the output-enable box, written together with a nominal current of
                // 1.5, is what the Running status and the 1.5 A actual current below depend on.
                app.Get<ComboBox>("comboBox_PAR_LDD_OUTPUT_EN").SelectedIndex = 1;
                app.Set("textBox_PAR_LDD_NOM_CURRENT", "1.5");
                app.Click("button_WriteConfig");
                app.Pass();
                // Right after a write, Reset stays disabled and IsFlashReady answers No. The test
                // waits up to 5 s for the button before expecting Yes.
                Assert.False(app.Get<Button>("button_Reset").Enabled);
                Assert.Equal("No", app.Tcp("IsFlashReady"));
                app.Until(() => app.Get<Button>("button_Reset").Enabled, 5, "flash ready");
                Assert.Equal("Yes", app.Tcp("IsFlashReady"));
                Assert.Equal("1.5", app.Tcp("Get Parameter|Monitor.Output Stage Monitoring.Actual Output Current"));
                Assert.Equal("1.5 A", app.Text("label_Bar_ActCurrent"));
                Assert.Equal("Running", app.Text("label_DriverStatus"));
                Assert.Equal("No error", app.Text("label_ErrorDescription"));
                // The remaining labels show monitor values as the form formats them: operating
                // time as days and hours, the unique ID as three dash-separated groups of eight
                // hex digits, and each GPIO input as 0 or 1.
                Assert.Equal("24.1", app.Text("label_PAR_MPWR"));
                Assert.StartsWith("1 day, 2 hours", app.Text("label_PAR_CTR_OPERATING_T"));
                Assert.Equal("3A0F1C22-13504E41-20373839", app.Text("label_UniqueId"));
                Assert.Equal("1", app.Text("label_PAR_PBC_GPIO1_InputState"));
                Assert.Equal("0", app.Text("label_PAR_PBC_GPIO2_InputState"));
                Assert.Equal("1", app.Text("label_PAR_PBC_GPIO3_InputState"));
            }
        }
    }
}
