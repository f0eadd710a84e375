using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    // The UI side of a button list: number buttons labelled from item, from join on, in the
    // owner's UI with the device's cover type. The host draws it; no host UI is rebuilt here.
    public class CPLLCSDKExtensionUIButtonList
    {
        public CPLLCSDKExtensionUIButtonList(ICPLLCOwner owner, string coverType, int join, string item, int number)
        {
        }
    }
}
