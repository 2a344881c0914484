/*
 * Produces a sequence of simulation tick times. The caller feeds each returned time back into
 * GetTimeOfNextTick, which steps by whole calendar months or years or adds a fixed TimeSpan.
 * Fractional monthly or annual counts use the TimeSpan step, with a cycle counter kept on the
 * instance that periodically snaps the tick to a fixed day of the month. Because each call changes
 * that state, one instance serves one sequence. The two static factories build an instance from
 * the run settings or the save settings of a TimeControl.
 */
using System;

namespace VentityGlobals
{
    public class VMetronomeFast
    {
        public int IntegralPeriodCount { get; set; } = 0;
        public TimeSpan TimeSpanInterval { get; set; }
        public DateTime FinishAt;
        public double CustomPeriodCount { get; set; }
        public CustomPeriod MyCustomPeriod { get; set; }
        public int StartingDay { get; set; }
        public int CycleLength { get; set; }
        public int CycleCounter { get; set; }
        public TimeControl VTimeControl { get; set; }
        // The two short forms have no start or finish; they hand their values to the full forms.
        public VMetronomeFast(TimeSpan period) : this(DateTime.MinValue, DateTime.MaxValue, period)
        {
        }
        public VMetronomeFast(DateTime startAt, DateTime finishAfter, TimeSpan period)
        {
            TimeSpanInterval = period;
            FinishAt = finishAfter;
        }
        public VMetronomeFast(CustomPeriod period, double customPeriodCount)
            : this(DateTime.MinValue, DateTime.MaxValue, period, customPeriodCount, TimeSpan.Zero)
        {
        }
        public VMetronomeFast(DateTime startAt, DateTime finishAfter, CustomPeriod period, double customPeriodCount,
                              TimeSpan interval)
        {
            MyCustomPeriod = period;
            CustomPeriodCount = customPeriodCount;
            TimeSpanInterval = interval;
            StartingDay = startAt.Day;
            FinishAt = finishAfter;
            // The small offset lets a count stored as 2.9999999 still truncate to 3 instead of 2.
            IntegralPeriodCount = (int)(customPeriodCount + 0.00001);
            // A fractional count such as 0.25 gives CycleLength 4, so every fourth tick snaps
            // forward to StartingDay. A count of 0 counts as integral, so nothing is divided by zero.
            if (Math.Abs(IntegralPeriodCount - customPeriodCount) > 0.0001)
            {
                IntegralPeriodCount = 0;
                CycleCounter = 0;
                CycleLength = (int)(1 / customPeriodCount);
            }
        }
        public DateTime GetTimeOfNextTick(DateTime currentsimDateTime)
        {
            switch (MyCustomPeriod)
            {
                // Whole Monthly or Annual counts step by calendar units, so Jan 31 plus one month
                // gives the last day of February.
                case CustomPeriod.Monthly when IntegralPeriodCount > 0:
                    return currentsimDateTime.AddMonths(IntegralPeriodCount);
                case CustomPeriod.Annual when IntegralPeriodCount > 0:
                    return currentsimDateTime.AddYears(IntegralPeriodCount);
                // For the TimeSpan constructors CycleLength stays 0 while the counter is at least
                // 1 after incrementing, so the snap is skipped and the tick is the current time
                // plus the interval.
                default:
                    var tick = currentsimDateTime + TimeSpanInterval;
                    CycleCounter++;
                    // Every CycleLength-th tick snaps forward to StartingDay of the first month whose
                    // StartingDay is after the current time. A StartingDay past the end of that
                    // month, such as 31 in April, becomes the month's last day, as in AddMonths.
                    if (CycleCounter == CycleLength)
                    {
                        CycleCounter = 0;
                        // Example: starting Jan 1 with count 0.25 and a 7-day interval gives Jan
                        // 8, 15 and 22. The fourth tick, from Jan 22 (day 22 >= 1), moves to Feb
                        // 1.
                        var month = currentsimDateTime.Day >= StartingDay ? currentsimDateTime.AddMonths(1) : currentsimDateTime;
                        tick = new DateTime(month.Year, month.Month, Math.Min(StartingDay, DateTime.DaysInMonth(month.Year, month.Month)));
                    }

                    return tick;
            }
        }
        /// <summary>
        /// Uses an absolute tolerance of 1e-6, whatever the size of a and b.
        /// </summary>
        public bool ApproximatelyEqual(double a, double b) { return Math.Abs(a - b) < 0.000001; }


        /// <summary>
        /// Monthly and Annual use the relative step as the period count and the calendar step as
        /// the fallback interval. Any other period uses the calendar step alone, with the finish
        /// set one step past CalendarEndTime.
        /// </summary>
        public static VMetronomeFast GetMetronomeFromTimeControl(TimeControl timeControl)
        {
            if (timeControl.CustomPeriod == CustomPeriod.Annual || timeControl.CustomPeriod == CustomPeriod.Monthly)
                return new VMetronomeFast(timeControl.CalendarStartTime,
                    timeControl.CalendarEndTime,
                    timeControl.CustomPeriod,
                    timeControl.RelativeTimeStep,
                  timeControl.CalendarTimeStep);
            
            return new VMetronomeFast(timeControl.CalendarStartTime,
                timeControl.CalendarEndTime + timeControl.CalendarTimeStep,
              timeControl.CalendarTimeStep);
            
        }
        /// <summary>
        /// Makes the same choice as GetMetronomeFromTimeControl, but from the save start, end and
        /// step settings.
        /// </summary>
        public static VMetronomeFast GetSavePerMetronomeFromTimeControl(TimeControl timeControl)
        {
            if (timeControl.CustomPeriod == CustomPeriod.Annual || timeControl.CustomPeriod == CustomPeriod.Monthly)
                return new VMetronomeFast(timeControl.CalendarSaveStartTime,
                    timeControl.CalendarSaveEndTime,
                    timeControl.CustomPeriod,
                    timeControl.RelativeSaveTimeStep,
                  timeControl.CalendarSaveTimeStep);

            return new VMetronomeFast(timeControl.CalendarSaveStartTime,
                timeControl.CalendarSaveEndTime + timeControl.CalendarSaveTimeStep,
              timeControl.CalendarSaveTimeStep);
            
        }
    }
}
