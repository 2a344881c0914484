using System.Collections.Generic;
using VE_Primitives.Attributes;
using VE_Primitives.Collections;
using VE_Primitives.Entity;
using VE_Primitives.Model;
using VE_Primitives.Variables;
using VentityGlobals;

namespace VentityExample
{
    // The model code the modelling program would generate: a RuntimeModel subclass with the "model"
    // singleton and one entity type, Tank, keyed by name, whose Stock grows by its Rate.

    /// <summary>
    /// The run's saved Time and its settings. The runtime finds it by the type name "model" and copies
    /// the time stamps into Time.
    /// </summary>
    public class model : VE_EntityType<model>
    {
        /// <summary>
        /// The order of these names sets the variable indices that SetValue and Settings use. Time,
        /// a Range, gets a value per slice; the three settings are Constants with one slot each.
        /// </summary>
        public static readonly VE_EntityTypeInformationBase TypeInformation = TankModel.MakeTypeInformation("model",
            new[] { "Time", "Initial Time", "Final Time", "Time Step" },
            new[] { ValueHistoryType.Range, ValueHistoryType.Constant, ValueHistoryType.Constant, ValueHistoryType.Constant },
            new string[0]);

        /// <summary>
        /// Initial Time, Final Time and Time Step by variable index; slot 0 is Time's.
        /// </summary>
        public double[] Settings = new double[4];

        public model(IRuntimeModel runtimeModel) : base(runtimeModel, null, "model")
        {
            EntityTypeInformation = TypeInformation;
            AttributeValueLogs = new ValueLog[0];
        }

        public override void SetValue(int idx, double value)
        {
            Settings[idx] = value;
        }

        public override void Initialize()
        {
            TankModel.AllocateResults(this);
        }

        public void Store(int slice)
        {
            // Starts at 1 because slot 0 belongs to Time, which the runtime fills with the time
            // stamps.
            for (int i = 1; i < Settings.Length; i++)
                ResultsValues[ResultOffsets[i]] = Settings[i];
        }
    }

    /// <summary>
    /// A tank, keyed by its name: Stock (saved each slice) grows by Rate (a constant) each time step.
    /// </summary>
    public class Tank : VE_EntityType<Tank>
    {
        /// <summary>
        /// These must match the order of the names in TypeInformation.
        /// </summary>
        public const int StockIndex = 0, RateIndex = 1;

        public static readonly VE_EntityTypeInformationBase TypeInformation = TankModel.MakeTypeInformation("Tank",
            new[] { "Stock", "Rate" },
            new[] { ValueHistoryType.Range, ValueHistoryType.Constant },
            new[] { "Name" });

        public double Stock, Rate;
        public readonly VE_EntityAttribute NameKey;

        public Tank(IRuntimeModel runtimeModel, string name) : base(runtimeModel, null, name)
        {
            EntityTypeInformation = TypeInformation;
            // One log for the Name attribute and one raw-data slot per variable, matching the
            // lists in TypeInformation.
            AttributeValueLogs = new ValueLog[1];
            RawDataValues = new RawData[2];
            NameKey = new VE_EntityAttribute(this, 0, "Name", null);
        }

        public override int NumberOfKeyAttributes() { return 1; }

        public override VE_EntityAttribute GetSingleKeyAttribute() { return NameKey; }

        public override int MainCollectionIndex() { return 0; }

        public override void SetValue(int idx, double value)
        {
            // Any index other than StockIndex sets Rate.
            if (idx == StockIndex) Stock = value;
            else Rate = value;
        }

        public override void Initialize()
        {
            TankModel.AllocateResults(this);
        }

        public void Step(int slice)
        {
            // The first active slice keeps the input Stock. Each later slice adds Rate times the
            // relative time step, so tank A holds 100, 105, 110 and so on.
            if (slice > ActiveStartIndex)
                Stock += Rate * MyRuntimeModel.RTModel_RelativeTimeStep;
            // Stock results are stored from the tank's first active slice, so the slice is offset
            // by ActiveStartIndex. Rate, a Constant, has a single slot.
            ResultsValues[ResultOffsets[StockIndex] + slice - ActiveStartIndex] = Stock;
            ResultsValues[ResultOffsets[RateIndex]] = Rate;
        }
    }

    public class TankModel : RuntimeModel
    {
        public const int ModelType = 0, TankType = 1;
        public VE_MainCollection<Tank> Tanks;

        public TankModel(RuntimeContext context, IRuntimeTaskBase task, TimeControl timeControl)
            : base(context, task, "Tanks", new System.Version(1, 0), null, default(System.DateTime), timeControl)
        {
        }

        /// <summary>
        /// Every variable is also listed as saved, so each one gets result slots.
        /// </summary>
        public static VE_EntityTypeInformationBase MakeTypeInformation(string name, string[] variables,
            ValueHistoryType[] historyTypes, string[] attributes)
        {
            var info = new VE_EntityTypeInformationBase
            {
                EntityTypeName = name, AllVariableNames = variables, SavedVariableNames = variables,
                AllHistoryTypes = historyTypes, AttributeNames = attributes
            };
            info.InitializeTypeInformation();
            return info;
        }

        /// <summary>
        /// Range variables hold one value for each slice from the entity's start to the last slice.
        /// </summary>
        public static void AllocateResults(VE_EntityTypeBase entity)
        {
            // An entity active on slices 3 through 10 gets 8 slots for each Range variable.
            int length = entity.ActiveEndIndex - entity.ActiveStartIndex + 1;
            entity.ResultOffsets = entity.EntityTypeInformation.GetResultsIndex(length);
            entity.ResultsValues = entity.EntityTypeInformation.GetNewResultsBuffer(length);
        }

        public override void CreateMainCollections(int numberoftimeslices)
        {
            Tanks = new VE_MainCollection<Tank>(this, null, "");
            AddMainCollection(typeof(Tank), Tanks);
        }

        public override int GetEntityTypeNameIndex(string typeName)
        {
            // Any type name other than "model" maps to Tank.
            return typeName == "model" ? ModelType : TankType;
        }

        public override List<string> GetSingularEntityTypes()
        {
            return new List<string> { "model" };
        }

        public override VE_EntityTypeBase CreateEntity(int type, string name)
        {
            if (type == ModelType)
                return GetSingleton(typeof(model)) ?? new model(this);
            return new Tank(this, name);
        }

        public override VE_EntityTypeBase CreateEntity(int type, uint key, string name)
        {
            // The key is ignored; entities are created by name alone.
            return CreateEntity(type, name);
        }

        public override void ProcessOneSlice_GC(int currenttimeslice)
        {
            ((model)GetSingleton(typeof(model))).Store(currenttimeslice);
            foreach (var tank in Tanks.ActiveArray)
                tank.Step(currenttimeslice);
        }
    }
}
