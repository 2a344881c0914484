using System;
using System.Collections.Generic;
using MathNet.Numerics;
using MathNet.Numerics.Interpolation;

namespace VentityGlobals
{
    /// <summary>
    /// Holds one imported series and its values aligned to the model's time slices. AlignedValues
    /// is filled by AlignRawDataToModelTime and then filled in place by the interpolation methods.
    /// </summary>
    public class RawData
    {
        public DateTime[] RawCalendarTimeArray;                 // From the DB - Should be read in only once unless the import file is changed
        public double[] RawRelativeTimeArray;                   // From the DB - Should be read in only once unless the import file is changed
        public double[] RawValues;                              // From the DB - Should be read in only once unless the import file is changed
        public DateTime[] AlignedCalendarTimeArray { get; set; } // Based on the session running configuration - each time session run needs specific one for each data set
        public double[] AlignedRelativeTimeArray { get; set; }   // Based on the session running configuration - each time session run needs specific one for each data set
        public double[] AlignedValues { get; set; }              // Aligned/Interpolated to the Model Time - each time session run needs specific one for each data set
        public int[] RawDataTimes;
        private double[] _rawTimeArray;


        public RawData(DateTime[] rawCalendarTimeArray, double[] rawRelativeTimeArray, double[] rawValues)
        {
            RawCalendarTimeArray = rawCalendarTimeArray;
            RawRelativeTimeArray = rawRelativeTimeArray;
            RawValues = rawValues;
        }


        /// <summary>
        /// Returns the aligned array as it is. Slices with no raw value at or before them since the
        /// last taken value stay NaN.
        /// </summary>
        public double[] InterpolatedRaw()
        {
            return AlignedValues;
        }


        /// <summary>
        /// Picks the raw time axis that matches the aligned axis. It returns null when neither
        /// aligned time array has been set.
        /// </summary>
        public double[] InterpolatedStraightLine()
        {
            double[] trendedValues = null;

            //  if in relative time mode...
            if (AlignedRelativeTimeArray != null)
            {
                _rawTimeArray = RawRelativeTimeArray;
                trendedValues = MakeSplineInterpolation(AlignedRelativeTimeArray);
            }
            else if (AlignedCalendarTimeArray != null)
            {
                // The buffer is reused between calls while it has the raw array's length. It is
                // made anew when the series has changed length, or when it is the relative axis
                // that an earlier relative-time call left in it.
                if (_rawTimeArray == null || _rawTimeArray == RawRelativeTimeArray || _rawTimeArray.Length != RawCalendarTimeArray.Length)
                    _rawTimeArray = new double[RawCalendarTimeArray.Length];

                var alignedTimeArray = new List<double>();

                foreach (var timePoint in AlignedCalendarTimeArray)
                {
                    // Calendar times become OLE Automation dates so both axes are plain doubles.
                    // For example, noon on a day is its day number plus 0.5.
                    alignedTimeArray.Add(timePoint.ToOADate());
                }

                for (var i = 0; i < RawCalendarTimeArray.Length; i++)
                {
                    _rawTimeArray[i] = RawCalendarTimeArray[i].ToOADate();
                }

                trendedValues = MakeSplineInterpolation(alignedTimeArray.ToArray());
            }

            return trendedValues;
        }

        /// <summary>
        /// Fills only the NaN slices of AlignedValues and leaves aligned raw values untouched.
        /// Slices before the first valid raw point take its value, slices after the last valid
        /// point take that value, and slices in between are linear.
        /// </summary>
        private double[] MakeSplineInterpolation(double[] timePoints)
        {
            var rawData = new List<double>();
            var rawTimes = new List<double>();

            var firstValuePresent = false;
            double firstRawValue = Double.NaN; //Default Value until set
            var firstRawValueIndex = 0;

            double lastRawValue = Double.NaN;   // Default Value until set
            var lastRawValueIndex = 0;

            // NaN raw values are skipped, so the interpolation only passes through real data
            // points.
            for (var i = 0; i < RawValues.Length; i++)
            {
                if (!double.IsNaN(RawValues[i]))
                {
                    // The first and last values are the earliest and latest in time, which need
                    // not be the first and last in the array.
                    if (!firstValuePresent || _rawTimeArray[i] < _rawTimeArray[firstRawValueIndex])
                    {
                        firstValuePresent = true;
                        firstRawValue = RawValues[i];
                        firstRawValueIndex = i;
                    }

                    rawData.Add(RawValues[i]);
                    rawTimes.Add(_rawTimeArray[i]);
                    if (double.IsNaN(lastRawValue) || _rawTimeArray[i] >= _rawTimeArray[lastRawValueIndex])
                    {
                        lastRawValue = RawValues[i];
                        lastRawValueIndex = i;
                    }
                }
            }

            // With fewer than two valid points no line can be drawn. In that case the remaining
            // gaps become 0 instead of being interpolated.
            if (rawTimes.Count < 2)
            {
                return ReplaceNanToZero(InterpolatedRaw());
            }

            var spline = Interpolate.Linear(rawTimes, rawData);
            for (var index = 0; index < timePoints.Length; index++)
            {
                // Equals is used rather than ==, because NaN == NaN is false while NaN.Equals(NaN)
                // is true.
                if (AlignedValues[index].Equals(double.NaN))
                {
                    if (timePoints[index] <= _rawTimeArray[firstRawValueIndex])
                    {
                        AlignedValues[index] = firstRawValue;
                    }
                    else if (timePoints[index] >= _rawTimeArray[lastRawValueIndex])
                    {
                        AlignedValues[index] = lastRawValue;
                    }
                    else
                    {
                        AlignedValues[index] = spline.Interpolate(timePoints[index]);
                    }
                }
            }

            return AlignedValues;
        }


        /// <summary>
        /// Carries each value forward into the following NaN slices. Leading NaNs take the first
        /// real value. For example, [NaN,2,NaN,5] becomes [2,2,2,5], and an all-NaN array becomes
        /// all 0.
        /// </summary>
        public double[] InterpolatedBack()
        {
            var rawValueAddedThisLoop = 0d;     //default value

            //Set the first value in the array to the first existing value if present.
            for (var index = 0; index < AlignedValues.Length; index++)
            {
                if (!AlignedValues[index].Equals(double.NaN))
                {
                    rawValueAddedThisLoop = AlignedValues[index];
                    break;
                }
            }

            for (var index = 0; index < AlignedValues.Length; index++)
            {
                if (!AlignedValues[index].Equals(double.NaN))
                {
                    rawValueAddedThisLoop = AlignedValues[index];
                }
                AlignedValues[index] = rawValueAddedThisLoop;
            }

            return AlignedValues;
        }

        /// <summary>
        /// Mirror of InterpolatedBack. Each NaN slice takes the next real value, and trailing NaNs
        /// take the last one. For example, [NaN,2,NaN,5] becomes [2,2,5,5].
        /// </summary>
        public double[] InterpolatedForward()
        {
            var rawValueAddedThisLoop = 0d;

            //Set the last value in the array to the last existing value if present.
            for (var index = AlignedValues.Length - 1; index > -1; index--)
            {
                if (!AlignedValues[index].Equals(double.NaN))
                {
                    rawValueAddedThisLoop = AlignedValues[index];
                    break;
                }
            }

            for (var index = AlignedValues.Length - 1; index > -1; index--)
            {
                if (!AlignedValues[index].Equals(double.NaN))
                {
                    rawValueAddedThisLoop = AlignedValues[index];
                }
                AlignedValues[index] = rawValueAddedThisLoop;
            }

            return AlignedValues;
        }

        private static double[] ReplaceNanToZero(double[] array)
        {
            for (var index = 0; index < array.Length; index++)
            {
                if (Double.IsNaN(array[index]))
                {
                    array[index] = 0;
                }
            }
            return array;
        }


        /// <summary>
        /// Sorts a copy of the raw data by time, then walks the model slices once. A slice takes
        /// the next unused raw value if that value's time is at or before the slice; otherwise the
        /// slice is NaN. At most one raw value is consumed per slice.
        /// </summary>
        public void AlignRawDataToModelTime(TimeControl timeControl)
        {
            if (timeControl.IsRelativeTime)
            {

                //Make the raw values array big enough to have a place at the end so that
                //the pointer doesn't fall off the edge of the array.
                int numberOfRawValues = RawRelativeTimeArray.Length;
                var startTime = timeControl.RelativeStartTime;
                double step = timeControl.RelativeTimeStep;

                // The extra slot holds a MaxValue time sentinel. It stops the skip loop and the
                // pointer i from running past the end, because no slice time can reach it.
                var relativeTimes = new double[numberOfRawValues + 1];
                var rawValues = new double[numberOfRawValues + 1];

                RawRelativeTimeArray.CopyTo(relativeTimes, 0);
                RawValues.CopyTo(rawValues, 0);

                //Put a totally arbitrary value at the end of the runtime arrays.
                relativeTimes[numberOfRawValues] = double.MaxValue;
                // The sentinel's NaN value keeps it out of any interpolation.
                rawValues[numberOfRawValues] = double.NaN;

                //Sort the arrays together by the relativeTimes array
                Array.Sort(relativeTimes, rawValues);

                int numberOfSlices = timeControl.NumberOfTimeSlices;
                // There are NumberOfTimeSlices + 1 entries, because slice times include both the
                // start and the end.
                var alignedValues = new double[numberOfSlices + 1];
                var relativeModelTimes = timeControl.TimeStamps;
                var aligned = new List<int>();

                int i = 0;


                //Throw away raw values that occur just BEFORE the negative or before start times of the model
                for (var modelStepTime = timeControl.RelativeStartTime; relativeTimes[i] < modelStepTime; i++)
                {
                }

                double relativeTime = startTime;

                // The slice time is rebuilt by repeated addition of step, so it gathers rounding
                // error (three steps of 0.3 give 0.8999999999999999); a raw time within a
                // millionth of a step above it still belongs to the slice.
                for (int j = 0; j <= numberOfSlices; j++)
                {

                    if (relativeTimes[i] <= relativeTime + step * 1e-6)
                    {
                        alignedValues[j] = rawValues[i++];
                        aligned.Add(j);
                    }
                    else
                    {
                        alignedValues[j] = double.NaN;
                    }

                    relativeTime += step;

                }

                AlignedRelativeTimeArray = relativeModelTimes;
                AlignedValues = alignedValues;
                RawDataTimes = aligned.ToArray();

            }
            else
            {
                int numberOfRawValues = RawCalendarTimeArray.Length;

                var calendarTimeSlicesArray = new DateTime[numberOfRawValues + 1];
                var rawValues = new double[numberOfRawValues + 1];

                RawCalendarTimeArray.CopyTo(calendarTimeSlicesArray, 0);
                RawValues.CopyTo(rawValues, 0);

                //Put a totally arbitrary value at the end of the runtime arrays.
                calendarTimeSlicesArray[numberOfRawValues] = DateTime.MaxValue;
                rawValues[numberOfRawValues] = double.NaN;

                //Sort the arrays together by the rawCalTimeArray array
                Array.Sort(calendarTimeSlicesArray, rawValues);

                var modelCalendarTimeArray = timeControl.TimeSliceDates;
                int numberOfSlices = timeControl.NumberOfTimeSlices;

                var alignedValues = new double[numberOfSlices + 1];
                var aligned = new List<int>();

                //We are going to step through the dates of the model and align them with the
                //times of the raw values. 

                //This is the first time a raw value would be used.
                int i = 0;
                // Raw values before the first model date are discarded and never used.
                DateTime testTime = modelCalendarTimeArray[0];

                //Throw away any raw values before the start time of the model.
                while (calendarTimeSlicesArray[i] < testTime)
                {
                    i++;
                }

                // Several raw values inside one slice are used one per slice in turn, not merged.
                // For example, two values before slice 0 fill slices 0 and 1.
                for (var index = 0; index <= numberOfSlices; index++)
                {
                    var modelStepTime = modelCalendarTimeArray[index];

                    if (calendarTimeSlicesArray[i] <= modelStepTime)
                    {
                        alignedValues[index] = rawValues[i++];
                        aligned.Add(index);
                    }
                    else
                    {
                        alignedValues[index] = double.NaN;
                    }
                }
                AlignedCalendarTimeArray = modelCalendarTimeArray;
                // A relative axis left by an earlier relative-time call would be picked first.
                AlignedRelativeTimeArray = null;
                AlignedValues = alignedValues;
                RawDataTimes = aligned.ToArray();
            }
        }


        // Get the interpolated values for this data set based on the chosen Back, Forwards, Straight or Raw interpolation.
        public double[] GetInterpolatedValues(DataInterpolationType interpolationType, TimeControl timeControl)
        {
            double[] interpolatedValues = null;

            // Each call re-aligns from the raw data, so any fill made by an earlier call is
            // discarded.
            AlignRawDataToModelTime(timeControl);

            switch (interpolationType)
            {
                case DataInterpolationType.Backwards:
                    interpolatedValues = InterpolatedBack();
                    break;
                case DataInterpolationType.Forwards:
                    interpolatedValues = InterpolatedForward();
                    break;
                case DataInterpolationType.Straight:
                    interpolatedValues = InterpolatedStraightLine();
                    break;
                case DataInterpolationType.Raw:
                    interpolatedValues = InterpolatedRaw();
                    break;
            }
            // Returns null for a type not listed in the switch.
            return interpolatedValues;
        }
    }
}
