using System;
using System.Drawing;
using System.Windows.Forms;

namespace ServiceSoftware
{
    public class DisplayFormatStringInstructions
        : Form
    {
        private ListBox listBox2;

        private System.ComponentModel.Container components;

        public DisplayFormatStringInstructions()
        {
            try
            {
                InitializeComponent();
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DisplayFormatStringInstructions));
            this.listBox2 = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // listBox2
            // 
            this.listBox2.BackColor = System.Drawing.SystemColors.Control;
            this.listBox2.Enabled = false;
            this.listBox2.FormattingEnabled = true;
            this.listBox2.Items.AddRange(new object[] {
            "Examples:",
            "  CH1 Object Temperature: Object:\t{1000;1;3;6}°C \tText shown on display:   22." +
                "132°C",
            "  CH2 Object Temperature: Object:\t{1000;2;3;6;1;F}°F \tText shown on display:   68." +
                "003°F",
            "  CH1 Target Temperature: Nominal:\t{1010;1;1;5;1;K} K\tText shown on display:   28" +
                "8.15 K",
            "  TEC Error Message:\t\t{ERRMSG}\tDisplay shows description of current Error",
            "  TEC Error Information:\t\t{ERRINF}\tDisplay shows Error Number, Error Instance and " +
                "Error Parameter.",
            "",
            "Description: ",
            "Text outside of curly brackets {} is displayed unaltered. Text inside those bra" +
                "ckets is used to describe parameters and must follow this syntax:",
            "{Parameter ID;Instance;Fractional Points;Number of Digits;Argument Type (optiona" +
                "l);Argument ID (optional)}",
            "",
            "Parameter ID:\tParameter ID\t\t\t\t\tValue Range: 0 - 65535",
            "Instance:\t\tInstance, Instance = 1 for Channel 1 and = 2 for Channel 2\tValue R" +
                "ange: 1 - 255",
            "Fractional Digits:\tNumber of digits that will be shown after the decimal point\tVa" +
                "lue Range: 0 - 6",
            "Number of Digits:\tTotal number of digits that will be shown\t\t\tValue Range: 0 -" +
                " 13",
            "Argument Type:\tOptional argument type, Type 1 = Temp Format\t\tValue Range: 0 - 1" +
                "",
            "Argument ID:\tArgument ID used in combination with Argument type\tTemp Format: C" +
                " = Celsius (Default), F = Fahrenheit, K = Kelvin"});
            this.listBox2.Location = new System.Drawing.Point(12, 12);
            this.listBox2.Name = "listBox2";
            this.listBox2.Size = new System.Drawing.Size(732, 238);
            this.listBox2.TabIndex = 143;
            this.listBox2.UseWaitCursor = true;
            // 
            // DisplayFormatStringInstructions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(771, 275);
            this.Controls.Add(this.listBox2);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DisplayFormatStringInstructions";
            this.Text = "Display Format String Instructions";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DisplayFormatStringInstructions_FormClosing);
            this.Load += new System.EventHandler(this.DisplayFormatStringInstructions_Load);
            this.ResumeLayout(false);

        }

        private void DisplayFormatStringInstructions_Load(object sender, EventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    if ((this.components != null))
                    {
                        this.components.Dispose();
                    }
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        private void DisplayFormatStringInstructions_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }

    }
}
