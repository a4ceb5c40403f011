/*
 * Holds a table's name and the type and unit labels of its column headers and row header as plain
 * settable strings, with no validation; each stays null until it is assigned.
 */
namespace Routing {
    internal class TableHeaders {
        private string name;
        // Col Headers info
        private string colHeadersType;
        /// <summary>
        /// Unit label that goes with colHeadersType.
        /// </summary>
        private string colHeadersUnit;
        // Row Header Info
        private string rowHeaderType;
        /// <summary>
        /// Unit label that goes with rowHeaderType.
        /// </summary>
        private string rowHeaderUnit;

        /// <summary>
        /// Leaves all fields null; callers fill them through the properties.
        /// </summary>
        public TableHeaders() {
        }

        public string Name {
            get {
                return this.name;
            }

            set {
                this.name = value;
            }
        }

        public string ColHeadersType {
            get {
                return this.colHeadersType;
            }

            set {
                this.colHeadersType = value;
            }
        }

        public string ColHeadersUnit {
            get {
                return this.colHeadersUnit;
            }

            set {
                this.colHeadersUnit = value;
            }
        }

        public string RowHeaderType {
            get {
                return this.rowHeaderType;
            }

            set {
                this.rowHeaderType = value;
            }
        }

        public string RowHeaderUnit {
            get {
                return this.rowHeaderUnit;
            }

            set {
                this.rowHeaderUnit = value;
            }
        }
    }
}
