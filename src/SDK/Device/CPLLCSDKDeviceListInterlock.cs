/*
 * Wraps a device's button list in an interlock UI list, builds that list, reads its current value
 * and forwards mode changes to it, logging each step to the console callback.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList {
        public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10) : base(owner, device, item, number) { }
        /// <summary>
        /// Logs the device name, item and number, then builds the list from the device's cover type
        /// and a fixed 100.
        /// </summary>
        protected override CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            onConsole?.Invoke(string.Format(SOLNOTECStrings.Get(-1322954581), getDevice().Name, item, number));
            return new CPLLCSDKExtensionUIListInterlock(getOwner(), getDevice().coverType, 100, item, number);
        }
        /// <summary>
        /// Empty when _list is not an interlock list or its Current is null.
        /// </summary>
        public string Current => (_list as CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty;
        public void setMode(string mode)
        {
            // The log line is written even when _list is not an interlock list and the mode goes
            // nowhere.
            onConsole?.Invoke(SOLNOTECStrings.Get(-1322954670) + getDevice().Name + SOLNOTECStrings.Get(-1322925370) + mode);
            (_list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
        }
    }
}
