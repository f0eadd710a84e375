/*
 * The two snow melt modes a device reports, off or on.
 */
namespace SOLNOTEC.BaseClass
{
    public enum SOLNOTECSnowMeltMode
    {
        off,
        on
    }
}
