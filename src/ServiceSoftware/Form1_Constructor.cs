/*
 * Builds the form, clears the bootloader reader, and shows the command-line arguments after the
 * program path in a text box.
 */
using System;
using System.Windows.Forms;

namespace ServiceSoftware
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        public Form1()
        {
            InitializeComponent();
            BootloaderBinaryReader = null;
            string[] args = Environment.GetCommandLineArgs();
            // Index 0 holds the executable path, so joining starts at 1; with no extra arguments
            // the count is zero and the box gets an empty string.
            textBox_ApplicationArguments.Text = String.Join(" ", args, 1, args.Length - 1);

        }

        private void DisposeComponents()
        {
            // The components container can be null, so it is disposed only when one exists.
            if (components != null)
            {
                components.Dispose();
            }
        }

    }
}
