/*
 * Holds the display data for one route position, either a free coordinate or a known port, so it
 * can be bound in a list. Each internal constructor fills the name, locode, alias and formatted
 * position. It also wraps the delete callback in a command that passes this entry back, so the
 * owner decides how removal happens. The parameterless constructor sets placeholder text only,
 * with no position, callback or command.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Routing
{
    internal class PortEntry
    {
        /// <summary>
        /// Callback supplied by the owner and invoked with this entry by DeleteCommand.
        /// </summary>
        private Action<PortEntry> DeleteAction;

        public PortEntry()
        {
            Name = "<Unnamed Position>";
            Locode = "<No Locode>";
            Alias = "<No Alias>";
            PositionString = "<No Position Information>";
        }

        internal PortEntry(Coordinate3 position, Action<PortEntry> deleteAction)
        {
            IsAPort = false;
            DeleteAction = deleteAction;
            Name = "Unnamed";
            Position = position;
            PositionString = position.ToFormattedString("G8");
            Locode = string.Empty;
            Alias = string.Empty;
            // The lambda captures this entry, so the callback always receives the entry that owns
            // the command.
            DeleteCommand = new RelayCommand2(() => DeleteAction(this));
        }

        internal PortEntry(Port2 port, Action<PortEntry> deleteAction)
        {
            IsAPort = true;
            DeleteAction = deleteAction;
            Name = port.Name;
            // The port's geodetic latitude and longitude become a Coordinate3, so ports and free
            // positions share one Position type.
            Position = Coordinate3.FromAngles(port.Location.LatGeodetic, port.Location.Longitude, Severity2.None);
            PositionString = Position.ToFormattedString("G8");
            Locode = port.Locode;
            // Aliases A and B give "A, B"; an empty alias list gives an empty string, which hides
            // the AKA label.
            Alias = string.Join(", ", port.Aliases);
            DeleteCommand = new RelayCommand2(() => DeleteAction(this));
        }

        public bool IsAPort { get; set; }

        public Coordinate3 Position { get; private set; }

        public string ViewModelNameString
        {
            // The setter discards any value, so a binding can write to this property without
            // effect.
            get { return string.IsNullOrEmpty(Alias) ? string.Empty : "AKA"; }
            set { return; }
        }


        /// <summary>
        /// The name of the position.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The Locode of the position. Can be null;
        /// </summary>
        public string Locode { get; set; }

        /// <summary>
        /// The alias of the position. Can be null.
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// The position in string format.
        /// </summary>
        public string PositionString { get; set; }

        public string TooltipText
        {
            get
            {
                // Name is always included; the Locode and Alias lines are added only when
                // non-empty, and the Alias line ends with a trailing line break.
                var ToolTipText = new StringBuilder();
                ToolTipText.Append(Name);

                if (!string.IsNullOrEmpty(Locode))
                {
                    ToolTipText.Append("\r\nLocode: " + Locode);
                }

                if (!string.IsNullOrEmpty(Alias))
                {
                    ToolTipText.Append("\r\nAlias: " + Alias + "\r\n");
                }

                return ToolTipText.ToString();
            }
        }

        public RelayCommand2 DeleteCommand { get; private set; }

        /// <summary>
        /// Returning Name lets controls without a template display the entry's name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
