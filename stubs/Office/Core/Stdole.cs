// Stand-in for stdole (not served by any registry): the picture type ribbon getImage callbacks return.
namespace stdole
{
    /// <summary>An OLE picture; the add-in only passes it on.</summary>
    public interface IPictureDisp
    {
        int Handle { get; }
    }
}
