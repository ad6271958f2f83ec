/*
 * Builds a UI button list for a device: the constructor keeps the owner and device, gets the list
 * from the virtual newList and fills it with the device's buttons.
 */
using System;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>A device's buttons as a UI list; derived classes choose the list through newList.</summary>
    public class CPLLCSDKDeviceButtonList
    {
        public Action<string> onConsole;

        private readonly ICPLLCOwner owner;
        private readonly SOLNOTECListButtonsDevice device;
        protected CPLLCSDKExtensionUIButtonList _list;

        public CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number)
        {
            this.owner = owner;
            this.device = device;
            // newList is virtual and called from this constructor, so an override runs before the
            // derived constructor's body; it can use cmj and cmk, whose fields are already set,
            // but not fields the derived class sets there.
            _list = newList(item, number);
            _list.AddButtons(device.buttons);
        }

        protected virtual CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            return new CPLLCSDKExtensionUIButtonList(cmj(), item, number);
        }

        protected Type ags() { return GetType(); }

        protected ICPLLCOwner cmj() { return owner; }

        protected SOLNOTECListButtonsDevice cmk() { return device; }
    }
}
