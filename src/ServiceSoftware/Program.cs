using System;
using System.Windows.Forms;

namespace ServiceSoftware
{
    static class Program
    {
        /// <summary>
        /// Starts the service software. "-tcp PORT" turns the local TCP command server on.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "-tcp")
                {
                    Module1.SeSoTCP_Port = Convert.ToInt32(args[i + 1]);
                    Module1.isSeSoTCP_Enabled = true;
                }
            }
            Application.EnableVisualStyles();
            Application.Run(new Form1());
        }
    }
}
