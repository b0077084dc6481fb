/*
 * A read-only month entry with an index, a name and a description.
 */
namespace SydaLorConfigurator.StaticData
{
    public interface IMonth
    {
        int Index { get; }
        string Name { get; }
        string Description { get; }
    }
}
