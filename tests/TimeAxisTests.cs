/*
 * Checks how the runtime turns a run configuration into a time axis and how raw data is placed on
 * and filled across that axis. The first tests cover slice counts, dates, stamps and save flags,
 * the reuse of an axis by RuntimeContext, and the next tick of fixed, monthly, annual and
 * fractional-month metronomes. The rest give RawData two points and compare the aligned and
 * interpolated values in relative and calendar time. They then check the caching in
 * ProcessedDataVariable and its master, and the copying of an axis into a TankModel.
 */
using System;
using System.Linq;
using VE_Primitives.Variables;
using VentityExample;
using VentityGlobals;
using VentityGlobals.CommonModelStructure;
using Xunit;

namespace VentityRuntime.Tests
{
    public class TimeAxisTests
    {
        [Fact]
        public void DailyRunBuildsElevenSlicesAllSaved()
        {
            var tc = TestSupport.Axis(10);

            // Ten daily steps give 10 slices but 11 boundary dates, with stamps 0 to 10. Every
            // slice is flagged as saved, so the saved dates equal all dates.
            Assert.Equal(10, tc.NumberOfTimeSlices);
            Assert.Equal(11, tc.TimeSliceDates.Length);
            Assert.Equal(TestSupport.Start.AddDays(10), tc.TimeSliceDates[10]);
            Assert.Equal(Enumerable.Range(0, 11).Select(i => (double)i), tc.TimeStamps);
            Assert.All(tc.HasSaveTimes, h => Assert.Equal(1, h));
            Assert.Equal(tc.TimeSliceDates, tc.SaveTimeSliceDates);
        }

        [Fact]
        public void MonthlyRunStepsByCalendarMonths()
        {
            var config = new RunConfig
            {
                InitialCalendarTime = new DateTime(2020, 1, 31), FinalCalendarTime = new DateTime(2020, 4, 30),
                UnitOfTime = UnitOfTime.Month, UsingCalendarTime = true, Timestep = 1
            };
            var tc = new RuntimeContext().GetActiveTimeControl(config);

            Assert.Equal(CustomPeriod.Monthly, tc.CustomPeriod);
            // A step of one month from the 31st lands on February's last day, the 29th in this
            // leap year. Later steps stay on day 29 instead of returning to the 31st, so the run
            // ends with four dates.
            Assert.Equal(new[] { new DateTime(2020, 1, 31), new DateTime(2020, 2, 29), new DateTime(2020, 3, 29), new DateTime(2020, 4, 29) },
                tc.TimeSliceDates);
        }

        [Fact]
        public void SameConfigurationKeepsTheInstanceAndAChangedStepRebuildsIt()
        {
            var context = new RuntimeContext();
            var first = context.GetActiveTimeControl(TestSupport.Config(10));

            // Identical settings return the very same instance from this context, while halving
            // the step builds a new axis with twice the slices.
            Assert.Same(first, context.GetActiveTimeControl(TestSupport.Config(10)));
            var halfDays = context.GetActiveTimeControl(TestSupport.Config(10, step: 0.5));
            Assert.NotSame(first, halfDays);
            Assert.Equal(20, halfDays.NumberOfTimeSlices);
        }

        [Fact]
        public void FlowUnitsPerSliceFollowTheUnit()
        {
            var tc = new TimeControl(TestSupport.Config(2, unit: UnitOfTime.Hour, step: 24));

            // With hours as the unit and a step of 24, each slice spans 24 flow units, so two days
            // reach relative time 48 in 2 slices.
            Assert.Equal(24, (double)tc.TimeSlice.Ticks / tc.IntrinsicDeltaT.Ticks);
            Assert.Equal(48, tc.RelativeEndTime);
            Assert.Equal(2, tc.NumberOfTimeSlices);
        }

        [Fact]
        public void MetronomeTicksFixedMonthlyAndAnnual()
        {
            var fixedStep = new VMetronomeFast(TestSupport.Start, TestSupport.Start.AddDays(10), TimeSpan.FromHours(6));
            var monthly = new VMetronomeFast(new DateTime(2020, 1, 31), DateTime.MaxValue, CustomPeriod.Monthly, 2, TimeSpan.Zero);
            var annual = new VMetronomeFast(new DateTime(2020, 2, 29), DateTime.MaxValue, CustomPeriod.Annual, 1, TimeSpan.Zero);

            // Two months from January 31st gives March 31st, and a year from February 29th gives
            // February 28th, the last day of the next February.
            Assert.Equal(TestSupport.Start.AddHours(6), fixedStep.GetTimeOfNextTick(TestSupport.Start));
            Assert.Equal(new DateTime(2020, 3, 31), monthly.GetTimeOfNextTick(new DateTime(2020, 1, 31)));
            Assert.Equal(new DateTime(2021, 2, 28), annual.GetTimeOfNextTick(new DateTime(2020, 2, 29)));
            // A one-hour metronome given 5:00 returns 6:00, and a one-month metronome moves the
            // 15th to the 15th of the next month.
            Assert.Equal(TestSupport.Start.AddHours(6), new VMetronomeFast(TimeSpan.FromHours(1)).GetTimeOfNextTick(TestSupport.Start.AddHours(5)));
            Assert.Equal(new DateTime(2023, 2, 15), new VMetronomeFast(CustomPeriod.Monthly, 1).GetTimeOfNextTick(new DateTime(2023, 1, 15)));
        }

        [Theory]
        [InlineData(1, "2020-01-08 2020-01-15 2020-01-22 2020-02-01 2020-02-08")]
        [InlineData(15, "2020-01-22 2020-01-29 2020-02-05 2020-02-15 2020-02-22")]
        [InlineData(28, "2020-02-04 2020-02-11 2020-02-18 2020-02-28 2020-03-06")]
        [InlineData(31, "2020-02-07 2020-02-14 2020-02-21 2020-02-29 2020-03-07")]
        public void FractionalMonthSnapsForwardToTheStartingDay(int startDay, string expected)
        {
            var start = new DateTime(2020, 1, startDay);
            // A quarter month with a seven-day span. Three ticks move by seven days, and the
            // fourth lands on the starting day of the next month, clamped to a shorter month's
            // last day. From the 1st the ticks are the 8th, 15th and 22nd, then the 1st. From the
            // 31st the fourth tick is February 29th.
            var metronome = new VMetronomeFast(start, DateTime.MaxValue, CustomPeriod.Monthly, 0.25, TimeSpan.FromDays(7));

            var ticks = new string[5];
            var time = start;
            // Each tick feeds the next call, so the expected string is a chain of five successive
            // ticks.
            for (int i = 0; i < ticks.Length; i++)
                ticks[i] = (time = metronome.GetTimeOfNextTick(time)).ToString("yyyy-MM-dd");

            Assert.Equal(expected, string.Join(" ", ticks));
        }

        /// <summary>
        /// Marks slices without a raw point in the expected aligned arrays.
        /// </summary>
        private static readonly double N = double.NaN;

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RawPointsAlignToSlicesInRelativeAndCalendarTime(bool calendar)
        {
            var tc = TestSupport.Axis(5, calendar);
            var raw = new RawData(new[] { TestSupport.Start.AddDays(3), TestSupport.Start.AddDays(1) }, new[] { 3.0, 1.0 }, new[] { 30.0, 10.0 });

            // The points are given out of order, on days 3 and then 1. Aligning puts each value at
            // its slice on the six-stamp axis, leaves the other slices NaN and returns the raw
            // times sorted, in both time modes.
            raw.AlignRawDataToModelTime(tc);

            Assert.Equal(new[] { N, 10, N, 30, N, N }, raw.AlignedValues);
            Assert.Equal(new[] { 1, 3 }, raw.RawDataTimes);
        }

        [Theory]
        [InlineData(DataInterpolationType.Backwards, new[] { 10.0, 10, 10, 30, 30, 30 })]
        [InlineData(DataInterpolationType.Forwards, new[] { 10.0, 10, 30, 30, 30, 30 })]
        [InlineData(DataInterpolationType.Straight, new[] { 10.0, 10, 20, 30, 30, 30 })]
        [InlineData(DataInterpolationType.Raw, new[] { double.NaN, 10, double.NaN, 30, double.NaN, double.NaN })]
        public void EachInterpolationFillsTheGaps(DataInterpolationType type, double[] expected)
        {
            // The points sit at slices 1 and 3, and each fill holds the nearest value before and
            // after them. At slice 2, Backwards keeps 10, Forwards takes 30, Straight gives the
            // midpoint 20 and Raw leaves NaN. Relative and calendar axes must agree.
            foreach (var calendar in new[] { false, true })
            {
                var raw = new RawData(new[] { TestSupport.Start.AddDays(1), TestSupport.Start.AddDays(3) }, new[] { 1.0, 3.0 }, new[] { 10.0, 30.0 });
                Assert.Equal(expected, raw.GetInterpolatedValues(type, TestSupport.Axis(5, calendar)));
            }
        }

        [Fact]
        public void StraightLineFollowsTheAxisOfEachCall()
        {
            var raw = new RawData(new[] { TestSupport.Start.AddDays(1), TestSupport.Start.AddDays(3) }, new[] { 2.0, 4.0 }, new[] { 10.0, 30.0 });

            // The relative axis uses the relative times 2 and 4, while the calendar axis uses the
            // dates on days 1 and 3. The two lines therefore differ, and the relative times are
            // left unchanged.
            Assert.Equal(new[] { 10.0, 10, 10, 20, 30, 30 }, raw.GetInterpolatedValues(DataInterpolationType.Straight, TestSupport.Axis(5, false)));
            Assert.Equal(new[] { 10.0, 10, 20, 30, 30, 30 }, raw.GetInterpolatedValues(DataInterpolationType.Straight, TestSupport.Axis(5, true)));
            Assert.Equal(new[] { 2.0, 4.0 }, raw.RawRelativeTimeArray);

            // Replacing the calendar times and values between calls is picked up by the next call:
            // 0, 20 and 40 on days 0, 2 and 4 fill the odd slices with midpoints and hold 40 at
            // the end.
            raw.RawCalendarTimeArray = new[] { TestSupport.Start, TestSupport.Start.AddDays(2), TestSupport.Start.AddDays(4) };
            raw.RawValues = new[] { 0.0, 20, 40 };
            Assert.Equal(new[] { 0.0, 10, 20, 30, 40, 40 }, raw.GetInterpolatedValues(DataInterpolationType.Straight, TestSupport.Axis(5, true)));
        }

        [Fact]
        public void StraightLineWithOnePointLeavesZerosAroundIt()
        {
            var raw = new RawData(null, new[] { 2.0 }, new[] { 7.0 });

            // A single point cannot define a line, so its value appears at slice 2 only and every
            // other slice is 0, neither held nor NaN.
            Assert.Equal(new[] { 0.0, 0, 7, 0, 0, 0 }, raw.GetInterpolatedValues(DataInterpolationType.Straight, TestSupport.Axis(5, false)));
        }

        [Fact]
        public void ProcessedVariableIsAlignedOncePerTimeControlAndCachesEachInterpolation()
        {
            var tc = TestSupport.Axis(5, false);
            var master = new ProcessedDataVariableMaster();
            var raw = new RawData(null, new[] { 1.0, 3.0 }, new[] { 10.0, 30.0 });
            raw.AlignRawDataToModelTime(tc);
            var variable = new ProcessedDataVariable("Tank[A].Level", tc, raw);
            master.Add("Tank[A].Level", tc, variable);

            // The master finds a variable only under its name with that same TimeControl instance.
            // Another axis with equal settings from a new context gives null.
            Assert.Same(variable, master.GetProcessedDataVariable("Tank[A].Level", tc));
            Assert.Null(master.GetProcessedDataVariable("Tank[A].Level", TestSupport.Axis(5, false)));

            // The second request returns the very same array, so each interpolation type is
            // cached, and an undefined type yields null.
            var backwards = variable.GetInterpolatedValues("Tank[A].Level", raw, DataInterpolationType.RawBackwardInterpolated);
            Assert.Equal(new[] { 10.0, 10, 10, 30, 30, 30 }, backwards);
            Assert.Same(backwards, variable.GetInterpolatedValues("Tank[A].Level", raw, DataInterpolationType.RawBackwardInterpolated));
            Assert.Null(variable.GetInterpolatedValues("Tank[A].Level", raw, (DataInterpolationType)99));
        }

        [Fact]
        public void StraightLineOnOnePointWarnsOnTheConsolePane()
        {
            var tc = TestSupport.Axis(5, false);
            var raw = new RawData(null, new[] { 2.0 }, new[] { 7.0 });
            raw.AlignRawDataToModelTime(tc);
            var variable = new ProcessedDataVariable("Tank[B].Level", tc, raw);

            var values = variable.GetInterpolatedValues("Tank[B].Level", raw, DataInterpolationType.StraightLineInterpolated);

            Assert.Equal(new[] { 0.0, 0, 7, 0, 0, 0 }, values);
            // Straight-line filling through the variable also writes a warning naming the variable
            // to the shared console writer.
            Assert.Contains("variable Tank[B].Level. Fewer than 2 data points", AppGlobals.ConsoleWriter.Text);
        }

        [Fact]
        public void ApplyTimeControlCopiesTheAxisIntoTheModel()
        {
            var context = new RuntimeContext();
            var tc = context.GetActiveTimeControl(TestSupport.Config(2, step: 0.5));
            var model = new TankModel(context, new ConsoleTask(), tc);

            // A two-day run at half-day steps gives 4 slices, stamps every 0.5, a ratio of 0.5
            // flow units per slice and a 12-hour step. The calendar config leaves IsRelativeTime
            // false.
            model.ApplyTimeControlToModel(tc);

            Assert.Equal(4, model.RTModel_NumberOfTimeSlices);
            Assert.Equal(tc.TimeSliceDates, model.TimeSliceDates);
            Assert.Equal(new[] { 0, 0.5, 1, 1.5, 2 }, model.TimeStamps);
            Assert.Equal(0.5, model.TimesliceToFlowUnitRatio);
            Assert.Equal(TimeSpan.FromHours(12), model.TimeStep);
            Assert.False(model.IsRelativeTime);
        }
    }
}
