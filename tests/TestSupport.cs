/*
 * Builds the shared fixtures for the runtime tests: a run configuration spanning some days from
 * one fixed start, the time axis a fresh RuntimeContext derives from it, and input data of tanks
 * placed at times on that axis. It also defines a Cell entity keyed by several strings and a
 * CellModel that registers a cell collection after the tank model's own collections. Config feeds
 * both Axis and CellModel.New. Tanks must be given the same context the model uses, since each
 * tank is created against it.
 */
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
        /// <summary>
        /// Every config and every tank time is offset from this start, so time 3 in Tanks and slice
        /// date Start plus 3 days name the same moment.
        /// </summary>
        public static readonly DateTime Start = new DateTime(2020, 1, 1);

        /// <summary>
        /// The end is Start plus the given days whatever the unit or step; 10 days at a step of 1
        /// give 10 slices, and a step of 0.5 gives 20.
        /// </summary>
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
        /// Reads the arguments in groups of four: time, tank name, stock and rate. For example (0,
        /// "A", 5, 1) adds tank A at relative time 0, dated Start. An incomplete last group throws
        /// once an index runs past the array.
        /// </summary>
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

namespace VentityRuntime.Tests
{
    using System.Linq;
    using VE_Primitives.Attributes;
    using VE_Primitives.Collections;
    using VE_Primitives.Entity;
    using VE_Primitives.Model;
    using VE_Primitives.Variables;

    /// <summary>
    /// An entity type keyed by one to four string attributes, as generated code for "Cell[Region,Age]"
    /// would be: its UID comes from the UID manager's key combination.
    /// </summary>
    public class Cell : VE_EntityType<Cell>
    {
        /// <summary>
        /// One type description shared by all cells: a Size attribute with range history and names
        /// for up to four keys.
        /// </summary>
        public static readonly VE_EntityTypeInformationBase TypeInformation = TankModel.MakeTypeInformation("Cell",
            new[] { "Size" }, new[] { ValueHistoryType.Range }, new[] { "Key0", "Key1", "Key2", "Key3" });

        public readonly VE_EntityAttribute[] Keys;

        public Cell(IRuntimeModel runtimeModel, params string[] keys) : base(runtimeModel, null, "")
        {
            EntityTypeInformation = TypeInformation;
            AttributeValueLogs = new ValueLog[4];
            // Each key gets its position as index, the name Key0, Key1 and so on, and a value
            // function returning the captured string.
            Keys = keys.Select((key, i) => new VE_EntityAttribute(this, i, "Key" + i, () => key)).ToArray();
        }

        public override int NumberOfKeyAttributes() { return Keys.Length; }
        /// <summary>
        /// Only the first key acts as the single key attribute; the others are reached through
        /// Keys.
        /// </summary>
        public override VE_EntityAttribute GetSingleKeyAttribute() { return Keys[0]; }
        public override int MainCollectionIndex() { return 1; }

        public override uint GetEntityUID()
        {
            // Maps each key's current value to its string index and looks up the UID of that index
            // combination, so the UID depends on the keys and on their order.
            return MyRuntimeModel.MyUIDManager.FindUID(Keys.Select(k => MyRuntimeModel.MyStringManager.GetStringIndex(k.CurrentValue)).ToArray());
        }

        public override void InitializeAttributes()
        {
            foreach (var key in Keys) key.InitializeCurrentValue();
        }
    }

    /// <summary>
    /// The tank model with a second main collection, of cells.
    /// </summary>
    public class CellModel : TankModel
    {
        public VE_MainCollection<Cell> Cells;

        /// <summary>
        /// Applies the axis before building the collections, so the model already holds the axis
        /// when the slice count is passed in.
        /// </summary>
        public CellModel(RuntimeContext context, ConsoleTask task, TimeControl timeControl) : base(context, task, timeControl)
        {
            ApplyTimeControlToModel(timeControl);
            CreateMainCollections(timeControl.NumberOfTimeSlices);
        }

        public override void CreateMainCollections(int numberoftimeslices)
        {
            // The base collections are created and registered first, and the cell collection is
            // added after them.
            base.CreateMainCollections(numberoftimeslices);
            Cells = new VE_MainCollection<Cell>(this, null, "");
            AddMainCollection(typeof(Cell), Cells);
        }

        /// <summary>
        /// Each call makes its own RuntimeContext and asks it for the axis of a daily run, 10 days
        /// unless given; with no task, a new ConsoleTask is used.
        /// </summary>
        public static CellModel New(ConsoleTask task = null, int days = 10)
        {
            var context = new RuntimeContext();
            return new CellModel(context, task ?? new ConsoleTask(), context.GetActiveTimeControl(TestSupport.Config(days)));
        }

        /// <summary>
        /// Creates a cell bound to this model and runs ConfigureInternals on it; the cell is not
        /// added to Cells here.
        /// </summary>
        public Cell NewCell(params string[] keys)
        {
            var cell = new Cell(this, keys);
            cell.ConfigureInternals();
            return cell;
        }
    }
}
