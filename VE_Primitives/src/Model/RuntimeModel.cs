/*
 * Drives one simulation run over a fixed grid of time slices and records what goes wrong along the
 * way. Time control is copied into the model first, data arrival slices are found, and RunTheModel
 * then runs slice zero (collection creation, entity loading, initialization) and afterwards every
 * later slice up to the last index. During each slice, data entities get their attribute changes
 * and queued entities are created before the subclass processes the slice. Clocks are kept in both
 * this instance and the static VE_PrimitiveBase copy. Errors and warnings are capped and
 * collected, and any recorded error aborts the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VE_Primitives.Entity;
using VE_Primitives.VLogger;
using VentityGlobals;
using VentityGlobals.CommonModelStructure;
using VentityModel;
using VentityModel.Adapter;
using JalsaRio.ExtensionMethods;

namespace VE_Primitives.Model
{
    /// <summary>
    /// Base run object whose virtual hooks (collection creation, slice processing, start-up
    /// actions, category tables) do nothing here and are filled in by subclasses; this class fixes
    /// the order in which they are called.
    /// </summary>
    public  class RuntimeModel : IRuntimeModel
    {
        /// <summary>
        /// Errors and warnings kept for the run; both are filled by AddError, AddWarning and Abort
        /// and exposed through ModelErrors and ModelWarnings.
        /// </summary>
        readonly List<VModelRuntimeError> m_modelErrors = new List<VModelRuntimeError>();
        readonly List<VModelRuntimeError> m_modelWarnings = new List<VModelRuntimeError>();
        /// <summary>
        /// Entities queued for initial equations, kept in three lists so ProcessInitialEquations
        /// can run singletons first, then ordinary entities, then collections.
        /// </summary>
        List<VE_EntityTypeBase> m_InitialEquationEntities = new List<VE_EntityTypeBase>();
        List<VE_EntityTypeBase> m_InitialEquationSingletons = new List<VE_EntityTypeBase>();
        List<VE_EntityTypeBase> m_InitialEquationCollections = new List<VE_EntityTypeBase>();
        List<VE_EntityTypeBase> m_EndOfCycleCreationEntities = new List<VE_EntityTypeBase>();
        public List<VE_EntityTypeBase> EndOfCycleEntities = new List<VE_EntityTypeBase>();
        public List<VE_EntityTypeBase> EndOfCycleMainCollections = new List<VE_EntityTypeBase>();
        /// <summary>
        /// Owns the lookup from runtime type and key to entities, used by every entity lookup and
        /// singleton method below.
        /// </summary>
        public MainCollectionManager MyMainCollectionManager = new MainCollectionManager();

        /// <summary>
        /// Cache for CurrentSimYearString in calendar mode; the year text is rebuilt only when the
        /// simulated date differs from this one.
        /// </summary>
        private DateTime _currentSimDateTime = DateTime.MaxValue;
        private string _currentSimYearString = String.Empty;
        private int _currentTimeSlice = -1;

        /// <summary>
        /// Count of actions ignored by inactive entities; RunTheModel turns a nonzero count into
        /// one warning at the end.
        /// </summary>
        public int InactiveInvocations;
        /// <summary>
        /// Cursor into DataTimeSlices; it only moves forward, one step for each slice at which
        /// entities were instantiated.
        /// </summary>
        private int _dataTimeSliceIndex;
        private int _countDataTimeSlices;

        private Dictionary<string, int> errorcountDictionary = new Dictionary<string, int>();
        private bool m_aborted;
        private int? m_randomSeed;
        private readonly IRuntimeTaskBase _task;
        private List<VE_EntityTypeBase> _mInitializeReferencesList = new List<VE_EntityTypeBase>();
        private List<VE_EntityTypeBase> _mReInitializeReferencesList = new List<VE_EntityTypeBase>();
        private List<VE_EntityTypeBase> _mInitializeAttributesList = new List<VE_EntityTypeBase>();
        private List<VE_EntityTypeBase> _mReInitializeAttributesList = new List<VE_EntityTypeBase>();

        public EntityInstantiator Instantiator { get; set; }
        public DataEntityInstantiator InstantiatorOfDataEntities { get; set; }

        /// <summary>
        /// Relative or calendar time at which data entities next change attributes; set in slice
        /// zero from the data entity instantiator and advanced each time changes are applied.
        /// </summary>
        double _nextAttributeChangeTime { get; set; }
        DateTime _nextAttributeChangeDateTime { get; set; }
        bool _AttributeChangesRemain { get; set; }

        /// <summary>
        /// Sorted, distinct slice indices at which input data arrives, filled by
        /// FindDataTimeSlices; RunTheModel reads its Count, so it must be set before the run
        /// starts.
        /// </summary>
        public List<int> DataTimeSlices { get; set; }

        /// <summary>
        /// One dictionary per input data set, mapping a slice index to the calendar keys that
        /// arrive at that slice; the relative-time version below has the same shape.
        /// </summary>
        public List<Dictionary<int, List<DateTime>>> MapDataTimeSlicesToCalendarTimeKeys { get; set; }

        public List<Dictionary<int, List<double>>> MapDataTimeSlicesToRelativeTimeKeys { get; set; }

        /// <summary>
        /// Cache from a printable entity type name to its runtime type name, filled on first lookup
        /// in RuntimeEntityTypeName.
        /// </summary>
        Dictionary<string, string> RuntimeEntityNames = new Dictionary<string, string>();

        /// <summary>
        /// Ratio of a time slice to the intrinsic flow unit, copied from TimesliceToFlowUnitRatio
        /// when the run starts.
        /// </summary>
        public double RTModel_IntegrationFactor = 1;
        public int RTModel_CurrentTimeSlice { get; set; }
        public bool RTModel_InitialEquationsRequired { get; set; }
        public bool RTModel_InitializeReferencesRequired { get; set; }
        public bool RTModel_InitializationRequired { get; set; }
        public bool RTModel_MainArraysAreSafe { get; set; }
        
        /// <summary>
        ///     The number of time slices in this model. The actually represent end the end indices of
        ///     the arrays
        /// </summary>
        public int RTModel_NumberOfTimeSlices { get; set; }
        public double RTModel_CurrentTimeStamp { get; set; }
        public double RTModel_RelativeTimeStep { get; set; }
        public double RTModel_RelativeSaveTimeStep { get; set; }
        public double RTModel_FinalTime { get; set; }

        /// <summary>
        ///     Needed for certain calculations of initial conditions. In most cases it is = 0
        /// </summary>
        public double RTModel_InitialTime { get; set; }

        public DateTime RTModel_CurrentSimDateTime { get; set; }
        public bool RTModel_InitialLoad { get; set; }

        /// <summary>
        /// Runs the whole simulation: resets clocks and instantiators, processes slice zero, then
        /// processes slices 1 through RTModel_NumberOfTimeSlices inclusive unless the run is
        /// aborted, and finally records whether it finished without aborting.
        /// </summary>
        public void RunTheModel()
        {
            // The instance clock and the static VE_PrimitiveBase clock are set together;
            // primitives read the static copy, so the two must stay equal for the whole run.
            this.RTModel_CurrentTimeStamp = this.RelativeStartTime;
            VE_PrimitiveBase.RTModel_CurrentTimeStamp = RelativeStartTime;

            // Instantiators are rebuilt each run so they start from the current input and time
            // series data.
            this.Instantiator = new EntityInstantiator(this, RuntimeInputData);
            this.InstantiatorOfDataEntities = new DataEntityInstantiator(this, TimeSeriesData);

            RTModel_IntegrationFactor = TimesliceToFlowUnitRatio;
            this.RTModel_CurrentTimeSlice = 0;
            VE_PrimitiveBase.RTModel_CurrentTimeSlice = 0;
            this.RTModel_InitialTime = RelativeStartTime;
            this.RTModel_FinalTime = this.RelativeEndTime;

            RTModel_InitialLoad = false;

            _nextAttributeChangeTime = Double.MaxValue;
            _nextAttributeChangeDateTime = DateTime.MaxValue;
            _AttributeChangesRemain = true;
            _dataTimeSliceIndex = 0;
            // Requires DataTimeSlices to be set already, normally by FindDataTimeSlices.
            _countDataTimeSlices = DataTimeSlices.Count;


            this.RTModel_CurrentSimDateTime = this.StartTime;
            VE_PrimitiveBase.RTModel_CurrentSimDateTime = RTModel_CurrentSimDateTime;
            // The last slice index is inclusive, so a model with 10 slices runs slice 0 and then
            // slices 1 to 10, eleven passes in all.
            var last = this.RTModel_NumberOfTimeSlices;

            // An error raised earlier, for example during setup, aborts before any slice runs and
            // leaves CompletedSuccessfully false.
            if (Aborted) { return; }
            PerformTimeSliceZero();

            // Each pass of PerformOneTimeSliceNonZero increments the slice counter, so this loop
            // ends after the last index or as soon as an error aborts the run.
            while (!Aborted && RTModel_CurrentTimeSlice <= last)
            {
                this.RTModel_CurrentSimDateTime = this.TimeSliceDates[RTModel_CurrentTimeSlice];
                VE_PrimitiveBase.RTModel_CurrentSimDateTime = RTModel_CurrentSimDateTime;
                PerformOneTimeSliceNonZero();
 
            }
            // The warning is added after the loop, so it carries the final slice in its time
            // prefix and is not added when warnings were suppressed by an inner iteration.
            if (InactiveInvocations > 0)
            {
                    this.AddWarning("There were " + InactiveInvocations.ToString() + " ignored actions by inactive entities", null);
            }
            this.CompletedSuccessfully = !Aborted;

        }
        public bool CompletedSuccessfully { get; set; }

        /// <summary>
        /// Processes one slice after slice zero: applies due attribute changes to data entities,
        /// creates entities whose data arrives now, lets the subclass process the slice, then
        /// advances both clocks by one step.
        /// </summary>
        private void PerformOneTimeSliceNonZero()
        {
            var currentTimeSlice = RTModel_CurrentTimeSlice;

            // The active range ends one slice before the current one; Deactivate uses this so an
            // entity removed during slice 7 gets ActiveEndIndex 7.
            ActiveEndTimeSlice = currentTimeSlice - 1;
            EndOfCycle = false;
            // In relative time, once the next change time lies past the final time, no further
            // checks are made; calendar time keeps checking every slice.
            if (_AttributeChangesRemain)
            {
                if (IsRelativeTime)
                {
                    // The instantiator applies the changes for this slice and returns the next
                    // change time, which is then compared on later slices.
                    if (RTModel_CurrentTimeStamp >= _nextAttributeChangeTime)
                        _nextAttributeChangeTime =
                            InstantiatorOfDataEntities.SetAttributesToDataEntities_RelativeTime(currentTimeSlice);

                    if (_nextAttributeChangeTime > RTModel_FinalTime)
                        _AttributeChangesRemain = false;

                }
                else
                {
                    if (this.RTModel_CurrentSimDateTime >= _nextAttributeChangeDateTime)
                        _nextAttributeChangeDateTime =
                            InstantiatorOfDataEntities.SetAttributesToDataEntities_CalendarTime(currentTimeSlice);
                }
            }
            // DataTimeSlices is sorted, so only the entry under the cursor needs checking; a match
            // creates the entities for this slice and moves the cursor on.
            if (_dataTimeSliceIndex < _countDataTimeSlices &&
                    currentTimeSlice == DataTimeSlices[_dataTimeSliceIndex])
            {
                Instantiator.InstantiateEntities(currentTimeSlice);
                _dataTimeSliceIndex++;
            }

            // EndOfCycle is cleared before and after slice processing, so it is false whenever
            // control is outside ProcessOneSlice_GC.
            this.ProcessOneSlice_GC(currentTimeSlice);
            EndOfCycle = false;
            // Advancing by the relative step means a start of 0 with a step of 0.5 gives time
            // stamp 1.5 when slice 3 begins.
            this.RTModel_CurrentTimeStamp = this.RTModel_CurrentTimeStamp + this.RTModel_RelativeTimeStep;
            VE_PrimitiveBase.RTModel_CurrentTimeStamp += RTModel_RelativeTimeStep;
            RTModel_CurrentTimeSlice++;
            VE_PrimitiveBase.RTModel_CurrentTimeSlice++;
		}

		/// <summary>
		/// Runs the setup slice: creates main collections, loads data entities and their first
		/// attributes, creates singular entities and slice-zero entities, runs start-up actions and
		/// any pending initialization, copies time stamps to the model entity, then processes slice
		/// zero like any other slice.
		/// </summary>
		private void PerformTimeSliceZero()
        {
            var currentTimeSlice = RTModel_CurrentTimeSlice;
            AfterInitialEntityLoad = false;
            ActiveEndTimeSlice = currentTimeSlice;

            // Main collections must exist before any entity is instantiated, since the
            // instantiation steps that follow create entities in them.
            this.CreateMainCollections(RTModel_NumberOfTimeSlices);

            // The instantiator's first call both creates the data entities and returns the first
            // pending attribute change time.
            if (IsRelativeTime)
            {
                _nextAttributeChangeTime =
                InstantiatorOfDataEntities.InstantiateDataEntities_RelativeTime();
                // Slice zero's attribute values are applied here, as the nonzero slices apply theirs.
                InstantiatorOfDataEntities.SetAttributesToDataEntities_RelativeTime(currentTimeSlice);
            }
            else
            {
                _nextAttributeChangeDateTime =
                InstantiatorOfDataEntities.InstantiateDataEntities_CalendarTime();
                InstantiatorOfDataEntities.SetAttributesToDataEntities_CalendarTime(currentTimeSlice);
            }
            
            // Singular entities are created before slice-zero data entities, so those entities can
            // already find them.
            Instantiator.InstantiateSingulars();


            // Slice zero takes the first DataTimeSlices entry only if it is 0; input keys dated at
            // or before the start are grouped there by the FindTimeSlices methods.
            if (_dataTimeSliceIndex < _countDataTimeSlices && currentTimeSlice == DataTimeSlices[_dataTimeSliceIndex])
            {
                Instantiator.InstantiateEntities(currentTimeSlice);
                _dataTimeSliceIndex++;
            }
            // Marks that the first entity load has finished, before array checks and singleton
            // connections run on the loaded entities.
            RTModel_InitialLoad = true;

            // Array checking is skipped when a previous step has already marked the main arrays as
            // safe.
            if (!RTModel_MainArraysAreSafe)
            {
                this.CheckArrays();
            }

            this.ConnectToSingletons();

            ProcessModelStartUpActions(currentTimeSlice);


            // Any entity queued for references or initial equations sets
            // RTModel_InitializationRequired, so this block runs only when something was queued.
            if (RTModel_InitializationRequired)
            {
                RTModel_MainArraysAreSafe = false;
                ProcessInitialization();
                AfterInitialEntityLoad = false;
            }


            // Category tables are linked after initialization, so they see entities whose
            // references and initial values are set.
            this.PrepareCategoryTables();
            // Copies the model's time stamps into the saved "Time" variable of the "model" entity,
            // if it has one. A negative offset leaves the values untouched.
            VE_EntityTypeBase modelTimeControlEntity = GetEntity("model", "");
            if (modelTimeControlEntity != null )
            {
                var index = modelTimeControlEntity.EntityTypeInformation.GetSavedVariableIndex("Time");
                if( index >= 0)
                {
                    // ResultOffsets gives where the Time variable's saved values begin inside
                    // ResultsValues; the whole TimeStamps array is copied there, so ResultsValues
                    // needs room for TimeStamps.Length values from that offset.
                    var tOffset = modelTimeControlEntity.ResultOffsets[index];
                    if ( tOffset >= 0)
                    {
                        System.Array.Copy(ModelTimeControl.TimeStamps, 0,
                            modelTimeControlEntity.ResultsValues, tOffset, ModelTimeControl.TimeStamps.Length);
                    }
                }
            }

            EndOfCycle = false;
            // Main arrays are marked unsafe again before slice processing, so later array checks
            // are not skipped because of an earlier state.
            RTModel_MainArraysAreSafe = false;

            this.ProcessOneSlice_GC(currentTimeSlice);
			EndOfCycle = false;
			// As in PerformOneTimeSliceNonZero, the instance and static clocks advance together.
			this.RTModel_CurrentTimeStamp = this.RTModel_CurrentTimeStamp +this.RTModel_RelativeTimeStep;
			VE_PrimitiveBase.RTModel_CurrentTimeStamp += RTModel_RelativeTimeStep;
			RTModel_CurrentTimeSlice++;
			VE_PrimitiveBase.RTModel_CurrentTimeSlice++;
        }

    /// <summary>
    /// Hook called in slice zero unless main arrays are marked safe; empty here.
    /// </summary>
    public virtual void CheckArrays()
        {
            
        }

        /// <summary>
        /// Hook called in slice zero after entities are loaded and before start-up actions; empty
        /// here.
        /// </summary>
        public virtual void ConnectToSingletons()
        {
            
        }

        /// <summary>
        ///     Prepares links from variables to their category tables
        /// </summary>
        public virtual void PrepareCategoryTables()
        {
            //to be found in the Subclassses.
        }

        /// <summary>
        /// Called once at the start of slice zero with the last slice index, before any entity is
        /// created.
        /// </summary>
        public virtual void CreateMainCollections(int numberoftimeslices)
        {
            //to be found in the Subclassses.
        }
        /// <summary>
        /// Called once per slice, slice zero included, between the EndOfCycle resets; all per-slice
        /// model work happens here.
        /// </summary>
        public virtual void ProcessOneSlice_GC(int currenttimeslice)
        {
            //to be found in the Subclassses.
        }
        /// <summary>
        /// Called once in slice zero, after entities are loaded and singletons connected but before
        /// initialization.
        /// </summary>
        public virtual void ProcessModelStartUpActions(int currenttimeslice)
        {
            //to be found in the Subclassses.
        }

        /// <summary>
        /// Resolves references in two passes and then evaluates initial equations; equations run
        /// only after references, so they can read referenced entities.
        /// </summary>
        public void ProcessInitialization()
        {
            this.ProcessInitializeReferences();
            if (RTModel_InitializeReferencesRequired)
            {
                // A second pass runs only for entities left over from the first; in this pass
                // exceptions become warnings instead of requeueing.
                this.ProcessInitializeReferences(true);
            }
            // Set before the equations run, so code inside InitialEquations sees that the initial
            // load has finished.
            AfterInitialEntityLoad = true;
            ProcessInitialEquations();
        }


        public void AfterEndOfCycle(bool exceptionMsg)
        {
        }
        /// <summary>
        /// Finds the timeslices during which calendar data arrives
        ///  </summary>
        /// <param name="timeControl">The timeControl for the model</param>
        /// <param name="inputData">The Modeldata</param>
        /// <returns>a list of timeslices </returns>
		private List<int>  FindTimeSlicesCalendarTimeData(   List<IModelInputData> inputData, TimeControl timeControl )
        {
            // Each input data set has a cursor into its sorted calendar keys; for every slice,
            // keys at or before the slice date are consumed and grouped under that slice. For
            // example, with slice dates d0 < d1 < d2 and keys k1 <= d1 and d1 < k2 <= d2, slice 1
            // gets k1, slice 2 gets k2, and the result is [1, 2].
            SortedSet<int> dataTimeSlices = new SortedSet<int>();
            DateTime[] timeStamps = timeControl.TimeSliceDates;
            int count = timeControl.NumberOfTimeSlices;
            // The cursor per data set only moves forward, so each key is assigned to exactly one
            // slice, the first one whose date is not before it.
            int[] dataTimeSliceIndex = new int[inputData.Count];
            dataTimeSliceIndex.Fill(new[] { 0 });
            MapDataTimeSlicesToCalendarTimeKeys = new List<Dictionary<int, List<DateTime>>>();
            for (int j = 0; j < inputData.Count; j++)
            {
                var mapAtTimeslice = new Dictionary<int, List<DateTime>>();
                MapDataTimeSlicesToCalendarTimeKeys.Add(mapAtTimeslice);
            }
            // The bound is inclusive because NumberOfTimeSlices is the last index of the time
            // arrays.
            for (int i = 0; i <= count; i++)
            {
                var time = timeStamps[i];
                for (int j = 0; j < inputData.Count; j++)
                {
                    var mapValuesAtThisTimeslice = new List<DateTime>();
                    
                    // Data sets without keys contribute no slices and leave their map empty.
                    var sortedKeysOfMapEntitiesByTime = inputData[j].SortedKeysOfMapEntitiesByCalendarTime;
                    if (sortedKeysOfMapEntitiesByTime != null)
                        for (int k = dataTimeSliceIndex[j]; k < sortedKeysOfMapEntitiesByTime.Length; k++)
                        {
                            var keyDate = sortedKeysOfMapEntitiesByTime[k];
                            if (keyDate <= time)
                            {
                                mapValuesAtThisTimeslice.Add(keyDate);
                                dataTimeSlices.Add(i);
                                // Keys dated before the start are all consumed at slice 0, and
                                // keys after the last slice date are never consumed.
                                dataTimeSliceIndex[j]++;

                            }
                            else
                            {
                                break;
                            }

                        }
                    if (mapValuesAtThisTimeslice.Count > 0)
                    {
                        MapDataTimeSlicesToCalendarTimeKeys[j].Add(i, mapValuesAtThisTimeslice);
                    }
                }
            }
            // The SortedSet removes duplicate slices from different data sets and keeps them
            // ascending, which the forward-only cursor in the slice loop depends on.
            return  dataTimeSlices.ToList() ;
        }
		/// <summary>
		/// Same grouping as the calendar version, but over relative time stamps, with a small
		/// tolerance when comparing keys to slice times.
		/// </summary>
		private List<int>  FindTimeSlicesRelativeTimeData(   List<IModelInputData> inputData, TimeControl timeControl )
        {
            SortedSet<int> dataTimeSlices = new SortedSet<int>();
            double[] timeStamps = timeControl.TimeStamps;
            int count = timeControl.NumberOfTimeSlices;
            int[] dataTimeSliceIndex = new int[inputData.Count];
            dataTimeSliceIndex.Fill(new[] { 0 });
            MapDataTimeSlicesToRelativeTimeKeys = new List<Dictionary<int, List<double>>>();
            for (int j = 0; j < inputData.Count; j++)
            {
                var mapAtTimeslice = new Dictionary<int, List<double>>();
                MapDataTimeSlicesToRelativeTimeKeys.Add(mapAtTimeslice);
            }
            for (int i = 0; i <= count; i++)
            {
                var time = timeStamps[i];
                for (int j = 0; j < inputData.Count; j++)
                {
                    var mapValuesAtThisTimeslice = new List<double>();
                    
                    // Keys come from SortedKeysOfMapEntitiesByTime, which has to be ascending for
                    // the early break below to be correct.
                    var sortedKeysOfMapEntitiesByTime = inputData[j].SortedKeysOfMapEntitiesByTime;
                    if (sortedKeysOfMapEntitiesByTime != null)
                        for (int k = dataTimeSliceIndex[j]; k < sortedKeysOfMapEntitiesByTime.Length; k++)
                        {
                            var keyDate = sortedKeysOfMapEntitiesByTime[k];
                            // Time stamps gather rounding error from repeated additions (eight
                            // steps of 0.1 give 0.7999999999999999), so a key within a millionth
                            // of a step above the slice time arrives at that slice.
                            if (keyDate <= time + timeControl.RelativeTimeStep * 1e-6)
                            {
                                mapValuesAtThisTimeslice.Add(keyDate);
                                dataTimeSlices.Add(i);
                                dataTimeSliceIndex[j]++;

                            }
                            else
                            {
                                break;
                            }

                        }
                    if (mapValuesAtThisTimeslice.Count > 0)
                    {
                        MapDataTimeSlicesToRelativeTimeKeys[j].Add(i, mapValuesAtThisTimeslice);
                    }
                }
            }
            return  dataTimeSlices.ToList() ;
        }

        /// <summary>
        /// Chooses the relative or calendar grouping from IsRelativeTime, so time control has to be
        /// applied before this is called.
        /// </summary>
        public void FindDataTimeSlices()
        {
            if (IsRelativeTime)
            {
                DataTimeSlices = FindTimeSlicesRelativeTimeData(RuntimeInputData, ModelTimeControl);
            }
            else
            {
                DataTimeSlices = FindTimeSlicesCalendarTimeData(RuntimeInputData, ModelTimeControl);
            }

        }

        public RuntimeContext MyRuntimeContext { get; set; }
        public UIDManager MyUIDManager { get; set; }
        public StringManager MyStringManager { get; set; }

        public int ModelErrorCount { get; set; }
        public int ModelWarningCount { get; set; }
        public bool EndOfCycleCreationRequired { get; set; }
        


        /// <summary>
        /// Setting the seed resets both random sources; a null value is replaced by the current
        /// clock ticks cast to int, so unseeded runs differ from each other.
        /// </summary>
        public int? RandomSeed
        {
            get
            {
                return m_randomSeed;   
            }
            set
            {
                // The stored seed is never null after a set, so the getter returns the seed
                // actually used.
                m_randomSeed = value ?? (int)DateTime.Now.Ticks;
                RandomServer.Instance.Reset(m_randomSeed);

                DistroRandomSource.Instance.Reset(m_randomSeed);
            }
        }

        public DateTime[] TimeSliceDates { get; private set; }
       
        public double[] TimeStamps { get; set; }
        

#region Implementation of IRuntimeModel
        public int Iteration { get; set; }

        public event ModelErrorEvent ErrorHappened;

        public event ModelWarningEvent WarningHappened;

        #endregion

        public int ActiveEndTimeSlice { get; set; }
        #region Implementation of IModelDefinition

        public string RunConfigGuid
        {
            get { return _task.RunConfigGuid; }
        }

        public Version Version { get; private set; }
        
        public string Name { get; private set; }

        public string Owner { get; private set; }

        public DateTime CreatedOrModified { get; private set; }

        public IModelRunConfig ActiveRunConfig { get; set; }
        
        
        public List<IModelInputData> RuntimeInputData { get; set; }

        public List<IModelTimeSeriesData> TimeSeriesData { get; set; }

        public DateTime StartTime { get; set; }
        
        public DateTime EndTime { get; set; }

        public TimeSpan TimeStep { get; private set; }

        public bool IsRelativeTime { get; set; }
        
        public double RelativeStartTime { get; set; }
        
        public double RelativeEndTime { get; set; }

        public double RelativeSaveStartTime { get; set; }

        public double RelativeSaveEndTime { get; set; }

        public double[] SaveTimeStamps { get; set; }

        public DateTime SaveStartTime { get; set; }

        public DateTime SaveEndTime { get; set; }

        public DateTime[] SaveTimeSliceDates { get; private set; }

        public TimeSpan SaveTimeStep { get; private set; }

        public int[] HasSaveTimes { get; set; }

        public bool EndOfCycle { get; set; }


        public double TimesliceToFlowUnitRatio { get; set; }
        public bool AfterInitialEntityLoad { get; set; }
        public TimeControl ModelTimeControl { get; set; }
        #endregion

        public IEnumerable<VModelRuntimeError> ModelErrors { get { return m_modelErrors; } }

        /// <summary>
        /// Year text for the current slice. In relative time with a custom period of years, the
        /// slice index is divided by 12, so slice 30 gives "2"; otherwise the slice index itself is
        /// used. In calendar time it is the year of the simulated date.
        /// </summary>
        public string CurrentSimYearString
        {
            get
            {
                if (IsRelativeTime)
                {
                    if (RTModel_CurrentTimeSlice != _currentTimeSlice)
                    {
                        if (ModelTimeControl.CustomPeriod == CustomPeriod.Years)
                        {
                            _currentSimYearString = (RTModel_CurrentTimeSlice / 12).ToString();
                        }
                        else
                        {
                            _currentSimYearString = RTModel_CurrentTimeSlice.ToString();
                        }
                    }
                }
                else
                {
                    // Calendar mode rebuilds the text only when the simulated date has changed
                    // since the last call.
                    if (_currentSimDateTime != RTModel_CurrentSimDateTime)
                    {
                        _currentSimYearString = RTModel_CurrentSimDateTime.Year.ToString();
                        _currentSimDateTime = RTModel_CurrentSimDateTime;
                    }
                }
                return _currentSimYearString;
            }
        }

        public IEnumerable<VModelRuntimeError> ModelWarnings { get { return m_modelWarnings; } }

        public VE_ActionLog VActionLog { get; set; }

        private bool _actionLoggingEnabled;
        /// <summary>
        /// Enabling logging creates a log if none exists; disabling keeps the existing log.
        /// </summary>
        public bool ActionLoggingEnabled
        {
            get { return _actionLoggingEnabled; }
            set
            {
                _actionLoggingEnabled = value;
                if (_actionLoggingEnabled && VActionLog == null)
                {
                    VActionLog = new VE_ActionLog();
                }
            }
        }

        /// <summary>
        /// Needs VActionLog to exist, that is, logging enabled at least once or a log assigned.
        /// </summary>
        public void ActionLogAddInvocation(VE_EntityTypeBase parent, VE_EntityTypeBase invoker, string actionName, string actionType)
        {
            VActionLog.AddInvocation(this, parent, invoker, actionName, actionType);
        }

        public void ActionLogAddInactiveInvocation(VE_EntityTypeBase parent, VE_EntityTypeBase invoker, string actionName, string actionType)
        {
            VActionLog.AddInActiveInvocation(this, parent, invoker, actionName, actionType);
        }

        public int TimeSeriesDataChangeCount { get; set; }

        public string FullyQualifiedName
        {
            get { return this.Name; }
        }

        #region new model run object code



        /// <summary>
        /// Converts a printable type name to its runtime form and then looks the entity up by name.
        /// </summary>
        public VE_EntityTypeBase GetEntity(string entitytypename, string entityname)
        {
            var runtimeentitytype = RuntimeEntityTypeName(entitytypename);

            return EntityByTypeAndName(runtimeentitytype, entityname);
        }

        public VE_EntityTypeBase FirstEntityByType(string entitytypename)
        {
            Type entityType = MyMainCollectionManager.GetTypeFromName(RuntimeEntityTypeName(entitytypename));
            
            return MyMainCollectionManager.GetFirstEntityByType(entityType);

        }

        /// <summary>
        /// Names containing "[" are converted through the naming service to a collection type name;
        /// other names are used unchanged. Each result is cached, so each name is converted at most
        /// once.
        /// </summary>
        private string RuntimeEntityTypeName(string entitytypename)
        {
            string result;
            if (!RuntimeEntityNames.TryGetValue(entitytypename, out result))
            {
                if (entitytypename.Contains("["))
                {
                    result = NamingService.GetCollectionTypeNameFromRuntimeTypeName(entitytypename, true);
                }
                else
                {
                    result = entitytypename;
                }
                RuntimeEntityNames.Add(entitytypename, result);
            }
            return result;
        }

        /// <summary>
        /// Sets identity fields, seeds random sources and subscribes Abort to ErrorHappened, so any
        /// error that reaches the event halts the run.
        /// </summary>
        public RuntimeModel(RuntimeContext myRuntimeContext, IRuntimeTaskBase parentTask, string name, Version version, string owner,
            DateTime createdOrModified, TimeControl timeControl, int? randomSeed = null)

        {
            _task = parentTask;

            // Because of this handler, the first error recorded by AddError aborts the run, well
            // before the cap of 100.
            ErrorHappened +=
                delegate (VModelRuntimeError ime)
                {
                    this.Abort();
                };
            this.RandomSeed = randomSeed;
            this.ModelErrorCount = 0;
            this.ModelWarningCount = 0;
            m_modelErrors.Clear();

            this.Name = name;
            // A null owner falls back to the runtime context's user name, and a default date is
            // replaced by the current time.
            Owner = owner ?? myRuntimeContext.UserName;
            this.CreatedOrModified = createdOrModified == default(DateTime) ? DateTime.Now : createdOrModified;
            Version = version;
            MyRuntimeContext = myRuntimeContext;
            this.MyStringManager = myRuntimeContext.RuntimeStringManager;
            this.MyUIDManager = myRuntimeContext.RuntimeUIDManager;
        }

        /// <summary>
        /// Marks an entity inactive from the slice after the active end and shrinks its result
        /// arrays to that length; in slice zero ActiveEndTimeSlice is 0, giving ActiveEndIndex 1.
        /// </summary>
        public void Deactivate<T>(T dearlyDeparted)
            where T : VE_EntityTypeBase
        {
            dearlyDeparted.ActiveEndIndex = ActiveEndTimeSlice + 1;
            dearlyDeparted.ShrinkResults();
        }

        /// <summary>
        /// Looks up an entity of type T whose key is the string manager's index for the name;
        /// returns null if none exists or the type does not match.
        /// </summary>
        public T EntityWithName<T>(string name) where T : VE_EntityTypeBase
        {
            uint uid = (uint)MyStringManager.GetStringIndex(name);
            var entity = MyMainCollectionManager.GetEntity(typeof(T), uid);
            return entity as T;
        }

        public T EntityWithKey<T>(uint key) where T : VE_EntityTypeBase
        {
            var entity = MyMainCollectionManager.GetEntity(typeof(T), key);
            return entity as T;
        }

        /// <summary>
        /// get an entity using a printable type an d name
        /// </summary>
        /// <param name="entitytypename">"Ants" "Boats" etc.</param>
        /// <param name="entityname"> Whatever its name is</param>
        /// <returns></returns>
        public VE_EntityTypeBase EntityByTypeAndName(string entitytypename, string entityname)
        {



            // Tries the UID manager's key for the name first, then the string manager's index,
            // since entities can be stored under either.
            Type runtimeEntityType = MyMainCollectionManager.GetTypeFromName(entitytypename);
            uint uid = MyUIDManager.GetUID(entityname);
            var veEntityType = MyMainCollectionManager.GetEntity(runtimeEntityType, uid);
            if (veEntityType != null)
            {
                return veEntityType;
            }

            uid = (uint)MyStringManager.GetStringIndex(entityname);
            veEntityType = MyMainCollectionManager.GetEntity(runtimeEntityType, uid);
            return veEntityType;
        }

        /// <summary>
        /// Copies every time setting from the time control into the model and into the static slice
        /// count; a null time control leaves the model unchanged.
        /// </summary>
        public void ApplyTimeControlToModel(TimeControl timeControl)
        {
            if (timeControl == null)
            {
                return;
            }

            ModelTimeControl = timeControl;
            this.IsRelativeTime = timeControl.IsRelativeTime;
            // Ratio of slice length to the intrinsic delta in ticks; a one-day slice with a
            // one-hour intrinsic delta gives 24.
            this.TimesliceToFlowUnitRatio =
                (double)timeControl.TimeSlice.Ticks / timeControl.IntrinsicDeltaT.Ticks;
            this.StartTime = timeControl.CalendarStartTime;
            this.EndTime = timeControl.CalendarEndTime;
            this.RTModel_RelativeTimeStep = timeControl.RelativeTimeStep;
            this.RelativeStartTime = timeControl.RelativeStartTime;
            this.RelativeEndTime = timeControl.RelativeEndTime;
            this.RTModel_NumberOfTimeSlices = timeControl.NumberOfTimeSlices;
            VE_PrimitiveBase.RTModel_NumberOfTimeSlices = timeControl.NumberOfTimeSlices;
            this.TimeStep = timeControl.CalendarTimeStep;
            this.RTModel_CurrentTimeSlice = 0;
            this.TimeSliceDates = timeControl.TimeSliceDates;
            TimeStamps = timeControl.TimeStamps;
            this.RelativeSaveStartTime = timeControl.RelativeSaveStartTime;
            this.RelativeSaveEndTime = timeControl.RelativeSaveEndTime;
            SaveTimeStamps = timeControl.SaveTimeStamps;
            this.RTModel_RelativeSaveTimeStep = timeControl.RelativeSaveTimeStep;
            this.SaveStartTime = timeControl.CalendarSaveStartTime;
            this.SaveEndTime = timeControl.CalendarSaveEndTime;
            this.SaveTimeSliceDates = timeControl.SaveTimeSliceDates;
            this.SaveTimeStep = timeControl.CalendarSaveTimeStep;
            this.HasSaveTimes = timeControl.HasSaveTimes;
        }

        /// <summary>
        /// Builds the prefix used on warnings and the abort message: the slice index in brackets,
        /// plus the slice date in calendar time.
        /// </summary>
        public string ModelTimeString()
        {
            string timestamp = "[" + RTModel_CurrentTimeSlice + "] ";
            if (IsRelativeTime)
            {
                return timestamp;
            }
            else
            {
                // The slice counter can reach one past the last date after the final increment, so
                // the index is clamped to the last date.
                var index = Math.Min(this.TimeSliceDates.Length - 1, this.RTModel_CurrentTimeSlice);
                return timestamp + TimeSliceDates[index].ToShortDateString() + " ";

            }
        }

        public void AddWarning(string message, object refObject)
        {
           AddWarning(new VModelRuntimeError(VErrorStatus.Warning, ModelTimeString() +  message, refObject));
        }
        /// <summary>
        /// Records a warning unless an inner iteration is running. The first 500 are stored and
        /// sent to the model definition's error keeper; the 501st adds one marker, and from then on
        /// warnings are only counted by the error keeper.
        /// </summary>
        public void AddWarning(VModelRuntimeError imw)
        {
			if (Iteration > 0)
			{
				// we kill all warnings that happen during an inner iteration
				// for example an initializeReference methods won't be found
				// until all of them have done their work
				return;
			}

			// The count rises before the cap check, so the reported total includes warnings that
			// were only counted.
			ModelWarningCount++;

            if (ModelWarningCount > 500)
            {
                if (ModelWarningCount == 501)
                {
                    m_modelWarnings.Add(new VModelRuntimeError(VErrorStatus.Warning,
                        "More than 500 warnings  " + ModelWarningCount.ToString() , this));
                }
              ((IModelStructure)_task.Adapter).ModelDefinition.ErrorKeeper.CountExtraWarning(null);
                return;
            }


            // The warning is stored locally and in the error keeper before listeners are notified.
            m_modelWarnings.Add(imw);
            ((IModelStructure)_task.Adapter).ModelDefinition.ErrorKeeper.Add(imw);

          WarningHappened?.Invoke(imw);
        }

        /// <summary>
        /// Records a warning against the variable found by its qualified name; if the definition or
        /// the variable is not found, nothing is recorded.
        /// </summary>
        public void AddWarning(string message, object refobject, string fullvariableName)
        {
            var endingItemSource = ((IModelStructure)_task.Adapter).ModelDefinition?.
                       GetVariableUsingQualifiedName(fullvariableName);
            if (endingItemSource != null)
            {
                    AddWarning(new VModelRuntimeError(VErrorStatus.Warning, ModelTimeString() + message,
                        endingItemSource));
            }
        }

        /// <summary>
        /// Records an error unless an inner iteration is running. Errors past 100 add a single
        /// fatal marker and abort; otherwise the error is stored, given to the error keeper, and
        /// raised through ErrorHappened, which calls Abort.
        /// </summary>
        public void AddError(VModelRuntimeError ime)
        {
            if (Iteration > 0)
            {
                // we kill all error reports during an iteration since they should be
                // an artifact of the iteration
                return;
            }

            ModelErrorCount++;
            if (ModelErrorCount > 100)
            {
                if (ModelErrorCount == 101)
                {
                    m_modelErrors.Add(
                        new VModelRuntimeError(VErrorStatus.Fatal, "More than 100 errors", this));
                }

                Abort();
                return;
            }

            m_modelErrors.Add(ime);


            ((IModelStructure)_task.Adapter).ModelDefinition.ErrorKeeper.Add(ime);
            // Listeners run after the error is stored, so the abort message is added after it.
            ErrorHappened?.Invoke(ime);
        }
        /// <summary>
        /// Counts how often a combination of error type, entity type and variable name has been
        /// reported; the first report returns 1, the second 2, and so on. The key is the three
        /// strings joined.
        /// </summary>
        public int ErrorCountByTypeAndVariable(string errortype, string entitytypename, string variablename)
        {
            var errorcount = 1;
            var index = errortype + entitytypename + variablename;
            if( !errorcountDictionary.TryGetValue(index, out errorcount))
            {
                errorcount = 1;
                errorcountDictionary.Add(index,errorcount);
            }
            else
            {
                errorcount++;
                errorcountDictionary[index] = errorcount;
            }
            return errorcount;
        }

        /// <summary>
        /// Halts the run once: later calls return at once. A summary of the warning count and a
        /// fatal message with the current model time are added, and the flag stops the slice loop
        /// in RunTheModel.
        /// </summary>
        public void Abort()
        {
            if (m_aborted) return;

            if (ModelWarningCount > 0)
                m_modelWarnings.Add(new VModelRuntimeError(VErrorStatus.Warning, ModelWarningCount + " warnings", this));

            m_modelErrors.Add(
                new VModelRuntimeError(VErrorStatus.Fatal,
                    string.Format("Execution of model {0} was halted at simulation time " + ModelTimeString() + ".", Name), this));
            m_aborted = true;
        }

        public bool Aborted { get { return m_aborted; } }

        public void NotifyTaskAborted()
        {

            _task?.Abort();
        }
        #endregion

        #region user defined methods and classes
        /// <summary>
        /// Reports a null reference through the owner's model, so the warning follows that model's
        /// iteration suppression and cap.
        /// </summary>
        public static void NullReferenceWarning(VE_EntityTypeBase owner, string referencename)
        {
            string message = string.Format(
                "Note - the value of the referred-to-reference of {0} in {1} is null. This may be a contributing factor to other errors and warnings.",
                referencename, owner.FullyQualifiedName);


            owner.MyRuntimeModel.AddWarning(
                new VModelRuntimeError(VErrorStatus.Warning, message, null));
        }

        /// <summary>
        /// Queues an entity for initial equations and marks initialization as required, so slice
        /// zero calls ProcessInitialization.
        /// </summary>
        public void AddToInitialEquationList(VE_EntityTypeBase vetb)
        {
            m_InitialEquationEntities.Add(vetb);
            this.RTModel_InitializationRequired = true;
        }
        public bool InitialSingletonEquationsRequired { get; set; }
        /// <summary>
        /// Singletons go into their own list and flag so ProcessInitialEquations runs them before
        /// ordinary entities.
        /// </summary>
        public void AddToInitialEquationSingletonList(VE_EntityTypeBase vetb)
        {
            m_InitialEquationSingletons.Add(vetb);
            InitialSingletonEquationsRequired = true;
            this.RTModel_InitializationRequired = true;
        }
        public bool InitialCollectionEquationsRequired { get; set; }
        public void AddToInitialEquationCollectionList(VE_EntityTypeBase veetb)
        {
            InitialCollectionEquationsRequired = true;
            m_InitialEquationCollections.Add(veetb);
            this.RTModel_InitializationRequired = true;

        }

        public void AddMainCollection(Type T, VE_EntityTypeBase mainCollection)
        {
            MyMainCollectionManager.AddMainCollection(T, mainCollection);
        }

        /// <summary>
        /// Runs queued initial equations in a fixed order: singletons, ordinary entities, then
        /// collections. Each list that ran is replaced by an empty one, so each entity is evaluated
        /// once per queueing.
        /// </summary>
        public virtual void ProcessInitialEquations()
        {

            if (InitialSingletonEquationsRequired)
            {
                for (int index = 0; index < m_InitialEquationSingletons.Count; index++)
                {
                    VE_EntityTypeBase source = m_InitialEquationSingletons[index];
                    source.InitialEquations();
                }
                // A new list is assigned rather than cleared, so entities queued while equations
                // run are not kept.
                m_InitialEquationSingletons = new List<VE_EntityTypeBase>();
                InitialSingletonEquationsRequired = false;
            }
            // Ordinary entities have no flag and run whenever the list is not empty.
            for (int index = 0; index < m_InitialEquationEntities.Count; index++)
            {

                VE_EntityTypeBase source = m_InitialEquationEntities[index];
                source.InitialEquations();
            }
            if (InitialCollectionEquationsRequired)
            {

                for (int index = 0; index < m_InitialEquationCollections.Count; index++)
                {
                    VE_EntityTypeBase source = m_InitialEquationCollections[index];
                    source.InitialEquations();
                }
                m_InitialEquationCollections = new List<VE_EntityTypeBase>();
                InitialCollectionEquationsRequired = false;
            }
            m_InitialEquationEntities = new List<VE_EntityTypeBase>();
        }

        public virtual void ProcessInitialConstants()
        {
        }
        /// <summary>
        /// Queues an entity for reference resolution and marks initialization as required.
        /// </summary>
        public void AddToInitializeReferences(VE_EntityTypeBase vetb)
        {
            _mInitializeReferencesList.Add(vetb);
            this.RTModel_InitializationRequired = true;
        }
        /// <summary>
        /// Entities queued here are retried in the next call of ProcessInitializeReferences.
        /// </summary>
        public void AddToReInitializeReferences(VE_EntityTypeBase vetb)
        {
            _mReInitializeReferencesList.Add(vetb);
        }
        /// <summary>
        /// Returning true queues the entity for the next pass. An exception queues it too when
        /// givewarnings is not set; when it is set, the exception becomes a warning, and after
        /// about a dozen warnings the loop stops early. Initialization stays required only while
        /// entities remain queued.
        /// </summary>
        public void ProcessInitializeReferences(bool givewarnings = false)
        {
            int warnings = 0;
            for (int index = 0; index < _mInitializeReferencesList.Count; index++)
            {
                try
                {
                    if (_mInitializeReferencesList[index].InitializeReferences())
                    {
                        AddToReInitializeReferences(_mInitializeReferencesList[index]);
                    }
                }
                catch (Exception )
                {
                    if (givewarnings)
                    {
                        var msg = "Unable to resolve some or all of the references for " + _mInitializeReferencesList[index]?.FullyQualifiedName ;
                        this.AddWarning(msg, _mInitializeReferencesList[index]);
                        if( warnings++ > 10)
                        {
                            break;
                        }
                    }
                    else
                    {
                        AddToReInitializeReferences(_mInitializeReferencesList[index]);
                    }

                }

            }
            // The retry list becomes the working list, so a second call processes only entities
            // that asked to be retried or failed without warnings.
            _mInitializeReferencesList = _mReInitializeReferencesList;
            _mReInitializeReferencesList = new List<VE_EntityTypeBase>();
            // When nothing is left to retry, both initialization flags are cleared, so slice zero
            // does not run initialization again.
            if (_mInitializeReferencesList.Any())
            {
                RTModel_InitializeReferencesRequired = true;
            }
            else
            {
                RTModel_InitializeReferencesRequired = false;
                RTModel_InitializationRequired = false;
            }
        }

        public void AddToInitializeAttributess(VE_EntityTypeBase vetb)
        {
            _mInitializeAttributesList.Add(vetb);
        }
        public void AddToReInitializeAttributes(VE_EntityTypeBase vetb)
        {
            _mReInitializeAttributesList.Add(vetb);
        }

        /// <summary>
        /// Re-runs attribute initialization for queued entities. An entity is removed from its
        /// sub-collections first and added back only if initialization succeeds; failed entities
        /// are queued for the next call.
        /// </summary>
        public void ProcessInitializeAttributes()
        {
            for (int i = 0; i < _mInitializeAttributesList.Count; i++)
            {
                var entity = _mInitializeAttributesList[i];
                // Removal comes first because changed attributes can change which sub-collections
                // the entity belongs to.
                entity.RemoveFromSubCollections();
                entity.AttributeInitializationException = false;
                entity.InitializeAttributes();
                if (entity.AttributeInitializationException)
                {
                    AddToReInitializeAttributes(_mInitializeAttributesList[i]);
                }
                else
                {
                    entity.AddToSubCollections();
                }
            }
            // Entities that failed become the working list for the next call; successful ones are
            // dropped.
            _mInitializeAttributesList = _mReInitializeAttributesList;
            _mReInitializeAttributesList = new List<VE_EntityTypeBase>();
        }

        #endregion


        public void AddSingletonToMyMainCollection(VE_EntityTypeBase entity)
        {
            this.MyMainCollectionManager.AddSingleton(entity);
        }

        public VE_EntityTypeBase GetSingleton(Type T)
        {
            return MyMainCollectionManager.GetSingleton(T);
        }
        /// <summary>
        /// Base versions return null or 0; subclasses that know the entity types override them.
        /// </summary>
        public virtual VE_EntityTypeBase CreateEntity(int type, string name)
        {
            return null;
        }
        public virtual VE_EntityTypeBase CreateEntity(int type, uint key, string name )
        {
            return null;
        }
        public virtual int GetEntityTypeNameIndex(string typeName)
        {
            return 0;
        }

        public virtual List<string> GetSingularEntityTypes()
        {
            return null;
        }


        #region BPRReconciler

        /// <summary>
        /// Sum of squared differences between results and data from the first data time at or after
        /// entityStartTime up to, but not including, entityEndTime. Every slice in that range is
        /// compared, not only the data times. With results [1,2,4], data [1,3,3] and dataTimes [1],
        /// the sum is 1 + 1 = 2.
        /// </summary>
        public double GetSumSquaredDifferences(double[] resultValues, double[] dataValues, int[] dataTimes, int entityStartTime = 0, int entityEndTime = Int32.MaxValue)
        {

            double result = 0;

            int i = 0;

            // The end is limited to the result length, so the default Int32.MaxValue end means all
            // results.
            if (resultValues.Length < entityEndTime) entityEndTime = resultValues.Length;
            var dataTime = dataTimes[i];
            // Skips data times before the entity's start; if none is at or after it, the result is
            // 0.
            while (dataTime < entityStartTime)
            {
                if (i + 1 >= dataTimes.Length)
                    return 0;
                dataTime = dataTimes[++i];
            }

            for (; dataTime < entityEndTime; dataTime++)
            {
            
                var difference = (resultValues[dataTime] - dataValues[dataTime]);
                // A NaN difference is not equal to itself, so slices where either value is NaN add
                // nothing to the sum.
                if (difference == difference)
                {
                    result += difference * difference;
                }
            }
            return result;
        }
        #endregion

    }
}
