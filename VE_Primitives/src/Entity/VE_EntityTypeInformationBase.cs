using System;
using System.Collections.Generic;

using VentityGlobals.Normalize;

using VE_Primitives.Variables;

namespace VE_Primitives.Entity
{
    /// <summary>
    /// We wanted to make the runtime generic and avoid directly including
    /// any generated code. This class serves the purpose of encapsulating
    /// info on the generated code's entities, specifically the names and statistics
    /// on the generated code's entities.  Each 'named' entity type has one
    /// EntityTypeInformation structure.  This structure contains:
    ///     1. Names of all attributes used
    ///     2. Names of all attributes saved for compare use
    ///     3. Names of all variables possible
    ///     4. Names of all variables saved for compare uses
    ///     5. Names of all 'named' (i.e not part of a collection) entities possible
    ///     
    /// </summary>
    public class VE_EntityTypeInformationBase
    {
        // names, i.e. entitytype.agentname or system, or root are possible names
        public string EntityTypeName { get; set; }

        /// <summary>
        /// Key is a saved variable name, value is its position in SavedVariableNames; built by
        /// InitializeTypeInformation, so lookups before that call fail.
        /// </summary>
        public Dictionary<string, int> SavedVariableIndex { get; set; }

        /// <summary>
        /// Dictionary with key = variable name, value = index in AllVariableNames.
        /// </summary>
        public Dictionary<string, int> AllVariableIndexDictionary { get; set; }

        /// <summary>
        /// Key is an attribute name, value is its position in AttributeNames; duplicate names make
        /// InitializeTypeInformation throw.
        /// </summary>
        public Dictionary<string, int> AttributeIndex { get; set; }

        public string[] SavedVariableNames { get; set; }

        /// <summary>
        /// This list includes all variables, including the saved ones.
        /// </summary>
        public string[] AllVariableNames { get; set; }

        public string[] AttributeNames { get; set; }

        /// <summary>
        /// Set by InitializeTypeInformation to the same array as AllHistoryTypes, so it is indexed
        /// like all variables, not like SavedVariableNames.
        /// </summary>
        public ValueHistoryType[] SavedDataHistoryTypes { get; set; }

        /// <summary>
        /// This list includes all variables, including the saved ones.
        /// </summary>
        public ValueHistoryType[] AllHistoryTypes { get; set; }

        /// <summary>
        /// Count of AllHistoryTypes entries equal to Constant; each takes one slot in a results
        /// buffer.
        /// </summary>
        public int NumberConstantVariables { get; set; }

        /// <summary>
        /// Count of AllHistoryTypes entries equal to Range; each takes historyrange slots in a
        /// results buffer.
        /// </summary>
        public int NumberHistoryRangeVariables { get; set; }

        /// <summary>
        /// Creates an empty instance of an EntityType Information type.
        /// </summary>
        public VE_EntityTypeInformationBase()
        {
        }

        /// <summary>
        /// Makes the variable dictionaries for saved and all variables and makes
        /// dictionaries for attribute names as well.
        /// </summary>
        public void InitializeTypeInformation()
        {
            // AllVariableNames, AllHistoryTypes, SavedVariableNames and AttributeNames must all be
            // set before this runs, or it throws on a null array.
            AllVariableIndexDictionary = new Dictionary<string, int>();
            for (int ndx=0;ndx<AllVariableNames.Length;ndx++){
                // Both the name as given and its normalized form map to the same index, so lookups
                // work with either spelling.
                var normalizedName = VarNameNormalizer.FromUserInputForm(AllVariableNames[ndx], false);
                // A duplicate raw name throws, and so does a normalized form that equals another
                // variable's raw name.
                AllVariableIndexDictionary.Add(AllVariableNames[ndx], ndx);
                if (normalizedName != AllVariableNames[ndx])
                {
                    AllVariableIndexDictionary.Add(normalizedName, ndx);
                }
            }

            // count non-range variables (== ValueHistoryType.Constant) and range variables
            var nConstants = 0;
            var nRange = 0;
            // Aliases rather than copies, so GetValueHistoryType reads the all-variables history
            // types.
            SavedDataHistoryTypes =  AllHistoryTypes;
            
            // Entries other than Constant and Range, such as None, are not counted and get no
            // buffer space.
            foreach (var hist in AllHistoryTypes)
            {
                switch (hist)
                {
                    case ValueHistoryType.Constant:
                        ++nConstants;
                        break;

                    case ValueHistoryType.Range:
                        ++nRange;
                        break;
                }
            }

            NumberConstantVariables = nConstants;
            NumberHistoryRangeVariables = nRange;


            SavedVariableIndex = new Dictionary<string, int>();
            for (int ndx = 0; ndx < SavedVariableNames.Length; ++ndx)
            {
                SavedVariableIndex.Add(SavedVariableNames[ndx], ndx);
            }

            AttributeIndex = new Dictionary<string, int>(AttributeNames.Length);
            for (int ndx = 0; ndx < AttributeNames.Length; ++ndx)
            {
                AttributeIndex.Add(AttributeNames[ndx], ndx);
            }
        }

        /// <summary>
        /// Maps each counted variable to its first slot in a buffer from GetNewResultsBuffer. With
        /// types [Constant, Range, Constant] and historyrange 3 the result is [0, 1, 4].
        /// </summary>
        public int[] GetResultsIndex(int historyrange)
        {
            var answer = new int[NumberConstantVariables + NumberHistoryRangeVariables];
            var savedNdx = 0;
            var allVariableIndex = 0;

            if (AllHistoryTypes == null)
            {
                return answer;
            }

            foreach (var vht in AllHistoryTypes)
            {
                switch (vht)
                {
                    case ValueHistoryType.Constant:
                        // A constant takes exactly one slot.
                        answer[savedNdx++] = allVariableIndex++;
                        break;

                    case ValueHistoryType.Range:
                        // A range variable starts here and covers the next historyrange slots.
                        answer[savedNdx++] = allVariableIndex;
                        allVariableIndex += historyrange;
                        break;
                }

            }

            return answer;
        }

        /// <summary>
        /// Creates an all-variables results buffer array.
        /// </summary>
        /// <returns>Double array initialized to all zeroes.</returns>

        public double[] GetNewResultsBuffer(int historyrange)
        {
            // One slot per constant plus historyrange slots per range variable; for 2 constants, 1
            // range and historyrange 3 that is 5 doubles.
            return new double[NumberConstantVariables + ( NumberHistoryRangeVariables * historyrange)];
        }

        /// <summary>
        /// return the index, given a name,   -1 = not therein
        /// </summary>
        /// <param name="varname"></param>
        /// <returns></returns>
        public int GetSavedVariableIndex(string varname)
        {
            // TryGetValue sets ndx to 0 on a miss, so -1 has to be put back explicitly.
            int ndx = -1;
            if (!SavedVariableIndex.TryGetValue(varname, out ndx))
            {
                ndx = -1;
            }
            return ndx;
        }

        /// <summary>
        /// Returns -1 if not found, otherwise the index in AllVariableNames.
        /// </summary>
        /// <param name="varname">The name of the variable to get the index of</param>
        public int GetAllVariablesIndex(string varname)
        {
            // TryGetValue sets ndx to 0 on a miss, so -1 has to be put back explicitly.
            int ndx = -1;
            if (!AllVariableIndexDictionary.TryGetValue(varname, out ndx))
            {
                ndx = -1;
            }
            return ndx;
        }

        /// <summary>
        /// retrieves history type for given saved variable name
        ///'None', means that the variable is not in the saved variable list.  Variables are only
        /// retained in the saved variables, if there is a 'mention' somewhere in the code of
        /// a particular value.
        /// </summary>
        /// <param name="savedvariableindex">variable index, as taken from the savedVariableIndex dictionary</param>
        /// <returns>none, constant, or range, none --> not in the saved variable list.</returns>
        public ValueHistoryType GetValueHistoryType(int savedvariableindex)
        {
            ValueHistoryType valueType = ValueHistoryType.None;
            // Out-of-range indexes, including the -1 returned for an unknown name, give None
            // instead of throwing.
            if (savedvariableindex >= 0 && savedvariableindex < SavedDataHistoryTypes.Length)
            {
                valueType = SavedDataHistoryTypes[savedvariableindex];
            }
            return valueType;
        }


        /// <summary>
        /// Returns an empty string instead of throwing when the index is out of range.
        /// </summary>
        public string AttributeName(int attributeindex)
        {
            if (attributeindex >= 0 && attributeindex < AttributeNames.Length)
            {
                return AttributeNames[attributeindex];
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns an empty string instead of throwing when the index is out of range.
        /// </summary>
        public string VariableName(int variableindex)
        {
            if (variableindex >= 0 && variableindex < AllVariableNames.Length)
            {
                return AllVariableNames[variableindex];
            }
            return string.Empty;
        }
    }
}
