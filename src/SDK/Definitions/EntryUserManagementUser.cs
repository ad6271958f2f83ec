/*
 * Entity value for an entry user, holding an id, a name, an enabled flag and an access schedule.
 * Unlike the other definitions, its entity properties have public setters and can change after
 * construction.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.EntityModel.Values;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using SOLNOTEC.SDK.Extensions;

namespace SOLNOTEC.SDK.Definitions
{
    [EntityDataType(Id = "entryUserManagement:User")]
    public class EntryUserManagementUser
    {
        private string _UserId;
        private string _Name;
        private string _PasscodePin;
        private bool _Enabled;
        private EntryUserManagementSchedule _AccessSchedule;

        /// <summary>
        /// The constructor writes the fields directly and leaves PasscodePin null, so the pin has
        /// to be set afterwards through the internal setter.
        /// </summary>
        public EntryUserManagementUser(string userId, string name, bool enabled, EntryUserManagementSchedule accessSchedule)
        {
            _UserId = userId;
            _Name = name;
            _Enabled = enabled;
            _AccessSchedule = accessSchedule;
        }


        [EntityProperty]
        public string UserId { get { return _UserId; } set { _UserId = value; } }


        [EntityProperty]
        public string Name { get { return _Name; } set { _Name = value; } }

        /// <summary>
        /// Has no EntityProperty attribute, so it is not declared as an entity property, and it is
        /// reachable only inside this assembly.
        /// </summary>
        internal string PasscodePin
        {
            get
            {
                return _PasscodePin;
            }

            set
            {
                _PasscodePin = value;
            }
        }

        [EntityProperty]
        public bool Enabled { get { return _Enabled; } set { _Enabled = value; } }


        [EntityProperty]
        public EntryUserManagementSchedule AccessSchedule { get { return _AccessSchedule; } set { _AccessSchedule = value; } }
    }
}
