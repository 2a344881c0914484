using System;
using System.Collections.Generic;
using System.Linq;
using VE_Primitives.Entity;
using VentityGlobals;

namespace VE_Primitives.Model
{
    /// <summary>
    /// Instantiate Data Entities
    /// </summary>
    public class DataEntityInstantiator
    {
        /// <summary>
        /// Model.
        /// </summary>
        public RuntimeModel MyRuntimeModel { get; set; }


        /// <summary>
        /// The Data Entities.
        /// </summary>
        public IEnumerable<IModelTimeSeriesData> TimeSeriesData { get; set; }



        /// <summary>
        /// Time to data entity
        /// </summary>
        private Dictionary<double, List<Object[]>> mapRelativeTimeAttributes = new Dictionary<double, List<object[]>>();

        /// <summary>
        /// For using runtime calendartime dates in getting the data when it changes
        /// </summary>
           private Dictionary<DateTime, List<Object[]>> mapCalendarTimeAttributes = new Dictionary<DateTime, List<object[]>>();


        /// <summary>
        /// Construct
        /// </summary>
        /// <param name="model"></param>
        /// <param name="timeSeriesData"></param>
        public DataEntityInstantiator(IRuntimeModel model, IEnumerable<IModelTimeSeriesData> timeSeriesData)
        {
            // Because of the as cast, a model that is not a RuntimeModel leaves MyRuntimeModel
            // null, and later calls fail on it.
            MyRuntimeModel = model as RuntimeModel;
            TimeSeriesData = timeSeriesData;
        }

        /// <summary>
        /// Preload Data Entities   For when runtime is in relative time
        /// </summary>
        /// <returns></returns>
        public double InstantiateDataEntities_RelativeTime()
        {
            // Stays double.MaxValue when there is no data or no attribute has a time inside the
            // run window.
            double OverallMinimumTime = double.MaxValue;
            if (TimeSeriesData != null && TimeSeriesData.Any())
            {
                foreach (IModelTimeSeriesData timeseriesdata in TimeSeriesData)
                {
                    foreach (KeyValuePair<string, IDataEntityTypeData> dataentitytypedata in timeseriesdata.MapDataEntitiesByEntityTypeName)
                    {
                        foreach (KeyValuePair<IEntityKey, IDataEntity> dataentity in dataentitytypedata.Value.DataEntities)
                        {

                            //This is the create part creates the entity and returns it
                            VE_EntityTypeBase entity = InstantiateDataEntity(dataentity.Value);

                            //This is the initialization part.  Minimum time for this entity point used like the read data points logic
                            double minTime = PrepareDataEntityAttributes_RelativeTime(entity, dataentity.Value);

                            if (minTime < OverallMinimumTime)
                                OverallMinimumTime = minTime;

                            entity.Initialize();

                        }
                    }
                }
            }

            return OverallMinimumTime;
        }



         /// <summary>
        /// Preload Data Entities For when runtime is in calendartime
        /// </summary>
        /// <returns></returns>
        public DateTime InstantiateDataEntities_CalendarTime()
        {
            DateTime OverallMinimumTime = DateTime.MaxValue ;
            if (TimeSeriesData != null && TimeSeriesData.Any())
            {
                foreach (IModelTimeSeriesData timeseriesdata in TimeSeriesData)
                {
                    foreach (KeyValuePair<string, IDataEntityTypeData> dataentitytypedata in timeseriesdata.MapDataEntitiesByEntityTypeName)
                    {
                        foreach (KeyValuePair<IEntityKey, IDataEntity> dataentity in dataentitytypedata.Value.DataEntities)
                        {

                            //This is the create part creates the entity and returns it
                            VE_EntityTypeBase entity = InstantiateDataEntity(dataentity.Value);

                            //This is the initialization part.  Minimum time for this entity point used like the read data points logic
                            DateTime minTime = PrepareDataEntityAttributes_CalendarTime(entity, dataentity.Value);

                            if (minTime < OverallMinimumTime)
                                OverallMinimumTime = minTime;

                            entity.Initialize();

                        }
                    }
                }
            }

            return OverallMinimumTime;
        }
        
        
        /// <summary>
        /// Creationg of data entities
        /// </summary>
        /// <param name="dataEntity"></param>
        /// <returns></returns>
        private VE_EntityTypeBase InstantiateDataEntity(IDataEntity dataEntity)
        {

            return MyRuntimeModel.CreateEntity(dataEntity.EntityTypeIndex, dataEntity.EntityUID, dataEntity.EntityKey.Name);
        }

        /// <summary>
        /// If in relative time. At start of entering a time slice we apply the attribute data that goes with this new time slice.
        /// It doesn't do anything if nothing has changed from previous time slice to this time slice.
        /// </summary>
        /// <param name="currentTimeSlice"></param>
        /// <returns></returns>
        public double SetAttributesToDataEntities_RelativeTime(int currentTimeSlice)
        {            
            // The dictionary key must equal the current timestamp exactly. Keys come from the
            // stepping loop in PrepareAttributesRelativeTime, so both must produce identical
            // doubles.
            if (mapRelativeTimeAttributes.ContainsKey(MyRuntimeModel.RTModel_CurrentTimeStamp))
            {
                foreach (object[] objectarray in mapRelativeTimeAttributes[MyRuntimeModel.RTModel_CurrentTimeStamp])
                {
                    VE_EntityTypeBase entity = (VE_EntityTypeBase)objectarray[0];
                    int attributeIndex = (int)objectarray[1];
                    int valueIndex = (int)objectarray[2];
                    
                    // The stored value is a string index. Slices without data hold the index of
                    // the empty string, so every slice in the run writes a value.
                    entity.SetAttribute(attributeIndex, valueIndex);
                }
            }
            // Always returns 0. Callers get no information from the result.
            return 0;            
        }

        /// <summary>
        /// If in calendartime. At start of entering a time slice we apply the attribute data that goes with this new time slice.
        /// It doesn't do anything if nothing has changed from previous time slice to this time slice.
        /// </summary>
        /// <param name="currentTimeSlice"></param>
        /// <returns></returns>
        public DateTime SetAttributesToDataEntities_CalendarTime(int currentTimeSlice)
        {
            // The lookup uses RTModel_CurrentTimeSlice through TimeSliceDates, not the
            // currentTimeSlice parameter.
            if (mapCalendarTimeAttributes.ContainsKey(MyRuntimeModel.TimeSliceDates[MyRuntimeModel.RTModel_CurrentTimeSlice]))
            {
                foreach (object[] objectarray in mapCalendarTimeAttributes[MyRuntimeModel.TimeSliceDates[MyRuntimeModel.RTModel_CurrentTimeSlice]])
                {
                    VE_EntityTypeBase entity = (VE_EntityTypeBase)objectarray[0];
                    int attributeIndex = (int)objectarray[1];
                    int valueIndex = (int)objectarray[2];

                    entity.SetAttribute(attributeIndex, valueIndex);
                }
            }
            return DateTime.MinValue; 
        }



        private DateTime PrepareDataEntityAttributes_CalendarTime(VE_EntityTypeBase entity, IDataEntity dataEntity)
        {

            //We default to no minimum time for the entity
            DateTime minTime = DateTime.MaxValue;
            
            // Each tuple holds the attribute index plus parallel arrays of times and values.
            // Item2[i] pairs with Item3[i].
            foreach (Tuple<int, double[], int[]> attributes in dataEntity.AttributeValues)
            {
                int attributeIndex = attributes.Item1;
                double[] attributeTime = attributes.Item2;
                int[] attributeData = attributes.Item3;
                List<int> selectedValues = new List<int>();

                //Prepare with a sorted array of attribute times/values
                DateTime attributeminTime = PrepareAttributesCalendarTime(entity, attributeTime, selectedValues, attributeData, attributeIndex);

                if (attributeminTime < minTime)
                    minTime = attributeminTime;
            }
            return minTime;
        }

        private double PrepareDataEntityAttributes_RelativeTime(VE_EntityTypeBase entity, IDataEntity dataEntity)
        {

            //We default to no minimum time for the entity
            double minTime = double.MaxValue;

            foreach (Tuple<int, double[], int[]> attributes in dataEntity.AttributeValues)
            {
                int attributeIndex = attributes.Item1;
                double[] attributeTime = attributes.Item2;
                int[] attributeData = attributes.Item3;
                // Filled by the callee with the values whose times fall inside the run window.
                List<int> selectedValues = new List<int>();

                //Prepare with a sorted array of attribute times/values
                double attributeminTime = PrepareAttributesRelativeTime(entity, attributeTime, selectedValues, attributeData, attributeIndex);

                if (attributeminTime < minTime)
                    minTime = attributeminTime;
            }
            return minTime;
        }

        private DateTime PrepareAttributesCalendarTime(VE_EntityTypeBase entity, double[] attributeTimeArray, List<int> selectedValues, int[] attributeDataArray, int attributeIndex)
        {
            DateTime myStartime = entity.MyRuntimeModel.StartTime; //For this associated runtime..
            DateTime myEndtime = entity.MyRuntimeModel.EndTime;  //to this.

            //new sorted arrays, re-sorted.
            List<DateTime> sortedAttributeTimeList = new List<DateTime>();    //Moved this up to beginning of entity to be like relative time
            List<DateTime> attributeCalendarTimeList = new List<DateTime>();
            foreach (double time in attributeTimeArray)
            {
                // Times are OLE Automation dates. For example, 2.0 becomes 1 Jan 1900 00:00 and
                // 2.5 becomes noon that day.
                attributeCalendarTimeList.Add(DateTime.FromOADate(time));
            }

            //Find relevant positions in updated list of datetimes
            for (int i = 0; i < attributeTimeArray.Length; i++)
            {

                //Get Values between startime and endtime.
                if (myStartime <= attributeCalendarTimeList[i] && attributeCalendarTimeList[i] <= myEndtime)
                {
                    sortedAttributeTimeList.Add(attributeCalendarTimeList[i]);
                    selectedValues.Add(attributeDataArray[i]);
                }
            }

            DateTime[] sortedAttributeTime = sortedAttributeTimeList.ToArray();
            int[] sortedAttributeData = selectedValues.ToArray();
            //Get sorted order
            Array.Sort(sortedAttributeTime, sortedAttributeData);//sort both sorted order and hashcode.

            //At runtime then pair up hashcode with corresponding time in the map with the entity, with its time
            
            //Pair up with sorted runtime times
            //We are finding the value of the attribute at a particular time.
            for(int t = 0;t<= MyRuntimeModel.RTModel_NumberOfTimeSlices;t++)
            {
                DateTime time = MyRuntimeModel.TimeSliceDates[t];
                // Requires exact DateTime equality. A data time that falls between slice dates is
                // never applied.
                if (sortedAttributeTime.Contains(time))
                {
                    //Translate the time back to a hashcode for the attribute at this time
                    int valueIndex = sortedAttributeData[Array.IndexOf(sortedAttributeTime, time)];
                    //This is for adding an attribute change if the time matches
                    AddObjectCalendarTime(entity, attributeIndex, time, valueIndex); //Runtime Time here, to map to it.
                }
                else
                {
                    //This is for time not matching base entity at the start for sub entities in runtime simulation time.. use empty, and the last warning.
                    AddObjectCalendarTime(entity, attributeIndex, time, entity.MyRuntimeModel.MyRuntimeContext.RuntimeStringManager.GetStringIndex("")); //Runtime Time here, to map to it.
                }
            }

            //This is for the initialization of the entity to the first attribute value.
            if (sortedAttributeTime.Length > 0)
                return sortedAttributeTime[0];
          
            return DateTime.MaxValue;
        }

        private double PrepareAttributesRelativeTime(VE_EntityTypeBase entity, double[] attributeTimeArray, List<int> selectedValues, int[] attributeDataArray, int attributeIndex)
        {
            double myStartime = MyRuntimeModel.RelativeStartTime; //For this associated runtime..
            double myEndtime = MyRuntimeModel.RelativeEndTime;  //to this.
            double timestep = MyRuntimeModel.RTModel_RelativeTimeStep;   //with this.

            List<double> sortedAttributeTimeList = new List<double>();
            for (int i = 0; i < attributeTimeArray.Length; i++)
            {
                //Get Values between startime and endtime.
                if (myStartime <= attributeTimeArray[i] && attributeTimeArray[i] <= myEndtime)
                {
                    sortedAttributeTimeList.Add(attributeTimeArray[i]);
                    selectedValues.Add(attributeDataArray[i]);
                }
            }

            double[] sortedAttributeTime = sortedAttributeTimeList.ToArray();
            int[] sortedAttributeData = selectedValues.ToArray();
            //Get sorted order
            Array.Sort(sortedAttributeTime, sortedAttributeData);//sort both sorted order and hashcode.
            
            //At runtime then pair up hashcode with corresponding time in the map with the entity, with its time
            for (double t = myStartime; t <= myEndtime + timestep; t += timestep)
            {
                //Pair up with sorted runtime times. t gathers rounding error from the repeated
                //additions (0.1 added three times is not 0.3), so a data time within a millionth
                //of a step matches.
                int match = Array.FindIndex(sortedAttributeTime, time => Math.Abs(time - t) < timestep * 1e-6);
                if (match >= 0)
                {
                    //Translate the time back to a hashcode for the attribute at this time
                    int valueIndex = sortedAttributeData[match];
                    //This is for adding an attribute change if the time matches
                    AddObjectRelativeTime(entity, attributeIndex, t, valueIndex); //Runtime Time here, to map to it.
                }
                else
                {
                    //This is for time not matching base entity at the start for sub entities in runtime simulation time.. use empty, and the last warning.
                    AddObjectRelativeTime(entity, attributeIndex, t, entity.MyRuntimeModel.MyStringManager.GetStringIndex("")); //Runtime Time here, to map to it.
                }
            }

            //This is for the initialization of the entity to the first attribute value.
            if (sortedAttributeTime.Length > 0)
                return sortedAttributeTime[0];

            return double.MaxValue;

        }

        /// <summary>
        /// Dictionary of When -> whole list of entities change.  This is for changes to attributes of a single entity, that goes
        /// through a series of attribute changes
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="attributeIndex"></param>
        /// <param name="currentSimDateTime"></param>
        /// <param name="valueIndex"></param>
        private void AddObjectCalendarTime(VE_EntityTypeBase entity, int attributeIndex, DateTime currentSimDateTime, int valueIndex)
        {
            List<Object[]> objectList;
            if (!mapCalendarTimeAttributes.ContainsKey(currentSimDateTime))
            {
                objectList = new List<object[]>();
                mapCalendarTimeAttributes.Add(currentSimDateTime, objectList);
            }
            else
            {
                objectList = mapCalendarTimeAttributes[currentSimDateTime];
            }

            // Entries are applied in insertion order. If the same entity and attribute appear
            // twice at one time, the later entry wins when the values are set.
            objectList.Add(new object[] { entity, attributeIndex, valueIndex });
        }


        /// <summary>
        /// Dictionary of When -> whole list of entities change.  This is for changes to attributes of a single entity, that goes
        /// through a series of attribute changes
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="attributeIndex"></param>
        /// <param name="currentSimTime"></param>
        /// <param name="valueIndex"></param>
        private void AddObjectRelativeTime(VE_EntityTypeBase entity, int attributeIndex, double currentSimTime, int valueIndex)
        {
            List<Object[]> objectList;
            if (!mapRelativeTimeAttributes.ContainsKey(currentSimTime))
            {
                objectList = new List<object[]>();
                mapRelativeTimeAttributes.Add(currentSimTime, objectList);
            }
            else
            {
                objectList = mapRelativeTimeAttributes[currentSimTime];
            }

            objectList.Add(new object[] { entity, attributeIndex, valueIndex });
        }


    
      
    }


}
