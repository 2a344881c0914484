using System;
using VentityGlobals;
using System.Linq;
using System.Collections.Generic;
using VE_Primitives.Model;
using VE_Primitives.Variables;
using VE_Primitives.Attributes;
using VentityGlobals.CommonModelStructure;

namespace VE_Primitives.Entity
{
    /// <summary>
    /// Base of every simulated entity and collection; results for all saved variables live in one
    /// flat ResultsValues array, where ResultOffsets gives each variable's start: a Constant
    /// variable takes one slot, a Range variable takes one slot per active time slice.
    /// </summary>
    public abstract class VE_EntityTypeBase
    {
        public Dictionary<int, VE_DataVariable> DataVariables = new Dictionary<int, VE_DataVariable>();

        private HashSet<int> VariablesInCalculationStack = new HashSet<int>();
        private HashSet<int> VariableWarningGiven = new HashSet<int>();

        bool _initialequationexceptionGiven;
        bool _emptyAggregateWarningGiven;
        bool _nullAggregateWarningGiven;

        string m_uniqueNameOnCreation;

        //******************************
        //     Data Members
        //******************************
        protected VE_Primitives.Variables.LookupTable[] m_lookupTables;

        /// <summary>
        /// Layout example: with two constants and one range over 5 slices, offsets are 0, 1, 2 and
        /// the array holds 7 values.
        /// </summary>
        public double[] ResultsValues;
        public int[] ResultOffsets;
        public ValueLog[] AttributeValueLogs;
        public uint EntityUID;
        public RuntimeModel MyRuntimeModel;


        public void InitialEquationExceptionWarning(string callstack, string variablename)
        {
            // Only the first undefined-value warning per entity is reported; later ones are
            // dropped.
            if (!_initialequationexceptionGiven)
            {
                string warningtext = string.Format("Undefined value for variable [{0}] in {1}.", variablename, FullyQualifiedName);
                MyRuntimeModel.AddWarning(warningtext, this, GetEntityTypeName() + "." + variablename);
                _initialequationexceptionGiven = true;
            }
        }


        public void EmptyAggregateExeceptionWarning(string aggregatename, bool settozero = false)
        {
            if (!_emptyAggregateWarningGiven)
            {
                int warningCount = MyRuntimeModel.ErrorCountByTypeAndVariable("Empty", GetEntityTypeName(), aggregatename);
                // Counts prior warnings for this type and aggregate across the model; the eleventh
                // (count 10) is tagged as the last and none are added after it.
                if (warningCount < 11)
                {
                    string valuesetting = "undefined";
                    if (settozero)
                    {
                        valuesetting = "0";
                    }
                    string warningtext = string.Format("Empty collection {1}. Aggregate [{0}] set to {2}.", aggregatename, FullyQualifiedName, valuesetting);
                    if (warningCount == 10)
                    {
                        warningtext = warningtext + "  ** SUPPRESSING any more messages for this type/variable";
                    }
                    MyRuntimeModel.AddWarning(warningtext, this, GetEntityTypeName() + "." + aggregatename);

                    // Set only when a warning was actually added, so an entity suppressed by the
                    // model-wide cap keeps checking the count.
                    _emptyAggregateWarningGiven = true;
                }
            }
        }

        public void NullAggregateExeceptionWarning(string aggregatename)
        {
            if (!_nullAggregateWarningGiven)
            {
                int warningCount = MyRuntimeModel.ErrorCountByTypeAndVariable("AggregateNAN", GetEntityTypeName(), aggregatename);
                if (warningCount < 11)
                {
                    string warningtext = string.Format("Undefined value for aggregate [{0}] in  collection: {1} because of input.", aggregatename, FullyQualifiedName);
                    if (warningCount == 10)
                    {
                        warningtext = warningtext + "  ** SUPPRESSING any more messages for this type/variable";
                    }
                    MyRuntimeModel.AddWarning(warningtext, this, GetEntityTypeName() + "." + aggregatename);
                    _nullAggregateWarningGiven = true;
                }
            }
        }


        public VE_DataVariable GetDataVariable(string varname)
        {
            VE_DataVariable thevariable;
            DataVariables.TryGetValue(GetDataVariableIndex(varname), out thevariable);
            return thevariable;
        }

        /// <summary>
        /// Returns the index of the data variable in this type.
        /// </summary>
        /// <param name="varname"></param>
        /// 

        public int GetDataVariableIndex(string varname)
        {
            int idx = -1;
            // TryGetValue sets idx to 0 on a miss, so -1 has to be put back explicitly.
            if (!EntityTypeInformation.AllVariableIndexDictionary.TryGetValue(varname, out idx))
            {
                idx = -1;
            }
            return idx;
        }

        public int[] GetRawDataTimes(string varname)
        {
            VE_DataVariable dvar = GetDataVariable(varname);
            // Null when the variable is not found; a found variable with no raw data throws.
            return dvar?.RawDataValues.RawDataTimes;
        }

        public double[] GetRawDataAlignedValues(string varname)
        {
            VE_DataVariable dvar = GetDataVariable(varname);
            return dvar?.RawDataValues.AlignedValues;
        }

        /// <summary>
        /// Looks up the values of a saved variable by name.
        /// </summary>
        /// <param name="varname"></param>

        public double[] GetSavedVariableValues(string varname)
        {
            int savedVariableIndex = EntityTypeInformation.GetSavedVariableIndex(varname);
            ValueHistoryType vht = EntityTypeInformation.GetValueHistoryType(savedVariableIndex);
            return GetSavedVariableValues(savedVariableIndex, vht);
        }

        /// <summary>
        /// Convenience method for returning Saved Variable values as an array.
        /// </summary>
        /// <param name="savedVariableIndex"></param>
        public double[] GetSavedVariableValues(int savedVariableIndex)
        {
            ValueHistoryType htype = EntityTypeInformation.GetValueHistoryType(savedVariableIndex);
            return GetSavedVariableValues(savedVariableIndex, htype);
        }

        /// <summary>
        /// Convenience method for returning Saved Variable values as an array.
        /// </summary>
        /// <param name="savedVariableIndex"></param>
        /// <param name="historyType"></param>
        public double[] GetSavedVariableValues(int savedVariableIndex, ValueHistoryType historyType)
        {
            if (savedVariableIndex >= 0)
            {

                switch (historyType)
                {
                    case ValueHistoryType.Constant:
                        // A constant is copied into every active slice; slots outside
                        // ActiveStartIndex..ActiveEndIndex stay 0.
                        double result = ResultsValues[ResultOffsets[savedVariableIndex]];
                        double[] resultvalues = new double[MyRuntimeModel.RTModel_NumberOfTimeSlices + 1];
                        for (int i = ActiveStartIndex; i <= ActiveEndIndex; i++)
                        {
                            resultvalues[i] = result;
                        }
                        return resultvalues;

                    case ValueHistoryType.Range:
                        int timestartindex = ActiveStartIndex;
                        // Number of active slices, inclusive: start 3 and end 7 copies 5 values
                        // into positions 3 through 7 of a NumberOfTimeSlices + 1 long array.
                        int activeLength = (ActiveEndIndex - timestartindex + 1);
                        double[] values = new double[MyRuntimeModel.RTModel_NumberOfTimeSlices + 1];
                        int offset = ResultOffsets[savedVariableIndex];
                        Array.Copy(ResultsValues, offset, values, timestartindex, activeLength);
                        return values;
                }
            }
            // Null for a negative index or a history type other than Constant or Range.
            return null;
        }

        public double GetVariableSum(int savedVariableIndex)
        {
            // take the sum of a variable, without allocations
            double result = 0;
            if (savedVariableIndex >= 0)
            {
                // End minus start without +1, so this sums one slice fewer than
                // GetSavedVariableValues copies: start 3, end 7 gives 4 slices.
                int timeslices = (ActiveEndIndex - ActiveStartIndex);
                ValueHistoryType historyType = EntityTypeInformation.GetValueHistoryType(savedVariableIndex);
                switch (historyType)
                {
                    case ValueHistoryType.Constant:
                        // A constant is weighted by the slice count: value 2 over 4 slices gives
                        // 8.
                        return (ResultsValues[ResultOffsets[savedVariableIndex]] * timeslices);

                    case ValueHistoryType.Range:
                        int rangecursor = ResultOffsets[savedVariableIndex];
                        while (timeslices > 0)
                        {
                            result = result + ResultsValues[rangecursor++];
                            timeslices--;
                        }
                        return result;
                }
            }

            return result;
        }


        public double GetVariableLogSum(int savedVariableIndex)
        {
            // take the sum of the log of a variable, without allocations
            double result = 0;
            // Returns 0 for a negative index; 0 also results when nothing positive was summed.
            if (savedVariableIndex < 0) return result;

            int timeslices = ActiveEndIndex - ActiveStartIndex;
            ValueHistoryType historyType = EntityTypeInformation.GetValueHistoryType(savedVariableIndex);
            switch (historyType)
            {
                case ValueHistoryType.Constant:
                    double value = ResultsValues[ResultOffsets[savedVariableIndex]];
                    // Non-positive values have no real log, so a non-positive constant contributes
                    // 0 and in a range such values are skipped.
                    if (value <= 0)
                    {
                        return 0;
                    }
                    return Math.Log(value) * timeslices;


                case ValueHistoryType.Range:
                    int rangecursor = ResultOffsets[savedVariableIndex];
                    while (timeslices > 0)
                    {
                        double v = ResultsValues[rangecursor++];
                        if (v > 0)
                        {
                            result = result + Math.Log(v);
                        }
                        timeslices--;
                    }

                    return result;

                default:
                    return result;
            }
        }

        public int GetSavedVariableIndex(string name)
        {
            return EntityTypeInformation.GetSavedVariableIndex(name);
        }


        public int GetIndexOfVariableNamed(string name)
        {
            return EntityTypeInformation.GetAllVariablesIndex(name);
        }

        public string GetVariableName(int allVariablesIndex)
        {
            return EntityTypeInformation.VariableName(allVariablesIndex);
        }

        public string GetQualifiedVariableName(int allVariablesIndex)
        {
            return EntityTypeInformation.EntityTypeName + "." + EntityTypeInformation.VariableName(allVariablesIndex);
        }

        public double GetStartingValue(int savedVariableIndex)
        {
            // Reads the first stored slot, which for a Range variable is the value at
            // ActiveStartIndex; an out-of-range index gives NaN instead of throwing.
            if (savedVariableIndex >= 0 && savedVariableIndex < ResultOffsets.Length)
            {
                return ResultsValues[ResultOffsets[savedVariableIndex]];
            }
            else
            {
                return double.NaN;
            }
        }

        public double GetEndingValue(int savedVariableIndex)
        {
            if (savedVariableIndex >= 0)
            {
                ValueHistoryType vht = EntityTypeInformation.GetValueHistoryType(savedVariableIndex);
                switch (vht)
                {
                    case ValueHistoryType.Constant:
                        return ResultsValues[ResultOffsets[savedVariableIndex]];

                    case ValueHistoryType.Range:
                        int timestartindex = ActiveStartIndex;
                        // The last active slice is at offset + active length - 1.
                        int activeLength = (ActiveEndIndex - timestartindex + 1);
                        return ResultsValues[ResultOffsets[savedVariableIndex] + activeLength - 1];
                }
            }
            return double.NaN;
        }

        public double VariableValue(int variableIndex, Func<double> calcFunc)
        {

            double result = double.NaN;
            // Re-entry for a variable that is still being computed means a circular definition; it
            // yields NaN and one warning per variable.
            if (VariablesInCalculationStack.Contains(variableIndex))
            {
                if (!VariableWarningGiven.Contains(variableIndex))
                {
                    string warningtext = "Circular reference while initializing variable " + GetVariableName(variableIndex)
                        + " in " + FullyQualifiedName;
                    MyRuntimeModel.AddWarning(warningtext, this);
                    VariableWarningGiven.Add(variableIndex);
                }
                return double.NaN;
            }

            try
            {
                // Marks the variable as in progress so nested calls for it are caught by the check
                // above.
                VariablesInCalculationStack.Add(variableIndex);
                result = calcFunc();
                if (double.IsNaN(result) && !VariableWarningGiven.Contains(variableIndex))
                {
                    string varname = GetVariableName(variableIndex);
                    string warningtext = "Initial not a number " + varname + " in " + FullyQualifiedName;
                    MyRuntimeModel.AddWarning(warningtext, EntityName + "." + varname);
                    VariableWarningGiven.Add(variableIndex);
                }
            }
            catch (NullReferenceException)
            {
                if (!VariableWarningGiven.Contains(variableIndex))
                {
                    string varname = GetVariableName(variableIndex);
                    string warningtext = "Undefined reference while initializing variable  " + GetVariableName(variableIndex)
                        + " in " + FullyQualifiedName;
                    MyRuntimeModel.AddWarning(warningtext, this, EntityName + "." + varname);
                    VariableWarningGiven.Add(variableIndex);
                }
            }
            catch (Exception )
            {
                if (!VariableWarningGiven.Contains(variableIndex))
                {
                    string warningtext = "Exception while initializing variable  " + GetVariableName(variableIndex) + " in " + FullyQualifiedName;
                    MyRuntimeModel.AddWarning(warningtext, this);
                    VariableWarningGiven.Add(variableIndex);
                }
            }
            // Cleared after both success and caught exceptions, so a later evaluation of the same
            // variable is not taken as circular.
            VariablesInCalculationStack.Remove(variableIndex);
            return result;
        }


        /// <summary>
        /// Callers use this to report a cycle they detected themselves; the warning is added once
        /// per variable while NaN is always returned.
        /// </summary>
        public double CircularInitializationError(int variableIndex)
        {
            string warningtext = "Circular reference while initializing variable " + GetVariableName(variableIndex)
                + " in " + FullyQualifiedName;

            if (!VariableWarningGiven.Contains(variableIndex))
            {
                MyRuntimeModel.AddWarning(warningtext, this, GetQualifiedVariableName(variableIndex));
                VariableWarningGiven.Add(variableIndex);
            }
            return double.NaN;
        }


        /// <summary>
        /// Like VariableValue but with no circularity tracking; any exception from calcFunc becomes
        /// NaN with at most one warning per variable.
        /// </summary>
        public double InitialValue(int variableIndex, Func<double> calcFunc)
        {
            double result = double.NaN;

            try
            {
                result = calcFunc();
                if (double.IsNaN(result))
                {
                    if (!VariableWarningGiven.Contains(variableIndex))
                    {
                        string warningtext = "Initial not a number " + GetVariableName(variableIndex) + " in " + FullyQualifiedName;
                        MyRuntimeModel.AddWarning(warningtext, this, GetQualifiedVariableName(variableIndex));
                        VariableWarningGiven.Add(variableIndex);
                    }
                }
            }
            catch (NullReferenceException)
            {
                if (!VariableWarningGiven.Contains(variableIndex))
                {
                    string varname = GetVariableName(variableIndex);
                    string warningtext = "Undefined reference while initializing variable  " + varname
                        + " in " + FullyQualifiedName;
                    MyRuntimeModel.AddWarning(warningtext, this, GetEntityTypeName() + "." + varname);
                    VariableWarningGiven.Add(variableIndex);
                }
            }
            catch (Exception )
            {
                if (!VariableWarningGiven.Contains(variableIndex))
                {
                    string warningtext = "Exception while initializing variable  " + GetVariableName(variableIndex) + " in " + FullyQualifiedName;
                    MyRuntimeModel.AddWarning(warningtext, this, GetQualifiedVariableName(variableIndex));
                    VariableWarningGiven.Add(variableIndex);
                }
            }

            return result;
        }

        //******************************
        //     Properties
        //******************************
        public VE_EntityTypeInformationBase EntityTypeInformation { get; set; }
        public RawData[] RawDataValues { get; set; }
        public System.Type BaseType { get; set; }

        public VE_Primitives.Variables.LookupTable[] LookupTables
        {
            get { return m_lookupTables; }
        }

        //******************************
        //     Methods
        //******************************

        public override string ToString()
        {
            return string.Format("{0}: {1}", GetType().Name, FullyQualifiedName);
        }

        /// <summary>
        /// Determines whether this instance is active.
        /// </summary>
        /// <returns>True if this instance is active.</returns>
        /// <remarks>Any Entity may become inactive at any time</remarks>

        public bool IsActive { get; set; }

        /// <summary>
        /// Returns the Entity's current UniqueName, which is controlled by the UIDManager and may change 
        /// according to the RuntimeModel's varying rate of system time progress.
        /// </summary>
        /// <value>The instance's unique name.</value>


        public string Name
        {
            get
            {
                return MyRuntimeModel.MyUIDManager.UIDName(EntityUID);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether an exception event occurred while initializing attributes.
        /// </summary>
        /// <value><c>true</c> if an exception event has occurred; otherwise, <c>false</c>.</value>
        /// <remarks>Execption events occur when mathematical or index errors occur and lead to cancelation
        /// of the operation</remarks>

        public bool AttributeInitializationException { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [sub collection initialization complete].
        /// </summary>
        /// <value><c>true</c> if [sub collection initialization complete]; otherwise, <c>false</c>.</value>

        public bool SubCollectionInitializationComplete { get; set; }

        /// <summary>
        /// Marks the earliest time index in which the Entity is active.
        /// </summary>
        /// <value>The active start index.</value>
        /// <remarks>RuntimeModel considers static and temporary entities to be always active</remarks>
        public int ActiveStartIndex { get; set; }

        /// <summary>
        /// Marks the last time index in which the Entity is active.
        /// </summary>
        /// <value>The active end index.</value>
        /// <remarks>RuntimeModel considers static and temporary entities to active until the end</remarks>
        public int ActiveEndIndex { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the Model time at which the instance was created.
        /// </summary>
        /// <value>The created at.</value>
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Gets or sets the time at which the instance was deactivated.
        /// </summary>
        /// <value>The deactivated at.</value>
        public DateTime DeactivatedAt { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Entities internal equations and coefficients have been 
        /// configured AND whether it has been added to Main and Sub Collections for Active and/or 
        /// </summary>
        /// <value><c>true</c> eligable for guidance from the RunTime.</value>
        public bool HasBeenInternallyConfigured { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [create action is ongoing].
        /// </summary>
        /// <value><c>true</c> if [create action is ongoing]; otherwise, <c>false</c>.</value>
        /// <remarks>
        /// This value is set; in some instances, later in the creation process compared with "HasBeenInternallyConfigured"
        /// </remarks>
        public bool CreateActionIsOngoing { get; set; }

        /// <summary>
        /// Gets or sets wether the entity is a member of a collection
        /// </summary>
        /// <value><c>true</c> if the entity is a member of a collection; otherwise, <c>false</c>.</value>
        /// <remarks>
        /// This value is set; in some instances, later in the creation process compared with "HasBeenInternallyConfigured"
        /// </remarks>
        public bool IsCollection { get; set; }

        public string GetEntityTypeName()
        {
            return GetType().Name;
        }


        public string EntityName
        {
            get
            {
                // UID 0 marks an entity without a unique name, and yields an empty name rather
                // than a manager lookup.
                if (EntityUID > 0)
                {
                    return MyRuntimeModel.MyUIDManager.UIDName(EntityUID);
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        protected VE_EntityTypeBase(IRuntimeModel rtModel, VE_EntityTypeBase parent, string entityName)
        {
            MyRuntimeModel = rtModel as RuntimeModel;
            HasBeenInternallyConfigured = false;
            m_uniqueNameOnCreation = entityName;
            ActiveStartIndex = MyRuntimeModel.RTModel_CurrentTimeSlice;
            // Provisional range: runs to the last slice because creation slices are not yet known;
            // ConfigureInternals later widens the end to NumberOfTimeSlices.
            ActiveEndIndex = MyRuntimeModel.RTModel_NumberOfTimeSlices - 1; // the timeslices for creation are not yet initialized when this constructor is called
                                                                            // so we take this to run through during the whole simulation.  Ending time slices will 
                                                                            // have to be taken off when the collections are created
        }


        public virtual void ResetReferences()
        { }

        /// <summary>
        /// Registers the entity by key count: more than one key uses the entity UID, one key uses
        /// either its value index (collections) or a string index seed, and no keys makes it a
        /// singleton; a refused add returns early and leaves the entity unconfigured.
        /// </summary>
        public virtual void ConfigureInternals()
        {
            // This method sets up most of the internal structure of the class prior to loading data and initial values.
            // Overrides should call the base class method early in the override logic to assure proper set up of the
            // data references and collections.
            // Configuration tasks performed:  add the instance to the class collections if it is a collection and all
            // or singleton classes.  Class collections and indexes are managed by RuntimeModel

            if (NumberOfKeyAttributes() > 1)
            {
                // by definition, this is a collection of objects
                uint keyVarInt = GetEntityUID();
                // Attributes are initialized before the add so the collection receives an entity
                // whose value indexes are set.
                InitializeAttributes();
                if (MyRuntimeModel.MyMainCollectionManager.AddToMainCollection(MainCollectionIndex(), keyVarInt, this))
                {
                    AddToSubCollections();
                }
                else
                {
                    return;
                }
            }
            else if (NumberOfKeyAttributes() == 1)
            {
                VE_EntityAttribute keyAttribute = GetSingleKeyAttribute();
                if (keyAttribute != null)
                {
                    if (IsCollection)
                    {
                        // by definition, this is a collection of objects
                        InitializeAttributes();
                        MyRuntimeModel.MyMainCollectionManager.AddToMainCollection(MainCollectionIndex(), (uint)keyAttribute.ValueIndex, this);
                    }
                    else
                    {
                        // not really a collective data type, although it appears as a collection in the list of types
                        int seed = 0;
                        string seedString = m_uniqueNameOnCreation;
                        // The name given at construction takes precedence; the key attribute's
                        // initial value is used only when that name is empty.
                        if (string.IsNullOrEmpty(seedString) && keyAttribute.InitialValue != null)
                        {
                            seedString = keyAttribute.InitialValue();
                        }

                        // With no seed string, 0 is passed as the key.
                        if (!string.IsNullOrEmpty(seedString))
                        {
                            seed = MyRuntimeModel.MyStringManager.GetStringIndex(seedString);
                        }

                        InitializeAttributes();
                        MyRuntimeModel.MyMainCollectionManager.AddToMainCollection(MainCollectionIndex(), (uint)seed, this);
                        // Written after the add, since the add is what gives EntityUID its value
                        // for this entity.
                        keyAttribute.SetCurrentValue((int)EntityUID);
                        AddToSubCollections();
                    }
                }
            }
            else
            {
                // this is a singleton
                InitializeAttributes();
                MyRuntimeModel.AddSingletonToMyMainCollection(this);
            }

            ActiveStartIndex = MyRuntimeModel.RTModel_CurrentTimeSlice;
            // Unlike the constructor, the end is NumberOfTimeSlices itself, so active length
            // counts include one extra slice.
            ActiveEndIndex = MyRuntimeModel.RTModel_NumberOfTimeSlices;
            CreatedAt = MyRuntimeModel.RTModel_CurrentSimDateTime;
            // MaxValue stands for not yet deactivated.
            DeactivatedAt = DateTime.MaxValue;
            IsActive = true;
            HasBeenInternallyConfigured = true;
        }

        public virtual bool AddToMainCollection(uint euid)
        {
            return false;
        }

        public virtual void InitializeAttributes()
        {
            // initializes the attribute value indexes of the model
        }

        public virtual void Initialize()
        {
            // for VE_EntityTypeBase of time dependent values 
        }

        public virtual VE_EntityTypeBase[] AllEntitiesOfType_EntityTypeBases
        {
            get { return null; }
        }

        public string GetUserAttributeName(int attributeindex)
        {
            return EntityTypeInformation.AttributeName(attributeindex);
        }

        public virtual void Deactivate()
        {
        }

        public virtual void ReActivate()
        {
        }

        /// <summary>
        /// Returns the fully qualified name of the type, with the runtime model's UniqueName of the instance
        /// or, for static instances, a general type name.
        /// </summary>
        /// <value>The fully qualified name.</value>

        public string FullyQualifiedName
        {
            get
            {
                // Instances with UID 0 are named by their type alone, e.g. a type Foo with UID 5
                // named Bar gives Foo[Bar], with UID 0 just Foo.
                if (EntityUID > 0)
                {
                    return GetEntityTypeName() + "[" + MyRuntimeModel.MyUIDManager.UIDName(EntityUID) + "]";
                }
                else
                {
                    return GetEntityTypeName();
                }
            }
        }

        /// <summary>
        /// Shrinks the results.
        /// </summary>
        public virtual void ShrinkResults()
        {

            if (EntityTypeInformation == null) return;

            ValueHistoryType[] historyTypes = EntityTypeInformation.AllHistoryTypes;
            int noOfVariables = EntityTypeInformation.NumberConstantVariables + EntityTypeInformation.NumberHistoryRangeVariables;
            if (noOfVariables < 1) return;

            // Re-lays the results for the current active range; range variables are assumed to
            // hold at least this many values from their old offset, or Array.Copy throws.
            int currentlength = (ActiveEndIndex - ActiveStartIndex + 1);
            // Constants take one slot and each range takes currentlength slots, matching the
            // layout described on the class.
            double[] newResults = new double[EntityTypeInformation.NumberConstantVariables + EntityTypeInformation.NumberHistoryRangeVariables * currentlength];
            int[] newResultOffsets = new int[ResultOffsets.Length];
            int currentOffset = 0;
            for (int i = 0; i < ResultOffsets.Length; i++)
            {
                switch (historyTypes[i])
                {
                    case ValueHistoryType.Constant:
                        newResults[currentOffset] = ResultsValues[ResultOffsets[i]];
                        newResultOffsets[i] = currentOffset;
                        currentOffset++;
                        continue;

                    case ValueHistoryType.Range:
                        Array.Copy(ResultsValues, ResultOffsets[i], newResults,
                            currentOffset, currentlength);
                        newResultOffsets[i] = currentOffset;
                        currentOffset = currentOffset + currentlength;
                        continue;

                }
            }
            ResultOffsets = newResultOffsets;
            ResultsValues = newResults;
        }


        /// <summary>
        /// Expands the results.
        /// </summary>
        public virtual void ExpandResults()
        {
            if (EntityTypeInformation == null) return;

            ValueHistoryType[] historyTypes = EntityTypeInformation.AllHistoryTypes;
            int noOfVariables = EntityTypeInformation.NumberConstantVariables + EntityTypeInformation.NumberHistoryRangeVariables;
            if (noOfVariables < 1) return;

            int currentlength = (ActiveEndIndex - ActiveStartIndex + 1);
            double[] newResults = new double[EntityTypeInformation.NumberConstantVariables + EntityTypeInformation.NumberHistoryRangeVariables * currentlength];
            int[] newResultOffsets = new int[ResultOffsets.Length];
            int currentOffset = 0;
            for (int i = 0; i < ResultOffsets.Length; i++)
            {
                switch (historyTypes[i])
                {
                    case ValueHistoryType.Constant:
                        newResults[currentOffset] = ResultsValues[ResultOffsets[i]];
                        newResultOffsets[i] = currentOffset;
                        currentOffset++;
                        continue;

                    case ValueHistoryType.Range:
                        // Each range variable holds its old length, which the old array's size
                        // gives.
                        int oldlength = (ResultsValues.Length - EntityTypeInformation.NumberConstantVariables) / EntityTypeInformation.NumberHistoryRangeVariables;
                        Array.Copy(ResultsValues, ResultOffsets[i], newResults,
                            currentOffset, oldlength);
                        newResultOffsets[i] = currentOffset;
                        currentOffset = currentOffset + currentlength;
                        continue;

                }
            }
            ResultOffsets = newResultOffsets;
            ResultsValues = newResults;
        }

        /// <summary>
        /// Gets the value at time.
        /// </summary>
        /// <param name="variableIndex">Index of the variable.</param>
        /// <param name="timeslice">The timeslice.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>System.Double.</returns>

        public double GetValueAtTime(int variableIndex, int timeslice, double defaultValue)
        {
            double result = defaultValue;
            ValueHistoryType[] htypes = EntityTypeInformation?.AllHistoryTypes;

            // A negative timeslice or index returns the default; htypes is null when there is no
            // type information, which would throw here.
            if (timeslice < 0 || variableIndex < 0 || variableIndex > htypes.Length) return result;

            int valueOffset = ResultOffsets[variableIndex];
            switch (htypes[variableIndex])
            {
                case ValueHistoryType.Range:
                    // Range values are stored from ActiveStartIndex, so slice s lives at offset +
                    // s - start; slices before the entity became active give the default.
                    int seekIndex = valueOffset + timeslice - this.ActiveStartIndex;
                    if (seekIndex < valueOffset)
                    {
                        return defaultValue;
                    }

                    // Reading past the end of the whole array gives NaN, but a slice past this
                    // variable's own range reads the next variable's values.
                    if (seekIndex >= ResultsValues.Length)
                    {
                        return double.NaN;
                    }
                    return ResultsValues[seekIndex];

                default:
                    // Constants ignore the slice and return their single value.
                    result = ResultsValues[valueOffset];
                    break;
            }
            return result;
        }

        /// <summary>
        /// Gets the value at the start of the run (first time slice)
        /// </summary>
        /// <param name="variableIndex">Index of the variable.</param>
        /// <returns>System.Double.</returns>
        public double GetFirstValue(int variableIndex)
        {
            double result = double.NaN;
            ValueHistoryType[] htypes = EntityTypeInformation?.AllHistoryTypes;

            if (variableIndex < 0 || variableIndex > htypes.Length) return result;

            int seekIndex = ResultOffsets[variableIndex];
            if (seekIndex >= ResultsValues.Length)
            {
                return double.NaN;
            }
            return ResultsValues[seekIndex];
        }

        public double DelayInformation(double delay, double earlyvalue, int savedvariableIndex)
        {
            // returns the value of the saved variable one step of size "delay" previous to the instance's current
            // time slice index.  
            // Note:  Delaydistance can be either time or distance.  
            // Note:  EarlyValue is returned in the case that we are invoking a variable at a time prior to the beginning of the simulation.
            // Note:  To use this function for initial conditions, the simulation ActiveStartIndex and ActiveEndIndex must be set properly
            double lookbackindexFromTimeSlices = delay / MyRuntimeModel.RTModel_RelativeTimeStep;
            // The lookback is converted to slices and truncated toward zero: delay 2.5 with step 1
            // at slice 10 gives 7.5, cast to 7.
            int earlySeekIndex = (int)(MyRuntimeModel.RTModel_CurrentTimeSlice - lookbackindexFromTimeSlices);
            if (earlySeekIndex < 0)
            {
                // Before the start of the run, and also beyond the last slice, the caller's
                // earlyvalue is returned.
                return earlyvalue;
            }
            else if (earlySeekIndex < MyRuntimeModel.RTModel_NumberOfTimeSlices)
            {
                return GetValueAtTime(savedvariableIndex, earlySeekIndex, earlyvalue);
            }
            else
            {
                return earlyvalue;
            }
        }

        public double DelayInformation(double delay, int savedvariableIndex)
        {
            // returns the value of the saved variable one step of size "delay" previous to the instance's current
            // time slice index.  
            // Note:  Delaydistance can be either time or distance.  
            // Note:  EarlyValue is returned in the case that we are invoking a variable at a time prior to the beginning of the simulation.
            // Note:  To use this function for initial conditions, the simulation ActiveStartIndex and ActiveEndIndex must be set properly

            // invokes the warmed up value for the particular index from the results array
            double lookbackindexFromTimeSlices = delay / MyRuntimeModel.RTModel_RelativeTimeStep;
            int earlySeekIndex = (int)(MyRuntimeModel.RTModel_CurrentTimeSlice - lookbackindexFromTimeSlices);
            // Without an explicit early value, the variable's first stored value stands in for
            // times before the run.
            double earlyValue = GetFirstValue(savedvariableIndex);
            if (earlySeekIndex < 0)
            {
                return earlyValue;
            }
            else if (earlySeekIndex < MyRuntimeModel.RTModel_NumberOfTimeSlices)
            {
                return GetValueAtTime(savedvariableIndex, earlySeekIndex, earlyValue);
            }
            else
            {
                // Unlike the overload above, a seek past the last slice gives NaN rather than the
                // early value.
                return double.NaN;
            }
        }

        public double INITIAL(int savedvariableindex)
        {
            return GetFirstValue(savedvariableindex);
        }

        public virtual VE_EntityTypeBase GetFirstEntityByType()
        {
            return null;
        }


        public virtual bool AddNew(uint EUID, VE_EntityTypeBase etBase)
        {
            return false;
        }

        public virtual VE_EntityTypeBase GetEntityOrNull(uint EUID)
        {
            return null;
        }

        public virtual string MemberTypeName
        {
            get
            {
                return null;
            }
        }

        public virtual Type GetCollectedType()
        {
            return null;
        }


        public bool NoResetRequired() { return true; }

        public virtual int NumberOfKeyAttributes()
        {
            return 0;
        }

        /// <summary>
        /// All classes have a StoreStocksToResults member
        /// </summary>
        public virtual void StoreStocksToResults()
        { }

        /// <summary>
        /// All classes have a StoreVariablesToResults member
        /// </summary>
        public virtual void StoreVariablesToResults()
        { }

        /// <summary>
        /// All classes have a InitialEquations member
        /// </summary>
        public virtual void InitialEquations()
        { }

        /// <summary>
        /// All classes have a InitializeReferences member
        /// </summary>
        public virtual bool InitializeReferences()
        {
            return false;
        }

        public bool InitialCreateReferences()
        {
            bool result = false;
            // The flag is only true while InitializeReferences runs, so overrides can tell
            // creation-time setup apart; an exception leaves it set.
            this.CreateActionIsOngoing = true;
            result = InitializeReferences();
            this.CreateActionIsOngoing = false;
            return result;
        }

        public bool ReferencesAreOK { get; set; }
        public void SetLookup(int idx, IProcessedLookupTable processedLookupTable)
        {
            m_lookupTables[idx].SetProcessedLookupTable(processedLookupTable);
        }

        public void SetVariable(int idx, double value)
        {
            SetValue(idx, value);
        }

        public virtual void SetVariable(int idx, Func<double> val)
        {
            // setting some kind of variable that isn't a number
        }

        public virtual void SetValue(int idx, double value)
        {
            // setting some kind of variable that isn't a number
        }


        public virtual void SetAttribute(int idx, string value)
        {
            // used only for internal initial conditions that don't invoke anything
        }

        public virtual void SetAttribute(int idx, int value)
        {
            // used only for internal initial conditions that don't invoke anything
        }

        public void SetAttribute(int idx, double value)
        {
            // Doubles are stored through the string overload using the current culture's
            // formatting.
            SetAttribute(idx, value.ToString());
        }

        public virtual void ProcessLocalInitializationGroup()
        {
            // does nothing unless the Entity Type is a member of an initialization group, in which case
            // it sets the values independently of the order in which they are recorded on the tab-delineated
            // file
        }

        public virtual uint GetEntityUID()
        {
            return 0;
        }

        /// <summary>
        /// Determines whether this Entity is a member of the specified Collection member EUID.
        /// </summary>
        /// <param name="member">Model Member EUID.</param>
        /// <returns><c>true</c> if this Entity is a member of the Collection Member; otherwise, <c>false</c>.</returns>
        public virtual bool IsMemberOf(VE_EntityTypeBase member)
        {
            return false;
        }

        public virtual int GetCategory(double value)
        {
            return 0;
        }

        public virtual void BuildCategoryTable()
        {
            return;
        }

        public virtual bool Contains(uint valueidx)
        {
            return false;
        }

        public virtual void AddToSubCollections()
        { }

        public virtual void ChangeSubCollections()
        { }

        public virtual void RemoveFromSubCollections()
        { }

        public virtual void FlowsUpdateStocks()
        { }

        public virtual void ResetOffsets()
        {
            return;
        }

        /// <summary>
        /// Convenience method for returning the integer-valued attribute
        /// from the type(s) in which it is configured to distinguish individuals
        /// </summary>
        public virtual VE_EntityAttribute GetSingleKeyAttribute()
        {
            return null;
        }

        /// <summary>
        /// Returns the index of the main collection of which this instance 
        /// is a member
        /// </summary>
        public virtual int MainCollectionIndex()
        {
            return -1;
        }

        /// <summary>
        /// Returns the count of this entity.  By default entities have a count
        /// of 1
        /// </summary>
        public virtual double GetCount()
        {
            return 1.0;
        }

        [VentityFuncSpec("DateTimeForString", "Returns a long integer that represents the date and time in the string passed into the function.", ObjectIdentifierType.TimeSeriesTime)]
        public long datetimeforstring(string datetime)
        {
            // converts a string to a System.DateTime using the current .NET culture
            // and returns the ticks value of the resulting date-time 
            return DateTimeForString(datetime);
        }

        public long DateTimeForString(string datetime)
        {
            // converts a string to a System.DateTime using the current .NET culture
            // and returns the ticks value of the resulting date-time 
            DateTime dateTimeResult;
            // Parsing follows the current culture, so the same string can parse differently on
            // machines with other regional settings.
            if (System.DateTime.TryParse(datetime, System.Globalization.CultureInfo.CurrentCulture,
                    System.Globalization.DateTimeStyles.AssumeLocal, out dateTimeResult))
            {
                return dateTimeResult.Ticks;
            }
            else
            {
                string warningstring = string.Format("Attempt to parse string \"{0}\" as a DateTime failed.", datetime);
                MyRuntimeModel.AddError(new VModelRuntimeError(VErrorStatus.Severe, warningstring, this));
                // A failed parse reports a severe error and returns the ticks of
                // DateTime.MinValue, which is 0.
                return DateTime.MinValue.Ticks;
            }
        }

    }


    /// <summary>
    /// Generic implementation base class of an entity type information class for simulations
    /// </summary>


    public class VE_EntityTypeInformation<T> : VE_EntityTypeInformationBase where T : VE_EntityTypeBase
    {

    }

}
