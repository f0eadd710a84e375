using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using System;

namespace SOLNOTEC.SDK.Device
{
    // A button list for a driver's device; the UI list behind it is made by newList when the list is made.
    public class CPLLCSDKDeviceButtonList
    {
        public Action<string> onConsole;

        protected readonly CPLLCSDKExtensionUIButtonList _list;
        private readonly ICPLLCOwner owner;
        private readonly SOLNOTECListButtonsDevice device;

        public CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number)
        {
            this.owner = owner;
            this.device = device;
            _list = newList(item, number);
        }

        protected virtual CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            return new CPLLCSDKExtensionUIButtonList(owner, device.coverType, 100, item, number);
        }

        // The device the list shows, with its cover type.
        protected SOLNOTECListButtonsDevice getDevice()
        {
            return device;
        }

        // The driver the UI list is made for.
        protected ICPLLCOwner getOwner()
        {
            return owner;
        }
    }
}
