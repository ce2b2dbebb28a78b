namespace Nexus
{
    /// <summary>
    /// Counts the tap changes of one transformer, split into changes under load and off load.
    /// </summary>
    public class TapChanger
    {
        private int? _lastTapNumber;

        public int MinValidNumber { get; set; } = int.MinValue;

        public int MaxValidNumber { get; set; } = int.MaxValue;

        public int Number_Of_Changes_On_Load { get; private set; }

        public int Number_Of_Changes_Off_Load { get; private set; }

        /// <summary>
        /// Takes one sample. A tap number outside MinValidNumber..MaxValidNumber is ignored. The
        /// first valid sample only sets the reference; after that a different number counts one
        /// change, on load when isOn, unless processTapChanging is false (a twin-shell sample of
        /// the other shell), in which case the number is only remembered.
        /// </summary>
        public void Process(int tapNumber, bool isOn, bool processTapChanging)
        {
            if (tapNumber < MinValidNumber || tapNumber > MaxValidNumber)
                return;

            if (processTapChanging && _lastTapNumber.HasValue && _lastTapNumber.Value != tapNumber)
            {
                if (isOn)
                    Number_Of_Changes_On_Load++;
                else
                    Number_Of_Changes_Off_Load++;
            }
            _lastTapNumber = tapNumber;
        }

        /// <summary>
        /// Clears the counts; the last tap number is kept, so a change across the reset still counts.
        /// </summary>
        public void Reset()
        {
            Number_Of_Changes_On_Load = 0;
            Number_Of_Changes_Off_Load = 0;
        }
    }
}
