/*
 * Runs the example tank model end to end. RecordingModel swaps in ProbeTank and Gauge entities and
 * appends a line to a shared Log for each reference pass, initial equation and slice. It can also
 * raise a warning or an error at a chosen slice. Tests compare the log, saved values, reported
 * messages and action log after a run. DataEntity and TimeSeriesData are plain holders that feed
 * time-series attribute values into a run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VE_Primitives;
using VE_Primitives.Attributes;
using VE_Primitives.Collections;
using VE_Primitives.Entity;
using VE_Primitives.Model;
using VE_Primitives.Variables;
using VentityExample;
using VentityGlobals;
using VentityGlobals.CommonModelStructure;
using Xunit;

namespace VentityRuntime.Tests
{
    /// <summary>
    /// A tank that goes through reference initialization (asking for one retry) and initial
    /// equations, recording each step in its model's log.
    /// </summary>
    public class ProbeTank : Tank
    {
        /// <summary>
        /// Counts calls to InitializeReferences across passes.
        /// </summary>
        private int _referenceTries;

        public ProbeTank(RecordingModel model, string name) : base(model, name) { }

        /// <summary>
        /// Casts the owning model, which holds because the only constructor takes a RecordingModel.
        /// </summary>
        private List<string> Log => ((RecordingModel)MyRuntimeModel).Log;

        public override void Initialize()
        {
            // Registers the tank for the reference pass and the initial-equation pass after the
            // base setup.
            base.Initialize();
            MyRuntimeModel.AddToInitializeReferences(this);
            MyRuntimeModel.AddToInitialEquationList(this);
        }

        public override bool InitializeReferences()
        {
            // Returning true only on the first call makes the run ask again. The expected log
            // shows attempts 1 and 2 for A and no third.
            Log.Add("references " + Name + " " + ++_referenceTries);
            return _referenceTries == 1;
        }

        public override void InitialEquations()
        {
            Log.Add("initial " + Name);
        }
    }

    /// <summary>
    /// A data entity type keyed by name with one more attribute, Level, that time series set.
    /// </summary>
    public class Gauge : VE_EntityType<Gauge>
    {
        /// <summary>
        /// Type information with two attributes, Name and Level, and no variables or value-history
        /// types.
        /// </summary>
        public static readonly VE_EntityTypeInformationBase TypeInformation = TankModel.MakeTypeInformation("Gauge",
            new string[0], new ValueHistoryType[0], new[] { "Name", "Level" });

        public readonly VE_EntityAttribute NameKey, Level;

        public Gauge(IRuntimeModel model, string name) : base(model, null, name)
        {
            EntityTypeInformation = TypeInformation;
            // One value log per attribute, matching indexes 0 and 1 given to NameKey and Level
            // below.
            AttributeValueLogs = new ValueLog[2];
            NameKey = new VE_EntityAttribute(this, 0, "Name", null);
            Level = new VE_EntityAttribute(this, 1, "Level", null);
        }

        public override int NumberOfKeyAttributes() { return 1; }
        public override VE_EntityAttribute GetSingleKeyAttribute() { return NameKey; }
        public override int MainCollectionIndex() { return 1; }
        public bool Initialized;
        public override void Initialize() { Initialized = true; }
        /// <summary>
        /// Every attribute index sets Level. The values arrive as string indexes, and the log shows
        /// them as names.
        /// </summary>
        public override void SetAttribute(int idx, int value) { Level.SetCurrentValue(value); }
    }

    /// <summary>
    /// The tank model with probe tanks and gauges; it logs each slice with the static clock and can
    /// raise a warning or an error at a chosen slice.
    /// </summary>
    public class RecordingModel : TankModel
    {
        /// <summary>
        /// Entity type index that the time-series data uses to create gauges through CreateEntity.
        /// </summary>
        public const int GaugeType = 2;
        public readonly List<string> Log = new List<string>();
        public VE_MainCollection<Gauge> Gauges;
        /// <summary>
        /// Slice numbers at which to raise a warning or an error. -1 means never, since slices
        /// start at 0.
        /// </summary>
        public int WarnAt = -1, FailAt = -1;
        public Gauge LastGauge;

        public RecordingModel(RuntimeContext context, ConsoleTask task, TimeControl timeControl) : base(context, task, timeControl) { }

        public override void CreateMainCollections(int numberoftimeslices)
        {
            base.CreateMainCollections(numberoftimeslices);
            Gauges = new VE_MainCollection<Gauge>(this, null, "");
            AddMainCollection(typeof(Gauge), Gauges);
        }

        public override VE_EntityTypeBase CreateEntity(int type, string name)
        {
            // Tanks from the input data become ProbeTanks. Each created gauge is kept in LastGauge
            // so tests can inspect it.
            if (type == TankType) return new ProbeTank(this, name);
            if (type == GaugeType) return LastGauge = new Gauge(this, name);
            return base.CreateEntity(type, name);
        }

        public override void ProcessOneSlice_GC(int currenttimeslice)
        {
            // The time comes from the static current time stamp. Tank names are sorted so the log
            // does not depend on collection order.
            Log.Add("slice " + currenttimeslice + " at " + VE_PrimitiveBase.RTModel_CurrentTimeStamp + " tanks " +
                    string.Join(",", Tanks.ActiveArray.Select(t => t.Name).OrderBy(n => n)));
            // The warning or error is raised before the base slice runs.
            if (currenttimeslice == WarnAt) AddWarning("low water", null);
            if (currenttimeslice == FailAt) AddError(new VModelRuntimeError(VErrorStatus.Severe, "tank burst", null));
            base.ProcessOneSlice_GC(currenttimeslice);
        }

        public static RecordingModel New(bool calendar, ConsoleTask task = null, double step = 1)
        {
            var context = new RuntimeContext();
            var timeControl = context.GetActiveTimeControl(TestSupport.Config(5, calendar, step));
            var model = new RecordingModel(context, task ?? new ConsoleTask(), timeControl);
            model.ApplyTimeControlToModel(timeControl);
            // Tank A is present from time 0 and tank B arrives at slice 2, as the expected log and
            // stock values show.
            model.RuntimeInputData = new List<IModelInputData> { TestSupport.Tanks(context, 0, "A", 100, 5, 2, "B", 10, -1) };
            model.TimeSeriesData = new List<IModelTimeSeriesData>();
            // Maps data times to slice numbers, so it must follow setting the input data.
            model.FindDataTimeSlices();
            return model;
        }
    }

    public class DataEntity : IDataEntity
    {
        public int EntityTypeIndex { get; set; }
        public uint EntityUID { get; set; }
        public IEntityKey EntityKey { get; set; }
        public List<Tuple<int, double[], int[]>> AttributeValues { get; set; } = new List<Tuple<int, double[], int[]>>();
        public List<Tuple<int, double[], double[]>> VariableValues { get; set; } = new List<Tuple<int, double[], double[]>>();
        public Dictionary<int, Dictionary<DataInterpolationType, double[]>> VariableInterpolatedValues { get; set; } = new Dictionary<int, Dictionary<DataInterpolationType, double[]>>();
        public List<int> RawDataTimes { get; set; } = new List<int>();
    }

    public class TimeSeriesData : IModelTimeSeriesData, IDataEntityTypeData
    {
        public Dictionary<string, IDataEntityTypeData> MapDataEntitiesByEntityTypeName { get; } = new Dictionary<string, IDataEntityTypeData>();
        public Dictionary<IEntityKey, IDataEntity> DataEntities { get; } = new Dictionary<IEntityKey, IDataEntity>();

        /// <summary>
        /// Registers itself as the data for the given type name and keys its entities by EntityKey.
        /// Dictionary.Add throws on a duplicate key.
        /// </summary>
        public TimeSeriesData(string typeName, params DataEntity[] entities)
        {
            MapDataEntitiesByEntityTypeName.Add(typeName, this);
            foreach (var entity in entities) DataEntities.Add(entity.EntityKey, entity);
        }
    }

    public class ModelRunTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RunCreatesEntitiesInitializesAndProcessesEachSliceOnce(bool calendar)
        {
            // Runs with and without a calendar and expects an identical log and identical saved
            // series.
            var model = RecordingModel.New(calendar);

            model.RunTheModel();

            Assert.True(model.CompletedSuccessfully);
            var settings = ((model)model.GetSingleton(typeof(model))).Settings;
            Assert.Equal(new[] { 0.0, 0, 5, 1 }, settings);
            // Reference passes come first, then initial equations, then slices 0 to 5 once each.
            // B, arriving at slice 2, appears in neither initialization line.
            Assert.Equal(new[]
            {
                "references A 1", "references A 2", "initial A",
                "slice 0 at 0 tanks A", "slice 1 at 1 tanks A", "slice 2 at 2 tanks A,B", "slice 3 at 3 tanks A,B",
                "slice 4 at 4 tanks A,B", "slice 5 at 5 tanks A,B"
            }, model.Log);
            var time = model.GetEntity("model", "");
            Assert.Equal(new[] { 0.0, 1, 2, 3, 4, 5 }, time.GetSavedVariableValues("Time"));
            // A rises by 5 per slice from 100. B reads 0 until it arrives with 10 at slice 2, then
            // falls by 1 per slice.
            Assert.Equal(new[] { 100.0, 105, 110, 115, 120, 125 }, model.EntityWithName<Tank>("A").GetSavedVariableValues("Stock"));
            Assert.Equal(new[] { 0.0, 0, 10, 9, 8, 7 }, model.EntityWithName<Tank>("B").GetSavedVariableValues("Stock"));

            // Eight steps of a tenth add up to 0.7999999999999999; a tank due at 0.8 arrives at slice 8.
            var tenths = RecordingModel.New(calendar, step: 0.1);
            // The replacement data holds one tank, C, due at time 0.8, so FindDataTimeSlices runs
            // again.
            tenths.RuntimeInputData = new List<IModelInputData> { TestSupport.Tanks(tenths.MyRuntimeContext, 0.8, "C", 1, 1) };
            tenths.FindDataTimeSlices();
            Assert.Equal(new[] { 8 }, tenths.DataTimeSlices);
        }

        [Fact]
        public void WarningsReachTheErrorKeeperWithTheModelTime()
        {
            var task = new ConsoleTask();
            var model = RecordingModel.New(true, task);
            // Calendar mode, so the reported line carries the slice date: the start date plus 3
            // days.
            model.WarnAt = 3;

            model.RunTheModel();

            Assert.True(model.CompletedSuccessfully);
            // The task receives the slice number in brackets, the date and the message, and the
            // model keeps one warning.
            Assert.Equal(new[] { "[3] " + TestSupport.Start.AddDays(3).ToShortDateString() + " low water" }, task.Reported);
            Assert.Single(model.ModelWarnings);

            // A warning raised on a later iteration is not passed to the task, so the reported
            // list stays at one entry.
            model.Iteration = 1;
            model.AddWarning("dropped", null);
            Assert.Single(task.Reported);
        }

        [Fact]
        public void AnErrorHaltsTheRunAfterItsSlice()
        {
            var task = new ConsoleTask();
            var model = RecordingModel.New(false, task);
            // The error is raised at slice 2, the slice still logs, and the run stops before slice
            // 3.
            model.FailAt = 2;

            model.RunTheModel();

            Assert.False(model.CompletedSuccessfully);
            Assert.True(model.Aborted);
            Assert.Equal("slice 2 at 2 tanks A,B", model.Log.Last());
            // The model adds its own halt message after the raised error, and only the raised
            // error reaches the task.
            Assert.Equal(new[] { "tank burst", "Execution of model Tanks was halted at simulation time [2] ." },
                model.ModelErrors.Select(e => e.ErrorDescription));
            Assert.Equal(new[] { "tank burst" }, task.Reported);
        }

        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 1)]
        [InlineData(false, 0.1)]
        public void TimeSeriesAttributesAreAppliedAtTheirSlices(bool calendar, double step)
        {
            var model = RecordingModel.New(calendar, step: step);
            var strings = model.MyStringManager;
            // Data times as data states them: in tenths, 0.3 (not 3 * 0.1), applied at slice 3,
            // whose time is 0.30000000000000004.
            Func<double, double> time = t => calendar ? TestSupport.Start.AddDays(t).ToOADate() : t / (1 / step);
            // The three values, listed out of time order, are expected to set Level to Start at
            // slice 0, Low at 3 and High at 4.
            var gauge = new DataEntity
            {
                EntityTypeIndex = RecordingModel.GaugeType, EntityKey = new EntityKey { Name = "G" },
                AttributeValues = { Tuple.Create(1, new[] { time(4), time(0), time(3) },
                    new[] { strings.GetStringIndex("High"), strings.GetStringIndex("Start"), strings.GetStringIndex("Low") }) }
            };
            model.TimeSeriesData.Add(new TimeSeriesData("Gauge", gauge));

            model.RunTheModel();

            // Creating the gauge from data runs its Initialize.
            Assert.True(model.LastGauge.Initialized);
            var level = model.LastGauge.Level;
            var values = level.MyValueLog.Values.ToArray();
            // The value log holds an entry per slice, and slices without data read as the empty
            // string. The log is two entries longer than the slice count.
            Assert.Equal(new[] { "Start", "", "", "Low", "High" }, values.Take(5));
            Assert.Equal(model.RTModel_NumberOfTimeSlices + 2, values.Length);
            Assert.All(values.Skip(5), v => Assert.Equal("", v));
        }

        [Fact]
        public void ActionLogNumbersInvocationsAfterTheStartRow()
        {
            var model = RecordingModel.New(false);
            // Logging is enabled before the run, which leaves a Start row numbered 0 at slice 0.
            // The slice is then set by hand so the new rows carry 3.
            model.ActionLoggingEnabled = true;
            model.RunTheModel();
            var a = model.EntityWithName<Tank>("A");
            var b = model.EntityWithName<Tank>("B");
            model.RTModel_CurrentTimeSlice = 3;

            model.ActionLogAddInvocation(a, b, "Fill", "Create");
            model.ActionLogAddInactiveInvocation(b, a, "Drain", "Change");

            // Only the first nine columns are compared.
            var rows = model.VActionLog.ActionDataTable.Rows.Cast<DataRow>()
                .Select(r => string.Join("|", r.ItemArray.Take(9))).ToArray();
            // Each row holds the number, slice, action, change kind, then the type and name of the
            // first and second entity. Invocation numbers continue after the Start row, and the
            // inactive call fills the ninth column.
            Assert.Equal(new[]
            {
                "0|0|Start||||||",
                "1|3|Fill|Create|ProbeTank|A|ProbeTank|B|",
                "2|3|Drain|Change|ProbeTank|B|ProbeTank|A|Inactive Parent Entity"
            }, rows);
        }
    }
}
