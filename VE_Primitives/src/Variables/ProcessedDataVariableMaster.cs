/*
 * Keeps a registry of ProcessedDataVariable objects keyed by fully qualified variable name, so
 * processed data can be shared rather than rebuilt. A lookup succeeds only when the stored entry
 * was created with the same TimeControl, compared with ==. Add keeps the first entry for a name
 * and silently ignores later ones.
 */
using System.Collections.Generic;
using VentityGlobals;


namespace VE_Primitives.Variables
{
public class ProcessedDataVariableMaster : IProcessedDataVariableMaster
{

	public int Count { get; set; }

	private Dictionary<string, ProcessedDataVariable>
		ProcessedDataVariables;


	private readonly List<Dictionary<string, ProcessedDataVariable>>
		_DictionaryList =
			new List<Dictionary<string, ProcessedDataVariable>>();

	/// <summary>
	/// The list and the array each hold only the single dictionary created in the constructor.
	/// </summary>
	private Dictionary<string, ProcessedDataVariable>[] _DictionaryArray;

	public ProcessedDataVariableMaster()
	{
		ProcessedDataVariables = new Dictionary<string, ProcessedDataVariable>();
		_DictionaryList.Add(ProcessedDataVariables);
		_DictionaryArray = _DictionaryList.ToArray();
	}

	#region Get/Add/loop
	public ProcessedDataVariable GetProcessedDataVariable(string fullyQualifiedVariableName, TimeControl timeControl)
	{
		ProcessedDataVariable processedDataVariable;
		bool foundIt = ProcessedDataVariables.TryGetValue(fullyQualifiedVariableName, out processedDataVariable);
		
		if (foundIt && timeControl == processedDataVariable.ModelTimeControl)
			return processedDataVariable;
		
		return null;
	}


	public void Add(string fullyQualifiedName, TimeControl timeControl, ProcessedDataVariable processedDataVariable)
	{
		ProcessedDataVariable existing;
		
		bool alreadyExists = ProcessedDataVariables.TryGetValue(fullyQualifiedName, out existing);
		if (alreadyExists)
			return;
		
		ProcessedDataVariables.Add(fullyQualifiedName, processedDataVariable);
	}
	#endregion
}
}
