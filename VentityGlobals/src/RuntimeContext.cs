using System;
using System.Collections.Generic;
using System.Linq;
using VentityGlobals.CommonModelStructure;

namespace VentityGlobals
{
    public class RuntimeContext
    {
        public UIDManager RuntimeUIDManager;
        public StringManager RuntimeStringManager;
        public TimeControl ActiveTimeControl;
        public IModelTimeSeriesDataManager MyModelTimeSeriesDataManager;
        public IModelInputDataManager MyModelInputDataManager { get; set; }
        public IProcessedDataVariableMaster MyDataVariableMaster;
        public IModelDataSetFile MostRecentGuiDataSet { get; set; }
        public string UserName;

        public Dictionary<string, int> EntityTypeIndexes { get; set; }
        public Dictionary<string, Dictionary<string, int>> AttributeIndexesByEntityType { get; set; }
        public Dictionary<string, Dictionary<string, int>> VariableIndexesByEntityType { get; set; }
        public Dictionary<string, Dictionary<string, int>> TableFunctionsByEntityType { get; set; }

        // Database Information for all scenarios in the model
        public string StorageDirPath { get; set; }   //Determined from the model - not input

        //assumes user wants to overwrite existing data set in DB with same expanded scenario Substr and modelDBname
        public bool IsOverWriteResults { get; set; }

        public RuntimeContext()
        {
            RuntimeStringManager = new StringManager();
            RuntimeUIDManager = new UIDManager(this);
            UserName = Environment.UserName;
        }

        /// <summary>
        /// Keeps the cached TimeControl unless a compared run setting changed, so callers get the
        /// same instance and arrays. Settings that are not compared do not trigger a rebuild.
        /// </summary>
        public TimeControl GetActiveTimeControl(IModelRunConfig runConfig)
        {
            var tc = ActiveTimeControl;

            if (tc == null ||
                tc.CalendarStartTime != runConfig.InitialCalendarTime ||
                tc.CalendarEndTime != runConfig.FinalCalendarTime ||
                tc.UnitOfTime != runConfig.UnitOfTime ||
                tc.IsRelativeTime == runConfig.UsingCalendarTime ||
                tc.RelativeTimeStep != runConfig.Timestep)
            {
                var newTC = new TimeControl(runConfig);

                //Calculate the boolean array to check if current time exists in Save Times,
                //Then create and add that to Runtime Context

                var hasSaveTimes = new int[newTC.NumberOfTimeSlices + 1];

                //First we need to create the save Time steps    
                //Create the array of save time dates and relative time save stamps
                var saveTimeSliceDates = new DateTime[newTC.NumberOfSaveTimeSlices];
                var saveTimeSliceStamps = new double[newTC.NumberOfSaveTimeSlices];

                var relativeSaveTime = newTC.RelativeSaveStartTime;

                var metronome = VMetronomeFast.GetSavePerMetronomeFromTimeControl(newTC);

                var calendarSaveTime = newTC.CalendarSaveStartTime;
                for (var i = 0; i < newTC.NumberOfSaveTimeSlices; i++)
                {
                    //This is the relative Save Time
                    saveTimeSliceStamps[i] = relativeSaveTime;
                    //This is the Calendar Save Time.
                    saveTimeSliceDates[i] = calendarSaveTime;
                    // Calendar save dates advance by the metronome so that uneven units such as
                    // months step correctly.
                    calendarSaveTime = metronome.GetTimeOfNextTick(calendarSaveTime);

                    relativeSaveTime += newTC.RelativeSaveTimeStep;
                }

                newTC.SaveTimeSliceDates = saveTimeSliceDates;
                newTC.SaveTimeStamps = saveTimeSliceStamps;



                //Create the array of run time dates and relative time time stamps

                var modelCalendarTimeArray = new DateTime[newTC.NumberOfTimeSlices + 1];
                var relativeModelTimes = new double[newTC.NumberOfTimeSlices + 1];

                var relativeTime = newTC.RelativeStartTime;
                var timeMetronome = VMetronomeFast.GetMetronomeFromTimeControl(newTC);
                var calendarTime = newTC.CalendarStartTime;

                for (var i = 0; i <= newTC.NumberOfTimeSlices; i++)
                {
                    //This is the relative Run Time
                    relativeModelTimes[i] = relativeTime;
                    //This is the Calendar Run Time.
                    modelCalendarTimeArray[i] = calendarTime;
                    //This will check to see if the current time is in current time exists in save times
                    if (newTC.IsRelativeTime)
                    {
                        // This is exact double equality. Relative times built by repeated addition
                        // must land on the same bits as the save stamps to match.
                        if (newTC.SaveTimeStamps.Contains(relativeTime))
                            hasSaveTimes[i] = 1;
                        else
                            hasSaveTimes[i] = 0;
                    }
                    else
                    {
                        if (newTC.SaveTimeSliceDates.Contains(calendarTime))
                            hasSaveTimes[i] = 1;
                        else
                            hasSaveTimes[i] = 0;
                    }

                    calendarTime = timeMetronome.GetTimeOfNextTick(calendarTime);

                    relativeTime += newTC.RelativeTimeStep;
                }

                newTC.TimeSliceDates = modelCalendarTimeArray;
                newTC.TimeStamps = relativeModelTimes;
                newTC.HasSaveTimes = hasSaveTimes;

                // The arrays are attached before the instance is published, so callers never see a
                // half-built TimeControl.
                ActiveTimeControl = newTC;
            }

            return ActiveTimeControl;
        }
    }
}
