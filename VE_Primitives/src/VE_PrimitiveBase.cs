/*
 * Static properties, shared by every primitive, hold the run-time model's current time slice,
 * slice count, time stamp and simulated date.
 */
using System;

namespace VE_Primitives
{
     public class VE_PrimitiveBase
    {
        public static int RTModel_CurrentTimeSlice { set; get; }
        public static int RTModel_NumberOfTimeSlices { set; get; }
        public static double RTModel_CurrentTimeStamp { set; get; }

        public static DateTime RTModel_CurrentSimDateTime { set; get; }
    }
}
