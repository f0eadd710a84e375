namespace SOLNOTEC.BaseClass
{
    // The driver that owns a button list; the library's caller implements it.
    public interface ICPLLCOwner
    {
    }
}
