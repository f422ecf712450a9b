using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Nimbus.MessageContracts;
using EvreVex.Sync.Common.Logging;
using Nimbus;

namespace EvreVex.Sync.Common.Nimbus
{
    /// <summary>
    /// Provides extensions and wrappers for Nimbus.
    /// </summary>
    public static class BusExtensions
    {
        /// <summary>
        /// Perform a synchronous publish of an event.
        /// This is a mechanism for making synchronous calls but it has the restrictions of Nimbus publishing; events can't return data
        /// </summary>
        /// <typeparam name="TBusEvent">The type of event.</typeparam>
        /// <param name="bus">The bus to use.</param>
        /// <param name="event">The event to publish.</param>
        /// <exception cref="Exception">Throws any exception experienced internally (it runs async and then unwraps the tasks to rethrow any exceptions).</exception>
        public static void PublishSync<TBusEvent>(this IBus bus, TBusEvent @event) where TBusEvent : IBusEvent
        {
            //Use Task.Run for the unwrapping of async/awaitable tasks 
            //        the original task returns a System.Threading.Tasks.Task
            //        the unwrapped task completes when the inner publish task completes
            //Call .GetAwaiter().GetResult() below to block on the unwrapped task and rethrow any exception
            System.Threading.Tasks.Task.Factory.StartNew(() => bus.Publish(@event)).Unwrap().GetAwaiter().GetResult();
        }
    }
}
