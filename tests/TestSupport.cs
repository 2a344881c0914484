using System;
using System.Collections.Generic;
using VentityExample;
using VentityGlobals;
using VentityGlobals.CommonModelStructure;
using Xunit;

// The runtime keeps its clock in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VentityRuntime.Tests
{
    /// <summary>
    /// Builds time axes and tank models the way the example's host does.
    /// </summary>
    public static class TestSupport
    {
        public static readonly DateTime Start = new DateTime(2020, 1, 1);

        public static RunConfig Config(int days, bool calendar = true, double step = 1, UnitOfTime unit = UnitOfTime.Day)
        {
            return new RunConfig
            {
                InitialCalendarTime = Start, FinalCalendarTime = Start.AddDays(days),
                UnitOfTime = unit, UsingCalendarTime = calendar, Timestep = step
            };
        }

        public static TimeControl Axis(int days, bool calendar = true)
        {
            return new RuntimeContext().GetActiveTimeControl(Config(days, calendar));
        }

        /// <summary>
        /// A tank model with its time axis applied and the given input, ready to run.
        /// </summary>
        public static TankModel Model(RuntimeContext context, int days, bool calendar, ConsoleTask task, params InputData[] input)
        {
            var timeControl = context.GetActiveTimeControl(Config(days, calendar));
            var model = new TankModel(context, task, timeControl);
            model.ApplyTimeControlToModel(timeControl);
            model.RuntimeInputData = new List<IModelInputData>(input);
            model.TimeSeriesData = new List<IModelTimeSeriesData>();
            model.FindDataTimeSlices();
            return model;
        }

        public static InputData Tanks(RuntimeContext context, params object[] timeNameStockRate)
        {
            var input = new InputData();
            for (int i = 0; i < timeNameStockRate.Length; i += 4)
            {
                var time = Convert.ToDouble(timeNameStockRate[i]);
                input.Add(time, Start.AddDays(time), "Tank", Program.NewTank((string)timeNameStockRate[i + 1],
                    Convert.ToDouble(timeNameStockRate[i + 2]), Convert.ToDouble(timeNameStockRate[i + 3]), context));
            }
            return input;
        }
    }
}
