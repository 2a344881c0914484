using System;
using VE_Primitives.Model;
using VentityGlobals;

namespace VE_Primitives.Variables
{
/// <summary>
/// Wraps a ProcessedLookupTable and adds a single-entry cache plus a remembered search index for
/// plain lookups.
/// </summary>
public class LookupTable
{
	private string m_name;
	/// <summary>
	/// Search position carried between plain GetValue calls so the table walk starts near the
	/// previous x instead of from the start.
	/// </summary>
	private int lastindex;

	public string Name
	{
		get { return m_name; }
	}

	private ProcessedLookupTable _processedLookupTable { get; set; }


	// Note that I assume here that the lookup actually calls never step back in time,             
	// so my caching scheme is very simple: just cache the x,y most recently looked up              
	// and check those when doing a lookup.                                                         
	private double lastx = Double.NaN;
	private double lasty = Double.NaN;

	/// <summary>
	/// Shift applied to the left point of a duplicated x so a vertical step becomes a segment of
	/// nonzero width.
	/// </summary>
	private static readonly double Delta = Math.Pow(10, -10);

	/// <summary>
	///     Constructor(Method)
	///     
	///     Used to create lookup tables with data
	/// </summary>
	public LookupTable(IRuntimeModel model, string name)
	{
		m_name = name;
	}

	/// <summary>
	/// Anything that is not a ProcessedLookupTable leaves the table null, and every later lookup
	/// then throws.
	/// </summary>
	public void
		SetProcessedLookupTable(IProcessedLookupTable processedLookupTable)
	{
		_processedLookupTable = processedLookupTable as ProcessedLookupTable;
	}

	/// <summary>
	///     Used to adjust X values to avoid straight vertical sections
	///     with a zero-width F(X)
	/// </summary>
	/// <param name="xValues"></param>
	private static double[] AdjustValuesOfX(double[] xValues)
	{
		double[] newXValues = new double[xValues.Length];
		for (int i = 0; i < xValues.Length; i++)
		{
			newXValues[i] = xValues[i];

			// Two equal x values in a row, say 2 and 2, become 2 - 1e-10 and 2, so no segment is
			// zero wide.
			if (i > 0 &&
			    Math.Abs(xValues[i - 1] - xValues[i]) < Double.Epsilon)
			{
				newXValues[i - 1] = xValues[i - 1] - Delta;
			}
		}

		return newXValues;
	}


	/// <summary>
	///     Get output of table for some x value.
	/// </summary>
	public double GetValue(double x)
	{
		// NaN never equals itself, so the first call, with lastx still NaN, always reaches the
		// table.
		if (x == lastx)
		{
			return lasty;
		}
		double yvalue = _processedLookupTable.GetYValue(x, ref lastindex);
		lastx = x;
		lasty = yvalue;

		return yvalue;
	}

	/// <summary>
	///     Get output of lookup table for some x value.
	/// </summary>
	public double GetValue(double x, TableMode tableMode)
	{
		// Each mode starts its search from index 0 and does not touch the cached index or the
		// cached x,y.
		int index = 0;
		switch (tableMode)
		{
			case TableMode.Extrapolate:
				return _processedLookupTable.GetYValueExtrapolate(x, ref index);
			case TableMode.Inverted:
				return _processedLookupTable.GetInvertedLookup(x, ref index);
			case TableMode.LimitCheck:
				return _processedLookupTable.GetYValueLimitCheck(x, ref index);
			case TableMode.Slope:
				return _processedLookupTable.GetSlope(x, ref index);
			case TableMode.Backwards:
				return _processedLookupTable.GetYValueBackward(x, ref index);
			case TableMode.Forwards:
				return _processedLookupTable.GetYValueForward(x, ref index);
			default:
				return GetValue(x);
		}
	}

	/// <summary>
	///     Get output of lookup table for some x range, calculating min, max or area in that range.
	///     min/max of the table output are calculated for some x range and area is calculated for some x range.
	/// </summary>
	public double GetValue(TableMode tableMode, double x1, double x2)
	{
		switch (tableMode)
		{
			// Inversion over an x range has no meaning here, so it yields NaN like any unhandled
			// range mode.
			case TableMode.Inverted:
				return double.NaN;
			case TableMode.Area:
			case TableMode.AreaLimitCheck:
				return _processedLookupTable.GetArea(x1, x2);
			case TableMode.Worst:
			case TableMode.WorstLimitCheck:
				return _processedLookupTable.GetMaximumValue(x1, x2);
			case TableMode.Best:
			case TableMode.BestLimitCheck:
				return _processedLookupTable.GetMinimumValue(x1, x2);
			default:
				return double.NaN;
		}
	}

	/// <summary>
	///     Get the value of some lookup table - in this case, the area the mins and maxs of the lookup table
	/// </summary>
	public double GetValue(TableMode tableMode)
	{
		// Whole-table area, maximum and minimum come from values computed once in the
		// ProcessedLookupTable constructor.
		switch (tableMode)
		{
			case TableMode.Area:
				return _processedLookupTable.Area;
			case TableMode.Worst:
				return _processedLookupTable.MaximumValue;
			case TableMode.Best:
				return _processedLookupTable.MinimumValue;

			default:
				return double.NaN;
		}
	}
}
}
