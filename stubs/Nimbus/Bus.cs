// Stand-in for the Nimbus message bus (not served by NuGet) over a folder transport (see the README, "Message
// bus folder"): a message is one JSON file in a folder named after its type, due once its file's last-write
// time has come; a pump claims due files by renaming them, builds the handlers through Unity, runs the global
// inbound interceptors around them, retries a failing message up to MaxDeliveryAttemptSetting deliveries and
// then moves it to the dead-letter folder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.ServiceBus.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nimbus.Configuration;
using Nimbus.Handlers;
using Nimbus.Interceptors;
using Nimbus.Interceptors.Inbound;
using Nimbus.MessageContracts;
using Nimbus.PropertyInjection;
using Unity;

namespace Nimbus
{
    /// <summary>
    /// Only command and competing event handlers get routes and pumps here; Nimbus also delivers to
    /// request handlers and to multicast event handlers.
    /// </summary>
    public class Bus : IBus
    {
        private const string LargeBodyProperty = "$largeMessageBodyId";
        private const string LockSuffix = ".lock";
        private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(250);

        private readonly BusBuilderConfiguration _configuration;
        private readonly string _root;
        private readonly IUnityContainer _container;
        private readonly Route[] _routes;
        private readonly DeadLetterFolder _deadLetters;
        private readonly ConcurrentDictionary<string, Task> _inFlight = new ConcurrentDictionary<string, Task>();
        private readonly object _gate = new object();
        private MessagePumpTypes _running;
        private CancellationTokenSource _stopping;
        private Task _pump;

        internal Bus(BusBuilderConfiguration configuration, string root)
        {
            _configuration = configuration;
            _root = root;
            _deadLetters = new DeadLetterFolder(Path.Combine(root, "deadletter"));
            _container = (configuration.Container ?? new UnityContainer()).CreateChildContainer();
            _container.RegisterInstance(configuration.MaxDeliveryAttempts);
            if (configuration.LargeMessageStorage?.Store != null)
            {
                _container.RegisterInstance(configuration.LargeMessageStorage.Store);
            }

            var types = configuration.TypeProvider;
            _routes = Routes(types?.CommandHandlerTypes, typeof(IHandleCommand<>), MessagePumpTypes.Command, nameof(DispatchCommand))
                .Concat(Routes(types?.CompetingEventHandlerTypes, typeof(IHandleCompetingEvent<>), MessagePumpTypes.CompetingEvent, nameof(DispatchEvent)))
                .ToArray();
        }

        public IDeadLetterQueues DeadLetterQueues => _deadLetters;

        public Task Start(MessagePumpTypes messagePumpTypes = MessagePumpTypes.All)
        {
            Directory.CreateDirectory(_deadLetters.Folder);
            foreach (var route in _routes)
            {
                Directory.CreateDirectory(route.Folder);
            }

            lock (_gate)
            {
                _running |= messagePumpTypes;
                if (_pump == null)
                {
                    _stopping = new CancellationTokenSource();
                    _pump = Task.Run(() => Pump(_stopping.Token));
                }
            }

            _configuration.Logger.Information("Bus {Application} ({Instance}) pumping {Pumps} from {Folder}", _configuration.ApplicationName, _configuration.InstanceName, _running, _root);
            return Task.FromResult(0);
        }

        public async Task Stop(MessagePumpTypes messagePumpTypes = MessagePumpTypes.All)
        {
            Task pump = null;
            lock (_gate)
            {
                _running &= ~messagePumpTypes;
                if (_running == MessagePumpTypes.None && _pump != null)
                {
                    _stopping.Cancel();
                    pump = _pump;
                    _pump = null;
                }
            }

            if (pump != null)
            {
                await pump.ConfigureAwait(false);
            }

            await Task.WhenAll(_inFlight.Values).ConfigureAwait(false);
            _configuration.Logger.Information("Bus {Application} stopped {Pumps}", _configuration.ApplicationName, messagePumpTypes);
        }

        public Task Send<TBusCommand>(TBusCommand busCommand) where TBusCommand : IBusCommand
        {
            return SendAt(busCommand, DateTimeOffset.UtcNow);
        }

        public Task SendAt<TBusCommand>(TBusCommand busCommand, DateTimeOffset deliveryTime) where TBusCommand : IBusCommand
        {
            return Enqueue(Folder(busCommand.GetType()), busCommand, deliveryTime);
        }

        public async Task Publish<TBusEvent>(TBusEvent busEvent) where TBusEvent : IBusEvent
        {
            var type = busEvent.GetType();
            Write(Folder(type), NewMessageId(), Serialize(busEvent), DateTimeOffset.UtcNow);
            if (_routes.Any(r => r.MessageType == type && r.PumpType == MessagePumpTypes.CompetingEvent))
            {
                // Only this application's subscription folder gets a copy, and only when this bus
                // has a competing handler for the event's type; Nimbus delivers a published event
                // to every subscribed application and to multicast handlers as well.
                await Enqueue(SubscriptionFolder(type), busEvent, DateTimeOffset.UtcNow).ConfigureAwait(false);
            }
        }

        public Task<TResponse> Request<TRequest, TResponse>(IBusRequest<TRequest, TResponse> busRequest) where TRequest : IBusRequest<TRequest, TResponse> where TResponse : IBusResponse
        {
            return Request(busRequest, _configuration.DefaultTimeout);
        }

        // The type provider finds command and competing event handlers only, so no one answers a request.
        public async Task<TResponse> Request<TRequest, TResponse>(IBusRequest<TRequest, TResponse> busRequest, TimeSpan timeout) where TRequest : IBusRequest<TRequest, TResponse> where TResponse : IBusResponse
        {
            // Nothing is sent: the call always waits out the whole timeout and then throws, where
            // Nimbus sends the request and returns as soon as a handler responds.
            await Task.Delay(timeout).ConfigureAwait(false);
            throw new TimeoutException($"No response to {busRequest.GetType().Name} within {timeout}");
        }

        public async Task<IEnumerable<TResponse>> MulticastRequest<TRequest, TResponse>(IBusMulticastRequest<TRequest, TResponse> busRequest, TimeSpan timeout) where TRequest : IBusMulticastRequest<TRequest, TResponse> where TResponse : IBusMulticastResponse
        {
            // Nothing is sent, and the call always waits the whole timeout only to give an empty
            // list; Nimbus sends the request and gathers the responses that arrive within the
            // timeout.
            await Task.Delay(timeout).ConfigureAwait(false);
            return Enumerable.Empty<TResponse>();
        }

        private string Folder(Type messageType)
        {
            return Path.Combine(_root, messageType.FullName);
        }

        private string SubscriptionFolder(Type eventType)
        {
            return Path.Combine(Folder(eventType), _configuration.ApplicationName);
        }

        private IEnumerable<Route> Routes(IEnumerable<Type> handlerTypes, Type handlerInterface, MessagePumpTypes pumpType, string dispatch)
        {
            return (handlerTypes ?? Enumerable.Empty<Type>())
                .SelectMany(h => h.GetInterfaces()
                    .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == handlerInterface)
                    .Select(i => new { Message = i.GetGenericArguments()[0], Handler = h }))
                .GroupBy(x => x.Message)
                .Select(g => new Route
                {
                    MessageType = g.Key,
                    HandlerTypes = g.Select(x => x.Handler).Distinct().ToArray(),
                    PumpType = pumpType,
                    Folder = pumpType == MessagePumpTypes.Command ? Folder(g.Key) : SubscriptionFolder(g.Key),
                    Dispatch = typeof(Bus).GetMethod(dispatch, BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(g.Key)
                });
        }

        private async Task Enqueue(string folder, object message, DateTimeOffset deliveryTime)
        {
            var id = NewMessageId();
            var body = Serialize(message);
            var storage = _configuration.LargeMessageStorage;
            if (storage?.Store != null && body.Length > storage.MaxSmallMessageSize)
            {
                if (body.Length > storage.MaxLargeMessageSize)
                {
                    throw new InvalidOperationException($"{message.GetType().Name} is {body.Length} bytes, over the largest message size {storage.MaxLargeMessageSize}");
                }

                var bodyId = await storage.Store.Store(id, body, deliveryTime.AddDays(14)).ConfigureAwait(false);
                body = Encoding.UTF8.GetBytes(new JObject { [LargeBodyProperty] = bodyId }.ToString());
            }

            Write(folder, id, body, deliveryTime);
        }

        private static string NewMessageId()
        {
            return $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}";
        }

        private static byte[] Serialize(object message)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message, Formatting.Indented));
        }

        // Written under another name and renamed, so that a pump never reads half a file; due at its last-write time.
        private static void Write(string folder, string id, byte[] body, DateTimeOffset deliveryTime)
        {
            Directory.CreateDirectory(folder);
            var temp = Path.Combine(folder, id + ".tmp");
            File.WriteAllBytes(temp, body);
            File.SetLastWriteTimeUtc(temp, deliveryTime.UtcDateTime);
            File.Move(temp, Path.Combine(folder, id + ".json"));
        }

        private async Task Pump(CancellationToken stopping)
        {
            while (!stopping.IsCancellationRequested)
            {
                foreach (var route in _routes.Where(r => (_running & r.PumpType) != 0))
                {
                    try
                    {
                        foreach (var file in DueFiles(route.Folder))
                        {
                            Claim(route, file);
                        }
                    }
                    catch (Exception e)
                    {
                        _configuration.Logger.Error(e, "Bus could not read {Folder}", route.Folder);
                    }
                }

                try
                {
                    await Task.Delay(PollInterval, stopping).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        private IEnumerable<string> DueFiles(string folder)
        {
            var now = DateTime.UtcNow;
            foreach (var expired in Directory.GetFiles(folder, "*" + LockSuffix).Where(f => !_inFlight.ContainsKey(f) && File.GetLastWriteTimeUtc(f) < now - _configuration.LockDuration))
            {
                Move(expired, expired.Substring(0, expired.Length - LockSuffix.Length));
            }

            return Directory.GetFiles(folder, "*.json").Where(f => File.GetLastWriteTimeUtc(f) <= now).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        private void Claim(Route route, string file)
        {
            var lockPath = file + LockSuffix;
            if (!Move(file, lockPath))
            {
                return;
            }

            File.SetLastWriteTimeUtc(lockPath, DateTime.UtcNow);
            var delivery = new Task<Task>(() => Deliver(route, lockPath));
            _inFlight[lockPath] = delivery.Unwrap();
            delivery.Start();
        }

        private static bool Move(string from, string to)
        {
            try
            {
                File.Move(from, to);
                return true;
            }
            catch (IOException)
            {
                // another pump took it first
                return false;
            }
        }

        private async Task Deliver(Route route, string lockPath)
        {
            var id = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(lockPath));
            try
            {
                for (var attempt = 1; ; attempt++)
                {
                    // Each attempt gets a new message that carries only the id, the delivery count
                    // and the large body id. Properties a sender set are not kept, unlike a
                    // Service Bus message.
                    var brokeredMessage = new BrokeredMessage { MessageId = id, DeliveryCount = attempt };
                    try
                    {
                        var message = await ReadMessage(lockPath, route.MessageType, brokeredMessage).ConfigureAwait(false);
                        await ((Task)route.Dispatch.Invoke(this, new[] { message, brokeredMessage, route, lockPath })).ConfigureAwait(false);
                        File.Delete(lockPath);
                        _configuration.Logger.Debug("Bus handled {MessageType} {MessageId} at delivery {DeliveryCount}", route.MessageType.Name, id, attempt);
                        return;
                    }
                    catch (Exception e)
                    {
                        e = (e as TargetInvocationException)?.InnerException ?? e;
                        if (attempt >= _configuration.MaxDeliveryAttempts.Value)
                        {
                            _configuration.Logger.Error(e, "Bus dead-lettered {MessageType} {MessageId} after {DeliveryCount} deliveries", route.MessageType.Name, id, attempt);
                            _deadLetters.Add(route.MessageType, lockPath, id, e);
                            return;
                        }

                        _configuration.Logger.Warning(e, "Bus delivery {DeliveryCount} of {MessageType} {MessageId} failed", attempt, route.MessageType.Name, id);
                    }
                }
            }
            finally
            {
                Task done;
                _inFlight.TryRemove(lockPath, out done);
            }
        }

        private async Task<object> ReadMessage(string path, Type messageType, BrokeredMessage brokeredMessage)
        {
            var json = File.ReadAllText(path);
            var bodyId = (string)JObject.Parse(json)[LargeBodyProperty];
            if (bodyId != null)
            {
                brokeredMessage.Properties[LargeMessageBodyCleanupInterceptor.BodyIdProperty] = bodyId;
                json = Encoding.UTF8.GetString(await _configuration.LargeMessageStorage.Store.Retrieve(bodyId).ConfigureAwait(false));
            }

            return JsonConvert.DeserializeObject(json, messageType);
        }

        private Task DispatchCommand<TBusCommand>(TBusCommand busCommand, BrokeredMessage brokeredMessage, Route route, string lockPath) where TBusCommand : IBusCommand
        {
            return Dispatch(route, lockPath,
                i => i.OnCommandHandlerExecuting(busCommand, brokeredMessage),
                h => ((IHandleCommand<TBusCommand>)h).Handle(busCommand),
                i => i.OnCommandHandlerSuccess(busCommand, brokeredMessage),
                (i, e) => i.OnCommandHandlerError(busCommand, brokeredMessage, e));
        }

        private Task DispatchEvent<TBusEvent>(TBusEvent busEvent, BrokeredMessage brokeredMessage, Route route, string lockPath) where TBusEvent : IBusEvent
        {
            return Dispatch(route, lockPath,
                i => i.OnEventHandlerExecuting(busEvent, brokeredMessage),
                h => ((IHandleCompetingEvent<TBusEvent>)h).Handle(busEvent),
                i => i.OnEventHandlerSuccess(busEvent, brokeredMessage),
                (i, e) => i.OnEventHandlerError(busEvent, brokeredMessage, e));
        }

        private async Task Dispatch(Route route, string lockPath, Func<InboundInterceptor, Task> executing, Func<object, Task> handle, Func<InboundInterceptor, Task> success, Func<InboundInterceptor, Exception, Task> error)
        {
            var interceptors = _configuration.InterceptorTypes.Select(t => (InboundInterceptor)Build(t)).ToArray();
            try
            {
                foreach (var interceptor in interceptors)
                {
                    await executing(interceptor).ConfigureAwait(false);
                }

                foreach (var handlerType in route.HandlerTypes)
                {
                    var handler = Build(handlerType);
                    var renewal = TimeSpan.FromTicks(_configuration.LockDuration.Ticks / 2);
                    using (handler is ILongRunningTask ? new Timer(_ => RenewLock((ILongRunningTask)handler, lockPath), null, renewal, renewal) : null)
                    {
                        await handle(handler).ConfigureAwait(false);
                    }
                }

                foreach (var interceptor in interceptors)
                {
                    await success(interceptor).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                foreach (var interceptor in interceptors)
                {
                    await error(interceptor, e).ConfigureAwait(false);
                }

                throw;
            }
        }

        private static void RenewLock(ILongRunningTask handler, string lockPath)
        {
            try
            {
                if (handler.IsAlive)
                {
                    File.SetLastWriteTimeUtc(lockPath, DateTime.UtcNow);
                }
            }
            catch (IOException)
            {
                // the message is done with
            }
        }

        private object Build(Type type)
        {
            var built = _container.Resolve(type);
            var requiresBus = built as IRequireBus;
            if (requiresBus != null)
            {
                requiresBus.Bus = this;
            }

            var requiresDateTime = built as IRequireDateTime;
            if (requiresDateTime != null)
            {
                requiresDateTime.UtcNow = () => DateTimeOffset.UtcNow;
            }

            return built;
        }

        private class Route
        {
            public Type MessageType;
            public Type[] HandlerTypes;
            public MessagePumpTypes PumpType;
            public string Folder;
            public MethodInfo Dispatch;
        }

        private class DeadLetterFolder : IDeadLetterQueues
        {
            public DeadLetterFolder(string folder)
            {
                Folder = folder;
            }

            public string Folder { get; }

            public void Add(Type messageType, string lockPath, string id, Exception exception)
            {
                var folder = Path.Combine(Folder, messageType.FullName);
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, id + ".error.txt"), exception.ToString());
                File.Move(lockPath, Path.Combine(folder, id + ".json"));
            }
        }
    }
}
