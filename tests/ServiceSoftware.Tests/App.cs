using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using ServiceSoftware;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ServiceSoftware.Tests
{
    /// <summary>
    /// The real main window, shown under Xvfb, reached through its control and method names. Message boxes
    /// are closed as they open and their texts kept in Messages.
    /// </summary>
    public sealed class App : IDisposable
    {
        public readonly Form1 Form;
        public readonly List<string> Messages = new List<string>();
        readonly Timer closer = new Timer { Interval = 20 };

        public App()
        {
            /* Module1 is global: every test starts from the program's start values */
            foreach (FieldInfo f in typeof(Module1).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (f.FieldType == typeof(bool))
                {
                    f.SetValue(null, false);
                }
            }
            Module1.ki = true;
            Module1.lb = 1;
            Module1.im = 0;
            Form = new Form1();
            Form.Show();
            closer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        Messages.Add(f.Text + ": " + string.Join(" ", Texts(f)));
                        f.Close();
                        break;
                    }
                }
            };
            closer.Start();
        }

        static IEnumerable<string> Texts(Control c)
        {
            foreach (Control child in c.Controls)
            {
                yield return child.Text;
            }
        }

        public T Get<T>(string name)
        {
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public object Call(string method, params object[] args)
        {
            return typeof(Form1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, args);
        }

        public void Click(string button)
        {
            Call(button + "_Click", null, EventArgs.Empty);
        }

        public void Dispose()
        {
            closer.Stop();
            Form.Dispose();
        }
    }
}
