/*
 * Keeps a timeline of process steps whose Start and Duration are seconds counted from
 * ReferenceTime, and answers time queries over it: the closest step before or after a moment,
 * absolute start and end times, overlap tests and the state of a step. ScheduleOperation is the
 * main writer: it sorts the list, finds where a new plant run falls by offset, sets the preceding
 * step's Duration so that it ends where the new steps begin, and inserts an optional changeover
 * step before the plant run. The search helpers rely only on Start values, so they work on
 * unsorted lists too, while the first and last getters use list order. IsProcessed flags on the
 * steps are shared state that the unprocessedOnly searches read and ResetProcessed clears.
 * ToString renders the steps as a text table built from resource strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVETRO.NorreDor.Data;

namespace Routing
{
    /// <summary>
    /// Holds the step list, its time origin and the changeover settings; Clone and CopyFrom make
    /// copies that share ProcessStep instances.
    /// </summary>
    public class EventSchedule : ICloneable
    {
        public EventSchedule()
        {
            // DateTime.MinValue is the default origin, so Start offsets map to times counted from
            // that value until a reference time is set.
            ReferenceTime = DateTime.MinValue;
            Events = new List<ProcessStep>();
            ChangeOver = new ClampedTriplet();
        }

        public EventSchedule(DateTime referenceTime)
            : this()
        {
            ReferenceTime = referenceTime;
        }

        public EventSchedule(DateTime referenceTime, ClampedTriplet changeOver)
            : this(referenceTime)
        {
            ChangeOver = changeOver;
        }

        public EventSchedule(DateTime referenceTime, List<ProcessStep> events)
            : this(referenceTime)
        {
            // The caller's list is stored as given, not copied, so later sorts, inserts and clears
            // here also change that list.
            Events = events;
        }

        public EventSchedule(DateTime referenceTime, List<ProcessStep> events, ClampedTriplet changeOver)
            : this(referenceTime, events)
        {
            ChangeOver = changeOver;
        }

        #region Properties
        /// <summary>
        /// Origin for every step: a step's absolute start is this time plus Start seconds.
        /// </summary>
        private DateTime referenceTime;
        public DateTime ReferenceTime
        {
            get
            {
                return referenceTime;
            }
            set
            {
                referenceTime = value;
            }
        }

        /// <summary>
        /// Steps in list order; ScheduleOperation sorts them before it inserts, but the other
        /// methods do not reorder them.
        /// </summary>
        private List<ProcessStep> events;
        public List<ProcessStep> Events
        {
            get
            {
                return events;
            }
            set
            {
                events = value;
            }
        }

        /// <summary>
        /// Changeover settings read by ScheduleOperation; its Duration is subtracted from the
        /// offset and its FuelConsumption must be positive for a changeover step to be added.
        /// </summary>
        private ClampedTriplet changeOver;
        public ClampedTriplet ChangeOver
        {
            get
            {
                return changeOver;
            }
            set
            {
                changeOver = value;
            }
        }
        #endregion

        /// <summary>
        /// True when one of the two conditions holds in each direction; endpoints that only touch
        /// count. Example: 0..10 and 5..15 gives true; first 0..10 and second 20..30 fails the
        /// inner test (0 and 10 are both below 20); first 20..30 and second 0..10 fails the outer
        /// test.
        /// </summary>
        public static bool Overlaps(ProcessStep first, ProcessStep second)
        {
            if (second.Start >= first.Start ||
                (second.Start + second.Duration) >= first.Start)
            {
                return first.Start >= second.Start ||
                        (first.Start + first.Duration) >= second.Start;
            }

            return false;
        }

        public void SortEvents()
        {
            // Uses ProcessStep's own comparison, so the resulting order is whatever that
            // comparison defines.
            Events.Sort();
        }

        public void ClearEvents()
        {
            // Empties the stored list itself, which is the caller's list if one was passed to a
            // constructor.
            Events.Clear();
        }

        /// <summary>
        /// Clears every IsProcessed flag so that searches with unprocessedOnly see all steps again.
        /// </summary>
        public void ResetProcessed()
        {
            foreach (ProcessStep step in Events)
            {
                step.IsProcessed = false;
            }
        }

        public ProcessStep FindEventAfter(DateTime time)
        {
            // The one-second shift lets a step that starts exactly at time be found. With steps at
            // +0 s and +60 s and time at +60 s, the shifted time +61 s gives gaps of 61 and 1, so
            // the step at 60 wins; without the shift its gap would be 0 and it would be skipped.
            double offsetSeconds = 1.0;
            DateTime shiftedTime = time.AddSeconds(offsetSeconds);

            return FindNextEvent(shiftedTime, false);
        }

        /// <summary>
        /// Returns the step whose absolute start lies before time and closest to it, meaning the
        /// step with the smallest positive gap. It returns null when the list is empty, when no
        /// step starts before time, or when every candidate is filtered out.
        /// </summary>
        public ProcessStep FindNextEvent(DateTime time,
            bool unprocessedOnly)
        {
            ProcessStep result = null;

            if (Events.Count > 0)
            {
                double minElapsed = double.PositiveInfinity;
                foreach (ProcessStep step in Events.Where(candidate =>
                {
                    if (unprocessedOnly)
                        return !candidate.IsProcessed;
                    return true;
                }))
                {
                    double elapsed = (time - ReferenceTime.AddSeconds(
                        step.Start)).TotalSeconds;
                    // A gap of zero is rejected, so a step that starts exactly at time is not
                    // returned. On equal gaps, the first such step in list order is kept.
                    if (elapsed > 0 && elapsed < minElapsed)
                    {
                        minElapsed = elapsed;
                        result = step;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Works on raw offsets: it returns the index of the step with the largest Start that is
        /// still strictly below offset, or -1. Example: starts 0, 3600 and offset 7200 give gaps
        /// 7200 and 3600, so index 1 is returned.
        /// </summary>
        public int FindNextIndex(double offset)
        {
            int index = -1;
            if (Events.Count > 0)
            {
                double minElapsed = double.PositiveInfinity;
                for (int i = 0; i < Events.Count; i++)
                {
                    double elapsed = offset -
                        Events[i].Start;
                    if (elapsed > 0 && elapsed < minElapsed)
                    {
                        minElapsed = elapsed;
                        index = i;
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// Despite the name, this picks the step that starts after time and closest to it, meaning
        /// the smallest positive gap from time to its start. It returns null if none qualifies.
        /// </summary>
        public ProcessStep FindPreviousEvent(DateTime time,
            bool unprocessedOnly)
        {
            ProcessStep result = null;

            if (Events.Count > 0)
            {
                double minRemaining = double.PositiveInfinity;
                foreach (ProcessStep step in Events.Where(candidate =>
                {
                    if (unprocessedOnly)
                        return !candidate.IsProcessed;
                    return true;
                }))
                {
                    double remaining = (ReferenceTime.AddSeconds(step.Start)
                        - time).TotalSeconds;
                    if (remaining > 0 && remaining < minRemaining)
                    {
                        //the value is greater than 0 and smaller than the current min
                        minRemaining = remaining;
                        result = step;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The mirror of FindNextIndex: returns the index of the step with the smallest Start
        /// strictly above offset, or -1. A Start equal to offset matches neither search.
        /// </summary>
        public int FindPreviousIndex(double offset)
        {
            int index = -1;
            if (Events.Count > 0)
            {
                double minRemaining = double.PositiveInfinity;
                for (int i = 0; i < Events.Count; i++)
                {
                    double remaining = Events[i].Start -
                        offset;
                    if (remaining > 0 && remaining < minRemaining)
                    {
                        minRemaining = remaining;
                        index = i;
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// double.MaxValue marks that no step starts after time.
        /// </summary>
        public double SecondsUntilNextEvent(DateTime time, bool unprocessedOnly)
        {
            double seconds = double.MaxValue;
            // Uses FindPreviousEvent because that search returns the closest step starting after
            // time, so the result below is always positive.
            ProcessStep step = FindPreviousEvent(time, unprocessedOnly);

            if (step != null)
            {
                seconds = (GetStartTime(step) - time).TotalSeconds;
            }

            return seconds;
        }

        /// <summary>
        /// These return the first and last step by list position, which matches the earliest and
        /// latest start only after sorting.
        /// </summary>
        public ProcessStep GetFirstEvent()
        {
            if (Events.Count > 0)
            {
                return Events.First();
            }

            return null;
        }

        public ProcessStep GetLastEvent()
        {
            if (Events.Count > 0)
            {
                return Events.Last();
            }

            return null;
        }

        public DateTime GetStartTime(ProcessStep step)
        {
            // For a null step the result is one second before DateTime.MaxValue, which keeps it
            // below GetEndTime's null result of DateTime.MaxValue.
            DateTime baseTime = DateTime.MaxValue;
            DateTime startTime = baseTime.AddSeconds(-1);
            if (step != null)
            {
                baseTime = ReferenceTime;
                startTime = baseTime.AddSeconds(step.Start);
            }

            return startTime;
        }

        public DateTime GetEndTime(ProcessStep step)
        {
            DateTime endTime = DateTime.MaxValue;
            if (step != null)
            {
                // An infinite Duration maps straight to DateTime.MaxValue, which marks an
                // open-ended step.
                DateTime computedEnd = double.IsInfinity(step.Duration) ? DateTime.MaxValue : this.GetStartTime(step).AddSeconds(
                    step.Duration);
                endTime = computedEnd;
                if (endTime > DateTime.MaxValue)
                {
                    endTime = DateTime.MaxValue;
                }
            }

            return endTime;
        }

        /// <summary>
        /// Both bounds are strict, so a time exactly at the start or end is outside. A null step
        /// gives false, because no time is below DateTime.MaxValue and also after the null start.
        /// </summary>
        public bool Overlaps(ProcessStep step, DateTime time)
        {
            bool overlaps = false;
            if (time > GetStartTime(step))
            {
                if (time < GetEndTime(step))
                {
                    overlaps = true;
                }
            }

            return overlaps;
        }

        /// <summary>
        /// The state tests below match one SeaSeverity value each: Option2 for changeover, Option1
        /// for plant run and Option3 for idle. ScheduleOperation creates steps with the first two.
        /// </summary>
        public bool IsChangeOver(ProcessStep step)
        {
            bool result = false;
            if (step.State == SeaSeverity.Option2)
            {
                result = true;
            }

            return result;
        }

        public bool IsPlantRun(ProcessStep step)
        {
            bool result = false;
            if (step.State == SeaSeverity.Option1)
            {
                result = true;
            }

            return result;
        }

        public bool IsIdle(ProcessStep step)
        {
            bool result = false;
            if (step.State == SeaSeverity.Option3)
            {
                result = true;
            }

            return result;
        }

        #region Methods

        public override string ToString()
        {
            string text = string.Empty;

            // An empty schedule renders as an empty string, with no header or footer.
            if (Events.Count > 0)
            {
                text += ResourceStrings.GetString(412415) + Environment.NewLine;
                text += ResourceStrings.GetString(412476) + Environment.NewLine;
                text += Environment.NewLine;
                text += ResourceStrings.GetString(412537) + Environment.NewLine;
                text += ResourceStrings.GetString(412805) + Environment.NewLine;
                text += ResourceStrings.GetString(413073) + Environment.NewLine;
                text += ResourceStrings.GetString(412537) + Environment.NewLine;

                foreach (ProcessStep step in Events)
                {
                    // Option0 and unknown states produce the same placeholder row. Option3 rows
                    // show only Start. Changeover rows add Duration and the absolute start and end
                    // times. Plant-run rows also show ID and Description.
                    switch (step.State)
                    {
                        case SeaSeverity.Option0:
                            text += ResourceStrings.GetString(413341);
                            text += ResourceStrings.GetString(413378);
                            text += ResourceStrings.GetString(413395);
                            text += ResourceStrings.GetString(413466);
                            text += ResourceStrings.GetString(413466);
                            text += ResourceStrings.GetString(413495);
                            text += ResourceStrings.GetString(413495);
                            text += Environment.NewLine;
                            break;

                        case SeaSeverity.Option3:
                            text += ResourceStrings.GetString(413538);
                            text += ResourceStrings.GetString(413378);
                            text += ResourceStrings.GetString(413395);
                            text += string.Format(ResourceStrings.GetString(413575), step.Start);
                            text += ResourceStrings.GetString(413602);
                            text += ResourceStrings.GetString(413495);
                            text += ResourceStrings.GetString(413495);
                            text += Environment.NewLine;
                            break;

                        case SeaSeverity.Option1:
                            text += ResourceStrings.GetString(413623);
                            text += string.Format(ResourceStrings.GetString(413660), step.ID);
                            text += string.Format(ResourceStrings.GetString(413683), step.Description);
                            text += string.Format(ResourceStrings.GetString(413575), step.Start);
                            text += string.Format(ResourceStrings.GetString(413575), step.Duration);
                            // The invariant format info makes the date text the same whatever the
                            // current culture is.
                            text += this.GetStartTime(step).ToString(ResourceStrings.GetString(413704),
                                System.Globalization.DateTimeFormatInfo.InvariantInfo);
                            text += this.GetEndTime(step).ToString(ResourceStrings.GetString(413704),
                                System.Globalization.DateTimeFormatInfo.InvariantInfo);
                            text += Environment.NewLine;

                            break;

                        case SeaSeverity.Option2:
                            text += ResourceStrings.GetString(413749);
                            text += ResourceStrings.GetString(413378);
                            text += ResourceStrings.GetString(413395);
                            text += string.Format(ResourceStrings.GetString(413575), step.Start);
                            text += string.Format(ResourceStrings.GetString(413575), step.Duration);
                            text += this.GetStartTime(step).ToString(ResourceStrings.GetString(413704),
                                System.Globalization.DateTimeFormatInfo.InvariantInfo);
                            text += this.GetEndTime(step).ToString(ResourceStrings.GetString(413704),
                                System.Globalization.DateTimeFormatInfo.InvariantInfo);
                            text += Environment.NewLine;
                            break;

                        default:
                            text += ResourceStrings.GetString(413341);
                            text += ResourceStrings.GetString(413378);
                            text += ResourceStrings.GetString(413395);
                            text += ResourceStrings.GetString(413466);
                            text += ResourceStrings.GetString(413466);
                            text += ResourceStrings.GetString(413495);
                            text += ResourceStrings.GetString(413495);
                            text += Environment.NewLine;
                            break;
                    }
                }

                text += ResourceStrings.GetString(412537) + Environment.NewLine;
                // The footer adds ReferenceTime so that the raw Start offsets in the table can be
                // read against it.
                text += ResourceStrings.GetString(413786) + ReferenceTime.ToString(ResourceStrings.GetString(413843),
                    System.Globalization.DateTimeFormatInfo.InvariantInfo) + ResourceStrings.GetString(21530);
            }

            return text;
        }

        /// <summary>
        /// The list is new, but the steps in it are the same ProcessStep objects as in source, so
        /// changing a step's Duration or IsProcessed shows in both schedules.
        /// </summary>
        public void CopyFrom(EventSchedule source)
        {
            ReferenceTime = source.ReferenceTime;
            Events = new List<ProcessStep>();
            foreach (ProcessStep step in source.Events)
            {
                Events.Add(step);
            }

            // The 'as' cast gives null if Clone returns some other type.
            ChangeOver = source.ChangeOver.Clone() as ClampedTriplet;
        }

        public object Clone()
        {
            EventSchedule copy = new EventSchedule();
            copy.CopyFrom(this);
            return copy;
        }

        /// <summary>
        /// Offset and durations are in seconds from ReferenceTime. The method searches for the
        /// first plant whose ID matches plantId, and it throws if plants is null, if it is empty,
        /// or if no plant matches.
        /// </summary>
        public void ScheduleOperation(int plantId, double offset, double value,
            IList<PropulsionPlant> plants, bool detailedErrors)
        {
            if (plants != null)
            {
                if (plants.Count > 0)
                {
                    foreach (PropulsionPlant plant in plants)
                    {
                        if (plantId == plant.ID)
                        {
                            // With an empty schedule, insertIndex stays 0: no duration is assigned
                            // and the new steps go at the head of the list.
                            int insertIndex = 0;
                            //The event schedule is empty. By definition, it means that the propulsion plant is defined
                            //only at the beginning of the voyage, and so we have no need to check
                            if (Events.Count > 0)
                            {
                                // Sorting first lets an index from the search helpers also serve
                                // as an insert position.
                                this.SortEvents();
                                int nextIndex = FindNextIndex(offset);
                                // -1 means no step starts before offset, so the method falls back
                                // to the nearest step that starts after it.
                                if (nextIndex == -1)
                                {
                                    //If the prior event is derived from another legs, then the event previosly defined may occur in the second leg. 
                                    //So we will search that the event previously defined that occur nearly to this.
                                    int previousIndex = FindPreviousIndex(offset);
                                    // Both searches fail only when every step starts exactly at
                                    // offset, which is then reported as an error.
                                    if (previousIndex == -1)
                                    {
                                        if (!detailedErrors)
                                        {
                                            throw new LORVETRO.NorreDor.RouteCalculator.RouteCalculatorException(ResourceStrings.GetString(413882) + Environment.NewLine +
                                                ResourceStrings.GetString(413995));
                                        }
                                        else
                                        {
                                            throw new LORVETRO.NorreDor.RouteCalculator.RouteCalculatorException(ResourceStrings.GetString(413882) + Environment.NewLine +
                                                ResourceStrings.GetString(413995) + Environment.NewLine + Environment.NewLine +
                                                ResourceStrings.GetString(408160) + Environment.NewLine +
                                                ResourceStrings.GetString(414209) + plantId.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                                                    Environment.NewLine + ResourceStrings.GetString(414218) + offset.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                        }
                                    }

                                    insertIndex = previousIndex;
                                }
                                else
                                {
                                    // The new steps go right after the latest step that started
                                    // before offset.
                                    insertIndex = nextIndex + 1;
                                }
                            }

                            //Duration time assignation
                            if (insertIndex > 0)
                            {
                                // The preceding step is cut to end where the changeover begins.
                                // Example: steps at 0 and 3600, offset 7200 and a changeover of
                                // 600 give insertIndex 2, and Events[1] gets 7200 - 600 - 3600 =
                                // 3000 seconds.
                                double duration = offset -
                                                  ChangeOver.Duration - Events[insertIndex - 1].Start;

                                // Zero or a negative value means the new plant run, together with
                                // its changeover, would start at or before the preceding step, so
                                // it is rejected.
                                if (duration > 0)
                                {
                                    Events[insertIndex - 1].Duration = duration;
                                }
                                else
                                {
                                    if (!detailedErrors)
                                    {
                                        throw new LORVETRO.NorreDor.RouteCalculator.RouteCalculatorException(ResourceStrings.GetString(414245) + Environment.NewLine +
                                            ResourceStrings.GetString(414383));
                                    }
                                    else
                                    {
                                        throw new LORVETRO.NorreDor.RouteCalculator.RouteCalculatorException(ResourceStrings.GetString(414245) + Environment.NewLine +
                                            ResourceStrings.GetString(414383) + Environment.NewLine + Environment.NewLine +
                                            ResourceStrings.GetString(408160) + Environment.NewLine +
                                            ResourceStrings.GetString(414209) + plantId.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                                                Environment.NewLine + ResourceStrings.GetString(414218) + offset.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                    }
                                }
                            }

                            //Change over events

                            if (ChangeOver.Duration > 0)
                            {
                                if (ChangeOver.FuelConsumption > 0)
                                {
                                    // The changeover is skipped if it would begin before the
                                    // reference time. Continuing the example, it starts at 6600
                                    // and lasts 600, and the plant run follows at 7200.
                                    if ((offset - ChangeOver.Duration) >= 0)
                                    {
                                        Events.Insert(insertIndex, new ProcessStep(SeaSeverity.Option2,
                                            offset - ChangeOver.Duration, value, ChangeOver.Duration));
                                        // The counter is moved on so that the plant run goes after
                                        // the changeover step.
                                        insertIndex++;
                                    }
                                }
                            }

                            //new propulsion plant defined
                            Events.Insert(insertIndex,
                                new ProcessStep(SeaSeverity.Option1, plantId, plant.Name,
                                offset, value));
                            // The method returns after the first matching plant, so the throw
                            // below runs only when no ID matched.
                            return;
                        }
                    }

                    throw new LORVETRO.NorreDor.RouteCalculator.RouteCalculatorException(ResourceStrings.GetString(414615) + plantId.ToString() +
                        ResourceStrings.GetString(414670));
                }
                else
                {
                    //No hay incluidos maquinarias propulsoras
                    throw new LORVETRO.NorreDor.RouteCalculator.RouteCalculatorException(ResourceStrings.GetString(414771));
                }
            }
            else
            {
                throw new LORVETRO.NorreDor.RouteCalculator.RouteCalculatorException(ResourceStrings.GetString(414929));
            }
        }
        #endregion
    }
}
