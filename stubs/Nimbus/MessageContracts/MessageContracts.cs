// Stand-in for Nimbus.MessageContracts (the Nimbus bus is not served by NuGet): the marker
// interfaces that commands, events, requests and responses implement.
namespace Nimbus.MessageContracts
{
    public interface IBusCommand
    {
    }

    public interface IBusEvent
    {
    }

    public interface IBusResponse
    {
    }

    public interface IBusMulticastResponse
    {
    }

    public interface IBusRequest<TRequest, TResponse>
        where TRequest : IBusRequest<TRequest, TResponse>
        where TResponse : IBusResponse
    {
    }

    public interface IBusMulticastRequest<TRequest, TResponse>
        where TRequest : IBusMulticastRequest<TRequest, TResponse>
        where TResponse : IBusMulticastResponse
    {
    }
}
