/*
 * Immutable entity value for a recurring weekly access window: the days it applies to, plus start
 * and stop times counted in minutes.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.EntityModel.Values;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using SOLNOTEC.SDK.Extensions;

using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Definitions
{
    [EntityDataType(Id = "entryUserManagement:WeeklyAccessTime")]
    public class EntryUserManagementWeeklyAccessTime
    {
        /// <summary>
        /// The days collection is kept by reference, so later changes to the caller's collection
        /// show through; null and duplicate days are stored as given.
        /// </summary>
        private ICollection<DayOfWeek> _ActiveDays;
        /// <summary>
        /// The minute values are longs, with no range check and no check that start comes before
        /// stop.
        /// </summary>
        private long _StartTimeInMinutes;
        private long _StopTimeInMinutes;

        public EntryUserManagementWeeklyAccessTime(ICollection<DayOfWeek> activeDays, long startTimeInMinutes, long stopTimeInMinutes)
        {
            ActiveDays = activeDays;
            StartTimeInMinutes = startTimeInMinutes;
            StopTimeInMinutes = stopTimeInMinutes;
        }


        [EntityProperty]
        public ICollection<DayOfWeek> ActiveDays { get { return _ActiveDays; } private set { _ActiveDays = value; } }


        [EntityProperty]
        public long StartTimeInMinutes { get { return _StartTimeInMinutes; } private set { _StartTimeInMinutes = value; } }


        [EntityProperty]
        public long StopTimeInMinutes { get { return _StopTimeInMinutes; } private set { _StopTimeInMinutes = value; } }
    }
}
