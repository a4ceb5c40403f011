/*
 * Describes a derived signal: a formula type is applied to an ordered list of input stat IDs to
 * produce an output stat ID for a vessel. The input list goes to XML as a comma-separated string.
 * Function checks the input count for the formula type and then returns the matching arithmetic
 * delegate. Clone gives a copy whose input list can change without affecting the source.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [Serializable]
    [ComVisible(false)]
    public class SignalAlgebra
    {
        public SignalAlgebra()
        {
        }

        /// <summary>
        /// Builds a new collection from the source's list, so the two objects never share it.
        /// Vessel is not copied.
        /// </summary>
        public SignalAlgebra(SignalAlgebra sa)
        {
            ID = sa.ID;
            FormulaType = sa.FormulaType;
            OutputStatId = sa.OutputStatId;
            InputStatIds = new Collection<StatId>(sa.InputStatIds.ToList());
        }

        [XmlElement("Id")]
        public int ID { get; set; }

        public FormulaType FormulaType { get; set; }

        public StatId OutputStatId { get; set; }

        [XmlIgnore]
        public virtual Vessel Vessel { get; set; }

        [XmlIgnore]
        public Collection<StatId> InputStatIds { get; set; } = new Collection<StatId>();

        /// <summary>
        /// This is the XML form of InputStatIds. The getter joins the enum names with commas. The
        /// setter splits on commas, drops empty pieces such as a trailing comma, and parses each
        /// piece with Enum.Parse, which throws on an unknown name. An empty string gives an empty
        /// list.
        /// </summary>
        public string InputStatIdsString
        {
            get => string.Join(",", InputStatIds);
            set => InputStatIds = new Collection<StatId>(value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => (StatId)Enum.Parse(typeof(StatId), id)).ToList());
        }

        public SignalAlgebra Clone()
        {
            return new SignalAlgebra(this);
        }

        public Func<double[], double> Function
        {
            // The count check runs when the property is read, so a mismatch throws
            // ArgumentException before any delegate is returned. A formula type not listed in
            // either switch passes the check and yields null.
            get
            {
                switch(FormulaType)
                {
                    case FormulaType.APlusB:
                    case FormulaType.AMinusB:
                    case FormulaType.ATimesB:
                        if (InputStatIds.Count != 2)
                        {
                            throw new ArgumentException($"Formula type expects 2 input stat IDs, but {FormulaType} - {InputStatIds.Count}");
                        }
                        break;
                    case FormulaType.APlusBPlusC:
                    case FormulaType.APlusBMinusC:
                    case FormulaType.AMinusBPlusC:
                    case FormulaType.AMinusBMinusC:
                        if (InputStatIds.Count != 3)
                        {
                            throw new ArgumentException($"Formula type expects 3 input stat IDs, but {FormulaType} - {InputStatIds.Count}");
                        }
                        break;
                }

                switch (FormulaType)
                {
                    // Arguments are read by position. For example, APlusBMinusC with {5, 3, 2}
                    // gives 5 + 3 - 2 = 6. The caller must pass at least as many values as the
                    // formula uses.
                    case FormulaType.APlusB: return args => args[0] + args[1];
                    case FormulaType.AMinusB: return args => args[0] - args[1];
                    case FormulaType.APlusBPlusC: return args => args[0] + args[1] + args[2];
                    case FormulaType.APlusBMinusC: return args => args[0] + args[1] - args[2];
                    case FormulaType.AMinusBPlusC: return args => args[0] - args[1] + args[2];
                    case FormulaType.AMinusBMinusC: return args => args[0] - args[1] - args[2];
                    case FormulaType.ATimesB: return args => args[0] * args[1];
                    default: return null;
                }
            }
        }
    }
}
