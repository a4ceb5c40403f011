/*
 * Records one viewer process started for a catalogue number, so that a later launch of the same
 * number can find it by process name and id and bring its window forward.
 */
namespace Routing
{
    internal class RunningViewer
    {
        public int ProcessId { get => processId; set => processId = value; }
        public string ProcessName { get => processName; set => processName = value; }
        public string CatalogueNumber { get => catalogueNumber; set => catalogueNumber = value; }
        public string FileName { get => fileName; set => fileName = value; }

        private int processId;
        private string processName;
        private string catalogueNumber;
        private string fileName;
    }
}
