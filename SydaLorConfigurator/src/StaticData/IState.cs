/*
 * A read-only entry that pairs a code with a state name.
 */
namespace SydaLorConfigurator.StaticData
{
    public interface IState
    {
        string Code { get; }
        string State { get; }
    }
}
