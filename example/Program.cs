using System;
using System.Collections.Generic;
using VentityGlobals;
using VentityGlobals.CommonModelStructure;

namespace VentityExample
{
    /// <summary>
    /// Runs the tank model for ten days in one-day steps: tank A arrives at the start, tank B on
    /// day 3. Prints each tank's stock per slice.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Ten one-day steps run from the start date to ten days on; tank B's stock falls by 1 a
        /// step from 10 once it arrives.
        /// </summary>
        public static void Main()
        {
            var start = new DateTime(2026, 1, 1);
            var context = new RuntimeContext();
            var config = new RunConfig
            {
                InitialCalendarTime = start, FinalCalendarTime = start.AddDays(10),
                UnitOfTime = UnitOfTime.Day, UsingCalendarTime = true, Timestep = 1
            };
            var timeControl = context.GetActiveTimeControl(config);

            var input = new InputData();
            input.Add(0, start, "Tank", NewTank("A", 100, 5, context));
            input.Add(3, start.AddDays(3), "Tank", NewTank("B", 10, -1, context));

            var model = new TankModel(context, new ConsoleTask(), timeControl);
            model.ApplyTimeControlToModel(timeControl);
            model.RuntimeInputData = new List<IModelInputData> { input };
            model.TimeSeriesData = new List<IModelTimeSeriesData>();
            model.FindDataTimeSlices();
            model.RunTheModel();

            // Stock values are indexed by run slice, so only a tank's active slices are printed;
            // slices outside that range hold 0.
            foreach (var tank in model.Tanks.AllEntitiesOfType)
            {
                var stock = tank.GetSavedVariableValues("Stock");
                Console.WriteLine("Tank " + tank.Name + ":");
                for (int slice = tank.ActiveStartIndex; slice <= tank.ActiveEndIndex; slice++)
                    Console.WriteLine("  " + timeControl.TimeSliceDates[slice].ToString("yyyy-MM-dd") + "  " + stock[slice]);
            }
            Console.WriteLine(model.CompletedSuccessfully ? "Run completed." : "Run halted.");
        }

        public static InputEntity NewTank(string name, double stock, double rate, RuntimeContext context)
        {
            return new InputEntity
            {
                EntityTypeIndex = TankModel.TankType,
                EntityUID = (uint)context.RuntimeStringManager.GetStringIndex(name),
                EntityKey = new EntityKey { Name = name },
                VariableValues = new List<Tuple<int, double>>
                {
                    Tuple.Create(Tank.StockIndex, stock), Tuple.Create(Tank.RateIndex, rate)
                }
            };
        }
    }
}
