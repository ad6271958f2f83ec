/*
 * Device button list that builds an interlock list as its UI list, reads that list's current value
 * and passes mode changes on to it, logging each call through onConsole when a handler is set.
 */
namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList
    {
        public CPLLCSDKDeviceListInterlock(
            ICPLLCOwner owner,
            SOLNOTEC.BaseClass.SOLNOTECListButtonsDevice device,
            string item,
            int number = 10)
            : base(owner, device, item, number) { }

        protected override SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            onConsole?.Invoke($"{ags().Name}.newList({item}, {number})");
            return new SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIListInterlock(cmj(), cmk().coverType, 100, item, number);
        }

        /// <summary>
        /// Yields an empty string, never null, when _list is null or is not an interlock list.
        /// </summary>
        public string Current => (_list as SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty;

        public void setMode(string mode)
        {
            // The call is logged even when _list is not an interlock list, in which case the mode
            // change is silently skipped.
            onConsole?.Invoke($"{ags().Name}.setMode({mode})");
            (_list as SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
        }
    }
}
