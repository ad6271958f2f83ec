/*
 * Immutable entity value combining an access type with a weekly access window and a time interval;
 * the constructor sets all three once, and they are exposed as entity properties.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.EntityModel.Values;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using SOLNOTEC.SDK.Extensions;

namespace SOLNOTEC.SDK.Definitions
{
    /// <summary>
    /// The weekly schedule and interval objects are stored by reference, not copied. A caller that
    /// changes something reachable through them, such as the active-days collection, therefore
    /// changes this schedule too.
    /// </summary>
    [EntityDataType(Id = "entryUserManagement:Schedule")]
    public class EntryUserManagementSchedule
    {
        private EntryUserManagementAccessType _AccessType;
        private EntryUserManagementWeeklyAccessTime _WeeklyAccessSchedule;
        private EntryUserManagementTimeInterval _TimeInterval;

        public EntryUserManagementSchedule(EntryUserManagementAccessType accessType, EntryUserManagementWeeklyAccessTime weeklyAccessSchedule, EntryUserManagementTimeInterval timeInterval)
        {
            AccessType = accessType;
            WeeklyAccessSchedule = weeklyAccessSchedule;
            TimeInterval = timeInterval;
        }


        [EntityProperty]
        public EntryUserManagementAccessType AccessType { get { return _AccessType; } private set { _AccessType = value; } }


        [EntityProperty]
        public EntryUserManagementWeeklyAccessTime WeeklyAccessSchedule { get { return _WeeklyAccessSchedule; } private set { _WeeklyAccessSchedule = value; } }


        [EntityProperty]
        public EntryUserManagementTimeInterval TimeInterval { get { return _TimeInterval; } private set { _TimeInterval = value; } }
    }
}
