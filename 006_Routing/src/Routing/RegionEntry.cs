/*
 * Describes one region entry used in routing, carrying identifying text, a rule code, categories,
 * an optional indicative position and an open flag. The open flag starts equal to the default
 * value and is later switched by OpenIfFlagged, CloseIfFlagged or RestoreDefaultOpen. Clone
 * produces an independent copy for per-catalog use that keeps the default but not the current open
 * state.
 */
using System.Collections.Generic;


namespace Routing
{
    internal class RegionEntry
    {
        public int Id { get { return id; } }
        private readonly int id;

        public string Name
        {
            get { return name; }
        }
        private readonly string name;

        public string ShortCode
        {
            get { return shortCode; }
            set { shortCode = value; }
        }
        private string shortCode;

        public string Information { get { return information; } }
        private readonly string information;

        public string Category { get { return category; } }
        private readonly string category;

        public string Group { get { return group; } }
        private readonly string group;

        public string GeoCat { get { return geoCat; } }
        private readonly string geoCat;

        /// <summary>
        /// The private setter means only this class's own methods change the value; outside code
        /// can only read it.
        /// </summary>
        public bool IsOpen
        {
            get { return isOpen; }
            private set { isOpen = value; }
        }
        private bool isOpen;

        public string Code { get { return code; } }
        private readonly string code;

        internal List<string> AdditionalCodes
        {
            get { return additionalCodes; }
            set { additionalCodes = value; }
        }
        /// <summary>
        /// No constructor fills this list; callers assign or add to it after creation, and Clone
        /// gives the copy its own list.
        /// </summary>
        private System.Collections.Generic.List<string> additionalCodes = new System.Collections.Generic.List<string>();

        public bool DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }
        private bool defaultValue;

        public GeoCoordinate IndicativePointPosition
        {
            get
            {
                return indicativePointPosition;
            }
        }
        private readonly GeoCoordinate indicativePointPosition;

        private readonly List<RegionEntry> subEntries = new List<RegionEntry>();

        /// <summary>
        /// IsOpen is seeded from defaultValue, so a fresh entry is open exactly when its default
        /// says so.
        /// </summary>
        internal RegionEntry(int id, string name, string shortCode, bool defaultValue, string ruleCode, string information, string category, string group
            , string geoCategories, GeoCoordinate indicativePointPosition)
        {
            this.id = id;
            this.name = name;
            ShortCode = shortCode;
            DefaultValue = defaultValue;
            IsOpen = defaultValue;

            code = ruleCode;
            this.information = information;
            this.category = category;
            this.group = group;
            geoCat = geoCategories;

            this.indicativePointPosition = indicativePointPosition;
        }

        /// <summary>
        /// Builds the indicative position from x and y through GeoCoordinate.Create2, with the
        /// Phase2 argument taken from the integer EmbeddedData2 returns for 1222.
        /// </summary>
        internal RegionEntry(int id, string name, string shortCode, bool defaultValue, string ruleCode, string information, string category, string group
            , string geoCategories, double indicativeX, double indicativeY)
            :this(id, name, shortCode, defaultValue, ruleCode, information, category, group, geoCategories, GeoCoordinate.Create2(indicativeX, indicativeY, (Phase2)EmbeddedData2.ReadInt32(1222)))
        { }

        /// <summary>
        /// Factory for entries with no known position: the indicative position is
        /// GeoCoordinate.Undefined.
        /// </summary>
        internal static RegionEntry Create(int id, string name, string shortCode, bool defaultValue, string ruleCode, string information, string category, string group, string geoCategories)
        {
            return new RegionEntry(id, name, shortCode, defaultValue, ruleCode, information, category, group, geoCategories
                , GeoCoordinate.Undefined);
        }

        /// <summary>
        /// Copies the constructor values and makes a new list of additional codes, so adding codes
        /// to the clone leaves the original unchanged; IsOpen on the copy is reset to DefaultValue
        /// rather than copied.
        /// </summary>
        internal RegionEntry Clone()
        {
            return new RegionEntry(Id, Name, ShortCode, DefaultValue, Code, Information, Category, Group, GeoCat, IndicativePointPosition)
            {
                AdditionalCodes = new List<string>(AdditionalCodes)
            };
        }

        /// <summary>
        /// Assigns IsOpen in both cases: true when the stored integer for 1190 is nonzero,
        /// otherwise false.
        /// </summary>
        public void OpenIfFlagged()
        {
            IsOpen =  EmbeddedData2.ReadInt32(1190) != 0;
        }

        public void CloseIfFlagged()
        {
            IsOpen =  EmbeddedData2.ReadInt32(1194) != 0;
        }

        public void RestoreDefaultOpen()
        {
            IsOpen = DefaultValue;
        }

        /// <summary>
        /// For ShortCode "abc", Name "North" and an open entry this gives "abc - Name: North, Is
        /// Open: True".
        /// </summary>
        public override string ToString()
        {
            return ShortCode + " - Name: " + Name + ", Is Open: " + IsOpen.ToString();
        }
    }
}
