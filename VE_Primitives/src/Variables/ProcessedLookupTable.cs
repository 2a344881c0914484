/*
 * Precomputes a piecewise-linear table from paired x and y arrays and answers interpolation, step,
 * slope, inverse, extremum and area queries on it. The constructor pads the points with a sentinel
 * at Double.MinValue in front and one at Double.MaxValue at the end. It stores each segment's
 * slope, intercept and trapezoid area, so once segment i is found a value is Intersect[i] +
 * Slope[i] * x. GetYValue and its step, slope and limit-checked variants take a ref index and move
 * it down, then up, from its previous value, so callers that walk x forward reuse the last
 * position.
 */
using System;
using VentityGlobals;


namespace VE_Primitives.Variables
{
[Serializable]
public class ProcessedLookupTable : IProcessedLookupTable
{
	public double[] XValues;
	public double[] YValues;
	public double[] Slope;
	public double[] Intersect;
	public double[] SegmentArea;
	public double LowestX;
	public double HighestX;
	public double MaximumValue;
	public double MinimumValue;
	public double Area;
	public int Tablesize;
	
	private static readonly double Delta = Math.Pow(10, -10);



	/// <summary>
	/// Summary description for ProcessedLookupTable
	/// </summary>
	public ProcessedLookupTable(double[] xValues, double[] yValues)
	{
		// Only min(length) pairs are used; extra elements in the longer array are ignored.
		int pairs = xValues.Length;
		if (pairs > yValues.Length)
		{
			pairs = yValues.Length;
		}
		// Empty input becomes two points at x = 0 with NaN outputs, so the segment math below
		// still has the two points it needs.
		if (pairs == 0)
		{           // Zero points
			xValues = new double[2];
			xValues[0] = 0;
			xValues[1] = 0;
			yValues = new double[2];
			yValues[0] = double.NaN;
			yValues[1] = double.NaN;
			pairs = 2;
		}
		else if (pairs == 1)
		{        // One point.
			// A single point is widened to a flat segment one unit long, e.g. (5, 3) becomes (5,
			// 3) and (6, 3).
			var x0 = xValues[0];
			var y0 = yValues[0];
			xValues = new double[2];
			xValues[0] = x0;
			xValues[1] = x0 + 1;
			yValues = new double[2];
			yValues[0] = y0;
			yValues[1] = y0;
			pairs = 2;
		}


		// These are the real data ends, not the sentinels.
		LowestX = xValues[0];
		HighestX = xValues[pairs - 1];

		Area = 0;
		MaximumValue = yValues[0];
		MinimumValue = yValues[0];

		int index = 0;

		// We're going to adjust things so that we can extrapolate
		// and get nicer values
		XValues = new double[pairs + 2];
		// For n pairs there are n + 2 slots: slot 0 is the left sentinel, slots 1..n are the data
		// points and slot n + 1 is the right sentinel; e.g. 3 pairs give Tablesize 5.
		YValues = new double[pairs + 2];
		Slope = new double[pairs + 2];
		Intersect = new double[pairs + 2];
		SegmentArea = new double[pairs + 2];

		// The left sentinel extends the first y value flat toward negative infinity, with zero
		// slope and area.
		XValues[0] = Double.MinValue;
		YValues[0] = yValues[0];
		Slope[0] = 0;
		Intersect[0] = yValues[0];
		SegmentArea[0] = 0;

		index++;
		double x =
			XValues[index] = xValues[0];
		double y =
			YValues[index] = yValues[0];
		double deltaY =
			yValues[1] - y;
		double deltaX =
			xValues[1] - x;

		// Segment 1 runs from the first point to the second; e.g. (0, 0) to (2, 4) gives slope 2,
		// area 4 and intercept 0.
		Slope[index] = deltaY / deltaX;
		Area = SegmentArea[index] = ((y + yValues[1]) * deltaX) * 0.5;
		Intersect[index] = y - x * Slope[index];

		// Each interior point i sets segment i + 1, from point i to point i + 1, and adds its
		// trapezoid to Area.
		for (int i = 1; i < pairs - 1; i++)
		{
			double xfordelta = xValues[i + 1] - xValues[i];
			double yfordelta = yValues[i + 1] - yValues[i];
			index++;
			double slope =
				Slope[index] = yfordelta / xfordelta;

			SegmentArea[index] =
				((yValues[i + 1] + yValues[i]) * xfordelta) * 0.5;

			Area += SegmentArea[index];
			Intersect[index] = yValues[i] - xValues[i] * slope;

			// When two consecutive x values coincide, the stored x of the earlier one is moved
			// left by Delta, so the searches see two distinct positions at the vertical step.
			if (Math.Abs(xValues[i + 1] - xValues[i]) < Double.Epsilon)
			{
				XValues[index] = xValues[i] - Delta;
			}
			else
			{
				XValues[index] = xValues[i];
			}
			YValues[index] = yValues[i];

			// Minimum and maximum cover only the data points; the first point seeds them and the
			// last is checked after the loop.
			if (yValues[i] < MinimumValue)
				MinimumValue = yValues[i];
			if (yValues[i] > MaximumValue)
				MaximumValue = yValues[i];
		}



		index++;
		XValues[index] = xValues[pairs - 1];
		YValues[index] = yValues[pairs - 1];

		if (YValues[index] < MinimumValue)
			MinimumValue = YValues[index];
		if (YValues[index] > MaximumValue)
			MaximumValue = YValues[index];

		// The last point gets a flat segment, so lookups past the data return the last y.
		Slope[index] = 0;
		Intersect[index] = yValues[pairs - 1];
		SegmentArea[index] = 0;

		index++;
		XValues[index] = Double.MaxValue;
		YValues[index] = yValues[pairs - 1];
		Slope[index] = 0;
		Intersect[index] = yValues[pairs - 1];
		SegmentArea[index] = 0;
		// Tablesize is pairs + 2, and at least 4 because padding guarantees at least two pairs.
		Tablesize = index + 1;
	}

	/// <summary>
	/// Clamps the hint, walks down while the slot's x exceeds x, then walks up while the next
	/// slot's x is below x + Delta. With points (0,0), (2,4), (4,4) and x = 1, index ends at 1 and
	/// the result is 0 + 2 * 1 = 2.
	/// </summary>
	public double GetYValue(double x, ref int index)
	{
		try
		{
			if (index >= Tablesize)
				index = Tablesize - 1;
			if (index < 0)
				index = 0;

			//check to see if we need to search down
			while ((XValues[index] > x) && (index > 0))
				index--;

			//check to see if we need to search upwards
			while ((index + 1 < Tablesize) && (XValues[index + 1] < (x + Delta)))
				index++;

			// Check to see if we're exactly dead-center in the X value
			if (x == XValues[index])
				return YValues[index];

			// Outside the data range, the sentinel or last segment has zero slope, so the end y
			// value comes back.
			return Intersect[index] + (Slope[index] * x);
		}
		catch (Exception)
		{
			// Any exception during the search yields NaN instead of propagating.
			return Double.NaN;
		}
	}


	/// <summary>
	/// Outside the data, the first or last real segment's line is extended instead of the flat
	/// ends; Tablesize - 3 is the segment ending at the last point. With the table above, x = -1
	/// gives -2 and x = 6 gives 4.
	/// </summary>
	public double GetYValueExtrapolate(double x, ref int index)
	{
		if (x < XValues[1])
			return Intersect[1] + (x * Slope[1]);
		if (x > XValues[Tablesize - 2])
			return Intersect[Tablesize - 3] + (x * Slope[Tablesize - 3]);

		return GetYValue(x, ref index);
	}

	/// <summary>
	/// An exact hit on a data point is not special-cased; the line formula is used throughout.
	/// </summary>
	public double GetYValueLimitCheck(double x, ref int index)
	{
		if (index >= Tablesize)
			index = Tablesize - 1;

		while (XValues[index] > x)
			index--;

		while (XValues[index + 1] < (x + Delta))
			index++;

		// Landing on the left sentinel, or on the last data point with x past it, means x is
		// outside the data range, so the result is NaN.
		if (index == 0 || (index == Tablesize - 2 && x > XValues[index]))
			return double.NaN;

		return Intersect[index] + (Slope[index] * x);
	}

	/// <summary>
	/// Finds the segment before x, allowing Delta, and returns the y at its right end. With the
	/// table above, x = 1 gives 4, and x = 2 also gives that point's own value, 4.
	/// </summary>
	public double GetYValueForward(double x, ref int index)
	{
		if (index >= Tablesize)
			index = Tablesize - 1;

		while (XValues[index] > (x - Delta))
			index--;

		while (XValues[index + 1] < (x - Delta))
			index++;

		return YValues[index + 1];
	}

	/// <summary>
	/// Holds each data y until the next point; e.g. x = 1 gives 0. Below the first point the search
	/// lands on the left sentinel and the result is NaN.
	/// </summary>
	public double GetYValueBackward(double x, ref int index)
	{
		if (index >= Tablesize)
			index = Tablesize - 1;

		while (XValues[index] > x)
			index--;

		while (XValues[index + 1] < (x + Delta))
			index++;

		if (index == 0)
			return double.NaN;

		return YValues[index];
	}

	/// <summary>
	/// The slope is 0 outside the data range, because both end segments are flat.
	/// </summary>
	public double GetSlope(double x, ref int index)
	{
		if (index >= Tablesize)
			index = Tablesize - 1;

		while (XValues[index] > x)
			index--;

		while (XValues[index + 1] < (x + Delta))
			index++;

		return Slope[index];
	}

	/// <summary>
	/// Picks a rising or falling search by comparing y with the first data value, finds the first
	/// later point that crosses y, and interpolates x within that segment. With (0,0), (2,4), y = 1
	/// gives 0 + 0.25 * 2 = 0.5. The index argument is neither read nor changed.
	/// </summary>
	public double GetInvertedLookup(double y, ref int index)
	{
		if (Tablesize > 3)
		{
			if (YValues[1] < (y + Delta))
			{
				for (int i = 2; i < Tablesize; i++)
				{
					if (YValues[i] > (y - Delta))
					{
						double xSpan = (XValues[i] - XValues[i - 1]);
						double yFactor = (y - YValues[i - 1]) / (YValues[i] - YValues[i - 1]);

						return (XValues[i - 1] + (yFactor * xSpan));
					}
				}

				return Double.NaN;
			}
			else
			{
				for (int i = 2; i < Tablesize; i++)
				{
					if (YValues[i] < (y + Delta))
					{
						double xSpan = (XValues[i] - XValues[i - 1]);
						double yFactor = (YValues[i - 1] - y) / (YValues[i - 1] - YValues[i]);

						return (XValues[i - 1] + (yFactor * xSpan));
					}
				}

				return Double.NaN;
			}
		}

		return Double.NaN;
	}

	/// <summary>
	/// Starts from the line value at startrange on the segment containing it, then keeps the larger
	/// of each data y up to endrange and the line value at endrange.
	/// </summary>
	public double GetMaximumValue(double startrange, double endrange)
	{
		double retVal = double.MinValue;
		int index = 1;
		while (index < Tablesize - 1)
		{
			if (XValues[index] > startrange)
			{
				retVal = Intersect[index - 1] + (startrange * Slope[index - 1]);
				break;
			}
			index++;
		}

		while (index < Tablesize)
		{
			if (XValues[index] > endrange)
			{
				double endValue = Intersect[index - 1] + (endrange * Slope[index - 1]);
				if (endValue > retVal)
					retVal = endValue;
				break;
			}
			else if (
				(index < Tablesize)
				&& (YValues[index] > retVal)
				)
				retVal = YValues[index];
			index++;
		}
		return retVal;
	}

	/// <summary>
	/// Mirrors GetMaximumValue, with smaller-wins comparisons and a start at double.MaxValue.
	/// </summary>
	public double GetMinimumValue(double startrange, double endrange)
	{
		double retVal = double.MaxValue;
		int index = 1;
		while (index < Tablesize - 1)
		{
			if (XValues[index] > startrange)
			{
				retVal = Intersect[index - 1] + (startrange * Slope[index - 1]);
				break;
			}
			index++;
		}

		while (index < Tablesize)
		{
			if (XValues[index] > endrange)
			{
				double endValue = Intersect[index - 1] + (endrange * Slope[index - 1]);
				if (endValue < retVal)
					retVal = endValue;
				break;
			}
			else if (
				(index < Tablesize)
				&& (YValues[index] < retVal)
				)
				retVal = YValues[index];
			index++;
		}
		return retVal;
	}

	/// <summary>
	/// Adds a partial trapezoid from startX to the next point, the whole SegmentArea entries in
	/// between, and a partial trapezoid from the last point up to endX. With (0,0), (2,4), (4,4)
	/// and the range 1 to 3, that is 3 + 4 = 7. An empty or reversed range gives 0.
	/// </summary>
	public double GetArea(double startX, double endX)
	{
		double retVal = 0;
		double theSpan = endX - startX;
		if (theSpan <= 0)
			return retVal;

		int startindex = FindIndex(startX);
		int endindex = FindIndex(endX);

		double startY = GetY(startX, startindex);
		double endY = GetY(endX, endindex);

		// When both ends lie in one segment, a single trapezoid covers the whole span.
		if (startindex == endindex)
		{
			retVal = theSpan * 0.5 * (startY + endY);
			return retVal;
		}
		if (((startindex) >= Tablesize) || (endindex) >= Tablesize)
			return double.NaN;

		double restofThisArea
			= (XValues[startindex + 1] - startX) * 0.5
			  * (startY + YValues[startindex + 1]);

		double areaUntilEnd
			= (endX - XValues[endindex]) * 0.5 * (endY + YValues[endindex]);

		retVal = restofThisArea + areaUntilEnd;
		int ix = startindex + 1;
		while (ix < endindex)
		{
			retVal += SegmentArea[ix++];
		}

		return retVal;
	}

	/// <summary>
	/// Slot 0 is the left sentinel; the first data y is returned instead of using its line.
	/// </summary>
	public double GetY(double x, int index)
	{
		if (index == 0)
		{
			return YValues[1];
		}
		return Intersect[index] + (x * Slope[index]);
	}

	/// <summary>
	/// Returns the slot of the last x at or below startx, that is, the segment containing it, with
	/// 0 meaning before the first point; e.g. 3 gives 2 in the table above.
	/// </summary>
	public int FindIndex(double startx)
	{
		int retval = 1;
		while ((XValues[retval] <= startx))
		{
			retval++;
			if (retval >= Tablesize)
			{
				retval = Tablesize - 1;
				break;
			}
		};
		return (retval - 1);
	}
}
}
