/*
 * Writes debug-level log lines for bus commands, events and requests as they are handled, sent,
 * published or requested. Each line holds the message's runtime type name and an indented JSON
 * dump of the message. Every method does nothing when the logger is null or debug output is off,
 * and returns the same logger so calls can be chained. ToJson replaces a top-level string Jwt
 * property with an ellipsis, so the token text does not reach the log.
 */
using System;
using log4net;
using Nimbus.InfrastructureContracts;
using Nimbus.MessageContracts;
using Newtonsoft.Json;
 
using Newtonsoft.Json.Linq;

namespace EvreVex.Sync.Common.Logging
{
    /// <summary>
    /// Contains extension methods for the log4net ILog interface.
    /// </summary>
    public static class LogExtensions
    {
        /// <summary>
        /// Text written in place of a Jwt value.
        /// </summary>
        private const string Ellipses = "...";

        /// <summary>
        /// The null test comes first, so the method can be called on a null ILog. The
        /// IsDebugEnabled test skips JSON serialization when nothing would be written.
        /// </summary>
        public static ILog Handling(this ILog log, IBusCommand c)
        {
            if ((log != null) && log.IsDebugEnabled) log.DebugFormat("Handling command: {0}={1}", GetTypeName(c), ToJson(c));
            return log;
        }

        public static ILog Handling(this ILog log, IBusEvent e)
        {
            if ((log != null) && log.IsDebugEnabled) log.DebugFormat("Handling event: {0}={1}", GetTypeName(e), ToJson(e));
            return log;
        }

        /// <summary>
        /// The type constraints only decide which overload binds to a given request. The overloads
        /// differ only in the verb and noun written at the start of the line.
        /// </summary>
        public static ILog Handling<TRequest, TResponse>(this ILog log, IBusRequest<TRequest, TResponse> request)
            where TRequest : IBusRequest<TRequest, TResponse>
            where TResponse : IBusResponse
        {
            if ((log != null) && log.IsDebugEnabled) log.DebugFormat("Handling request: {0}={1}", GetTypeName(request), ToJson(request));
            return log;
        }

        public static ILog Handling<TRequest, TResponse>(this ILog log, IBusMulticastRequest<TRequest, TResponse> request)
            where TRequest : IBusMulticastRequest<TRequest, TResponse>
            where TResponse : IBusMulticastResponse
        {
            if ((log != null) && log.IsDebugEnabled) log.DebugFormat("Handling multicast request: {0}={1}", GetTypeName(request), ToJson(request));
            return log;
        }

        public static ILog Sending(this ILog log, IBusCommand c)
        {
            if ((log != null) && log.IsDebugEnabled) log.DebugFormat("Sending command: {0}={1}", GetTypeName(c), ToJson(c));
            return log;
        }

        /// <summary>
        /// The O format writes the delivery time in round-trip ISO 8601 form, including its offset.
        /// </summary>
        public static ILog SendingAt(this ILog log, IBusCommand c, DateTimeOffset deliveryTime)
        {
            if ((log != null) && log.IsDebugEnabled) log.DebugFormat("Sending command: {0}@{1:O}={2}", GetTypeName(c), deliveryTime, ToJson(c));
            return log;
        }

        public static ILog Publishing(this ILog log, IBusEvent e)
        {
            if ((log != null) && log.IsDebugEnabled) log.DebugFormat("Publishing event: {0}={1}", GetTypeName(e), ToJson(e));
            return log;
        }

        public static ILog Requesting<TRequest, TResponse>(this ILog log, IBusRequest<TRequest, TResponse> request)
            where TRequest : IBusRequest<TRequest, TResponse>
            where TResponse : IBusResponse
        {
            if ((log != null) && log.IsDebugEnabled) log.DebugFormat("Requesting request: {0}={1}", GetTypeName(request), ToJson(request));
            return log;
        }

        public static ILog Requesting<TRequest, TResponse>(this ILog log, IBusMulticastRequest<TRequest, TResponse> request)
            where TRequest : IBusMulticastRequest<TRequest, TResponse>
            where TResponse : IBusMulticastResponse
        {
            if ((log != null) && log.IsDebugEnabled) log.DebugFormat("Multicasting request: {0}={1}", GetTypeName(request), ToJson(request));
            return log;
        }

        /// <summary>
        /// Returns "(null)" for a null message; Type.Name omits the namespace, and generic types
        /// keep their arity suffix, as in "Name`1".
        /// </summary>
        private static string GetTypeName(object obj)
        {
            string name = "(null)";
            if (obj != null) name = obj.GetType().Name;
            return name;
        }

        /// <summary>
        /// obj must be non-null and must serialize to a JSON object, because JObject.FromObject
        /// throws otherwise.
        /// </summary>
        private static string ToJson(object obj)
        {
            JObject jObject = JObject.FromObject(obj);

            // Only a top-level property named exactly Jwt that holds a string is masked; nested
            // Jwt values and non-string values are kept.
            JProperty jwtProperty = jObject.Property("Jwt");
            if ((jwtProperty != null) && (jwtProperty.Value != null) && (jwtProperty.Value.Type == JTokenType.String))
            {
                jwtProperty.Value = new JValue(Ellipses);
            }

            return jObject.ToString(Formatting.Indented);
        }
    }
}
