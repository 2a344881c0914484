/*
 * Binds one variable of a model entity to its time-series input, producing InterpolatedValues, an
 * array indexed by time slice that the value properties read at the current slice. Construction
 * ensures the owner is configured, then SetFastDataToVariable searches the preloaded data sets by
 * entity type name and owner key. It takes the array for the requested interpolation kind and
 * builds a matching RawData. If nothing matches, a NaN series is used instead. SetDataToVariable
 * is a second route that goes through the shared ProcessedDataVariableMaster cache and aligns the
 * raw data itself. Both routes store the chosen RawData in the owner's RawDataValues slot for this
 * variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VE_Primitives.Entity;
using VE_Primitives.Model;
using JalsaRio.ExtensionMethods;
using VentityGlobals;

namespace VE_Primitives.Variables
{
public class VE_DataVariable
{
	public int VariableIndex { get; private set; }
	public VE_EntityTypeBase Owner { get; set; }
	public RuntimeModel MyRuntimeModel { get; set; }

	public DataInterpolationType InterpolationType { get; set; }


	public RawData RawDataValues { get; set; }

	public double[] InterpolatedValues { get; set; }

	public VE_DataVariable(
		int varindex,
		VE_EntityTypeBase owner,
		string inputDataName,
		DataInterpolationType interpolationType,
		double[] historyBuffer, int historyOffset)
	{
		// Configuration runs before initialisation, which then reads the owner's runtime model and
		// writes into its RawDataValues.
		if (!owner.HasBeenInternallyConfigured)
		{
			owner.ConfigureInternals();
		}

		initVE_DataVariable(varindex, owner, inputDataName, interpolationType);
		// The resolved series is copied into the caller's buffer starting at historyOffset, which
		// must leave room for the whole array.
		Array.Copy(InterpolatedValues, 0, historyBuffer, historyOffset,
			InterpolatedValues.Length);
	}

	public VE_DataVariable(
		int varindex,
		VE_EntityTypeBase owner,
		string inputDataName,
		DataInterpolationType interpolationType
		)
	{
		if (!owner.HasBeenInternallyConfigured)
		{
			owner.ConfigureInternals();
		}

		initVE_DataVariable(varindex, owner, inputDataName, interpolationType);
	}

	public void initVE_DataVariable(
		int varindex,
		VE_EntityTypeBase owner,
		string inputDataName,
		DataInterpolationType interpolationType
		)
	{
		VariableIndex = varindex;
		Owner = owner;
		MyRuntimeModel = owner.MyRuntimeModel;
		InterpolationType = interpolationType;

		// Construction uses only this lookup path; SetDataToVariable is not called here.
		SetFastDataToVariable(owner, interpolationType, VariableIndex, owner.MyRuntimeModel.TimeSeriesData);
	}


	public string FullyQualifiedName =>
		Owner.FullyQualifiedName + "." + Owner.GetVariableName(VariableIndex);

	/// <summary>
	/// All three value properties read the same array at the current time slice, so they always
	/// return equal values.
	/// </summary>
	public virtual double CurrentValue =>
		InterpolatedValues[MyRuntimeModel.RTModel_CurrentTimeSlice];


	public virtual double InitialValue =>
		InterpolatedValues[MyRuntimeModel.RTModel_CurrentTimeSlice];


	public virtual double CurrentDataValue =>
		InterpolatedValues[MyRuntimeModel.RTModel_CurrentTimeSlice];


	#region New Data Handling

	public void SetFastDataToVariable(
		VE_EntityTypeBase datavariableOwner,
		DataInterpolationType interpolationType,
		int variableIndex, List<IModelTimeSeriesData> timeSeriesData)
	{
		// Time and CalendarTime are set to their minimum values, so a match needs entries stored
		// with those same values plus this owner's EntityName and UID, under EntityKey's own
		// equality.
		EntityKey ek = new EntityKey
		{
			Time = double.MinValue,
			CalendarTime = DateTime.MinValue,
			Name = datavariableOwner.EntityName,
			UId = datavariableOwner.EntityUID
		};

		IDataEntity pickedDataEntity = null;

		var typeName = FindNameOfEntityType(datavariableOwner.GetEntityTypeName());
		if (timeSeriesData != null)
		{
			// All data sets are searched, and a later match that holds this variable replaces an
			// earlier one.
			foreach (var modelTimeSeriesData in timeSeriesData)
			{
				if (modelTimeSeriesData.MapDataEntitiesByEntityTypeName.ContainsKey(typeName))
				{
					var dte = modelTimeSeriesData.MapDataEntitiesByEntityTypeName[typeName];
					if (dte.DataEntities.ContainsKey(ek))
					{
						var dataEntity = dte.DataEntities[ek];
						if (dataEntity.VariableInterpolatedValues.ContainsKey(variableIndex))
						{
							pickedDataEntity = dataEntity;
							InterpolatedValues = pickedDataEntity.VariableInterpolatedValues[variableIndex][interpolationType];
						}
					}
				}
			}
		}

		// With timeSeriesData null, or no data set holding this variable, the NaN data is used.
		if (InterpolatedValues != null)
		{
			// A match yields RawData built from the same entity's raw samples.
			RawDataValues = CreateRawData(variableIndex, pickedDataEntity, datavariableOwner);
		}
		else
		{
			RawDataValues = GetNanRawData(datavariableOwner.MyRuntimeModel, interpolationType);

			InterpolatedValues = RawDataValues.AlignedValues;
		}
		// This overwrites the owner's slot for this variable index with whichever RawData was
		// chosen.
		datavariableOwner.RawDataValues[variableIndex] = RawDataValues;
	}

	/// <summary>
	/// Converts the matched entity's (index, times, values) tuple into RawData. Relative-time
	/// models keep the numeric times; others read each time as an OLE Automation date.
	/// AlignedValues is always the RawRaw array, whatever kind the variable uses.
	/// </summary>
	private RawData CreateRawData(int variableIndex, IDataEntity dataEntity,
		VE_EntityTypeBase datavariableOwner)
	{
		var variablevalues
			= dataEntity.VariableValues.Find(tuple => tuple.Item1.Equals(variableIndex));

		RawData rawData;
		double[] timesArray = variablevalues.Item2;
		double[] rawvaluesArray = variablevalues.Item3;

		if (datavariableOwner.MyRuntimeModel.IsRelativeTime)
		{
			rawData =
			new RawData(null, timesArray, rawvaluesArray);
		}
		else
		{
			List<DateTime> dateTimes = new List<DateTime>();
			foreach (var d in timesArray)
			{
				dateTimes.Add(DateTime.FromOADate(d));
			}

			rawData =
				new RawData(dateTimes.ToArray(), null, rawvaluesArray);
		}

		rawData.RawDataTimes = dataEntity.RawDataTimes.ToArray();
		rawData.AlignedValues = dataEntity.VariableInterpolatedValues[variableIndex][DataInterpolationType.RawRaw];
		return rawData;
	}

	#endregion



	/// <summary>
	/// Reuses a ProcessedDataVariable registered under the full name with the same time control.
	/// Otherwise it builds raw data, aligns it to model time and registers a new entry that later
	/// lookups of that name share. With no master available, nothing is cached, but the data is
	/// still built.
	/// </summary>
	public void SetDataToVariable(VE_EntityTypeBase datavariableOwner, DataInterpolationType interpolationType,
		int variableIndex, List<IModelTimeSeriesData> timeSeriesData)
	{
		RuntimeContext runtimeContext = datavariableOwner.MyRuntimeModel.MyRuntimeContext;
		RuntimeModel datavariableOwnerRTM = datavariableOwner.MyRuntimeModel;

		string fullName
			= datavariableOwner.FullyQualifiedName + '.' + datavariableOwner.GetVariableName(variableIndex);

		ProcessedDataVariableMaster processedDataVariableMaster
			= runtimeContext.MyDataVariableMaster as ProcessedDataVariableMaster;

		ProcessedDataVariable processedDataVariable
			= processedDataVariableMaster?.GetProcessedDataVariable(fullName, datavariableOwnerRTM.ModelTimeControl);

		RawData rawData;
		if (processedDataVariable != null)
		{
			rawData = processedDataVariable.MyRawData;
		}
		else
		{
			rawData = CreateRawData(datavariableOwner, interpolationType,
				variableIndex, timeSeriesData);

			// Alignment happens once, before caching, so reused entries are already aligned.
			rawData?.AlignRawDataToModelTime(MyRuntimeModel.ModelTimeControl);

			processedDataVariable
				= new ProcessedDataVariable(fullName, MyRuntimeModel.ModelTimeControl,
					rawData);
			processedDataVariableMaster?.Add(fullName, datavariableOwnerRTM.ModelTimeControl,
				processedDataVariable);
		}

		if (rawData != null)
		{
			InterpolatedValues =
				processedDataVariable.GetInterpolatedValues(fullName, rawData, interpolationType);


			// For RawRaw, the raw data's AlignedValues points at the same array as
			// InterpolatedValues.
			if (interpolationType.Equals(DataInterpolationType.RawRaw))
			{
				rawData.AlignedValues =
					InterpolatedValues;
			}

			datavariableOwner.RawDataValues[variableIndex] = rawData;
		}
		else
		{
			// Without any matching data, the variable and the owner's slot both get the NaN
			// series.
			RawData nandata = GetNanRawData(datavariableOwnerRTM, interpolationType);

			InterpolatedValues = nandata.AlignedValues;
			datavariableOwner.RawDataValues[variableIndex] = nandata;
		}

		RawDataValues = rawData;
	}

	/// <summary>
	///     Checks to see if there is a data value associated with the owner that matches
	///     the variable data category.
	///     If there is, the raw data for it is returned; otherwise null is returned.
	/// </summary>
	public static RawData CreateRawData(VE_EntityTypeBase datavariableOwner,
		DataInterpolationType interpolationType,
		int variableIndex, List<IModelTimeSeriesData> timeSeriesData)
	{
		// Every data set is checked, so when several hold the variable the last one wins; a null
		// timeSeriesData or no match returns null.
		RawData rawData = null;

		RuntimeModel runtimeModel =
			datavariableOwner.MyRuntimeModel;

		var typeName = FindNameOfEntityType(datavariableOwner.GetEntityTypeName());
		var relativeTime = runtimeModel.IsRelativeTime;

		if (timeSeriesData != null)
		{
			foreach (var modelTimeSeriesData in timeSeriesData)
			{
				if (modelTimeSeriesData.MapDataEntitiesByEntityTypeName.ContainsKey(typeName))
				{
					var dte = modelTimeSeriesData.MapDataEntitiesByEntityTypeName[typeName];
					// Unlike the fast path, the key name here is the owner's FullyQualifiedName
					// rather than EntityName.
					var ek = new EntityKey
					{
						Time = double.MinValue,
						CalendarTime = DateTime.MinValue,
						Name = datavariableOwner.FullyQualifiedName,
						UId = datavariableOwner.EntityUID
					};
					if (dte.DataEntities.ContainsKey(ek))
					{
						var de = dte.DataEntities[ek];
						// Any and Find both search by variable index, and the first tuple with
						// that index is used.
						if (de.VariableValues.Any(t => t.Item1.Equals(variableIndex)))
						{
							var variablevalues
								= de.VariableValues.Find(tuple => tuple.Item1.Equals(variableIndex));

							double[] rawvaluesArray = variablevalues.Item3;
							double[] timesArray = variablevalues.Item2;

							if (relativeTime)
							{
								rawData =
								new RawData(null, timesArray, rawvaluesArray);
							}
							else
							{
								List<DateTime> dateTimes = new List<DateTime>();
								foreach (var d in timesArray)
								{
									dateTimes.Add(DateTime.FromOADate(d));
								}

								rawData =
									new RawData(dateTimes.ToArray(), null, rawvaluesArray);
							}
						}
					}
				}
			}
		}

		return rawData;
	}

	private static RawData GetNanRawData(
		RuntimeModel runtimeModel,
		DataInterpolationType interpolationType)
	{
		// One entry more than the slice count, e.g. 10 slices give 11 NaN values.
		int num
			= runtimeModel.RTModel_NumberOfTimeSlices + 1;

		double[] vals = new double[num];
		vals.Fill(double.NaN);
		RawData nandata = new RawData(null, null, vals);

		// For RawRaw the aligned array is that same NaN array; other kinds get a new array of
		// zeros.
		nandata.AlignedValues
			= interpolationType.Equals(DataInterpolationType.RawRaw)
				? vals
				: new double[num];

		return nandata;
	}

	/// <summary>
	///     This method removes the data prefix and returns the type of
	///     data used for searching for DataEntity types.
	///     e.g., ParkingLotData becomes ParkingLot
	/// </summary>
	/// <param name="name"></param>
	/// <returns></returns>
	public static string FindNameOfEntityType(string name)
	{
		string newName = name;
		if (newName.EndsWith("Data"))
		{
			// Only a trailing Data is removed, cut at its last occurrence, e.g. DataData becomes
			// Data.
			newName = newName.Substring(0, newName.LastIndexOf("Data", StringComparison.Ordinal));
		}
		return newName;
	}
}
}
