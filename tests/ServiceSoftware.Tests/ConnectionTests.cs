/*
 * Covers how the form finds, keeps, loses and regains a device link, plus the TCP command server
 * and the debug frame log. Most tests start a device through App, connect, and then break or
 * change something: they stop the device, put a fake listener on the device port, start another
 * device type, reset it or move it to a new bus address. They then check Module1's flags, the
 * status label, the panel colour and which buttons are enabled. The first test instead launches
 * the built program under mono and talks to its TCP server over a socket. Module1's flags are
 * static, so every test in the process shares them.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ServiceSoftware.Tests
{
    /* Start, connect, lost link, bad reply, wrong device, reset, address, TCP, debug */
    public class ConnectionTests
    {
        /* Starts the built program as the README does; USB, its start choice, reaches the stand-in */
        [Fact]
        public void Start_ProgramWithTcpArgument_FindsDevice()
        {
            // The device must already be listening on App.Port when the process starts.
            var dev = new LddDevice.Device(App.Port);
            dev.Start();
            // A second free port is taken for the program's own TCP server so that it cannot clash
            // with the device port.
            int port = App.FreePort();
            var info = new ProcessStartInfo("mono", "ServiceSoftware.exe -tcp " + port)
            {
                WorkingDirectory = Path.GetDirectoryName(typeof(ConnectionTests).Assembly.Location).Replace(Path.Combine("tests", "ServiceSoftware.Tests"), Path.Combine("src", "ServiceSoftware")),
                UseShellExecute = false
            };
            info.EnvironmentVariables["LDD_USB_PORT"] = App.Port.ToString();
            // Only the process id is kept. The finally block looks the process up by this id to
            // kill it.
            int pid = Process.Start(info).Id;
            try
            {
                TcpClient tcp = null;
                Stopwatch sw = Stopwatch.StartNew();
                // Connecting is retried every 200 ms while the program starts its server, and a
                // refused attempt raises SocketException. The same stopwatch keeps running into
                // the device wait below, so 30 s bounds both waits together.
                while (tcp == null)
                {
                    Assert.True(sw.Elapsed.TotalSeconds < 30, "Timed out waiting for the program's TCP server");
                    try
                    {
                        tcp = new TcpClient("127.0.0.1", port);
                    }
                    catch (SocketException)
                    {
                        Thread.Sleep(200);
                    }
                }
                var reader = new StreamReader(tcp.GetStream());
                // A command goes out in ASCII as '>' plus the text plus a carriage return. The
                // answer is read as one line, which also starts with '>', as the asserts show.
                Func<string, string> ask = cmd =>
                {
                    byte[] b = Encoding.ASCII.GetBytes(">" + cmd + "\r");
                    tcp.GetStream().Write(b, 0, b.Length);
                    return reader.ReadLine();
                };
                // Is Connected is polled until the answer is >OK, because the server may answer
                // before the device is found.
                while (ask("Is Connected") != ">OK")
                {
                    Assert.True(sw.Elapsed.TotalSeconds < 30, "Timed out waiting for the device");
                    Thread.Sleep(200);
                }
                Assert.Equal(">12345", ask("Get Parameter|Monitor.Firmware and Hardware Versions.Serial Number"));
                tcp.Close();
            }
            finally
            {
                // Kill and Stop run even when an assert fails, so neither the process nor the
                // device outlives the test.
                Process.GetProcessById(pid).Kill();
                dev.Stop();
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Connect_EthernetAndUsb_TurnsGreen(bool ethernet)
        {
            using (var app = new App())
            {
                app.StartDevice();
                // true selects Ethernet and false selects USB. Both must end with the same flags,
                // label, lime panel and firmware version text.
                app.Connect(ethernet);
                Assert.True(Module1.isDeviceConnected);
                Assert.Equal(ethernet, Module1.isEthernetSelected);
                Assert.Equal("Connected", app.Text("label_status"));
                Assert.Equal(Color.Lime, app.Get<Panel>("panel_connect").BackColor);
                Assert.Equal("1.20", app.Text("label_uc_Version"));
                app.Pass();
                Assert.True(app.Get<Button>("button_ReadConfig").Enabled);
            }
        }

        [Fact]
        public void LostLink_TurnsRed_ThenReconnects()
        {
            using (var app = new App())
            {
                app.StartDevice();
                app.Connect();
                // The device is stopped under a live link, and the red state is only checked after
                // two Pass calls.
                app.Dev.Stop();
                app.Pass();
                app.Pass();
                Assert.True(app.IsRed());
                Assert.Equal("Communication error with Device", app.Text("label_status"));
                Assert.False(app.Get<Button>("button_ReadConfig").Enabled);
                // Starting the device again needs no click: the form is expected to reconnect by
                // itself within 10 s.
                app.StartDevice();
                app.Until(() => Module1.isDeviceConnected, 10, "reconnect");
                Assert.Equal("Connected", app.Text("label_status"));
            }
        }

        /* A fake device on the program's port answers every frame with a bad checksum, or never (time-out):
           the first reply fails the link, so exactly one frame is asked */
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void BadChecksumOrTimeout_TurnsRed(bool answer)
        {
            // The listener takes App.Port, where the program looks for its device, so no other
            // device may run on that port during this test.
            var fake = new TcpListener(IPAddress.Loopback, App.Port);
            fake.Start();
            int frames = 0;
            // A background thread serves the single connection. Any exception, including the one
            // raised when finally stops the listener, ends it quietly, and IsBackground keeps it
            // from holding the process open.
            new Thread(() =>
            {
                try
                {
                    var s = fake.AcceptTcpClient().GetStream();
                    var sb = new StringBuilder();
                    // Bytes are gathered until a carriage return ends a frame. Each frame is
                    // counted, and the reply copies the four characters at offset 3 of the request
                    // between a fixed start and tail.
                    for (int b; (b = s.ReadByte()) >= 0;)
                    {
                        sb.Append((char)b);
                        if (b == '\r')
                        {
                            frames++;
                            byte[] r = Encoding.ASCII.GetBytes("!01" + sb.ToString(3, 4) + "0000000005DC0000\r");
                            // With answer false the frame is counted but never replied to, so the
                            // program runs into its time-out.
                            if (answer)
                            {
                                s.Write(r, 0, r.Length);
                            }
                            sb.Clear();
                        }
                    }
                }
                catch (System.Exception)
                {
                }
            }) { IsBackground = true }.Start();
            try
            {
                using (var app = new App())
                {
                    // Index 1 of the connection box together with the loopback IP sends the
                    // program to the fake listener. The address button then starts the attempt.
                    app.Get<ComboBox>("comboBox_ServiceSoftware_Connection").SelectedIndex = 1;
                    app.Set("textBox_Ethernet_IP", "127.0.0.1");
                    app.Click("button_SetDeviceAddressForServiceCom");
                    app.Pass();
                    Assert.Equal(1, frames);
                    Assert.False(Module1.isServiceComValid);
                    Assert.True(app.IsRed());
                    Assert.Equal("Communication error with Device", app.Text("label_status"));
                }
            }
            finally
            {
                fake.Stop();
            }
        }

        [Fact]
        public void WrongDevice_ShowsWrongVersion_ConfigButtonsOff()
        {
            using (var app = new App())
            {
                // Device type 1600 is rejected: the wrong-version flag is set instead of
                // connected, and both config buttons stay disabled.
                app.StartDevice(1600);
                app.Connect();
                app.Pass();
                Assert.True(Module1.isWrongVersionConnected);
                Assert.False(Module1.isDeviceConnected);
                Assert.Equal("Wrong device or firmware version", app.Text("label_status"));
                Assert.False(app.Get<Button>("button_ReadConfig").Enabled);
                Assert.False(app.Get<Button>("button_WriteConfig").Enabled);
            }
        }

        [Fact]
        public void ResetLdd_IsPending_ThenReconnects()
        {
            using (var app = new App(true))
            {
                app.StartDevice();
                app.Connect();
                // Is Connected answers OK before the reset, the pending state while it lasts, and
                // OK again after the reconnect.
                Assert.Equal("OK", app.Tcp("Is Connected"));
                // Reset is only enabled once the flash is ready, so the test waits for that before
                // clicking.
                app.Until(() => app.Get<Button>("button_Reset").Enabled, 5, "flash ready");
                app.Click("button_Reset");
                app.Pass();
                Assert.True(Module1.isResetPending);
                Assert.Equal("Reset is pending", app.Tcp("Is Connected"));
                app.Until(() => Module1.isDeviceConnected && !Module1.isResetPending, 10, "reconnect after reset");
                Assert.Equal("OK", app.Tcp("Is Connected"));
            }
        }

        [Fact]
        public void SetAddressBySerial_Broadcast()
        {
            using (var app = new App())
            {
                app.StartDevice();
                app.Connect();
                // The request picks the device by type and serial number. Serial 999 is not this
                // device's, so the request is refused as out of range and the address stays 1. Its
                // own serial 12345 moves it to 7.
                app.Get<CheckBox>("checkBox_Enable_SetAddress").Checked = true;
                app.Set("textBox_SetAddress_DevType", "1500");
                app.Set("textBox_SetAddress_SN", "999");
                app.Set("textBox_SetAddress_NewAddress", "7");
                app.Click("button_SetAddress_Set");
                app.Pass();
                Assert.Equal(1, app.Dev.Address);
                Assert.Contains("Setting the address failed: EER_PAR_OUT_OF_RANGE", app.Messages[0]);
                app.Set("textBox_SetAddress_SN", "12345");
                app.Click("button_SetAddress_Set");
                app.Pass();
                Assert.Equal(7, app.Dev.Address);
                Assert.Contains("New address 7 set.", app.Messages[1]);
                // The form's service address must also become 7 before the device can be reached
                // again.
                app.Set("textBox_DeviceAddressForServiceCom", "7");
                app.Click("button_SetDeviceAddressForServiceCom");
                app.Until(() => Module1.isDeviceConnected, 10, "connection at address 7");
            }
        }

        [Fact]
        public void Tcp_UnknownCommand_NotSupported_ThenNextClientServed()
        {
            using (var app = new App(true))
            {
                // No device is started here. Unknown commands get a fixed answer, and after
                // TcpClose a new client is still served, so the server accepts again once a client
                // leaves.
                Assert.Equal("Command not supported", app.Tcp("Foo"));
                app.TcpClose();
                Assert.Equal("Command not supported", app.Tcp("Bar"));
            }
        }

        [Fact]
        public void DebugOutput_ShowsFramesOnlyWhenTicked()
        {
            using (var app = new App())
            {
                app.StartDevice();
                app.Connect();
                // While the box is unticked the debug box stays empty, even though connecting has
                // already exchanged frames.
                Assert.Equal("", app.Text("textBox_debug"));
                app.Get<CheckBox>("checkBox_EnableDebugOutput").Checked = true;
                app.Pass();
                // Sent frames are logged as TX #01 and replies as RX !01.
                Assert.Contains("TX #01", app.Text("textBox_debug"));
                Assert.Contains("RX !01", app.Text("textBox_debug"));
                app.Get<CheckBox>("checkBox_EnableDebugOutput").Checked = false;
                // After unticking, the box is emptied by hand, and the following Pass must add
                // nothing to it.
                app.Set("textBox_debug", "");
                app.Pass();
                Assert.Equal("", app.Text("textBox_debug"));
            }
        }
    }
}
