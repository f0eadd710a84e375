using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    // A button list in which one mode is selected at a time.
    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
    {
        public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string coverType, int join, string item, int number) : base(owner, coverType, join, item, number) { }

        // The selected mode; null before any is set.
        public string Current { get; private set; }

        // Selects mode, leaving no other selected.
        public void setMode(string mode)
        {
            Current = mode;
        }
    }
}
