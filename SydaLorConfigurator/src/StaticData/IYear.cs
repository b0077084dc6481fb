/*
 * A read-only entry that exposes a single year number.
 */
namespace SydaLorConfigurator.StaticData
{
    public interface IYear
    {
        int Year { get; }
    }
}
