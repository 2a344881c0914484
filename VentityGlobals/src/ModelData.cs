using System;
using System.Collections.Generic;

namespace VentityGlobals
{
    // Input data is handed to RuntimeModel by the program that runs a model. These are the members
    // the runtime reads.

    public interface IEntityKey
    {
        string Name { get; }
    }

    /// <summary>
    /// Keys are equal when all four fields are, so a fresh key finds a stored data entity.
    /// </summary>
    public class EntityKey : IEntityKey, IEquatable<EntityKey>
    {
        public double Time { get; set; }
        public DateTime CalendarTime { get; set; }
        public string Name { get; set; }
        public uint UId { get; set; }

        public bool Equals(EntityKey other)
        {
            return other != null && Time.Equals(other.Time) && CalendarTime == other.CalendarTime &&
                   Name == other.Name && UId == other.UId;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as EntityKey);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + Time.GetHashCode();
                hash = hash * 31 + CalendarTime.GetHashCode();
                hash = hash * 31 + (Name == null ? 0 : Name.GetHashCode());
                hash = hash * 31 + UId.GetHashCode();
                return hash;
            }
        }
    }

    /// <summary>
    /// One entity to create from input data, with its attribute (string), variable and lookup
    /// values by index.
    /// </summary>
    public interface IFastInputEntity
    {
        int EntityTypeIndex { get; }
        uint EntityUID { get; }
        IEntityKey EntityKey { get; }
        IEnumerable<Tuple<int, string>> AttributeValues { get; }
        IEnumerable<Tuple<int, double>> VariableValues { get; }
        IEnumerable<Tuple<int, IProcessedLookupTable>> TableFunctionValues { get; }
    }

    public interface IEntityTypeData
    {
        Dictionary<IEntityKey, IFastInputEntity> Entities { get; }
    }

    /// <summary>
    /// Entities to create, by arrival time and then by entity type name.
    /// </summary>
    public interface IModelInputData
    {
        DateTime[] SortedKeysOfMapEntitiesByCalendarTime { get; }
        double[] SortedKeysOfMapEntitiesByTime { get; }
        Dictionary<double, Dictionary<string, IEntityTypeData>> MapEntitiesByTime { get; }
        Dictionary<DateTime, Dictionary<string, IEntityTypeData>> MapEntitiesByCalendarTime { get; }
        ICollection<string> SingularEntityTypes { get; }
    }

    /// <summary>
    /// An entity whose attributes and variables come from time series: attribute values are
    /// (index, times, string indexes), variable values (index, times, values).
    /// </summary>
    public interface IDataEntity
    {
        int EntityTypeIndex { get; }
        uint EntityUID { get; }
        IEntityKey EntityKey { get; }
        List<Tuple<int, double[], int[]>> AttributeValues { get; }
        List<Tuple<int, double[], double[]>> VariableValues { get; }
        Dictionary<int, Dictionary<DataInterpolationType, double[]>> VariableInterpolatedValues { get; }
        List<int> RawDataTimes { get; }
    }

    public interface IDataEntityTypeData
    {
        Dictionary<IEntityKey, IDataEntity> DataEntities { get; }
    }

    /// <summary>
    /// Data entities by entity type name, without a trailing "Data".
    /// </summary>
    public interface IModelTimeSeriesData
    {
        Dictionary<string, IDataEntityTypeData> MapDataEntitiesByEntityTypeName { get; }
    }

    public interface IProcessedLookupTable { }
    public interface IProcessedDataVariableMaster { }
    public interface IModelTimeSeriesDataManager { }
    public interface IModelInputDataManager { }
    public interface IModelDataSetFile { }
}
