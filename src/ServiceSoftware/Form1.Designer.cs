namespace ServiceSoftware
{
    partial class Form1
    {
        /* Body: issue 3 (designer part) */
        private void InitializeComponent()
        {
        }
    }
}
