using System;
using System.Collections.Generic;
using System.Linq;
using VE_Primitives.Model;
using VentityGlobals;
using VentityGlobals.CommonModelStructure;
using VentityModel;
using VentityModel.Adapter;

namespace VentityExample
{
    // What the program that runs a model hands the runtime: a run configuration, a task whose adapter
    // receives the errors and warnings, and the input data.

    public class RunConfig : IModelRunConfig
    {
        public DateTime InitialCalendarTime { get; set; }
        public DateTime FinalCalendarTime { get; set; }
        public UnitOfTime UnitOfTime { get; set; }
        public bool UsingCalendarTime { get; set; }
        public double Timestep { get; set; }
    }

    /// <summary>
    /// The task and its adapter: the error keeper prints what it is given and keeps it.
    /// </summary>
    public class ConsoleTask : IRuntimeTaskBase, IRuntimeAdapter, IModelStructure, IModelDefinition, IErrorKeeper
    {
        public List<string> Reported = new List<string>();
        public int ExtraWarnings;

        /// <summary>
        /// The task is its own adapter, so errors reach this instance.
        /// </summary>
        public ConsoleTask() { Adapter = this; }

        public string RunConfigGuid { get; set; }
        public IRuntimeAdapter Adapter { get; set; }
        public void Abort() { }
        public IModelDefinition ModelDefinition => this;
        public IErrorKeeper ErrorKeeper => this;
        /// <summary>
        /// Returns the name itself rather than a model value.
        /// </summary>
        public object GetVariableUsingQualifiedName(string qualifiedName) { return qualifiedName; }

        public void Add(VModelError error)
        {
            Reported.Add(error.ErrorDescription);
            Console.WriteLine(error.ErrorDescription);
        }

        /// <summary>
        /// Extra warnings are only counted; their text is neither printed nor kept.
        /// </summary>
        public void CountExtraWarning(VModelError error) { ExtraWarnings++; }
    }

    public class InputEntity : IFastInputEntity
    {
        public int EntityTypeIndex { get; set; }
        public uint EntityUID { get; set; }
        public IEntityKey EntityKey { get; set; }
        /// <summary>
        /// These start empty so an entity with no values can still be enumerated.
        /// </summary>
        public IEnumerable<Tuple<int, string>> AttributeValues { get; set; } = new List<Tuple<int, string>>();
        public IEnumerable<Tuple<int, double>> VariableValues { get; set; } = new List<Tuple<int, double>>();
        public IEnumerable<Tuple<int, IProcessedLookupTable>> TableFunctionValues { get; set; } = new List<Tuple<int, IProcessedLookupTable>>();
    }

    public class EntityTypeData : IEntityTypeData
    {
        public Dictionary<IEntityKey, IFastInputEntity> Entities { get; } = new Dictionary<IEntityKey, IFastInputEntity>();
    }

    /// <summary>
    /// Input entities by arrival time, kept under both the calendar date and the relative time.
    /// </summary>
    public class InputData : IModelInputData
    {
        public Dictionary<double, Dictionary<string, IEntityTypeData>> MapEntitiesByTime { get; } = new Dictionary<double, Dictionary<string, IEntityTypeData>>();
        public Dictionary<DateTime, Dictionary<string, IEntityTypeData>> MapEntitiesByCalendarTime { get; } = new Dictionary<DateTime, Dictionary<string, IEntityTypeData>>();
        /// <summary>
        /// A set, so adding a type name twice keeps one entry.
        /// </summary>
        public ICollection<string> SingularEntityTypes { get; } = new HashSet<string>();
        /// <summary>
        /// This is sorted again on every read and gives a new array each time, so read it once
        /// outside loops.
        /// </summary>
        public double[] SortedKeysOfMapEntitiesByTime => MapEntitiesByTime.Keys.OrderBy(k => k).ToArray();
        public DateTime[] SortedKeysOfMapEntitiesByCalendarTime => MapEntitiesByCalendarTime.Keys.OrderBy(k => k).ToArray();

        public void Add(double time, DateTime calendarTime, string typeName, IFastInputEntity entity)
        {
            // An entity whose key is already stored for the same time and type makes Add throw. If
            // only the calendar entry collides, the relative-time entry has already been added and
            // stays.
            Entities(MapEntitiesByTime, time, typeName).Entities.Add(entity.EntityKey, entity);
            Entities(MapEntitiesByCalendarTime, calendarTime, typeName).Entities.Add(entity.EntityKey, entity);
        }

        /// <summary>
        /// Creates the inner map and the type entry on first use, so the result is never null.
        /// </summary>
        private static IEntityTypeData Entities<T>(Dictionary<T, Dictionary<string, IEntityTypeData>> map, T time, string typeName)
        {
            Dictionary<string, IEntityTypeData> types;
            if (!map.TryGetValue(time, out types))
                map.Add(time, types = new Dictionary<string, IEntityTypeData>());
            IEntityTypeData data;
            if (!types.TryGetValue(typeName, out data))
                types.Add(typeName, data = new EntityTypeData());
            return data;
        }
    }
}
