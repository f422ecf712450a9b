// Stand-in for the Nimbus message bus (not served by NuGet): the interfaces the program calls or implements.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Nimbus.MessageContracts;

namespace Nimbus
{
    public interface IBus
    {
        Task Send<TBusCommand>(TBusCommand busCommand) where TBusCommand : IBusCommand;

        Task SendAt<TBusCommand>(TBusCommand busCommand, DateTimeOffset deliveryTime) where TBusCommand : IBusCommand;

        Task<TResponse> Request<TRequest, TResponse>(IBusRequest<TRequest, TResponse> busRequest) where TRequest : IBusRequest<TRequest, TResponse> where TResponse : IBusResponse;

        Task<TResponse> Request<TRequest, TResponse>(IBusRequest<TRequest, TResponse> busRequest, TimeSpan timeout) where TRequest : IBusRequest<TRequest, TResponse> where TResponse : IBusResponse;

        Task<IEnumerable<TResponse>> MulticastRequest<TRequest, TResponse>(IBusMulticastRequest<TRequest, TResponse> busRequest, TimeSpan timeout) where TRequest : IBusMulticastRequest<TRequest, TResponse> where TResponse : IBusMulticastResponse;

        Task Publish<TBusEvent>(TBusEvent busEvent) where TBusEvent : IBusEvent;

        IDeadLetterQueues DeadLetterQueues { get; }
    }

    /// <summary>The dead-letter folder: messages whose handlers failed at every delivery attempt.</summary>
    public interface IDeadLetterQueues
    {
        string Folder { get; }
    }

    public interface ILargeMessageBodyStore
    {
        Task<string> Store(string messageId, byte[] messageBodyBytes, DateTimeOffset expiresAfter);

        Task<byte[]> Retrieve(string blobId);

        Task Delete(string blobId);
    }

    [Flags]
    public enum MessagePumpTypes
    {
        None = 0,
        Command = 1,
        CompetingEvent = 2,
        All = Command | CompetingEvent
    }

    public static class BusCommandExtensions
    {
        public static Task SendAfter<TBusCommand>(this IBus bus, TBusCommand busCommand, TimeSpan delay) where TBusCommand : IBusCommand
        {
            return bus.SendAt(busCommand, DateTimeOffset.UtcNow + delay);
        }
    }
}

namespace Nimbus.Handlers
{
    public interface IHandleCommand<TBusCommand> where TBusCommand : IBusCommand
    {
        Task Handle(TBusCommand busCommand);
    }

    public interface IHandleCompetingEvent<TBusEvent> where TBusEvent : IBusEvent
    {
        Task Handle(TBusEvent busEvent);
    }

    /// <summary>A handler whose message lock is renewed for as long as it says it is alive.</summary>
    public interface ILongRunningTask
    {
        bool IsAlive { get; }
    }
}

namespace Nimbus.PropertyInjection
{
    public interface IRequireBus
    {
        IBus Bus { get; set; }
    }

    public interface IRequireDateTime
    {
        Func<DateTimeOffset> UtcNow { get; set; }
    }
}
