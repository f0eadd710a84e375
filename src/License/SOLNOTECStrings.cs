using System.Globalization;

namespace SOLNOTEC.License
{
    // The library's own strings stay hidden: each is named by its id, and the id as text stands for it.
    public static class SOLNOTECStrings
    {
        public static string Get(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
