using System;
using VentityGlobals.CommonModelStructure;

namespace VentityGlobals
{
    /// <summary>
    /// Calendar periods that VMetronomeFast steps with AddMonths or AddYears. None is the
    /// fixed-interval case.
    /// </summary>
    public enum CustomPeriod { None, Monthly, Annual, Years }

    /// <summary>
    /// The time axis of one run. The constructor sets every scalar and count from the run
    /// configuration; RuntimeContext.GetActiveTimeControl fills the arrays. Every per-slice array
    /// has NumberOfTimeSlices + 1 entries, and the save axis is the run axis.
    /// </summary>
    public class TimeControl
    {
        public DateTime CalendarStartTime { get; }
        public DateTime CalendarEndTime { get; }
        public UnitOfTime UnitOfTime { get; }
        public bool IsRelativeTime { get; }
        public double RelativeStartTime { get; }
        public double RelativeEndTime { get; }
        public double RelativeTimeStep { get; }
        public TimeSpan CalendarTimeStep { get; }
        public int NumberOfTimeSlices { get; }
        public double RelativeSaveStartTime { get; }
        public double RelativeSaveEndTime { get; }
        public double RelativeSaveTimeStep { get; }
        public DateTime CalendarSaveStartTime { get; }
        public DateTime CalendarSaveEndTime { get; }
        public TimeSpan CalendarSaveTimeStep { get; }
        public int NumberOfSaveTimeSlices { get; }
        public CustomPeriod CustomPeriod { get; }
        public TimeSpan TimeSlice { get; }
        public TimeSpan IntrinsicDeltaT { get; }

        public DateTime[] TimeSliceDates { get; set; }
        public double[] TimeStamps { get; set; }
        public DateTime[] SaveTimeSliceDates { get; set; }
        public double[] SaveTimeStamps { get; set; }
        public int[] HasSaveTimes { get; set; }

        public TimeControl(IModelRunConfig runConfig)
        {
            CalendarStartTime = runConfig.InitialCalendarTime;
            CalendarEndTime = runConfig.FinalCalendarTime;
            UnitOfTime = runConfig.UnitOfTime;
            IsRelativeTime = !runConfig.UsingCalendarTime;
            RelativeTimeStep = runConfig.Timestep;

            double span;
            switch (UnitOfTime)
            {
                case UnitOfTime.Month:
                    CustomPeriod = CustomPeriod.Monthly;
                    // Only the month numbers count. For example, month 11 of one year to month 2
                    // of the next gives 12 + 2 - 11 = 3, whatever the days.
                    span = (CalendarEndTime.Year - CalendarStartTime.Year) * 12 + CalendarEndTime.Month - CalendarStartTime.Month;
                    // 28 days keeps the ticks of a fractional count inside the shortest month.
                    IntrinsicDeltaT = TimeSpan.FromDays(28);
                    break;
                case UnitOfTime.Year:
                    CustomPeriod = CustomPeriod.Annual;
                    // Only the year numbers count, so any two dates in consecutive years give 1.
                    span = CalendarEndTime.Year - CalendarStartTime.Year;
                    IntrinsicDeltaT = TimeSpan.FromDays(365);
                    break;
                default:
                    CustomPeriod = CustomPeriod.None;
                    IntrinsicDeltaT = UnitLength(UnitOfTime);
                    // The span may be fractional. For example, 36 hours with a one-day unit gives
                    // 1.5.
                    span = (double)(CalendarEndTime - CalendarStartTime).Ticks / IntrinsicDeltaT.Ticks;
                    break;
            }

            // The cast drops fractional ticks. For example, a monthly step of 0.5 gives 14 days.
            CalendarTimeStep = TimeSpan.FromTicks((long)(IntrinsicDeltaT.Ticks * RelativeTimeStep));
            TimeSlice = CalendarTimeStep;
            // Relative time counts units from the calendar start, so the run always begins at 0.
            RelativeStartTime = 0;
            RelativeEndTime = span;
            // The 1e-9 nudge makes 2.9999999 slices count as 3.
            NumberOfTimeSlices = (int)(span / RelativeTimeStep + 1e-9);

            RelativeSaveStartTime = RelativeStartTime;
            RelativeSaveEndTime = RelativeEndTime;
            RelativeSaveTimeStep = RelativeTimeStep;
            CalendarSaveStartTime = CalendarStartTime;
            CalendarSaveEndTime = CalendarEndTime;
            CalendarSaveTimeStep = CalendarTimeStep;
            // The save axis has one entry per slice time, start and end included, hence one more
            // than the slice count.
            NumberOfSaveTimeSlices = NumberOfTimeSlices + 1;
        }

        /// <summary>
        /// Any unit not listed here counts as one day.
        /// </summary>
        private static TimeSpan UnitLength(UnitOfTime unit)
        {
            switch (unit)
            {
                case UnitOfTime.Second: return TimeSpan.FromSeconds(1);
                case UnitOfTime.Minute: return TimeSpan.FromMinutes(1);
                case UnitOfTime.Hour: return TimeSpan.FromHours(1);
                case UnitOfTime.Week: return TimeSpan.FromDays(7);
                default: return TimeSpan.FromDays(1);
            }
        }
    }
}
