/*
 * Contract for table entries that pair an integer id with a name.
 */
namespace Quavoria.DsCanDecoderLib.Utils
{
    public interface BaseTableIdToNameType
    {
        int Id { get; }
        string Name { get; }
    }


}
