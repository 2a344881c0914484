using System.Collections.Generic;
using System.Linq;
using VE_Primitives.Model;

namespace VE_Primitives.Variables
{
/// <summary>
///     This is a lookuptable that has string values associated with equivalency ranges
/// </summary>
public class VE_CategoryLookupTable
{
	public CategoryRangeEntry[] CategoryLookupArray;




	#region Construction

	/// <summary>
	/// Sorted by lower bound, so EndInit's array is in ascending order.
	/// </summary>
	public SortedList<double, CategoryRangeEntry> CategoryRangeList =
		new SortedList<double, CategoryRangeEntry>();

	private RuntimeModel MyRuntimeModel;

	public VE_CategoryLookupTable(RuntimeModel myRuntimeModel)
	{
		MyRuntimeModel = myRuntimeModel;
	}

	/// <summary>
	/// A duplicate lower bound makes SortedList throw, and the catch drops it, so the first label
	/// for a value is kept.
	/// </summary>
	public void AddEntry(double lowervalue, string entrystringvalue)
	{
		try
		{
			CategoryRangeList.
				Add(lowervalue, new CategoryRangeEntry(MyRuntimeModel, lowervalue, entrystringvalue));
		}
		catch (System.Exception)
		{
		}
	}

	/// <summary>
	/// Must run after the last AddEntry and before CategoryIndexValue, which reads only the array.
	/// </summary>
	public void EndInit()
	{
		CategoryLookupArray = CategoryRangeList.Values.ToArray();
	}
	#endregion


	/// <summary>
	/// Returns the string index of the category whose lower bound is at or below value. Values
	/// below every bound get the first category; an empty table returns 0.
	/// </summary>
	public int CategoryIndexValue(double value)
	{
		int index = 0;
		int maxcount = CategoryLookupArray.Length;
		if (maxcount == 0)
			return 0;

		// Walks up while the next bound is at or below value, so a value below every bound stays
		// on the first category.
		while ((index + 1 < maxcount) && (CategoryLookupArray[index + 1].LowerValue <= value))
		{
			index++;
		}
		return CategoryLookupArray[index].EntryStringIndex;
	}
}

public class CategoryRangeEntry
{
	public double LowerValue;
	public double NextValue;
	public string EntryStringValue;
	public int EntryStringIndex;
	
	public CategoryRangeEntry(RuntimeModel myRuntimeModel, double lowervalue, string entryStringValue)
	{
		LowerValue = lowervalue;
		EntryStringValue = entryStringValue;
		// Labels are stored as indices from the model's string manager, not as the text itself.
		EntryStringIndex = myRuntimeModel.MyStringManager.GetStringIndex(entryStringValue);
	}
}
}
