/*
 * Checks the runtime's entity layer through the Tank type and the local Fish type: saved results,
 * delays, deactivation, sub collections, model lookups, initial-value warnings, attributes,
 * references and data variables. Most tests start from a fresh CellModel and create tanks through
 * NewTank, so each tank is configured and initialized before use. They then set model fields such
 * as RTModel_CurrentTimeSlice or RTModel_InitialLoad to put the code under test into a known
 * state. Tests that check warnings pass a ConsoleTask to CellModel.New and compare its Reported
 * list. TankWithResults and StockData supply fixed numbers that several tests trace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VE_Primitives;
using VE_Primitives.Action;
using VE_Primitives.Attributes;
using VE_Primitives.Collections;
using VE_Primitives.Entity;
using VE_Primitives.Variables;
using VentityExample;
using VentityGlobals;
using Xunit;

namespace VentityRuntime.Tests
{
    /// <summary>
    /// A singleton fish whose Colour attribute decides the shoal (sub collection) it swims in.
    /// </summary>
    public class Fish : VE_EntityType<Fish>
    {
        /// <summary>
        /// Attribute in slot 0 of AttributeValueLogs, defaulting to "Red"; its second delegate adds
        /// 1 to ReferenceResets on each call, so the tests can count its calls.
        /// </summary>
        public readonly VE_EntityAttribute Colour;
        /// <summary>
        /// Keyed by colour. AddToSubCollections and RemoveFromSubCollections index this with
        /// Colour.CurrentValue, so every colour the fish can take must be a key, or the indexer
        /// throws KeyNotFoundException.
        /// </summary>
        public readonly Dictionary<string, VE_Collection<Fish>> Shoals;
        public int ReferenceResets;

        public Fish(CellModel model, Dictionary<string, VE_Collection<Fish>> shoals) : base(model, null, "")
        {
            Shoals = shoals;
            EntityTypeInformation = Cell.TypeInformation;
            // One log slot, matching the single attribute that Colour registers at index 0.
            AttributeValueLogs = new ValueLog[1];
            Colour = new VE_EntityAttribute(this, 0, "Colour", () => "Red", () => ++ReferenceResets > 0);
        }

        public override void InitializeAttributes() { Colour.InitializeCurrentValue(); }
        /// <summary>
        /// AddSafe is used rather than Add because CollectionsTrackTheirMembers shows that Add
        /// throws ArgumentException for a fish that is already a member.
        /// </summary>
        public override void AddToSubCollections() { Shoals[Colour.CurrentValue].AddSafe(this); }
        public override void RemoveFromSubCollections() { Shoals[Colour.CurrentValue].Remove(this); }
        /// <summary>
        /// Adds 10 rather than 1, so one total separates these calls from the +1 calls of Colour's
        /// delegate; 11 means one of each.
        /// </summary>
        public override void ResetReferences() { ReferenceResets += 10; }
    }

    public class EntityTests
    {
        /// <summary>
        /// Creates, configures and initializes in that order, so each tank is usable before a test
        /// reads or changes it.
        /// </summary>
        private static Tank NewTank(CellModel model, string name)
        {
            var tank = (Tank)model.CreateEntity(TankModel.TankType, name);
            tank.ConfigureInternals();
            tank.Initialize();
            return tank;
        }

        /// <summary>
        /// Tank A active on slices 3..7 with Stock 13..17 and the constant Rate -4.
        /// </summary>
        private static Tank TankWithResults(CellModel model)
        {
            var tank = NewTank(model, "A");
            tank.ActiveStartIndex = 3;
            tank.ActiveEndIndex = 7;
            // Rate is stored as one value, so the five active slices 3..7 give Stock the offset 0
            // and Rate the offset 5; ExpandResults later reports this as {0, 5}.
            tank.ResultOffsets = Tank.TypeInformation.GetResultsIndex(5);
            tank.ResultsValues = new[] { 13.0, 14, 15, 16, 17, -4 };
            return tank;
        }

        [Fact]
        public void ResultsOfAnEntity()
        {
            var tank = TankWithResults(CellModel.New());

            // Stock is spread over slices 0..10, and slices outside the active range 3..7 read as
            // 0; Rate's single stored value fills every active slice.
            Assert.Equal(new[] { 0.0, 0, 0, 13, 14, 15, 16, 17, 0, 0, 0 }, tank.GetSavedVariableValues("Stock"));
            Assert.Equal(new[] { 0.0, 0, 0, -4, -4, -4, -4, -4, 0, 0, 0 }, tank.GetSavedVariableValues(Tank.RateIndex));
            Assert.Null(tank.GetSavedVariableValues("Nothing"));
            // Both sums leave out the last active slice: 13+14+15+16 = 58 and 4 × -4 = -16; the
            // log sum likewise stops at 16.
            Assert.Equal(58, tank.GetVariableSum(Tank.StockIndex));
            Assert.Equal(-16, tank.GetVariableSum(Tank.RateIndex));
            Assert.Equal(Math.Log(13 * 14 * 15 * 16), tank.GetVariableLogSum(Tank.StockIndex), 10);
            Assert.Equal(0, tank.GetVariableLogSum(Tank.RateIndex));
            Assert.Equal(13, tank.GetStartingValue(Tank.StockIndex));
            Assert.Equal(17, tank.GetEndingValue(Tank.StockIndex));
            Assert.Equal(-4, tank.GetEndingValue(Tank.RateIndex));
            // Slice 5 is the third active slice, so Stock reads 15. Slice 2 lies before the range,
            // so the default -1 comes back. Rate at slice 9 still gives -4.
            Assert.Equal(15, tank.GetValueAtTime(Tank.StockIndex, 5, -1));
            Assert.Equal(-1, tank.GetValueAtTime(Tank.StockIndex, 2, -1));
            Assert.Equal(-4, tank.GetValueAtTime(Tank.RateIndex, 9, 0));
            Assert.Equal(13, tank.INITIAL(Tank.StockIndex));
        }

        [Fact]
        public void DelayInformationLooksBackInSlices()
        {
            var model = CellModel.New();
            var tank = TankWithResults(model);

            // At slice 7, a delay of 2 reads slice 5, giving 15. At slice 1 it would read slice
            // -1, so the default 99 comes back, or without a default the starting value 13. At
            // slice 12, past the results, the default or NaN comes back.
            model.RTModel_CurrentTimeSlice = 7;
            Assert.Equal(15, tank.DelayInformation(2, 99, Tank.StockIndex));
            Assert.Equal(15, tank.DelayInformation(2, Tank.StockIndex));
            model.RTModel_CurrentTimeSlice = 1;
            Assert.Equal(99, tank.DelayInformation(2, 99, Tank.StockIndex));
            Assert.Equal(13, tank.DelayInformation(2, Tank.StockIndex));
            model.RTModel_CurrentTimeSlice = 12;
            Assert.Equal(99, tank.DelayInformation(2, 99, Tank.StockIndex));
            Assert.Equal(double.NaN, tank.DelayInformation(2, Tank.StockIndex));
        }

        [Fact]
        public void DeactivateShrinksAndExpandRestoresTheActiveRange()
        {
            var model = CellModel.New();
            var tank = TankWithResults(model);
            // With the model ending at slice 4, Deactivate sets ActiveEndIndex to 5 and trims
            // Stock to 13, 14, 15, keeping Rate's -4 after them.
            model.ActiveEndTimeSlice = 4;

            tank.Deactivate();

            Assert.False(tank.IsActive);
            Assert.Equal(5, tank.ActiveEndIndex);
            Assert.Equal(new[] { 13.0, 14, 15, -4 }, tank.ResultsValues);
            Assert.Equal(-4, tank.GetEndingValue(Tank.RateIndex));

            // Restoring the end index to 7 and expanding pads Stock with zeros for slices 6 and 7
            // and moves Rate back to offset 5.
            tank.ActiveEndIndex = 7;
            tank.ExpandResults();

            Assert.Equal(new[] { 13.0, 14, 15, 0, 0, -4 }, tank.ResultsValues);
            Assert.Equal(new[] { 0, 5 }, tank.ResultOffsets);
        }

        [Fact]
        public void CollectionsTrackTheirMembers()
        {
            var model = CellModel.New();
            Tank a = NewTank(model, "A"), b = NewTank(model, "B");
            var sub = new VE_Collection<Tank>(model);

            // Add followed by AddSafe of the same tank leaves one entry, so the count is 2 after b
            // joins.
            sub.Add(a);
            sub.AddSafe(a);
            sub.AddSafe(b);
            Assert.Equal(2, sub.GetCount());
            var members = sub.ActiveArray;
            // Without changes in between, ActiveArray returns the same array instance.
            Assert.Same(members, sub.ActiveArray);
            Assert.True(sub.IsMemberOf(b));

            sub.Remove(b);
            Assert.Equal(new[] { a }, sub.ActiveArray);
            Assert.False(sub.IsMemberOf(b));
            // A null entity is simply not a member.
            Assert.False(sub.IsMemberOf(null));
            Assert.Equal(1, sub.GetCount());
            // Add throws ArgumentException for an existing member, unlike AddSafe.
            Assert.Throws<ArgumentException>(() => sub.Add(a));
            // Removing an absent entity, by object or by EntityUID, changes nothing.
            sub.Remove(b);
            sub.Remove(b.EntityUID);
            Assert.Equal(1, sub.GetCount());
        }

        [Fact]
        public void TheModelFindsEntitiesByTypeNameAndKey()
        {
            var model = CellModel.New();
            Tank a = NewTank(model, "A"), b = NewTank(model, "B");
            var singleton = (model)model.CreateEntity(TankModel.ModelType, "Model");
            singleton.ConfigureInternals();
            var cell = model.NewCell("North", "Adults");

            Assert.Same(b, model.EntityWithName<Tank>("B"));
            Assert.Same(a, model.EntityWithKey<Tank>(a.EntityUID));
            Assert.Same(a, model.GetEntity("Tank", "A"));
            // A cell made from two names is found under those names joined with a comma.
            Assert.Same(cell, model.GetEntity("Cell", "North,Adults"));
            // The singleton is found by its type name and an empty entity name.
            Assert.Same(singleton, model.GetEntity("model", ""));
            Assert.Same(a, model.FirstEntityByType("Tank"));
            Assert.Null(model.EntityWithName<Tank>("C"));

            var manager = model.MyMainCollectionManager;
            Assert.Equal(typeof(Tank), manager.GetTypeFromName("Tank"));
            Assert.Equal(typeof(model), manager.GetTypeFromName("model"));
            Assert.Null(manager.GetTypeFromName("Whale"));
            Assert.Same(singleton, manager.GetSingleton(typeof(model)));
            Assert.Same(model.Tanks, manager.GetSingleton(typeof(VE_MainCollection<Tank>)));
            // Only the Tank and Cell main collections are listed; the singleton type is not.
            Assert.Equal(new VE_EntityTypeBase[] { model.Tanks, model.Cells }, manager.AllTypesArray);
            Assert.Equal("Tank", model.Tanks.MemberTypeName);

            // The singleton gets UID 0 and a bare type name, while a keyed entity is named
            // Type[Name] and its NameKey index equals its UID.
            Assert.Equal(0u, singleton.EntityUID);
            Assert.Equal("model", singleton.FullyQualifiedName);
            Assert.Equal("Tank[A]", a.FullyQualifiedName);
            Assert.Equal((int)a.EntityUID, a.NameKey.ValueIndex);
            // Cells, keyed by two names, take UIDs from MULTIKEY_START up.
            Assert.True(cell.EntityUID >= UIDManager.MULTIKEY_START);
            Assert.True(a.IsActive && cell.IsActive && singleton.IsActive);
            // 10 is the last slice of a default model, consistent with the 11-slice arrays in
            // ResultsOfAnEntity.
            Assert.Equal(10, a.ActiveEndIndex);
        }

        [Fact]
        public void InitialValuesWarnOncePerVariable()
        {
            var task = new ConsoleTask();
            var model = CellModel.New(task);
            var tank = NewTank(model, "A");
            Func<double> circular = null;
            // The initializer reads the same variable it is initializing, forming the circular
            // reference.
            circular = () => tank.VariableValue(Tank.StockIndex, circular) + 1;

            Assert.Equal(double.NaN, tank.VariableValue(Tank.StockIndex, circular));
            // The second circular call still gives NaN but adds no second warning: the expected
            // list below holds one entry per variable and entity.
            Assert.Equal(double.NaN, tank.VariableValue(Tank.StockIndex, circular));
            Assert.Equal(7, tank.VariableValue(Tank.RateIndex, () => 7));
            Assert.Equal(double.NaN, tank.InitialValue(Tank.RateIndex, () => double.NaN));
            Assert.Equal(double.NaN, tank.InitialValue(Tank.RateIndex, () => double.NaN));
            var other = NewTank(model, "B");
            // Tank B warns on its own for Rate, so warnings are kept once per entity and variable,
            // not once per variable name.
            Assert.Equal(double.NaN, other.VariableValue(Tank.RateIndex, () => double.NaN));
            // An initializer that throws yields NaN and its own warning instead of passing the
            // exception on.
            Assert.Equal(double.NaN, other.InitialValue(Tank.StockIndex, () => { throw new InvalidOperationException(); }));

            // Each report starts "[n] date "; the Substring skips to the first space after the
            // date, so only the message text is compared.
            Assert.Equal(new[]
            {
                "Circular reference while initializing variable Stock in Tank[A]",
                "Initial not a number Rate in Tank[A]",
                "Initial not a number Rate in Tank[B]",
                "Exception while initializing variable  Stock in Tank[B]"
            }, task.Reported.Select(r => r.Substring(r.IndexOf(' ', r.IndexOf(']') + 2) + 1)));
        }

        [Fact]
        public void AttributeValuesMoveTheOwnerBetweenShoalsAndAreLogged()
        {
            var model = CellModel.New();
            model.RTModel_CurrentTimeSlice = 1;
            var shoals = new[] { "Red", "Blue" }.ToDictionary(c => c, c => new VE_Collection<Fish>(model));
            var fish = new Fish(model, shoals);
            fish.ConfigureInternals();
            // The fish is placed by hand in the shoal of its default colour, Red.
            fish.AddToSubCollections();
            var strings = model.MyStringManager;

            Assert.Equal("Red", fish.Colour.CurrentValue);
            Assert.Equal("Red", fish.Colour.AttributeValue);
            Assert.True(shoals["Red"].IsMemberOf(fish));

            model.RTModel_CurrentTimeSlice = 2;
            model.RTModel_InitialLoad = true;
            // Assigning CurrentValue moves the fish out of the Red shoal into the Blue one.
            fish.Colour.CurrentValue = "Blue";

            Assert.False(shoals["Red"].IsMemberOf(fish));
            Assert.True(shoals["Blue"].IsMemberOf(fish));
            Assert.Equal(11, fish.ReferenceResets);
            model.RTModel_CurrentTimeSlice = 5;
            // SetCurrentValue takes a string index from the model's string manager. The second
            // call repeats Red, and the count rises by only one change (11 to 22).
            fish.Colour.SetCurrentValue(strings.GetStringIndex("Red"));
            fish.Colour.SetCurrentValue(strings.GetStringIndex("Red"));
            Assert.Equal(22, fish.ReferenceResets);

            var log = fish.Colour.MyValueLog;
            Assert.Equal("", log.Values.First());
            model.RTModel_CurrentTimeSlice = 9;
            fish.Colour.CurrentValue = "Blue";
            // One entry per slice: slice 0 holds "", slice 1 Red, slices 2..4 Blue, slices 5..8
            // Red and slices 9..11 Blue, each value carried forward until the next change.
            Assert.Equal(new[] { "", "Red", "Blue", "Blue", "Blue", "Red", "Red", "Red", "Red", "Blue", "Blue", "Blue" }, log.Values);
            Assert.Equal(new HashSet<string> { "Red", "Blue" }, log.DistinctValues);
            // DistinctValues leaves out "" before ResetDistinct and includes it afterwards.
            log.ResetDistinct();
            Assert.Equal(new HashSet<string> { "", "Red", "Blue" }, log.DistinctValues);
        }

        [Fact]
        public void OtherAttributeKinds()
        {
            var model = CellModel.New();
            var fish = new Fish(model, new[] { "Red", "Green" }.ToDictionary(c => c, c => new VE_Collection<Fish>(model)));
            fish.ConfigureInternals();
            model.RTModel_InitialLoad = true;

            // Index -1 and a log borrowed from Colour let the mapped attribute run without a slot
            // of its own; it starts empty.
            var mapped = new VE_MappedAttribute(fish, -1, "Region") { MyValueLog = new ValueLog(fish.Colour) };
            Assert.Equal("", mapped.CurrentValue);
            mapped.CurrentValue = "Green";
            Assert.Equal("Green", mapped.AttributeValue);

            // Constrained to model.Tanks, so its base type name is "Tank"; its default names tank
            // "A".
            var constrained = new VE_EntityConstrainedAttribute<Tank>(fish, -1, "Home", () => "A", model.Tanks);
            constrained.MyValueLog = new ValueLog(fish.Colour);
            Assert.Equal("Tank", constrained.BaseTypeName());
            Assert.Equal("A", constrained.CurrentValue);

            var literal = new VE_LiteralValue(model, "Deep");
            Assert.Equal("Deep", literal.CurrentValue);
            // Setting the literal's AttributeValue stores the index the string manager holds for
            // the new text.
            literal.AttributeValue = "Shallow";
            Assert.Equal(model.MyStringManager.GetStringIndex("Shallow"), literal.ValueIndex);

            var action = new VE_ActionAttribute(model);
            Assert.Equal(0, action.ValueIndex);
            action.CurrentValue = "Deep";
            Assert.Equal(literal.ValueIndex - 1, action.ValueIndex);
        }

        [Fact]
        public void ReferencesResolveLazilyFallBackAndWarnOnce()
        {
            var task = new ConsoleTask();
            var model = CellModel.New(task);
            var owner = NewTank(model, "A");
            var target = NewTank(model, "B");
            int calls = 0;
            var reference = new VE_Reference<Tank>(owner, "Supply", () => { calls++; return target; });

            // The resolver runs once and its result is reused on later reads.
            Assert.Same(target, reference.referredtoentity);
            Assert.Same(target, reference.referredtoentity);
            Assert.Equal(1, calls);
            // Reset marks the reference null (IsNull 1), so the next read calls the resolver
            // again.
            reference.Reset();
            Assert.Equal(1, reference.IsNull);
            Assert.Same(target, reference.referredtoentity);
            Assert.Equal(2, calls);

            // When the first resolver returns null, the second delegate supplies the entity.
            var fallback = new VE_Reference<Tank>(owner, "Spare", () => null, () => target);
            Assert.Same(target, fallback.referredtoentity);

            // A throwing resolver gives null. No warning is reported until RTModel_InitialLoad is
            // true, and then only one warning is reported, even after repeated reads.
            var missing = new VE_Reference<Tank>(owner, "Drain", () => { throw new InvalidOperationException(); });
            Assert.Null(missing.referredtoentity);
            Assert.Empty(task.Reported);
            model.RTModel_InitialLoad = true;
            Assert.Null(missing.referredtoentity);
            Assert.Null(missing.referredtoentity);
            Assert.Equal(new[] { "[0] " + TestSupport.Start.ToShortDateString() + " Null reference Drain  in Tank[A] using \"\". This may cause other errors and warnings." },
                task.Reported);

            var singleton = (model)model.CreateEntity(TankModel.ModelType, "Model");
            // Stays null until the singleton has been configured, and resolves once
            // ConfigureInternals has run.
            var singletonReference = new VE_SingletonReference<model>(model);
            Assert.Null(singletonReference.referredtoentity);
            singleton.ConfigureInternals();
            Assert.Same(singleton, singletonReference.referredtoentity);
        }

        /// <summary>
        /// Stock data for days 2 and 6 after TestSupport.Start. Raw values are NaN between the two
        /// points, and straight-line values step by (60 - 20) / 4 = 10 per slice.
        /// </summary>
        private static TimeSeriesData StockData(string name, uint uid)
        {
            return new TimeSeriesData("Tank", new DataEntity
            {
                EntityKey = new EntityKey { Time = double.MinValue, CalendarTime = DateTime.MinValue, Name = name, UId = uid },
                VariableValues = { Tuple.Create(Tank.StockIndex, new[] { TestSupport.Start.AddDays(2).ToOADate(), TestSupport.Start.AddDays(6).ToOADate() }, new[] { 20.0, 60.0 }) },
                VariableInterpolatedValues =
                {
                    [Tank.StockIndex] = new Dictionary<DataInterpolationType, double[]>
                    {
                        [DataInterpolationType.Raw] = new[] { double.NaN, double.NaN, 20, double.NaN, double.NaN, double.NaN, 60 },
                        [DataInterpolationType.Straight] = new[] { 20.0, 20, 20, 30, 40, 50, 60 }
                    }
                },
                RawDataTimes = { 2, 6 }
            });
        }

        [Fact]
        public void DataVariablesTakeTheirOwnersTimeSeries()
        {
            // Six days give seven slices, 0..6, matching the seven-value arrays in StockData.
            var model = CellModel.New(days: 6);
            Tank a = NewTank(model, "A"), b = NewTank(model, "B");
            model.TimeSeriesData = new List<IModelTimeSeriesData> { StockData("A", a.EntityUID) };

            var withData = new VE_DataVariable(Tank.StockIndex, a, "Stock", DataInterpolationType.StraightLineInterpolated);
            var history = new double[9];
            // Tank B has no data, so every raw value is NaN. The history array keeps 0 before
            // index 2, the last argument, and takes NaN from there.
            var raw = new VE_DataVariable(Tank.StockIndex, b, "Stock", DataInterpolationType.RawRaw, history, 2);
            var zeros = new VE_DataVariable(Tank.RateIndex, b, "Rate", DataInterpolationType.Forwards);

            Assert.Equal(new[] { 20.0, 20, 20, 30, 40, 50, 60 }, withData.InterpolatedValues);
            Assert.Equal(new[] { 20.0, 60 }, withData.RawDataValues.RawValues);
            Assert.Equal(new[] { 2, 6 }, withData.RawDataValues.RawDataTimes);
            Assert.Equal(TestSupport.Start.AddDays(6), withData.RawDataValues.RawCalendarTimeArray[1]);
            Assert.Same(withData.RawDataValues, a.RawDataValues[Tank.StockIndex]);
            model.RTModel_CurrentTimeSlice = 3;
            // Slice 3 of the straight-line series is 20 + 10 = 30.
            Assert.Equal(30, withData.CurrentValue);
            Assert.Equal("Tank[A].Stock", withData.FullyQualifiedName);
            Assert.All(raw.InterpolatedValues, v => Assert.Equal(double.NaN, v));
            Assert.Equal(new[] { 0.0, 0, double.NaN, double.NaN, double.NaN }, history.Take(5));
            Assert.Same(raw.RawDataValues, b.RawDataValues[Tank.StockIndex]);
            Assert.Equal(new double[7], zeros.InterpolatedValues);

            // A later data set that holds the entity but not the variable leaves the earlier data in place.
            var withoutStock = new DataEntity { EntityKey = new EntityKey { Time = double.MinValue, CalendarTime = DateTime.MinValue, Name = "A", UId = a.EntityUID } };
            model.TimeSeriesData.Add(new TimeSeriesData("Tank", withoutStock));
            Assert.Equal(new[] { 20.0, 60 }, new VE_DataVariable(Tank.StockIndex, a, "Stock", DataInterpolationType.Straight).RawDataValues.RawValues);
            model.TimeSeriesData = null;
            // With no time-series data at all, a data variable reads 0.
            Assert.Equal(0, new VE_DataVariable(Tank.RateIndex, b, "Rate", DataInterpolationType.Forwards, new double[9], 0).CurrentValue);
        }

        [Fact]
        public void SetDataToVariableAlignsEachVariableOnceThroughTheMaster()
        {
            var model = CellModel.New(days: 6);
            // The master lets repeated SetDataToVariable calls for one entity and variable share
            // the same aligned arrays.
            model.MyRuntimeContext.MyDataVariableMaster = new ProcessedDataVariableMaster();
            var a = NewTank(model, "A");
            var data = new List<IModelTimeSeriesData> { StockData("Tank[A]", a.EntityUID) };
            var first = new VE_DataVariable(Tank.StockIndex, a, "Stock", DataInterpolationType.Backwards);
            var second = new VE_DataVariable(Tank.StockIndex, a, "Stock", DataInterpolationType.Backwards);

            first.SetDataToVariable(a, DataInterpolationType.Backwards, Tank.StockIndex, data);
            second.SetDataToVariable(a, DataInterpolationType.Backwards, Tank.StockIndex, data);

            // Backwards interpolation holds 20 through slice 5 and takes 60 only at slice 6.
            Assert.Equal(new[] { 20.0, 20, 20, 20, 20, 20, 60 }, first.InterpolatedValues);
            Assert.Same(first.InterpolatedValues, second.InterpolatedValues);
            Assert.Same(first.RawDataValues, second.RawDataValues);
            Assert.Same(first.RawDataValues, a.RawDataValues[Tank.StockIndex]);

            // With no Rate data, the variable's RawDataValues stays null, while the owner still
            // records an all-NaN aligned series for Rate.
            var none = new VE_DataVariable(Tank.RateIndex, a, "Rate", DataInterpolationType.RawRaw);
            none.SetDataToVariable(a, DataInterpolationType.RawRaw, Tank.RateIndex, data);
            Assert.Null(none.RawDataValues);
            Assert.All(a.RawDataValues[Tank.RateIndex].AlignedValues, v => Assert.Equal(double.NaN, v));
            a.DataVariables.Add(Tank.StockIndex, first);
            Assert.Same(first, a.GetDataVariable("Stock"));
            Assert.Null(a.GetDataVariable("nosuch"));
            Assert.Null(a.GetRawDataTimes("nosuch"));
        }
    }
}
