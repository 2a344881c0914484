/*
 * Holds one data variable's raw samples together with cached arrays of those samples aligned to
 * model time, one array per interpolation kind. GetInterpolatedValues picks the slot for the
 * requested DataInterpolationType and fills it from the matching RawData method on the first
 * request. Later requests return the same array, and unknown kinds yield null.
 */
using VentityGlobals;

namespace VE_Primitives.Variables
{
public class ProcessedDataVariable
{
	public RawData MyRawData { get; set; }

	public string EntityTypeName { get; set; }

	public string FullEntityName { get; set; }

	public string VariableName { get; set; }


	public TimeControl ModelTimeControl { get; set; }

	public double[] AlignedRawData { get; set; }

	public double[] AlignedInterpolatedData { get; set; }

	public double[] AlignedForwardData { get; set; }

	public double[] AlignedBackwardData { get; set; }

	/// <summary>
	/// Only the name, time control and raw data are stored here; EntityTypeName and FullEntityName
	/// are left unset.
	/// </summary>
	public ProcessedDataVariable(string fullvariablename, TimeControl modelTimeControl, RawData rawData)
	{
		VariableName = fullvariablename;
		ModelTimeControl = modelTimeControl;
		MyRawData = rawData;
	}

	/// <summary>
	/// The rawData argument, not MyRawData, fills an empty slot; once a slot is filled, later calls
	/// return it whatever rawData is passed.
	/// </summary>
	public double[] GetInterpolatedValues(string fullyQualifiedName, RawData rawData, DataInterpolationType interpolationType)
	{
		switch (interpolationType)
		{
			case DataInterpolationType.RawBackwardInterpolated:
									
				if (AlignedBackwardData == null)
				{
					AlignedBackwardData = rawData.InterpolatedBack();
				}

				return AlignedBackwardData;
			case DataInterpolationType.RawForwardInterpolated:
				
				if (AlignedForwardData == null)
				{
					AlignedForwardData = rawData.InterpolatedForward();
				}

				return AlignedForwardData;
				
			case DataInterpolationType.StraightLineInterpolated:
				// Fewer than two points only logs a warning; the straight-line array is still
				// built and cached afterward.
				if (rawData.RawValues.Length == 1)
				{
					string simpleWarning =
						string.Format("Warning: The system can't make interpolation for variable {0}. Fewer than 2 data points.",
						              fullyQualifiedName);
					AppGlobals.ConsoleWriter.AppendWithTimestamp(ConsolePaneWriter.Channel.Warning, simpleWarning);
				}
				else if (rawData.RawValues.Length < 1)
				{
					string simpleWarning =
						string.Format("Warning: The system can't make interpolation for variable {0}. No data points.",
						              fullyQualifiedName);
						
					AppGlobals.ConsoleWriter.AppendWithTimestamp(ConsolePaneWriter.Channel.Warning, simpleWarning);
				}

				if (AlignedInterpolatedData == null)
				{
					AlignedInterpolatedData = rawData.InterpolatedStraightLine();
				}

				return AlignedInterpolatedData;
				
			case DataInterpolationType.RawRaw:
				
				if (AlignedRawData == null)
				{
					AlignedRawData = rawData.InterpolatedRaw();
				}

				return AlignedRawData;
				
			default:
				
				return null;
		}
	}
}
}
