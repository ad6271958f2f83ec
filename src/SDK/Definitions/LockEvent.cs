/*
 * Immutable entity value pairing a lock event type with the id of the user linked to it, both set
 * once by the constructor.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.EntityModel.Values;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using SOLNOTEC.SDK.Extensions;

namespace SOLNOTEC.SDK.Definitions
{
    [EntityDataType(Id = "lock:Event")]
    public class LockEvent
    {
        private LockEventType _EventType;
        /// <summary>
        /// The user id may be null or empty; it is stored without checks.
        /// </summary>
        private string _AssociatedUserId;

        public LockEvent(LockEventType eventType, string associatedUserId)
        {
            EventType = eventType;
            AssociatedUserId = associatedUserId;
        }


        [EntityProperty]
        public LockEventType EventType { get { return _EventType; } private set { _EventType = value; } }


        [EntityProperty]
        public string AssociatedUserId { get { return _AssociatedUserId; } private set { _AssociatedUserId = value; } }
    }
}
