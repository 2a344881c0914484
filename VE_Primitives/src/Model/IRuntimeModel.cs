/*
 * Declares the contract a running model exposes to its entities and runner. It covers identity and
 * version, absolute or relative time bounds and step, and entity lookup by name or key. It also
 * covers error and warning collection, the initialization registration lists, action logging, and
 * the data time-slice tables. Only members are declared here, so call order and shared state are
 * left to implementing classes.
 */
using System;
using System.Collections.Generic;

using VentityGlobals;
using VE_Primitives.Entity;

namespace VE_Primitives.Model
{
    public interface IRuntimeModel
    {
        Version Version { get; }
        string Owner { get; }
        string Name { get; }
        DateTime CreatedOrModified { get; }
        /// <summary>
        /// Nullable, so a model can hold no seed at all.
        /// </summary>
        int? RandomSeed { get; set; }
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
        double RelativeStartTime { get; set; }
        double RelativeEndTime { get; set; }
        TimeSpan TimeStep { get; }
        string ModelTimeString();
        void RunTheModel();
        void FindDataTimeSlices();
        TimeControl ModelTimeControl { get; set; }
        /// <summary>
        /// Both lookups are generic and constrained to VE_EntityTypeBase, so callers get the
        /// concrete entity type back without casting.
        /// </summary>
        T EntityWithName<T>(string name) where T : VE_EntityTypeBase;
        T EntityWithKey<T>(uint key) where T : VE_EntityTypeBase;
        bool IsRelativeTime { get; set; }
        IEnumerable<VModelRuntimeError> ModelErrors { get; }
        IEnumerable<VModelRuntimeError> ModelWarnings { get; }
        /// <summary>
        /// There are two overloads: one takes an already built VModelRuntimeError, the other a
        /// message plus the object it refers to.
        /// </summary>
        void AddWarning(VModelRuntimeError imw);
        void AddWarning(string message, object refObject);
        void AddError(VModelRuntimeError ime);
        void AddSingletonToMyMainCollection(VE_EntityTypeBase entity);
        bool EndOfCycleCreationRequired { get; set; }
        /// <summary>
        /// Initial-equation registration is split into three lists for general, singleton and
        /// collection entities, each taking a VE_EntityTypeBase.
        /// </summary>
        void AddToInitialEquationList(VE_EntityTypeBase vetb);
        void AddToInitialEquationSingletonList(VE_EntityTypeBase vetb);
        void AddToInitialEquationCollectionList(VE_EntityTypeBase vetb);
        void ProcessInitialization();
        int ActiveEndTimeSlice { get; set; }
        VE_EntityTypeBase GetSingleton(Type type);
        void AddToInitializeReferences(VE_EntityTypeBase vetb);
        void AddMainCollection(Type T, VE_EntityTypeBase mainCollection);
        bool ActionLoggingEnabled { get; set; }
        int TimeSeriesDataChangeCount { get; set; }
        void ActionLogAddInvocation(VE_EntityTypeBase parent, VE_EntityTypeBase invoker, string actionName, string actionType);
        void ActionLogAddInactiveInvocation(VE_EntityTypeBase parent, VE_EntityTypeBase invoker, string actionName, string actionType);
        void Abort();
        bool CompletedSuccessfully { get; }
        bool EndOfCycle { get; set; }
        double TimesliceToFlowUnitRatio { get; }

        /// <summary>
        /// Generic over the departing entity's type, with the same VE_EntityTypeBase constraint as
        /// the lookup methods.
        /// </summary>
        void Deactivate<T>(T dearlyDeparted)
            where T : VE_EntityTypeBase;

        VentityGlobals.CommonModelStructure.IModelRunConfig ActiveRunConfig { get; set; }
        List<IModelInputData> RuntimeInputData { get; set; }
        List<IModelTimeSeriesData> TimeSeriesData { get; set; }
        List<int> DataTimeSlices { get; set; }
        /// <summary>
        /// Each list entry is a dictionary keyed by int that maps to a list of DateTime values; the
        /// relative-time map below has the same shape with double values.
        /// </summary>
        List<Dictionary<int, List<DateTime>>> MapDataTimeSlicesToCalendarTimeKeys { get; set; }
        List<Dictionary<int, List<double>>> MapDataTimeSlicesToRelativeTimeKeys { get; set; }
        DateTime[] TimeSliceDates { get; }
        double[] TimeStamps { get; }
        int Iteration { get; set; }
        bool Aborted { get; }
        string RunConfigGuid { get; }

        /// <summary>
        ///     Notify the model that a task was aborted,
        ///     prompting the model to finalize this abort.
        /// </summary>
        void NotifyTaskAborted();
    }
}
