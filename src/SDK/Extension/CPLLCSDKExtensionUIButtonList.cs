using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    // The UI side of a button list: number buttons labelled from item, from join on, with the
    // owner's cover type. No host UI is drawn here.
    public class CPLLCSDKExtensionUIButtonList
    {
        public ICPLLCOwner owner { get; }
        public string coverType { get; }
        public int join { get; }
        public string item { get; }
        public int number { get; }

        public CPLLCSDKExtensionUIButtonList(ICPLLCOwner owner, string coverType, int join, string item, int number)
        {
            this.owner = owner;
            this.coverType = coverType;
            this.join = join;
            this.item = item;
            this.number = number;
        }
    }
}
