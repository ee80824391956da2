using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using LddDevice;
using ServiceSoftware;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ServiceSoftware.Tests
{
    /// <summary>
    /// The real main window, shown under Xvfb, reached through its control and method names. Message boxes
    /// are closed as they open and their title and text kept in Messages. The device stand-in listens on the
    /// program's fixed Ethernet port (and is the USB device through LDD_USB_PORT); the local TCP server is on
    /// a fresh port when asked for.
    /// </summary>
    public sealed class App : IDisposable
    {
        public const int Port = 50000;
        public readonly Form1 Form;
        public readonly List<string> Messages = new List<string>();
        public Device Dev;
        readonly System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 20 };
        TcpClient tcp;

        public App(bool tcpServer = false)
        {
            /* Module1 is global: every test starts from the program's start values */
            foreach (FieldInfo f in typeof(Module1).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (f.FieldType == typeof(bool))
                {
                    f.SetValue(null, false);
                }
            }
            Module1.isTimerComEnabled = true;
            Module1.DeviceAddress = 1;
            Module1.SeSoTCP_State = 0;
            Module1.isSeSoTCP_Enabled = tcpServer;
            Module1.SeSoTCP_Port = FreePort();
            Environment.SetEnvironmentVariable("LDD_USB_PORT", null);
            Form = new Form1();
            Form.Show();
            closer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        object text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                        Messages.Add(f.Text + ": " + text);
                        f.Close();
                        break;
                    }
                }
            };
            closer.Start();
        }

        /* A loopback port no one listens on, for the local TCP server */
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public T Get<T>(string name)
        {
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public string Text(string name)
        {
            return Get<Control>(name).Text;
        }

        public void Set(string name, string text)
        {
            Get<Control>(name).Text = text;
        }

        public object Call(string method, params object[] args)
        {
            return typeof(Form1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, args);
        }

        public void Click(string button)
        {
            Call(button + "_Click", null, EventArgs.Empty);
        }

        /* One pass of timer_com, then the window's pending messages (other timers, message boxes) */
        public void Pass()
        {
            Call("timer_com_Tick", null, EventArgs.Empty);
            Application.DoEvents();
        }

        /* Passes until the condition holds; fails after the time limit */
        public void Until(Func<bool> done, int seconds = 10, string what = "condition")
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(sw.Elapsed.TotalSeconds < seconds, "Timed out waiting for " + what);
                Pass();
                Thread.Sleep(5);
            }
        }

        public Device StartDevice(int type = 1500, int fw = 120)
        {
            Dev = new Device(Port, type, fw);
            Dev.Start();
            return Dev;
        }

        public float DevFloat(int id)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(Dev.GetValue(id, 1)), 0);
        }

        /* Connects as a user would: connection choice, IP 127.0.0.1, address 1, "Set" */
        public void Connect(bool ethernet = true)
        {
            if (!ethernet)
            {
                Environment.SetEnvironmentVariable("LDD_USB_PORT", Port.ToString());
            }
            Get<ComboBox>("comboBox_ServiceSoftware_Connection").SelectedIndex = ethernet ? 1 : 0;
            Set("textBox_Ethernet_IP", "127.0.0.1");
            Set("textBox_DeviceAddressForServiceCom", "1");
            Click("button_SetDeviceAddressForServiceCom");
            Until(() => Module1.isDeviceConnected || Module1.isWrongVersionConnected, 10, "connection");
        }

        /* Visible once the tab pages around it are chosen */
        public bool Shown(string name)
        {
            Control c = Get<Control>(name);
            for (Control p = c; p != null; p = p.Parent)
            {
                if (p is TabPage && p.Parent is TabControl)
                {
                    ((TabControl)p.Parent).SelectedTab = (TabPage)p;
                }
            }
            return c.Visible;
        }

        public bool IsRed()
        {
            return Get<Panel>("panel_connect").BackColor == Color.Red;
        }

        /* One command over the local TCP server (">cmd\r"); returns the answer without ">" */
        public string Tcp(string cmd)
        {
            if (tcp == null)
            {
                Until(() => Module1.SeSoTCP_State == 1, 5, "TCP listener");
                tcp = new TcpClient("127.0.0.1", Module1.SeSoTCP_Port);
                Until(() => Module1.SeSoTCP_State == 2, 5, "TCP accept");
            }
            byte[] b = Encoding.ASCII.GetBytes(">" + cmd + "\r");
            tcp.GetStream().Write(b, 0, b.Length);
            string r = "";
            Until(() =>
            {
                while (tcp.Available > 0)
                {
                    r += (char)tcp.GetStream().ReadByte();
                }
                return r.EndsWith("\n");
            }, 15, "TCP answer to " + cmd);
            return r.Trim().TrimStart('>');
        }

        /* Closes this test's client, as a user's client does after a session; the next Tcp call connects anew */
        public void TcpClose()
        {
            tcp.Close();
            tcp = null;
        }

        public static string TempFile(string text = "")
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            closer.Stop();
            Module1.isSeSoTCP_Enabled = false;
            var listener = Get<TcpListener>("SeSoTCP_Listener");
            if (listener != null)
            {
                listener.Stop();
            }
            var client = Get<TcpClient>("SeSoTCP_Client");
            if (client != null)
            {
                client.Close();
            }
            if (tcp != null)
            {
                tcp.Close();
            }
            if (Dev != null)
            {
                Dev.Stop();
            }
            Form.Close();
            Form.Dispose();
            Environment.SetEnvironmentVariable("LDD_USB_PORT", null);
        }
    }
}
