/*
 * Holds a schedule row that never shows an ETA or indentation, though it still stores Eta and
 * EtaFixed.
 */
using System;

namespace Routing {
    public class ScheduleRow : IWriterOptions {
        private bool  isIndentStart ;

        public string Comment { get; set; }

        public System.Nullable<System.DateTime> Eta { get; set; }

        public bool EtaFixed { get; set; }

        public string EtaString {
            // Always empty, whatever Eta holds.
            get { return string.Empty; }
        }

        public bool IsIndentStart { get {

            return  isIndentStart  ;
        } set {

             isIndentStart  = value;
        } }

        public bool IsIndented { get {

            // Always false. The setter discards any value it is given.
            return false; ;
        } set {
        } }

        public string Name { get; set; }
    }
}
