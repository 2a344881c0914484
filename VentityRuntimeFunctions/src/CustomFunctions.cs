using System;

using MathNet.Numerics;
using VentityGlobals;
using VE_Primitives;
using VE_Primitives.Entity;
using VE_Primitives.Model;

namespace VentityRuntimeFunctions
{
    // All functions that we need to call in the model will appear in this namespace     


    /// <summary>
    /// The static public class <c>CustomFunctions</c> describes the functions available for use in a ModelML Model.
    /// </summary>   
    public static class CustomFunctions
    {
        /// <summary>
        /// Takes the Square root
        /// </summary>
        /// <param name="of">the value to take the square root of</param>
        /// <returns></returns>
        [VentityFuncSpec("SquareRoot", "Takes the square root of the supplied value.", "SquareRoot(value)", ObjectIdentifierType.ciFunction)]
        public static double SquareRoot(double of)
        {
            return Math.Sqrt(of);
        }

        /// <summary>
        /// Returns the maximum of a set of double value
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        [VentityFuncSpec("Max", "Returns the maximum value from the 2 inputs.", "Max(value1, value2)", ObjectIdentifierType.ciFunction)]
        public static double Max(double v1, double v2)
        {
            if (v1 > v2) return v1;
            return v2;
        }

        [VentityFuncSpec("Max_", "Returns the maximum value from the list of 3 inputs.", "Max(value1, value2, value3)", ObjectIdentifierType.ciFunction)]
        public static double Max(double v1, double v2, double v3)
        {
            if (v1 > v2 && v1 > v3)
                return v1;
            else if (v2 > v3)
                return v2;
            else
                return v3;
        }

        [VentityFuncSpec("Max__", "Returns the maximum value from the list of 4 inputs.", "Max(value1, value2, value3, value4)", ObjectIdentifierType.ciFunction)]
        public static double Max(double v1, double v2, double v3, double v4)
        {
            if (v1 > v2 && v1 > v3 && v1 > v4)
                return v1;
            else if (v2 > v3 && v2 > v4)
                return v2;
            else if (v3 > v4)
                return v3;
            else
                return v4;
        }

        [VentityFuncSpec("Max___", "Returns the maximum value from the list of 5 inputs.", "Max(value1, value2, value3, value4, value5)", ObjectIdentifierType.ciFunction)]
        public static double Max(double v1, double v2, double v3, double v4, double v5)
        {
            if (v1 > v2 && v1 > v3 && v1 > v4 && v1 > v5)
                return v1;
            else if (v2 > v3 && v2 > v4 && v2 > v5)
                return v2;
            else if (v3 > v4 && v3 > v5)
                return v3;
            else if (v4 > v5)
                return v4;
            else
                return v5;
        }

        /// <summary>
        /// Returns the minimum of a set of double values.
        /// </summary>
        /// <param name="v1">Double value 1.</param>
        /// <param name="v2">Double value 2.</param>
        /// <returns>The minimum of the input vector.</returns>
        [VentityFuncSpec("Min", "Returns the minimum value from the 2 inputs.", "Min(value1, value2)", ObjectIdentifierType.ciFunction)]
        public static double Min(double v1, double v2)
        {
            if (v1 < v2) return v1;
            return v2;
        }
        
        [VentityFuncSpec("Min_", "Returns the minimum value from the list of 3 inputs.", "Min(value1, value2, value3)", ObjectIdentifierType.ciFunction)]
        public static double Min(double v1, double v2, double v3)
        {
            if (v1 < v2 && v1 < v3)
                return v1;
            else if (v2 < v3)
                return v2;
            else
                return v3;
        }

        [VentityFuncSpec("Min__", "Returns the minimum value from the list of 4 inputs.", "Min(value1, value2, value3, value4)", ObjectIdentifierType.ciFunction)]
        public static double Min(double v1, double v2, double v3, double v4)
        {
            if (v1 < v2 && v1 < v3 && v1 < v4)
                return v1;
            else if (v2 < v3 && v2 < v4)
                return v2;
            else if (v3 < v4)
                return v3;
            else
                return v4;
        }

        [VentityFuncSpec("Min___", "Returns the minimum value from the list of 5 inputs.", "Min(value1, value2, value3, value4, value5)", ObjectIdentifierType.ciFunction)]
        public static double Min(double v1, double v2, double v3, double v4, double v5)
        {
            if (v1 < v2 && v1 < v3 && v1 < v4 && v1 < v5)
                return v1;
            else if (v2 < v3 && v2 < v4 && v2 < v5)
                return v2;
            else if (v3 < v4 && v3 < v5)
                return v3;
            else if (v4 < v5)
                return v4;
            else
                return v5;
        }       

        
        /// <summary>
        /// Returns the remainder of A/B. Remainders closer than 0.00001 to 0 or to B return 0.
        /// </summary>
        /// <param name="A">Dividend</param>
        /// <param name="B">Divisor</param>
        /// <returns></returns>
        [VentityFuncSpec("Modulo", "Returns the remainder of A divided by B", "Modulo(value, divisor)", ObjectIdentifierType.ciFunction)]
        public static double Modulo(double A, double B)
        {
            // A zero divisor returns 0 rather than NaN.
            if (B == 0) return 0.0;
            // The cast truncates toward zero, so the remainder keeps the sign of A; for example
            // Modulo(-7, 3) gives q = -2 and a remainder of -1.
            int q = (int)(A / B);  // q will be INTEGER PART of A/B
          
            A = A - (q * B);

            // Remainders within 1e-5 of zero, or within 1e-5 of B (see the next check), are
            // snapped to 0 so that accumulated floating-point time values still land on exact
            // period boundaries; for example Modulo(5.999999, 2) returns 0 rather than 1.999999.
            if (Math.Abs(A) < 0.00001)
                return 0;

            if (Math.Abs(A -B ) < 0.00001)
                return 0;

            return A;
        }

        /// <summary>
        /// Returns the quotient of A/B, or zero if B (denominator) = 0
        /// </summary>
        /// <param name="A">Dividend</param>
        /// <param name="B">Divisor</param>
        /// <returns></returns>
        [VentityFuncSpec("ZIDZ", "A divided by B.   Zero if B is zero", "ZIDZ(value, divisor)", ObjectIdentifierType.ciFunction)]
        public static double ZIDZ(double A, double B)
        {
            if (B == 0) return 0.0;
            return A / B;
        }

        /// <summary>
        /// Returns the quotient of A/B, or X if B (denominator) = 0
        /// </summary>
        /// <param name="A">Dividend</param>
        /// <param name="B">Divisor</param>
        /// <param name="X">value of X</param>
        /// <returns></returns>
        [VentityFuncSpec("XIDZ", "Returns A divided by B.  Returns X if B is zero", "XIDZ(value, divisor, defaultresult)", ObjectIdentifierType.ciFunction)]      
        public static double XIDZ(double A, double B, double X)
        {
            if (B == 0) return X;
            return A / B;
        }


        /// <summary>
        /// Sets the value to a constant if current_time is above start_time or 0 if it is before.
        /// </summary>
        /// <param name="current_time">the current time</param>
        /// <param name="start_time">the start time of the step</param>
        /// <param name="step_height">the level for the value to reach - jump up</param>
        /// <returns></returns>
        [VentityFuncSpec("Step", "Step(height, start_time) : Returns a step change starting at time.", "Step(height, start time)", ObjectIdentifierType.ciVariable)]
        public static double Step(double current_time,double step_height,double start_time)
        {            
            // Using a fudge factor (1.0E-6) to put step over the edge
            if (current_time + 1.0E-6 > start_time)
            {
                return step_height;
            }
            else
            {
                return (0);
            }
        }

        /// <summary>
        /// Sets the value to a slope period starting after start time . 
        /// </summary>
        /// Inputs: slope = the slope of the ramp (rate at which value changes per time unit)
        ///         start_time = the time for the value to start increasing
        ///         end_time = the time for the value to stop increasing        
        /// <param name="current_time">current time in the simulation.</param>
        /// <param name="slope">rate at which rises from zero</param>
        /// <param name="start_time">start time for the sloping to start</param>
        /// <param name="end_time">end_time or the slopring</param>
        /// <returns></returns>
        /// 
        [VentityFuncSpec("Ramp", "Ramp(slope, start_time, end_time) : Returns a ramp starting at start_time.", "Ramp(slope, start time, end time)", ObjectIdentifierType.ciVariable)]
        public static double Ramp(double current_time, double slope, double start_time, double end_time)
        {            
            // Fudge factor to put step over the edge
            double current_stime = (current_time + 1.0E-6);

            // After the end time the output holds at slope times the length of the ramp; for
            // example slope 2, start 1, end 4 gives 6 from time 4 onward.
            if (current_stime > end_time) return slope * (end_time - start_time);
            else if (current_stime > start_time) return slope * (current_time - start_time);
            else return 0;
        }

        /// <summary>
        /// Sets to a value as per slope from a time to the end of the simulation. 
        /// </summary>
        /// Inputs: slope = the slope of the ramp (rate at which value changes per time unit)
        ///         start_time = the time for the value to start increasing
        /// <param name="current_time">current time in the simulation.</param>
        /// <param name="slope">rate at which rises from zero</param>
        /// <param name="start_time">start time for the sloping to start</param>
        /// <returns></returns>
        [VentityFuncSpec("_Ramp", "Ramp(slope, start_time) : Returns a ramp starting at start_time.", "Ramp(slope, start time)", ObjectIdentifierType.ciVariable)]
        public static double Ramp(double current_time, double slope, double start_time)
        {
            // Fudge factor to put step over the edge
            double current_stime = (current_time + 1.0E-6);
            if (current_stime > start_time) return slope * (current_time - start_time);
            else return 0;
        }

        /// <summary>
        /// Sets to a 1 for the time width as specified starting. 
        /// </summary>
        /// <param name="current_time">current time in the simulation.</param>
        /// <param name="start_time">start time for the pulse</param>
        /// <param name="width">duration of the pulse</param>
        /// <returns></returns>
        /// 
        [VentityFuncSpec("Pulse", "Pulse(start_time, width) : Returns 1 starting at start_time.", "Pulse(start_time, width)", ObjectIdentifierType.ciVariable)]
        public static double Pulse(double current_time, double start_time, double width)
        {            
            // Fudge factor to put step over the edge
            double current_stime = (current_time + 1.0E-6);

            if (current_stime > start_time)
            {
                double end_time = start_time + width;                
                // The end test also uses the shifted time, so a pulse from 2 with width 3 is 1 for
                // times from just below 2 until just below 5.
                if (current_stime < end_time) return 1.0;
            }
            return 0;
        }

        /// <summary>
        /// Sets value to 1.0 from start_time for the duration given by width, and then repeat each tBetween time units. 
        /// Then finish the function when  current time is beyond end_time.
        /// </summary>
        /// <param name="current_time">current time</param>
        /// <param name="timestep">this is a hidden parameter from the runtime.</param>
        /// <param name="start_time">The time for the train of pulses</param>
        /// <param name="width">the duration of each pulse</param>
        /// <param name="tbetween">the time between pulses to give a train</param>
        /// <param name="end">the time for the pulsing to stop</param>
        /// <returns></returns>
        [VentityFuncSpec("PulseTrain", "PulseTrain(start_time, width, tbetween, end_time) : Returns 1, starting at time start, and lasting for interval width and then repeats this pattern every tbetween time; 0.0 is returned at all other times.", "PulseTrain(start time, width, tbetween, end time)", ObjectIdentifierType.ciVariable)]
        public static double Pulse_Train(double current_time, double timestep, double start_time,
                                         double width, double tbetween, double end)
        {
            double current_stime = (current_time + 1.0E-6);
            // A zero width falls back to one time step, so each pulse still lasts at least one
            // step.
            if (width == 0.0) width = timestep;
            // An end at or below about zero means no end, so it is replaced by a time far beyond
            // any run.
            if (end < 1.0E-10) end = 1.0E12;

            if (current_stime >= start_time && current_stime < end)
            {
                // The comparison uses <= width, so the pulse is also on at the exact step where
                // the width ends; a tbetween of 0 makes Modulo return 0, and the output then stays
                // at 1 for the whole span.
                if (Modulo(current_stime - start_time, tbetween) <= width) return 1.0;
                else return 0.0;
            }
            else return 0.0;
        }

        /// <summary>
        /// Bounds a number within a specified range
        /// </summary>
        /// <param name="x"></param>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [VentityFuncSpec("Bound", "Bound(x,a,b) : Returns a if x<a, x if a<x<b, b if x>b.", "Bound(value, lower bound, upper bound)", ObjectIdentifierType.ciFunction)]
        public static double Bound(double x, double a, double b)
        {
            // If a is greater than b, any x below a returns a, and any x at or above a returns b.
            if (x < a)
           
                return a;

            if (x >= a && x <= b)
                return x;

            return b;
        }

        /// <summary>
        /// Returns to double precision 3.141592653589793 
        /// </summary>
        /// <returns></returns>
        [VentityFuncSpec("Pi", "Returns the value of Pi to double precision.", "Pi()", ObjectIdentifierType.ciConstant)]
        public static double Pi()
        {
            return Math.PI;
        }

        /// <summary>
        /// Returns the rounded value of x for numplaces. Defers to Math.Round(x, numbplaces) 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="numplaces"></param>
        /// <returns></returns>
        [VentityFuncSpec("Round", "Rounds a double-precision floating-point value to the nearest integral value.", "Round(value, decimal places)", ObjectIdentifierType.ciFunction)]
        public static double Round(double x, double numplaces)
        {
            // Fractional place counts are truncated; Math.Round throws when the count is outside
            // the range 0 to 15.
            int numplaces_int = (int)numplaces;
            return Math.Round(x, numplaces_int);
        }

        /// <summary>
        /// Returns the rounded value of x 
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static double Round(double x)
        {
            // Math.Round rounds midpoints to the even neighbour by default, so 2.5 becomes 2 and
            // 3.5 becomes 4.
            return Math.Round(x, 0);
        }
      
        /// <summary>
        /// This user function is used in allocation statements when a variable is the target of an allocation.
        /// </summary>        
        /// <returns>Returns a dummy, 0, not used</returns>        
        [VentityFuncSpec("Allocation", "Variable is the target of an allocation action.", ObjectIdentifierType.ciFunction)]
        public static double Allocation()
        {           
            // this will not be called.
            return 0;
        }

        /// <summary>
        /// Returns a true if A and B are within tolerance of each other
        /// </summary>
        /// <param name="A"></param>
        /// <param name="B"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        [VentityFuncSpec("FPEquals", "Returns true if two numbers are very close in value", "FPEquals(value1, value2, tolerance)", ObjectIdentifierType.ciFunction)]
        public static bool FPEquals(double A, double B, double tolerance)
        {
            if (Math.Abs(A - B) < tolerance) return true;
            return false;
        }


    
        /// <summary>
        /// Returns a true if A and B are within 1e-7 of each other
        /// </summary>
        /// <param name="A"></param>
        /// <param name="B"></param>
        /// <returns></returns>
        public static bool FPEquals(double A, double B)
        {
            double tolerance = 1e-7;
            if (Math.Abs(A - B) < tolerance) return true;
            return false;
        }

        /// <summary>
        /// Returns one of two values depending on the outcome of a conditional
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="valueiftrue"></param>
        /// <param name="valueiffalse"></param>
        /// <returns></returns>
        [VentityFuncSpec("IfThenElse", "Returns one of two values based on the condition", "IfThenElse(condition, value if true, value if false)", ObjectIdentifierType.ciSystemFunction)]
        public static double IfThenElse(bool condition, double valueiftrue, double valueiffalse)
        {
            if (condition) return valueiftrue;
            return valueiffalse;
        }

        /// <summary>
        /// Returns one of two values depending on the outcome of a conditional
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="valueiftrue"></param>
        /// <param name="valueiffalse"></param>
        /// <returns></returns>
        [VentityFuncSpec("IfThenElse_", "Returns one of two values based on the condition", "IfThenElse(condition, value if true, value if false)", ObjectIdentifierType.ciSystemFunction)]
        public static string IfThenElse(bool condition, string valueiftrue, string valueiffalse)
        {
            if (condition) return valueiftrue;
            return valueiffalse;
        }

        /// <summary>
        /// Returns the current time slice in the simulation
        /// </summary>
        /// <param name="currentTimeSlice">the slice currently running</param>
        /// <returns></returns>
        [VentityFuncSpec("CurrentTimeSlice", "Returns an integer that represents the current timeslice in the simulation.", ObjectIdentifierType.ciSystemFunction)]
        public static int CurrentTimeSlice(int currentTimeSlice)
        {
            return currentTimeSlice;
        }
       
        /// <summary>
        /// Returns a true if the provided entity is a null entity.  
        /// The entity itself would return a false due to the way C# represents "null" so it is replaced
        /// </summary>
        /// <param name="veEntityTypeBase"></param>
        /// <returns></returns>
        [VentityFuncSpec("IsNull", "Returns true if the reference points to a null entity", "IsNull(entity reference)", ObjectIdentifierType.ciFunction)]
        public static bool IsNull(VE_Primitives.Entity.VE_EntityTypeBase veEntityTypeBase)
        {
            if (veEntityTypeBase == null) return true;
            return false;
        }

        public static bool IsNull(string attributevalue)
        {
            // An empty string counts as null here, the same as a null reference.
            if (String.IsNullOrEmpty(attributevalue))  return true;
            return false;
        }

        /// <summary>
        /// Returns a true if the referenced entity exists and is active
        /// </summary>
        /// <param name="veEntityTypeBase"></param>
        /// <returns></returns>
        [VentityFuncSpec("IsActive", "Returns true if the reference points to an active entity", "IsActive(entity reference)", ObjectIdentifierType.ciFunction)]
        public static bool IsActive(VE_Primitives.Entity.VE_EntityTypeBase veEntityTypeBase)
        {
            if (veEntityTypeBase != null) {
                // A null reference counts as inactive instead of throwing.
                if (veEntityTypeBase.IsActive) return true;
            }
             return false;          
        }

        /// <summary>
        /// Returns a true if number is not null or NaN or +/i infinity
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        [VentityFuncSpec("IsValid", "Returns true unless the value is null or +/i infinity", "IsValid(value)", ObjectIdentifierType.ciFunction)]
        public static bool IsValid(double number)
        {
            // Comparisons with NaN are always false, and the strict bounds exclude both infinities
            // and the two extreme finite values, so all of these return false here.
            if (number < double.MaxValue && number > double.MinValue) return true;            
            return false;
        }

        /// <summary>
        /// returns the value unless it is NaN or +/- infinity, in which case returns 0.0
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        [VentityFuncSpec("ValidOrZero", "Returns the number unless the value is NaN or +/- infinity, otherwise 0.0", "ValidOrZero(value)", ObjectIdentifierType.ciFunction)]
        public static double ValidOrZero(double number)
        {
            // NaN, both infinities and the extreme finite values all give 0.
            if (number < double.MaxValue && number > double.MinValue) return number;
            return 0.0;
        }

        /// <summary>
        /// returns the value unless it is NaN or +/- infinity, in which case returns x
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        [VentityFuncSpec("ValidOrX", "Returns the number unless the value is NaN or +/- infinity, otherwise x", "ValidOrX(value, x)", ObjectIdentifierType.ciFunction)]
        public static double ValidOrX(double number, double x)
        {
            if (number < double.MaxValue && number > double.MinValue) return number;
            return x;
        }


        /// <summary>
        /// returns a string based on where a value fits within a range.  The lower bounds of the name of the ranges is given in the definition table.
        /// Value must be less than the lower bound of the next higher value
        /// </summary>
        /// <param name="entitytypename">the definition table closure</param>
        /// <param name="value">the value to examine</param>
        /// <returns></returns>
        [VentityFuncSpec("GetCategory", "Returns a category based on where the value fits within a range in the definition table:", "GetCategory(entitytype, value, category)", ObjectIdentifierType.ciLookup)]
        public static string GetCategory(VE_Primitives.Entity.VE_EntityTypeBase entitytypename, double value)
        {
            return string.Empty;
            
        }

        /// <summary>
        /// Sets the value of delayed information to a named value
        /// </summary>
        /// <param name="variable"></param>
        /// <param name="delaytime"></param>
        /// <param name="earlyValue"></param>
        /// <returns></returns>
        [VentityFuncSpec("_DelayInformation", "Returns a value from a prior time period", "DelayInformation(variable, timedelay, earlyValue)", ObjectIdentifierType.ciVariable)]
        public static double DelayInformation(string variable, double delaytime, double earlyValue)
        {
             // The interpreter supplies the real delayed value; this method only returns the early
             // value given.
             return earlyValue;
        }

        /// <summary>
        /// Returns an instantaneously delayed value
        /// </summary>
        /// <param name="variable"></param>
        /// <param name="delaytime"></param>
        /// <returns></returns>
        [VentityFuncSpec("DelayInformation", "Returns a value from a prior time period", "DelayInformation(variable, timedelay)", ObjectIdentifierType.ciVariable)]
        public static double DelayInformation(string variable, double delaytime)
        {
            return Double.NaN;
        }

        /// <summary>
        /// Returns the starting value for the variable
        /// </summary>
        /// <param name="variable"></param>
        /// <returns></returns>
        [VentityFuncSpec("INITIAL", "Returns the initial value for the variable", "INITIAL(variable)", ObjectIdentifierType.ciVariable)]
        public static double INITIAL(string variable)
        {
            return Double.NaN;
        }
        
       
       

        /// <summary>
        /// Returns the value of the clock within the simulation, assuming the simulation is keeping track of calendar time
        /// </summary>
        /// <returns></returns>
        public static DateTime SimDate(DateTime currentSimDateTime)
        {
            return currentSimDateTime;
        }

        /// <summary>
        /// Return number with the current year for calendar time models
        /// </summary>
        /// <returns></returns>
        [VentityFuncSpec("SimulationYear", "Returns a number with the current year for calendar time models", "SimulationYear()", ObjectIdentifierType.ciSystemFunction)]
        public static double SimulationYear(DateTime currentSimDateTime)
        {
            return currentSimDateTime.Year;
        }

        /// <summary>
        /// Return number with the current month for calendar time models
        /// </summary>
        /// <returns></returns>
        [VentityFuncSpec("SimulationMonth", "Returns a number with the current month for calendar time models", "SimulationMonth()", ObjectIdentifierType.ciSystemFunction)]
        public static double SimulationMonth(DateTime currentSimDateTime)
        {
            return currentSimDateTime.Month;
        }

        /// <summary>
        /// Return number with the current day for calendar time models
        /// </summary>
        /// <returns></returns>
        [VentityFuncSpec("SimulationDay", "Returns a number with the current day for calendar time models", "SimulationDay()", ObjectIdentifierType.ciSystemFunction)]
        public static double SimulationDay(DateTime currentSimDateTime)
        {
            return currentSimDateTime.Day;
        }
       
        
       
        /// <summary>
        /// Returns a double from 0 to 1
        /// </summary>
        /// <returns></returns>
        [VentityFuncSpec("Random", "Returns a random double from 0 to 1.", ObjectIdentifierType.ciRandom)]
        public static double Random()
        {
            return RandomServer.Instance.DefaultChannel.NextDouble();            
        }

        /// <summary>
        /// RandomNormal(mean, stdev) : Returns a random double from a normal distribution.
        /// </summary>
        /// <param name="mean"></param>
        /// <param name="stddev"></param>
        /// <returns></returns>
        [VentityFuncSpec("RandomNormal", "RandomNormal(mean, stdev) : Returns a random double from 0 to 1.", "RandomNormal(mean, stdev)", ObjectIdentifierType.ciRandom)]
        public static double Random_Normal(double mean, double stddev )
        {
            if (Double.IsNaN(mean)) return Double.NaN;
            if (Double.IsNaN(stddev) ) return Double.NaN;
            if (stddev < 0) return Double.NaN;
            return RandomNormal.sample(mean, stddev);      
        }

        [VentityFuncSpec("RandomNormal_", "RandomNormal(mean, stdev, min, max) : Returns a random double from min to max.", "RandomNormal(mean, stdev, min, max)", ObjectIdentifierType.ciRandom)]
        public static double Random_Normal(double mean, double stddev, double min, double max)
        {
            double sample;

            if (double.IsNaN(mean)) return Double.NaN;
            if (double.IsNaN(stddev)) return Double.NaN;
            if (stddev < 0) return Double.NaN;

            // Samples outside [min, max] are redrawn up to 2000 times; if none fits, a uniform
            // draw over the range is returned instead.
            for (int i = 0; i < 2000; i++) {
                sample = RandomNormal.sample(mean, stddev);
                if (sample >= min && sample <= max) return sample;
            }                        
                       
            // These NaN checks only run after sampling has failed, because comparisons with NaN
            // bounds never succeed.
            if (Double.IsNaN(min) ) return Double.NaN;
            if (Double.IsNaN(max) ) return Double.NaN;

            return Random_Uniform(min, max);
        }

        /// <summary>
        /// RandomUniform(from,to) : Returns a random double from "from" to "to".
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        [VentityFuncSpec("RandomUniform", "RandomUniform(from,to) : Returns a random double from \"from\" to \"to\".", "RandomUniform(from,to)", ObjectIdentifierType.ciRandom)]
        public static double Random_Uniform(double from, double to)
        {
            double result = RandomServer.Instance.DefaultChannel.NextDouble();
            // A from value greater than to still works and gives a value between them; the upper
            // end is never reached.
            return (from + result * (to - from));
        }

      
        /// <summary>
        /// RandomBernoulli(probability) : Returns 1 if random is smaller than probability, otherwise returns 0.
        /// </summary>
        /// <param name="prob"></param>
        /// <returns></returns>
        [VentityFuncSpec("RandomBernoulli", "RandomBernoulli(probability) : Returns 1 if random is smaller than probability, otherwise returns 0.", "RandomBernoulli(probability)",ObjectIdentifierType.ciRandom)]
        public static double Random_Bernoulli(double prob)
        {
            if (Double.IsNaN(prob) ) return Double.NaN;
            // Probabilities outside [0, 1] are clamped to the nearer end rather than rejected.
            if (prob < 0) prob = 0;
            else if (prob > 1) prob = 1;
            return RandomBernoulli.sample(prob);
        }

        /// <summary>
        /// RandomBinomial(probability, N) : Returns Returns 1 if random is smaller than probability, otherwise returns 0, in n trials.
        /// </summary>
        /// <param name="prob"></param>
        /// <param name="trials"></param>
        /// <returns></returns>
        [VentityFuncSpec("RandomBinomial", "RandomBinomial(probability, N) : Returns Returns 1 if random is smaller than probability, otherwise returns 0, in n trials.", "RandomBinomial(probability, N)", ObjectIdentifierType.ciRandom)]
        public static double Random_Binomial(double prob, double trials)
        {
            double answer;
            try
            {
                // Invalid arguments and any exception thrown by the sampler both give NaN; a
                // fractional trial count is truncated.
                if (prob >= 0.0 && prob <= 1.0 && trials >= 1.0)
                    answer = RandomBinomial.sample(prob, (int)trials);
                else
                    answer = Double.NaN;
            }
            catch (Exception)
            {
                return Double.NaN;
            }
            return answer;
        }

        /// <summary>
        /// RandomPoisson(x, min, max) : RandomPoisson distribution.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        [VentityFuncSpec("RandomPoisson", "RandomPoisson(x, min, max) : RandomPoisson distribution.", "RandomPoisson(x, min, max)", ObjectIdentifierType.ciRandom)]
        public static double Random_Poisson(double x, double min, double max)
        {
            double answer, temp, candidate, NormalTmp;
            for (int i = 0; i < 2000; i++)
            {
                // For small means, uniform draws are multiplied until the product falls to exp(-x)
                // or below, and the count of multiplications is the sample.
                if (x < 12.0)
                {
                    answer = Math.Exp(-x);
                    candidate = -1;
                    NormalTmp = 1;

                    do
                    {
                        ++candidate;
                        NormalTmp *= RandomServer.Instance.DefaultChannel.NextDouble();
                    }
                    while (NormalTmp > answer);
                }
                else
                {
                    // For larger means, rejection sampling with a Cauchy-shaped comparison curve
                    // is used, which avoids the growing run time of the product method.
                    temp = Math.Sqrt(2.0 * x);
                    double logx = Math.Log(x);
                    answer = x * logx - RandomServer.Instance.gammln(x + 1.0);

                    while (true)
                    {
                        double Y, parenthesis;
                        Y = Math.Tan(Pi() * RandomServer.Instance.DefaultChannel.NextDouble() );
                        candidate = temp * Y + x;
                        // A NaN candidate, for example from a NaN mean, would otherwise loop forever,
                        // since the comparison with 0 is false and the acceptance test never runs.
                        if (Double.IsNaN(candidate))
                            return Double.NaN;
                        if (candidate >= 0.0)
                        {

                            candidate = Math.Floor(candidate);
                            parenthesis = 1.0 + Y * Y;
                            // The acceptance ratio is scaled by 0.9 so the comparison curve stays
                            // above the Poisson probabilities.
                            NormalTmp = 0.9 * parenthesis * Math.Exp(candidate * logx - RandomServer.Instance.gammln(candidate + 1.0) - answer);

                            if (!(RandomServer.Instance.DefaultChannel.NextDouble() > NormalTmp))
                                break;
                        }

                    }

                }

                // Draws outside [min, max] are retried up to 2000 times before falling back to a
                // uniform value in the range.
                if (candidate >= min && candidate <= max)
                    return candidate;
            }

            return Random_Uniform(min, max);
        }

        /// <summary>
        /// RandomPoisson(x) : RandomPoisson distribution.
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        [VentityFuncSpec("RandomPoisson_", "RandomPoisson(x) : RandomPoisson distribution.", "RandomPoisson(x)", ObjectIdentifierType.ciRandom)]
        public static double Random_Poisson(double x)
        {
            double answer, temp, candidate, NormalTmp;

            if (x < 12.0)
            {
                answer = Math.Exp(-x);
                candidate = -1;
                NormalTmp = 1;

                do
                {
                    ++candidate;
                    NormalTmp *= RandomServer.Instance.DefaultChannel.NextDouble();
                }
                while (NormalTmp > answer);
            }
            else
            {
                temp = Math.Sqrt(2.0 * x);
                double logx = Math.Log(x);
                answer = x * logx - RandomServer.Instance.gammln(x + 1.0);

                while (true)
                {
                    double Y, parenthesis;
                    Y = Math.Tan(Pi() * RandomServer.Instance.DefaultChannel.NextDouble());
                    candidate = temp * Y + x;
                    if (candidate < 0.0)
                        continue;
                    // A NaN candidate, for example from a NaN mean, would otherwise loop forever,
                    // since the comparison with 0 is false and the acceptance test never settles.
                    if (Double.IsNaN(candidate))
                        return Double.NaN;
                    {

                        candidate = Math.Floor(candidate);
                        parenthesis = 1.0 + Y * Y;
                        NormalTmp = 0.9 * parenthesis * Math.Exp(candidate * logx - RandomServer.Instance.gammln(candidate + 1.0) - answer);
                    }

                    if (!(RandomServer.Instance.DefaultChannel.NextDouble() > NormalTmp))
                        break;
                }
            }
            return candidate;
        }


        /// <summary>
        /// Alternate name for Random_Normal, as "."   used in some model subscripts creates a problem
        /// </summary>
        /// <param name="mean"></param>
        /// <param name="stddev"></param>
        /// <returns></returns>
        [VentityFuncSpec("RandomNormalx", "RandomNormal(mean, stdev) : Returns a random double from 0 to 1.", "RandomNormal(mean, stdev)", ObjectIdentifierType.ciRandom)]
        public static double Random_Normaxl(double mean, double stddev)
        {
            if (Double.IsNaN(mean)) return Double.NaN;
            if (Double.IsNaN(stddev) ) return Double.NaN;
            if (stddev < 0) return Double.NaN;
            return RandomNormal.sample(mean, stddev);
        }



        /// <summary>
        /// Returns a random index from the process list based on being initial or available
        /// The list of statuses can be modified to have more than status initial or available
        /// </summary>
        /// <param name="inputStatuses"></param>
        /// <returns></returns>
        public static int GetRandomSample(ProcessListStatus [] inputStatuses)
        {
            int index = -1;
            int numinputs = inputStatuses.Length;
            // An empty list returns -1, the same result as finding nothing usable.
            if (numinputs < 1) return -1;
            if (numinputs == 1)
            {
                switch (inputStatuses[0])
                {
                    case ProcessListStatus.InQueue:
                    case ProcessListStatus.Waiting:
                         return -1;
                    case ProcessListStatus.Initial:
                    case ProcessListStatus.Available:
                        return 0;
                }
            }

            // try to find an initial
            int ntries = 0;
            // Sampling is with replacement and limited to at most 10 draws, or to the list length
            // if shorter, so a usable entry can be missed; -1 then means none was found within the
            // allowed draws.
            int maxsamples = 10;

            // note - common practice is to ask for 5 samples from 1 to 5 in ModelML


            if (numinputs < maxsamples) maxsamples = numinputs;

            // do random sampling up to maxsamples tries

            while (true)
            {
                // NextDouble is below 1, so the index stays within 0 to numinputs - 1.
                index = (int)(RandomServer.Instance.DefaultChannel.NextDouble() * numinputs);

                switch (inputStatuses[index])
                {
                    case ProcessListStatus.Initial:
                    case ProcessListStatus.Available:
                        return index;
                }
                ntries++;
                if (ntries >= maxsamples) break;
            }

            // could not find a preferred status

            return -1;
        }


        /// <summary>
        /// Returns a random index from the process list based on being initial or available.
        /// Provides a list of statuses, cumulative weights and total weights
        /// Note: order is by index in the table to provide the widest spread of samples.
        /// </summary>
        /// <param name="inputStatuses"></param>
        /// <param name="cumulativeWeights"></param>
        /// <param name="totalWeight"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static int GetRandomWeightedSample(ProcessListStatus[] inputStatuses, double[] cumulativeWeights, double totalWeight, int count)
        {
            int tries = 0;

            // Try selecting at random the user specified cumulative weights (no more than 3 times and no more than "count")
            int ntries = 3;

            // The number of attempts is the smaller of 3 and count.
            if (count < ntries) ntries = count;            

            // Each attempt begins at the index proportional to the random number and walks to the
            // cumulative-weight bucket that contains r.
            while (tries++ < ntries)
            {
                // get a random number
                double rand = RandomServer.Instance.DefaultChannel.NextDouble();

                // adjust it persuant to the cumulative weights at the sample points
                double r = totalWeight * rand;

                // use the index in table as the first estimate of where this samples belongs

                int i = (int)(count * rand);

                // backtrack to the first index whose value is NOT greater than r
                // this index is a candidate selection for samplepoint[i], samplepoint[i+1],...
                // which will be tried next as candidates

                if (cumulativeWeights[i] > r)
                {
                    if (i > 0)
                        while (cumulativeWeights[i - 1] > r)
                        {
                            // Walking down stops at index 0, so the backward search stays in
                            // bounds.
                            i--;
                            if (i == 0) break;
                        }
                }
                else
                    while (cumulativeWeights[i] < r)
                        i++;

                switch (inputStatuses[i])
                {
                    case ProcessListStatus.Initial:
                    case ProcessListStatus.Available:
                        return i;                        
                }
            }          

            return -1;
        }

        //   1  SMOOTH(,[Delay Time],[Initial Value])
        [VentityFuncSpec("SMOOTHI", "Returns an exponential smooth of the input", "SMOOTHI(input, delay time, initial value)", ObjectIdentifierType.ciDelay)]
        public static double SMOOTHI(double input,double delaytime, double initialvalue)
        {
            // The interpreter computes smoothing, delays, trend, NPV and ActiveInitial itself;
            // these bodies return NaN only to fill in the signature.
            return double.NaN;
        }

        // 2 SMOOTH(Input stream, Delay time) = SMOOTHI(Input stream, Delay time, Input (0))

        [VentityFuncSpec("SMOOTH", "Returns an exponential smooth of the input", "SMOOTH(input, delay time)", ObjectIdentifierType.ciDelay)]
        public static double SMOOTH(double input, double delaytime)
        {
            return double.NaN;
        }


        // 3  SMOOTH3I(Input stream, Delay time, Initial value)
        [VentityFuncSpec("SMOOTH3I", "Returns an exponential smooth of the input", "SMOOTH3I(input, delay time, initial value)", ObjectIdentifierType.ciDelay)]
        public static double SMOOTH3I(double input, double delaytime, double initialvalue)
        {
            return double.NaN;
        }

        //   4 SMOOTH 3 as in SMOOTH3I(Input stream, Delay time, Input (0))

        [VentityFuncSpec("SMOOTH3", "Returns an exponential smooth of the input", "SMOOTH3(input, delay time)", ObjectIdentifierType.ciDelay)]
        public static double SMOOTH3(double input, double delaytime)
        {
            return double.NaN;
        }

        //  6 DELAY1I(Input stream, Delay time, Initial value)
        [VentityFuncSpec("DELAY1", "Returns an exponential delay of the input", "DELAY1(input, delay time)", ObjectIdentifierType.ciDelay)]
        public static double DELAY1(double input, double delaytime)
        {
            return double.NaN;
        }


        //  7  DELAY3I(Input stream, Delay time, Initial value)
        [VentityFuncSpec("DELAY3", "Returns an exponential delay of the input", "DELAY3(input, delay time)", ObjectIdentifierType.ciDelay)]
        public static double DELAY3(double input, double delaytime)
        {
            return double.NaN;
        }

        // 8 DELAY1 removes intial from DELAY1I
       
        [VentityFuncSpec("DELAY1I", "Returns an exponential delay of the input", "DELAY1I(input, delay time, initial Value)", ObjectIdentifierType.ciDelay)]
        public static double DELAY1I(double input, double delaytime, double initialvalue)
        {
            return double.NaN;
        }

        //   8 DELAY3 removes intial from DELAY3I
        [VentityFuncSpec("DELAY3I", "Returns an exponential delay of the input", "DELAY3I(input, delay time, initial Value)", ObjectIdentifierType.ciDelay)]
        public static double DELAY3I(double input, double delaytime, double initialvalue)
        {
            return double.NaN;
        }
        // 9 FORECAST(Input stream, Average time, Horizon)
        [VentityFuncSpec("FORECAST", "Returns a forecast based on past trends", "FORECAST(input, average time, horizon)", ObjectIdentifierType.ciDelay)]
        public static double FORECAST(double input, double averagetime, double horizon)
        {
            return double.NaN;
        }

        //    10 TREND(Input stream, Average time, Initial value)

        [VentityFuncSpec("TREND", "Simple Trend Calculation", "TREND(input, average time, initial value)", ObjectIdentifierType.ciDelay)]
        public static double TREND(double input, double averagetime, double initialvalue)
        {
            return double.NaN;
        }

        //   11 TRND(Input,Time to perceive trend, Time to establish reference condition, initial trend, ratio of perception to recognition time)
        [VentityFuncSpec("TRND", "Perceived conditon trend", 
                    "TRND(Input,Time to perceive trend, Time to establish reference condition, initial trend, ratio of perception to recognition time)", ObjectIdentifierType.ciDelay)]
        public static double TRND(double input, double timetoperceivetrend, double timetoestablishreference, double initialtrend, double rationofperceptiontorecognitiontime)
        {
            return double.NaN;
        }


        /// 13 NPV(Input Stream, Discount Rate, Initial Value, Factor)

        [VentityFuncSpec("NPV", "Net Present Value", "NPV(Input Stream, Discount Rate, Initial Value, Factor)", ObjectIdentifierType.ciDelay)]
        public static double NPV(double stream, double discountrate, double initialvalue, double factor)
        {
            return double.NaN;
        }

        /// 14  NPVE same as NPV with EOP flag set
        [VentityFuncSpec("NPVE", "Net Present Value (end of period)", "NPVE(Input Stream, Discount Rate, Initial Value, Factor)", ObjectIdentifierType.ciDelay)]
        public static double NPVE(double stream, double discountrate, double initialvalue, double factor)
        {
            return double.NaN;
        }

        /// 16 ActiveInitial(main expression, initial expression) 
        [VentityFuncSpec("ActiveInitial", "", "ActiveInitial(main expression, initial expression)", ObjectIdentifierType.ciDelay)]
        public static double ActiveInitial(double mainexpression, double initialexpression)
        {
            return double.NaN;
        }

        /////////////////////////// Lookup Functions /////////////////////////////////////////////////

        /// <summary>
        /// Returns true if the entity is found in the specified collection
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="entitykey"></param>
        /// <returns></returns>
        public static bool EntityExists(VE_EntityTypeBase collection, string entitykey)
        {
            RuntimeModel rm = collection.MyRuntimeModel;
            StringManager sm = rm.MyStringManager;
            // Each key string is turned into its string index before the UID is looked up, so the
            // key order must match the order used when the entity was registered.
            uint uid = rm.MyUIDManager.FindUID(sm.GetStringIndex(entitykey) );
            return collection.Contains(uid);
        }

        public static bool EntityExists(VE_EntityTypeBase collection, string entitykey1, string entitykey2)
        {
            RuntimeModel rm = collection.MyRuntimeModel;
            StringManager sm = rm.MyStringManager;
            uint uid = rm.MyUIDManager.FindUID(sm.GetStringIndex(entitykey1), sm.GetStringIndex(entitykey2));
            return collection.Contains(uid);
        }

        public static bool EntityExists(VE_EntityTypeBase collection, string entitykey1, string entitykey2, string entitykey3)
        {
            RuntimeModel rm = collection.MyRuntimeModel;
            StringManager sm = rm.MyStringManager;
            uint uid = rm.MyUIDManager.FindUID(sm.GetStringIndex(entitykey1), sm.GetStringIndex(entitykey2), sm.GetStringIndex(entitykey3));
            return collection.Contains(uid);
        }

        public static bool EntityExists(VE_EntityTypeBase collection, string entitykey1, string entitykey2, string entitykey3, string entitykey4)
        {
            RuntimeModel rm = collection.MyRuntimeModel;
            StringManager sm = rm.MyStringManager;
            uint uid = rm.MyUIDManager.FindUID(sm.GetStringIndex(entitykey1), sm.GetStringIndex(entitykey2), sm.GetStringIndex(entitykey3), sm.GetStringIndex(entitykey4));
            return collection.Contains(uid);
        }

        /// <summary>
        /// Returns true if the entity is found in the specified collection
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        [VentityFuncSpec("EntityExists", "Returns true if the entity is a member of the collection", "EntityExists(collection,entitykey)", ObjectIdentifierType.ciFunction)]
        public static bool EntityExists(VE_EntityTypeBase collection, double key)
        {
            RuntimeModel rm = collection.MyRuntimeModel;                        
            // A fractional key is truncated to an int before the UID lookup.
            uint uid  = rm.MyUIDManager.FindUID((int)key);
            return collection.Contains(uid);
        }

        public static bool EntityExists(VE_EntityTypeBase collection, double key1, double key2)
        {          
            RuntimeModel rm = collection.MyRuntimeModel;
            try
            {
                // Lookup failures are caught and reported as "not found", unlike the single-key
                // forms, which let exceptions escape.
                uint uid = rm.MyUIDManager.FindUID((int)key1, (int)key2);
                return collection.Contains(uid);
            }
            catch (Exception)
            {
                //use to debug.  Entity not found.
            }
            return false;
        }

        public static bool EntityExists(VE_EntityTypeBase collection, double key1, double key2, double key3)
        {
            RuntimeModel rm = collection.MyRuntimeModel;
            try
            {
                uint uid = rm.MyUIDManager.FindUID((int)key1, (int)key2, (int)key3);
                return collection.Contains(uid);
            }
            catch (Exception)
            {
                //use to debug.  Entity not found.
            }
            return false;
        }

        public static bool EntityExists(VE_EntityTypeBase collection, double key1, double key2, double key3, double key4)
        {
            try
            {
                RuntimeModel rm = collection.MyRuntimeModel;
                uint uid = rm.MyUIDManager.FindUID((int)key1, (int)key2, (int)key3, (int)key4);
                return collection.Contains(uid);
            }
            catch (Exception)
            {
                //use to debug.  Entity not found.
            }
            return false;
        }

        public static bool EntityExists(VE_EntityTypeBase entity)
        {
            if (entity == null) return false;            
            return true;
        }


        /// <summary>
        /// Returns the maximimum lookup value in the table
        /// </summary>
        [VentityFuncSpec("LookupMaxValue", "Returns the maximimum lookup value in the table", "LookupMaxValue(tablename)", ObjectIdentifierType.ciLookupResult)]
        public static void LookupMaxValue()
        {
            // does nothing here, the result will be filled in by the interpreter
            // not worth doing the reflection and naming conventions to get a good stack trace name.
        }

        /// <summary>
        /// Returns the minimimum lookup value in the table
        /// </summary>
        [VentityFuncSpec("LookupMinValue", "Returns the minimimum lookup value in the table", "LookupMinValue(tablename)", ObjectIdentifierType.ciLookupResult)]
        public static void LookupMinValue()
        {
            // does nothing here, the result will be filled in by the interpreter
            // not worth doing the reflection and naming conventions to get a good stack trace name.
        }

        /// <summary>
        /// Returns the area under the table
        /// </summary>
        [VentityFuncSpec("LookupArea", "Returns the area under in the selected portion table", "LookupArea(tablename)", ObjectIdentifierType.ciLookupResult)]
        public static void LookupArea()
        {
            // does nothing here, the result will be filled in by the interpreter
            // not worth doing the reflection and naming conventions to get a good stack trace name.
        }

        /// <summary>
        /// Returns the maximimum lookup value in the table
        /// </summary>
        [VentityFuncSpec("LookupMaxValueByRange", "Returns the maximimum lookup value in the table", "LookupMaxValueByRange(tablename, from , to)", ObjectIdentifierType.ciLookupResult)]
        public static void LookupMaxValueByRange()
        {
            // does nothing here, the result will be filled in by the interpreter
            // not worth doing the reflection and naming conventions to get a good stack trace name.
        }

        /// <summary>
        /// Returns the minimimum lookup value in the table
        /// </summary>
        [VentityFuncSpec("LookupMinValueByRange", "Returns the minimimum lookup value in the table", "LookupMinValueByRange(tablename, from , to)", ObjectIdentifierType.ciLookupResult)]
        public static void LookupMinValueByRange()
        {
            // does nothing here, the result will be filled in by the interpreter
            // not worth doing the reflection and naming conventions to get a good stack trace name.
        }

        /// <summary>
        /// Returns the area under in the selected portion table
        /// </summary>
        [VentityFuncSpec("LookupAreaByRange", "Returns the area under in the selected portion table", "LookupAreaByRange(tablename, from, to)", ObjectIdentifierType.ciLookupResult)]
        public static void LookupAreaByRange()
        {
            // does nothing here, the result will be filled in by the interpreter
            // not worth doing the reflection and naming conventions to get a good stack trace name.
        }

        /// <summary>
        /// Returns the first x value for an answer        
        /// </summary>
        [VentityFuncSpec("LookupInvert", "Returns the first x value for an answer ", "LookupInvert(tablename,x)", ObjectIdentifierType.ciLookupResult)]
        public static void LookupInvert()
        {
            // does nothing here, the result will be filled in by the interpreter
            // not worth doing the reflection and naming conventions to get a good stack trace name.
        }

        /// <summary>
        /// Returns the slope at the x input
        /// </summary>
        [VentityFuncSpec("LookupSlope", "Returns the slope at the x input", "LookupSlope(tablename,x)", ObjectIdentifierType.ciLookupResult)]
        public static void LookupSlope()
        {
            // does nothing here, the result will be filled in by the interpreter
            // not worth doing the reflection and naming conventions to get a good stack trace name.
        }

        /// <summary>
        /// Returns the lookup value, extrapolating if necessary
        /// </summary>
        [VentityFuncSpec("LookupExtrapolate", "Returns the lookup value, extrapolating if necessary", "LookupExtrapolate(tablename,x)", ObjectIdentifierType.ciLookupResult)]
        public static void LookupExtrapolate()
        {
            // does nothing here, the result will be filled in by the interpreter
            // not worth doing the reflection and naming conventions to get a good stack trace name.
        }

        /// <summary>
        /// Returns the lookup value, NaN if input outside of table limits
        /// </summary>
        [VentityFuncSpec("LookupBounded", "Returns the lookup value, NaN if input outside of table limits", "LookupBounded(tablename,x)", ObjectIdentifierType.ciLookupResult)]
        public static void LookupLimitCheck()
        {
            // does nothing here, the result will be filled in by the interpreter
            // not worth doing the reflection and naming conventions to get a good stack trace name.
        }

        /// <summary>
        /// Returns the lookup value for the table entry less than or equal to the input
        /// </summary>
        /// <param name="table"></param>
        /// <param name="x"></param>
        [VentityFuncSpec("LookupBackward", "Returns the lookup value for the table entry less than or equal to the input ", "LookupBackward(tablename,x)", ObjectIdentifierType.ciLookupResult)]
        public static void LookupBackward(object table, double x)
        {
            // does nothing here, the result will be filled in by the interpreter
            // not worth doing the reflection and naming conventions to get a good stack trace name.
        }

        /// <summary>
        /// Returns the lookup value for the table entry greater than or equal to the input
        /// </summary>
        [VentityFuncSpec("LookupForward", "Returns the lookup value for the table entry greater than or equal to the input ", "LookupForward(tablename,x)", ObjectIdentifierType.ciLookupResult)]
        public static void LookupForward()
        {
            // does nothing here, the result will be filled in by the interpreter
            // not worth doing the reflection and naming conventions to get a good stack trace name.
        }

        /// <summary>
        /// Computed once: 1 divided by the square root of 2 pi, about 0.3989, the peak height of a
        /// standard normal density.
        /// </summary>
        private static double likelihoodconstant = 1.0 / Math.Sqrt(2.0 * Math.PI); 

        /// <summary>
        /// Returns the cumulative normal distribution probability for a value.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="mean"></param>
        /// <param name="standardDeviation"></param>
        /// <returns></returns>
        [VentityFuncSpec("NormalCDF", "NormalCDF(value,mean,standardDeviation): Cumulative probability normal distribution", "NormalCDF(value, mean, standardDeviation)", ObjectIdentifierType.ciFunction)]
        public static double NormalCDF(double value, double mean, double standardDeviation)
        {
            // A zero or negative spread is treated as a point mass at the mean: the result is 1 at
            // or above the mean and 0 below it.
            if (standardDeviation <= 0.0) 
            {
                if (value >= mean)
                    return 1.0;
                else
                    return 0.0;
            }
            // The normalized distance is scaled by 100 so that each table entry covers 0.01
            // standard deviations; for example value 11, mean 10, sd 2 gives absVal 50, so JLow is
            // 50 and R is 0.
            double absVal = Math.Abs((value - mean) * 100.0 / standardDeviation);
            int JLow = (int)absVal;
            // Beyond 5 standard deviations the result is treated as 0 or 1; the cut at 500 keeps
            // JLow + 2 within the table, which has 504 entries (indices 0 to 503). absVal is
            // tested, since a distance too large for an int casts to a negative JLow.
            if (absVal >= 501)
            {
                if (value < mean)
                    return 0.0;
                else
                    return 1.0;
            }

            // R is the fractional position between entries JLow and JLow + 1, in the range [0, 1).
            double R = absVal - JLow;
            double R2 = 1.0 - R;
            double ZValue = CumulativeDensityTable[JLow];
            double ZUp = CumulativeDensityTable[JLow + 1];
            double ZHigh = CumulativeDensityTable[JLow + 2];
            // Three neighbouring table entries are used so the interpolation can bend with the
            // curve instead of following a straight line between two points.
            double ZUpZLow = ZUp - ZValue;
            double ZHighZUp = ZHigh - ZUp;
            double ZQuad = (ZUpZLow + ZHighZUp) / 2.0;
            double ZLin = ZUpZLow - ZQuad;
            // At R = 0 this adds nothing, so the result is exactly the table entry; at R = 1 it
            // adds ZQuad + ZLin, which equals ZUp - ZValue, landing exactly on the next entry.
            double ZInt = R * ZQuad + ZLin * (1.0 - R2 * R2);
            ZValue = ZValue + ZInt;

            //  NOTE THAT ZVALUE IS THE VALUE OF THE CUMULATIVE PROB. FOR THE 
            //  ARGUMENT ABS((X-MEAN)/STDEV)    HENCE, IF X<MEAN THEN ZVALUE MUST BE 
            //  SUBTRACTED FROM 1.

            if (value > mean)
                return ZValue;
            else
                return 1.0 - ZValue;
        }

        /// <summary>
        /// Returns the normal distribution probability for a set of points.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="mean"></param>
        /// <param name="standardDeviation"></param>
        /// <param name="minrange"></param>
        /// <param name="maxrange"></param>
        /// <returns></returns>
        [VentityFuncSpec("NormalCDF_", "NormalCDF(value,mean,standardDeviation, minrange, maxrange): Cumulative probability normal distribution with the specified rang", "NormalCDF(value, mean, standardDeviation, minrange, maxrange)", ObjectIdentifierType.ciFunction)]
        public static double NormalCDF(double value, double mean, double standardDeviation, double minrange, double maxrange)
        {
            // typical use of NormalCDF(value,mean,standardDeviation, min=mean-sd, max = mean+sd)
            double lowprob = NormalCDF(minrange, mean, standardDeviation);
            // When the range is empty or reversed, the probability mass inside it is zero or
            // negative, and NaN is returned instead of dividing by it.
            double totalprob = NormalCDF(maxrange, mean, standardDeviation) - lowprob;  
            if (totalprob <= 0.0)
                return Double.NaN;
            else
              return (NormalCDF(value, mean, standardDeviation) - lowprob) / totalprob;  // scaled to the range between the max and min
        }

     
        /// <summary>
        /// Returns the probability that numbers will be drawn from a 
        /// normal distribution given the mean and standard deviation.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="mean"></param>
        /// <param name="standardDeviation"></param>
        /// <returns></returns>
        [VentityFuncSpec("NormalLikelihood", "NormalLikelihood(value,mean,standardDeviation): Likelihood within a normal distribution", "NormalLikelihood(value, mean, standardDeviation)", ObjectIdentifierType.ciFunction)]
        public static double NormalLikelihood(double value, double mean, double standardDeviation)
        {
            double distfromzero = value - mean;
            // This is the normal density, written with exp(z squared / 2) in the denominator; a
            // standard deviation of zero gives NaN or infinity, with no guard.
            return (likelihoodconstant) /(standardDeviation *  Math.Exp( distfromzero*distfromzero / (standardDeviation * standardDeviation)/2.0));
        }


        [VentityFuncSpec("NormalLikelihood_", "NormalLikelihood(value,mean,standardDeviation, minrange, maxrange): Likelihood within a normal distribution with the specified range", "NormalLikelihood(value, mean, standardDeviation, minrange, maxrange)", ObjectIdentifierType.ciFunction)]
        public static double NormalLikelihood(double value, double mean, double standardDeviation, double minrange, double maxrange)
        {
            double lowprob = NormalCDF(minrange, mean, standardDeviation);
            double totalprob = NormalCDF(maxrange, mean, standardDeviation) - lowprob;
            if (totalprob <= 0.0)
                return Double.NaN;
            else
                return (NormalLikelihood(value, mean, standardDeviation) ) / totalprob;  // scaled to the range between the max and min
        }

        /// <summary>
        /// Returns the natural log of the gamma function of x, or NaN if it cannot be computed
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        [VentityFuncSpec("GammaLn", "Returns the natural log of the gamma function of x.", ObjectIdentifierType.ciFunction)]
        public static double GammaLn(double x)
        {
            try
            {
                // Exceptions from Math.NET Numerics are turned into NaN so a model formula keeps
                // running.
                return SpecialFunctions.GammaLn(x);
            }
            catch (Exception)
            {
                return Double.NaN;
            }
        }

        /// <summary>
        /// Combines the strings separated by a space
        /// </summary>
        /// <param name="s1"></param>
        /// <param name="s2"></param>
        /// <returns></returns>
        [VentityFuncSpec("Combine", "Combines 2 to 4 strings delimited by a space.", "Combine(value1, value2)", ObjectIdentifierType.ciStringFunction)]
        public static string Combine(string s1, string s2)
        {
            // Null arguments become empty strings in concatenation, so the separating spaces
            // remain.
            return s1 + " " + s2;
        }

        public static string Combine(string s1, string s2, string s3)
        {
            return s1 + " " + s2 + " " + s3;
        }

        public static string Combine(string s1, string s2, string s3, string s4)
        {
            return s1 + " " + s2 + " " + s3 + " " + s4;
        }

        /// <summary>
        /// Combines the strings separated by the delimiter
        /// </summary>
        /// <param name="delimiter"></param>
        /// <param name="s1"></param>
        /// <param name="s2"></param>
        /// <returns></returns>
        [VentityFuncSpec("CombineWithDelimiter", "Combines 2 to 4 strings delimited by a space.", "CombineWithDelimiter(\"delimiter\",value1, value2)", ObjectIdentifierType.ciStringFunction)]
        public static string CombineWithDelimiter(string delimiter, string s1, string s2)
        {
            return s1 + delimiter + s2;
        }

        public static string CombineWithDelimiter(string delimiter, string s1, string s2, string s3)
        {
            return s1 + delimiter + s2 + delimiter + s3;
        }

        public static string CombineWithDelimiter(string delimiter, string s1, string s2, string s3, string s4)
        {
            return s1 + delimiter + s2 + delimiter + s3 + delimiter + s4;
        }

        /// <summary>
        /// Joins the strings without any spacing
        /// </summary>
        /// <param name="s1"></param>
        /// <param name="s2"></param>
        /// <returns></returns>
        [VentityFuncSpec("Concatenate", "Combines 2 to 4 strings without any spacing", "Concatenate(value1, value2)", ObjectIdentifierType.ciStringFunction)]
        public static string Concatenate(string s1, string s2)
        {
            return s1 + s2;
        }

        public static string Concatenate(string s1, string s2, string s3)
        {
            return s1 + s2 + s3;
        }

        public static string Concatenate(string s1, string s2, string s3, string s4)
        {
            return s1 + s2 + s3 + s4;
        }

        /// <summary>
        /// Rounds the value to the nearest integer and returns it as a string
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [VentityFuncSpec("RoundToString", "Rounds the value to the nearest integer and converts to a string", "RoundToString(value)", ObjectIdentifierType.ciFunction)]
        public static string RoundToString(double value)
        {
            // Midpoints round to the even neighbour, and ToString uses the current culture's
            // number format.
            return Math.Round(value, 0).ToString();
        }
       

        /// <summary>
        /// Entry k holds the cumulative standard normal probability at k / 100 standard deviations;
        /// entry 0 is 0.5, the value at the mean.
        /// </summary>
        private static readonly double[] CumulativeDensityTable = {
                0.5,
                0.503989379, 0.507978354, 0.511966527, 0.515953499, 0.519938873,
                0.523922253, 0.52790324, 0.53188144, 0.535856456, 0.539827896,
                0.543795334, 0.54775847, 0.551716823, 0.555670033, 0.559617712,
                0.563559473, 0.567494933, 0.571423709, 0.57534542, 0.579259687,
                0.583166134, 0.587064387, 0.590954073, 0.594834824, 0.598706274,
                0.602568057, 0.606419814, 0.610261186, 0.614091818, 0.617911357,
                0.621719457, 0.62551577, 0.629299955, 0.633071673, 0.63683059,
                0.640576374, 0.644308699, 0.64802724, 0.651731677, 0.655421697,
                0.659096986, 0.662757237, 0.666402148, 0.67003142, 0.673644759,
                0.677241874, 0.680822481, 0.684386299, 0.687933051, 0.691462467,
                0.694974281, 0.698468229, 0.701944056, 0.705401511, 0.708840345,
                0.712260318, 0.715661192, 0.719042736, 0.722404724, 0.725746935,
                0.729069152, 0.732371166, 0.73565277, 0.738913765, 0.742153956,
                0.745373154, 0.748571176, 0.751747842, 0.754902979, 0.758036422,
                0.761148006, 0.764237576, 0.767304982, 0.770350076, 0.77337272,
                0.776372779, 0.779350124, 0.782304631, 0.785236183, 0.788144666,
                0.791029974, 0.793892006, 0.796730665, 0.799545861, 0.802337508,
                0.805105527, 0.807849842, 0.810570386, 0.813267094, 0.815939908,
                0.818588775, 0.821213646, 0.82381448, 0.826391238, 0.828943888,
                0.831472403, 0.83397676, 0.836456943, 0.838912939, 0.84134474,
                0.843752345, 0.846135756, 0.84849498, 0.850830029, 0.853140919,
                0.855427672, 0.857690314, 0.859928875, 0.86214339, 0.864333898,
                0.866500433, 0.868643073, 0.870761839, 0.872856799, 0.874928011,
                0.876975542, 0.878999459, 0.880999834, 0.882976744, 0.884930268,
                0.886860491, 0.888767499, 0.890651383, 0.892512238, 0.894350161,
                0.896165253, 0.897957619, 0.899727366, 0.901474606, 0.903199451,
                0.904902018, 0.906582427, 0.908240802, 0.909877266, 0.911491948,
                0.913084979, 0.914656492, 0.916206622, 0.917735507, 0.919243289,
                0.920730109, 0.922196112, 0.923641445, 0.925066257, 0.9264707,
                0.927854925, 0.929219087, 0.930563344, 0.931887852, 0.933192771,
                0.934478263, 0.93574449, 0.936991617, 0.938219807, 0.939429229,
                0.94062005, 0.941792438, 0.942946563, 0.944082597, 0.945200711,
                0.946301077, 0.94738387, 0.948449263, 0.949497431, 0.950528549,
                0.951542794, 0.952540341, 0.953521368, 0.954486051, 0.955434568,
                0.956367097, 0.957283815, 0.958184901, 0.959070532, 0.959940886,
                0.960796142, 0.961636477, 0.962462069, 0.963273096, 0.964069734,
                0.964852162, 0.965620555, 0.966375089, 0.967115942, 0.967843287,
                0.9685573, 0.969258155, 0.969946026, 0.970621086, 0.971283507,
                0.971933461, 0.972571119, 0.97319665, 0.973810244, 0.97441201,
                0.975002175, 0.975580885, 0.976148306, 0.976704602, 0.977249938,
                0.977784475, 0.978308376, 0.978821799, 0.979324905, 0.979817852,
                0.980300797, 0.980773894, 0.981237299, 0.981691164, 0.982135643,
                0.982570884, 0.982997038, 0.983414253, 0.983822675, 0.984222449,
                0.98461372, 0.984996631, 0.985371321, 0.985737932, 0.986096601,
                0.986447466, 0.986790661, 0.987126322, 0.98745458, 0.987775567,
                0.988089412, 0.988396244, 0.988696189, 0.988989373, 0.989275919,
                0.98955595, 0.989829586, 0.990096947, 0.99035815, 0.990613313,
                0.990862548, 0.991105971, 0.991343692, 0.991575823, 0.991802471,
                0.992023745, 0.992239749, 0.992450589, 0.992656367, 0.992857185,
                0.993053143, 0.993244339, 0.993430871, 0.993612833, 0.99379032,
                0.993963425, 0.99413224, 0.994296853, 0.994457354, 0.99461383,
                0.994766365, 0.994915046, 0.995059954, 0.995201171, 0.995338778,
                0.995472853, 0.995603474, 0.995730718, 0.995854658, 0.995975369,
                0.996092924, 0.996207393, 0.996318845, 0.996427351, 0.996532977,
                0.996635789, 0.996735852, 0.996833231, 0.996927987, 0.997020181,
                0.997109875, 0.997197128, 0.997281977, 0.997364539, 0.997444809,
                0.997522864, 0.997598756, 0.997672537, 0.99774426, 0.997813974,
                0.99788173, 0.997947576, 0.998011558, 0.998073724, 0.99813412,
                0.998192789, 0.998249775, 0.998305122, 0.998358871, 0.998411062,
                0.998461736, 0.998510932, 0.998558689, 0.998605044, 0.998650033,
                0.998693692, 0.998736057, 0.998777162, 0.99881704, 0.998855724,
                0.998893246, 0.998929637, 0.998964929, 0.998999149, 0.999032329,
                0.999064496, 0.999095677, 0.999125901, 0.999155194, 0.999183581,
                0.999211088, 0.99923774, 0.99926356, 0.999288571, 0.999312798,
                0.999336262, 0.999358984, 0.999380986, 0.999402289, 0.999422914,
                0.999442878, 0.999462202, 0.999480905, 0.999499004, 0.999516517,
                0.999533462, 0.999549856, 0.999565714, 0.999581052, 0.999595887,
                0.999610233, 0.999624105, 0.999637518, 0.999650485, 0.999663019,
                0.999675135, 0.999686844, 0.99969816, 0.999709094, 0.999719659,
                0.999729865, 0.999739724, 0.999749247, 0.999758445, 0.999767327,
                0.999775903, 0.999784184, 0.999792178, 0.999799895, 0.999807344,
                0.999814533, 0.99982147, 0.999828164, 0.999834623, 0.999840854,
                0.999846865, 0.999852663, 0.999858254, 0.999863647, 0.999868846,
                0.999873859, 0.999878692, 0.999883351, 0.999887842, 0.99989217,
                0.999896341, 0.999900359, 0.999904232, 0.999907962, 0.999911555,
                0.999915017, 0.99991835, 0.99992156, 0.999924651, 0.999927628,
                0.999930493, 0.999933251, 0.999935906, 0.999938461, 0.999940919,
                0.999943285, 0.999945562, 0.999947752, 0.999949858, 0.999951884,
                0.999953833, 0.999955707, 0.999957509, 0.999959242, 0.999960908,
                0.999962509, 0.999964048, 0.999965527, 0.999966948, 0.999968318,
                0.999969626, 0.999970887, 0.999972098, 0.999973261, 0.999974378,
                0.999975451, 0.999976481, 0.99997747, 0.99997842, 0.999979331,
                0.999980206, 0.999981046, 0.999981852, 0.999982625, 0.999983367,
                0.999984078, 0.999984761, 0.999985416, 0.999986044, 0.999986646,
                0.999987223, 0.999987777, 0.999988308, 0.999988817, 0.999989304,
                0.999989772, 0.99999022, 0.999990649, 0.99999106, 0.999991454,
                0.999991831, 0.999992193, 0.999992539, 0.99999287, 0.999993188,
                0.999993492, 0.999993783, 0.999994061, 0.999994326, 0.999994583,
                0.999994827, 0.999995061, 0.999995284, 0.999995498, 0.999995703,
                0.999995898, 0.999996086, 0.999996264, 0.999996436, 0.999996599,
                0.999996756, 0.999996905, 0.999997048, 0.999997185, 0.999997315,
                0.99999744, 0.999997559, 0.999997673, 0.999997782, 0.999997885,
                0.999997985, 0.999998079, 0.99999817, 0.999998256, 0.999998339,
                0.999998417, 0.999998492, 0.999998564, 0.999998632, 0.999998698,
                0.99999876, 0.999998819, 0.999998876, 0.99999893, 0.999998982,
                0.999999031, 0.999999078, 0.999999122, 0.999999165, 0.999999206,
                0.999999244, 0.999999281, 0.999999316, 0.99999935, 0.999999382,
                0.999999412, 0.999999441, 0.999999469, 0.999999495, 0.99999952,
                0.999999544, 0.999999567, 0.999999588, 0.999999609, 0.999999628,
                0.999999647, 0.999999665, 0.999999682, 0.999999698, 0.999999713,
                0.999999727, 0.999999741, 0.999999754, 0.999999767, 0.999999779,
                0.99999979, 0.999999801, 0.999999811, 0.999999821};

    }
}
