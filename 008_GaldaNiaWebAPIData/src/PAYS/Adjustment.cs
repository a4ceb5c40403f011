/*
 * Describes one manual change to a vessel track and applies it to a list of fixes. Validate checks
 * that the fields Type needs are set and the others are absent. Insert uses Lat, Lon and Time.
 * Delete and Comment use the From and To position times, and Comment also needs text. Apply runs
 * Validate first, throws on failure, and then works on a new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace GaldaNia.Web.APIData.PAYS
{
    [DataContract]
    public class Adjustment
    {
        [DataMember]
        public AdjustmentType Type { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTime? Time { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime? FromVesselPositionTime { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTime? ToVesselPositionTime { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Comment { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? Lat { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? Lon { get; set; }

        public StatusResponse Validate()
        {
            // Starts as an error, so each early return only has to set a message. Status becomes
            // Ok only after every check for the Type passes.
            var res = new StatusResponse { Status = Status.Error };
            // A Type value outside the three named cases matches no case and is reported as Ok.
            switch (Type)
            {
                case AdjustmentType.Insert:
                    if (Lat == null || Lon == null || Time == null)
                    {
                        res.ErrorMessage = "Lat, Lon and Time must be set for an InsertAdjustment";
                        return res;
                    }
                    if (FromVesselPositionTime != null || ToVesselPositionTime != null)
                    {
                        res.ErrorMessage = "FromVesselPositionTime and ToVesselPositionTime are not valid for an InsertAdjustment";
                        return res;
                    }
                    break;

                case AdjustmentType.Delete:
                    if (FromVesselPositionTime == null || ToVesselPositionTime == null)
                    {
                        res.ErrorMessage = "FromVesselPositionTime and ToVesselPositionTime must be set for a DeleteAdjustment";
                        return res;
                    }
                    if (Lat != null || Lon != null || Time != null)
                    {
                        res.ErrorMessage = "Lat, Lon and Time are not valid for a DeleteAdjustment";
                        return res;
                    }
                    break;
                case AdjustmentType.Comment:
                    // An empty Comment counts as missing here, the same as null.
                    if (FromVesselPositionTime == null || ToVesselPositionTime == null || string.IsNullOrEmpty(Comment))
                    {
                        res.ErrorMessage = "FromVesselPositionTime, ToVesselPositionTime and Comment must be set for a CommentAdjustment";
                        return res;
                    }
                    if (Lat != null || Lon != null || Time != null)
                    {
                        res.ErrorMessage = "Lat, Lon and Time are not valid for a CommentAdjustment";
                        return res;
                    }
                    break;
            }
            res.Status = Status.Ok;
            return res;
        }

        public List<Fix> Apply(IEnumerable<Fix> fixes)
        {
            var validResponse = Validate();
            if (validResponse.Status != Status.Ok)
                throw new Exception(validResponse.ErrorMessage);

            // ToList builds a new list, so the caller's sequence keeps its order and members. The
            // Fix objects themselves are shared with the input.
            var result = fixes.ToList();
            switch (Type)
            {
                case AdjustmentType.Insert:
                    // Takes the first fix in list order whose time is strictly later, so placement
                    // is right only when the list is in time order. Example: with fixes at 10:00,
                    // 10:30 and 11:00 and an insert at 10:30, the 11:00 fix at index 2 is picked,
                    // and the new fix goes after the existing 10:30 one.
                    var nextFix = result.FirstOrDefault(p => p.Time > Time);
                    // An insert later than every fix, or into an empty list, has no following fix
                    // and throws.
                    if (nextFix == null)
                        throw new Exception("Invalid adjustment. Point after insert could not be found.");
                    var indexOfNextFix = result.IndexOf(nextFix);
                    result.Insert(indexOfNextFix, new Fix { Lat = Lat.Value, Lon = Lon.Value, Time = Time.Value, Source = PositionSource.Manual });
                    break;

                case AdjustmentType.Delete:
                    // Keeps only fixes strictly outside the range, so both bounds are removed.
                    // With From 10:00 and To 11:00, fixes at 10:00 and 11:00 are dropped and one
                    // at 09:59 is kept.
                    result = result.Where(f => f.Time < FromVesselPositionTime.Value || f.Time > ToVesselPositionTime.Value).ToList();
                    break;

                // A comment changes no fixes, and the copied list is returned as it is.
                case AdjustmentType.Comment:
                    //do nothing
                    break;
            }
            return result;
        }
    }
}
