/*
 * Immutable entity value holding a start time and a stop time as strings; nothing here parses them
 * or checks their format or order.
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
    /// Null or empty strings are stored as given.
    /// </summary>
    [EntityDataType(Id = "entryUserManagement:TimeInterval")]
    public class EntryUserManagementTimeInterval
    {
        private string _StartTime;
        private string _StopTime;

        public EntryUserManagementTimeInterval(string startTime, string stopTime)
        {
            StartTime = startTime;
            StopTime = stopTime;
        }


        [EntityProperty]
        public string StartTime { get { return _StartTime; } private set { _StartTime = value; } }


        [EntityProperty]
        public string StopTime { get { return _StopTime; } private set { _StopTime = value; } }
    }
}
