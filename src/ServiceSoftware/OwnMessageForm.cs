/*
 * Shows a non-modal window with a title and text supplied by the caller, plus a Close button; the
 * window opens centered on screen and has no minimize or maximize box. ShowMessage sets the
 * caption and label text, then calls Show, so it returns at once rather than waiting for the user.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ServiceSoftware
{
    public class OwnMessageForm : Form
    {
        private Label label1;
        private Button button1;
        private Container components;

        public OwnMessageForm()
        {
            // If InitializeComponent throws, the flag stays false and the finally block disposes
            // the partly built form before the exception propagates.
            bool initialized = false;
            try
            {
                InitializeComponent();
                initialized = true;
            }
            finally
            {
                if (!initialized)
                {
                    base.Dispose(true);
                }
            }
        }

        public void ShowMessage(string title, string text)
        {
            this.Text = title;
            label1.Text = text;
            this.Show();
        }

        //Form overrides dispose to clean up the component list.
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }

            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(OwnMessageForm));
            label1 = new Label(); // label1
            button1 = new Button(); // button1
            this.SuspendLayout();
            // label1
            label1.AutoSize = true;
            label1.Location = new Point(12, 9);
            label1.Name = "label1";
            label1.Size = new Size(35, 26);
            label1.TabIndex = 0;
            label1.Text = "label1\r\nTest\r\n";
            // button1
            button1.Location = new Point(204, 163);
            button1.Name = "button1";
            button1.Size = new Size(177, 46);
            button1.TabIndex = 1;
            button1.Text = "Close";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(button1_Click);
            // OwnMessageForm
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(608, 221);
            this.Controls.Add(button1);
            this.Controls.Add(label1);
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            this.Name = "OwnMessageForm";
            StartPosition = FormStartPosition.CenterScreen;
            this.Text = "OwnMessageForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Closing a form that was opened with Show also disposes it.
            Close();
        }
    }
}
