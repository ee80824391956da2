using System.Windows.Forms;

namespace ServiceSoftware
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Global function which will be called when a adaptive / gpit measurement is performed
        /// </summary>
        private void AutoCharacterization_Run()
        {

            // The first step that returns true ends this call, so at most one step acts per call
            // and the matrix update waits for a call where none returns true.
            if (AutoCharacterization_UpdateProgressBar())
                return;

            if (AutoCharacterization_UpdateTuningStatus())
                return;

            if (AutoCharacterization_ButtonClick())
                return;

            AutoCharacterization_UpdateMatrix();
        }

        /// <summary>
        /// Handles the buttonclick and starts the measurement process
        /// </summary>
        bool AutoCharacterization_ButtonClick()
        {
            if (Module1.isStartMeasurement_Status == true)
            {
                // Cleared before PAR_Set, so the start request is consumed even when PAR_Set
                // returns false.
                Module1.isStartMeasurement_Status = false;
                if (PAR_Set(53000, 1, 1)) /* Start measurement */
                    return true;
            }
            return false;
        }
    }
}
