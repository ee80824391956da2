using System;
using System.Windows.Forms;

namespace ServiceSoftware
{
    /* Kind of value of a parameter: Choice is the index of its combo box */
    enum ParType { Int, Float, Choice }

    /* Which reads, writes and imports take a parameter */
    enum ParClass { Identity, Config, Monitor, ME, Result, ExpertEXTT, ExpertLddMeas, ExpertAIO, ExpertAChar }

    struct ParEntry
    {
        public string Name;     /* control name after "_PAR_" */
        public int Id;
        public int Instance;
        public ParType Type;
        public ParClass Class;
    }

    public partial class Form1 : Form
    {
        /* Bodies: issue 6 (parameters) */
        private ParEntry[] PAR_Table = new ParEntry[0];
        private void PAR_Config(int n) { }
        private bool PAR_Set(int ParId, int Instance, int Value) { return false; }
        private void PAR_TriggerSaveToFlash() { }
        private void GetFlashStatus() { }
        private void SetStateInfo() { }
        private void UpdateUniqueId() { }
        private void UpdateOutputEnableState() { }
        private void Counter_FormatLabel(int ParId, Label label) { }
        private Control PAR_GetInput(ParEntry p) { return null; }
        private string PAR_GetInputValue(ParEntry p) { return ""; }
        private void PAR_SetInputValue(ParEntry p, string Value) { }
        private bool PAR_WriteValue(int ParId, int Instance, ParType Type, string Value) { return false; }
    }
}
