/*
 * Immutable entity value returned after adding an entry user, pairing the user id with an error
 * code; the constructor sets both through private setters.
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
    /// Each EntityProperty below becomes a property of the entity type named by this Id.
    /// </summary>
    [EntityDataType(Id = "entryUserManagement:AddUserResult")]
    public class EntryUserManagementAddUserResult
    {
        private string _UserId;
        private EntryUserManagementErrorCode _ErrorCode;

        public EntryUserManagementAddUserResult(string userId, EntryUserManagementErrorCode errorCode)
        {
            UserId = userId;
            ErrorCode = errorCode;
        }


        [EntityProperty]
        public string UserId { get { return _UserId; } private set { _UserId = value; } }


        [EntityProperty]
        public EntryUserManagementErrorCode ErrorCode { get { return _ErrorCode; } private set { _ErrorCode = value; } }
    }
}
