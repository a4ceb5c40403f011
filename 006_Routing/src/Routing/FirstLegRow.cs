/*
 * Holds one schedule row for the writer: name, comment, indentation, first-row flag and an
 * optional ETA. The ETA is shown as a short local time.
 */
using System;

namespace Routing {
    public class FirstLegRow : IWriterOptions {
        private bool  isFirst ;

        private bool  isIndented ;

        private System.Nullable<System.DateTime>  eta ;

        public bool IsFirst { get {

            return  isFirst  ;
        } set {

             isFirst  = value;
        } }

        public string EtaString
        {
            get
            {
                // The "t" pattern gives the current culture's short time, such as 14:05 or 2:05
                // PM. An unset Eta gives an empty string rather than null.
                if (Eta.HasValue)
                {
                    return Eta.Value.ToString("t", System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public bool IsIndented { get {

            return  isIndented  ;
        } set {

             isIndented  = value;
        } }

        public string Comment { get; set; }
        public System.Nullable<System.DateTime> Eta { get {

            return  eta  ;
        } set {

             eta  = value;
        } }

        public bool EtaFixed { get; set; }

        public string Name { get; set; }
    }
}
