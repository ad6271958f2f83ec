/*
 * Plain enumerations with default numbering from zero in declaration order, so Success is 0 and
 * Failure is 4.
 */
namespace SOLNOTEC.SDK.Extensions
{
    public enum EntryUserManagementErrorCode { Success, UserExists, UserNotFound, InvalidPasscode, Failure }

    public enum EntryUserManagementAccessType { Always, WeeklySchedule, TimeInterval, Never }

    public enum LockEventType { Locked, Unlocked, Jammed }

    public enum MediaDeviceContentAttribute { Audio, Video, Protected }

    public enum MediaDeviceConnectorType { Hdmi, Analog, Digital, Network }
}
