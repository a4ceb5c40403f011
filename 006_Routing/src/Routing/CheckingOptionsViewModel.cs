/*
 * Keeps a checking on/off flag for an options view, reads it from AppSettings2 and writes each
 * change back there. It sets a restart warning whenever the current value differs from the value
 * read at construction.
 */
namespace Routing
{
    [System.Runtime.InteropServices.ComVisible(false)]
    class CheckingOptionsViewModel : NotifyPropertyChangedBase
    {
        private bool checkingTurnedOn;
        /// <summary>
        /// This is set only in the constructor. Comparing against it means that switching back to
        /// the starting value clears the warning again.
        /// </summary>
        private readonly bool initialCheckingTurnedOn;
        private bool warnRestartRequired;

        public CheckingOptionsViewModel()
        {
            checkingTurnedOn = AppSettings2.
                CheckingTurnedOn;
            initialCheckingTurnedOn = checkingTurnedOn;
        }

        public bool CheckingTurnedOn
        {
            get { return checkingTurnedOn; }
            set
            {
                if (SetProperty(ref checkingTurnedOn, value,
                    ResourceStrings.GetString(10308)))
                {
                    AppSettings2.CheckingTurnedOn = checkingTurnedOn;
                    // The warning is set only when SetProperty reports that the value actually
                    // changed.
                    WarnRestartRequired = (checkingTurnedOn != initialCheckingTurnedOn);
                }
            }
        }

        public bool WarnRestartRequired
        {
            get { return warnRestartRequired; }
            set
            {
                bool changed = SetProperty(
                    ref warnRestartRequired, value,
                    ResourceStrings.GetString(
                        10341));
            }
        }
    }
}
