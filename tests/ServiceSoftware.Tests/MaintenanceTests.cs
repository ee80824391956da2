/*
 * Tests the firmware update, the readout protection level, the task statistics page and a refused
 * licence. An update file is a temp file with a header line LDDFW;type;version followed by record
 * lines. It is started either over TCP with Bootloader|Start or with the UpdateDevice button.
 * Progress is polled with Bootloader|Get Status or seen in shown messages. Device parameter 102
 * holds the firmware version, with 130 shown as 1.30, and parameter 108 holds the protection
 * level.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ServiceSoftware.Tests
{
    /* Firmware update, readout protection level, FreeRTOS statistics, licence */
    public class MaintenanceTests
    {
        /// <summary>
        /// A record line that is repeated to make a valid file body. The shorter :0102FF line in
        /// the failure case below triggers the CRC error instead.
        /// </summary>
        const string Record = ":0102030405F1\r\n";

        [Theory]
        [InlineData(120)]
        [InlineData(90)] /* too old: the wrong-version state, updated from there */
        public void Firmware_GoodFileOverTcp_Done(int fw)
        {
            using (var app = new App(true))
            {
                // After Done|100|, the device reports version 130, and the form must identify it
                // again within 5 s as connected with 1.30.
                app.StartDevice(1500, fw);
                app.Connect();
                string path = App.TempFile("LDDFW;1500;130\r\n" + string.Concat(Enumerable.Repeat(Record, 20)));
                Assert.Equal("OK", app.Tcp("Bootloader|Start|" + path));
                app.Until(() => app.Tcp("Bootloader|Get Status").StartsWith("Done"), 20, "update done");
                Assert.Equal("Done|100|", app.Tcp("Bootloader|Get Status"));
                Assert.Equal(130u, app.Dev.GetValue(102, 1));
                app.Until(() => Module1.isDeviceConnected, 5, "identify");
                Assert.Equal("1.30", app.Text("label_uc_Version"));
                Assert.Equal("Connected", app.Text("label_status"));
            }
        }

        /// <summary>
        /// The first file names type 1600 while the device is type 1500; the second ends with a
        /// damaged record. In both cases the version stays 120 and the bootloader flag ends
        /// cleared.
        /// </summary>
        [Theory]
        [InlineData("LDDFW;1600;130\r\n" + Record, "does not match")]
        [InlineData("LDDFW;1500;130\r\n" + Record + ":0102FF\r\n", "CRC error")]
        public void Firmware_OtherDeviceOrDamagedRecord_Error(string file, string error)
        {
            using (var app = new App())
            {
                app.StartDevice();
                app.Connect();
                app.Set("textBox_BootloaderPath", App.TempFile(file));
                app.Click("button_UpdateDevice");
                app.Until(() => app.Messages.Count > 0, 20, "error message");
                Assert.Contains(error, app.Messages[0]);
                Assert.Equal(120u, app.Dev.GetValue(102, 1));
                Assert.False(Module1.isBootloader_Running);
            }
        }

        [Fact]
        public void ReadoutLevel_Set1_Reads1()
        {
            using (var app = new App(true))
            {
                app.StartDevice();
                app.Connect();
                // These asserts follow the clicks without Pass, so each protection level action
                // must finish within its click.
                app.Click("button_SetRdpLevel1");
                Assert.Contains("Successful", app.Messages[0]);
                app.Click("button_ReadRdpLevel");
                Assert.Equal("1", app.Text("label_RdpLevelOutput"));
                // TCP names levels as RDP Level n. Setting level 2 shows up as 2 in parameter 108.
                Assert.Equal("RDP Level 1", app.Tcp("JTAG RDP|Get RDP Level"));
                Assert.Equal("OK", app.Tcp("JTAG RDP|Set RDP Level|RDP Level 2"));
                Assert.Equal(2u, app.Dev.GetValue(108, 1));
            }
        }

        [Fact]
        public void FreeRtosStatistics_LoadsAndChanges()
        {
            using (var app = new App())
            {
                app.StartDevice();
                app.Connect();
                app.Click("button_LoadFreeRtosStatistics");
                app.Pass();
                string first = app.Text("textBox_FreeRtosStatistics");
                Assert.StartsWith("Task", first);
                // The second load must differ from the first, so each click fetches fresh
                // statistics, which start with a Task header.
                app.Click("button_LoadFreeRtosStatistics");
                app.Pass();
                Assert.NotEqual(first, app.Text("textBox_FreeRtosStatistics"));
            }
        }

        [Fact]
        public void Licence_Refused_FeaturesStayLocked()
        {
            using (var app = new App())
            {
                app.StartDevice();
                app.Connect();
                // The device refuses this key, and the message carries the device error name.
                // After one more Pass, the status labels show the refusal, and both feature pages
                // have no parent, so they are not on any tab control.
                app.Set("textBox_PAR_FKU_STORE", "ABCD-EFGH-1234");
                app.Click("button_Apply_License");
                app.Pass();
                Assert.Contains("Feature License Error: The licence key was not accepted: EER_PAR_OUT_OF_RANGE", app.Messages[0]);
                app.Pass();
                Assert.Equal("Invalid key entered", app.Text("label_PAR_FKU_STATUS"));
                Assert.Equal("Locked", app.Text("label_PAR_FKU_LPC_Status"));
                Assert.Equal("Locked", app.Text("label_PAR_FKU_FeedForward_Status"));
                Assert.Null(app.Get<TabPage>("tabPage_LightPowerControl").Parent);
                Assert.Null(app.Get<TabPage>("tabPage_LoadCharacterization").Parent);
            }
        }
    }
}
