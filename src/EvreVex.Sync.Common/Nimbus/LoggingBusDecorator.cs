/*
 * Wraps another IBus so that each send, scheduled send, request, multicast request and publish is
 * first recorded through the log and then handed unchanged to the wrapped bus, whose task is
 * returned as is. Dead-letter queue access is forwarded without logging. The decorator holds no
 * state besides the two references given at construction.
 */
using EnsureThat;

using log4net;

using Nimbus;
using Nimbus.MessageContracts;

using EvreVex.Sync.Common.Logging;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvreVex.Sync.Common.Nimbus
{
    /// <summary>
    /// A decorator for the <see cref="IBus"/> interface.
    /// It gives us an opportunity to automatically log bus operations.
    /// </summary>
    // ReSharper disable once UnusedMember.Global
    internal class LoggingBusDecorator : IBus
    {
        private readonly IBus _bus;
        private readonly ILog _log;

        /// <summary>
        /// Both dependencies are checked for null up front, so a missing bus or log fails when the
        /// decorator is built rather than on the first message.
        /// </summary>
        public LoggingBusDecorator(IBus bus, ILog log)
        {
            Ensure.That(bus, "bus").IsNotNull();
            Ensure.That(log, "log").IsNotNull();

            _bus = bus;
            _log = log;
        }

        public Task Send<TBusCommand>(TBusCommand busCommand) where TBusCommand : IBusCommand
        {
            // The log call runs synchronously before the inner call, so the entry marks the start
            // of the operation, not its success; an exception thrown while logging stops the
            // command from reaching the bus.
            _log.Sending(busCommand);

            return _bus.Send(busCommand);
        }

        public Task SendAt<TBusCommand>(TBusCommand busCommand, DateTimeOffset deliveryTime) where TBusCommand : IBusCommand
        {
            _log.SendingAt(busCommand, deliveryTime);

            return _bus.SendAt(busCommand, deliveryTime);
        }

        public Task<TResponse> Request<TRequest, TResponse>(IBusRequest<TRequest, TResponse> busRequest) where TRequest : IBusRequest<TRequest, TResponse> where TResponse : IBusResponse
        {
            _log.Requesting(busRequest);

            return _bus.Request(busRequest);
        }

        /// <summary>
        /// Both Request overloads log the same way, and only this one passes the timeout on.
        /// </summary>
        public Task<TResponse> Request<TRequest, TResponse>(IBusRequest<TRequest, TResponse> busRequest, TimeSpan timeout) where TRequest : IBusRequest<TRequest, TResponse> where TResponse : IBusResponse
        {
            _log.Requesting(busRequest);

            return _bus.Request(busRequest, timeout);
        }

        public Task<IEnumerable<TResponse>> MulticastRequest<TRequest, TResponse>(IBusMulticastRequest<TRequest, TResponse> busRequest, TimeSpan timeout) where TRequest : IBusMulticastRequest<TRequest, TResponse> where TResponse : IBusMulticastResponse
        {
            _log.Requesting(busRequest);

            return _bus.MulticastRequest(busRequest, timeout);
        }

        public Task Publish<TBusEvent>(TBusEvent busEvent) where TBusEvent : IBusEvent
        {
            _log.Publishing(busEvent);

            return _bus.Publish(busEvent);
        }

        public IDeadLetterQueues DeadLetterQueues
        {
            get { return _bus.DeadLetterQueues; }
        }
    }
}
