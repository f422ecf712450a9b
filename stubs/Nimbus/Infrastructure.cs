// Stand-in for the Nimbus message bus (not served by NuGet): the type provider that finds the handlers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Nimbus.Handlers;
using Nimbus.InfrastructureContracts;

namespace Nimbus.InfrastructureContracts
{
    public interface ITypeProvider
    {
        IEnumerable<Type> CommandHandlerTypes { get; }

        IEnumerable<Type> CompetingEventHandlerTypes { get; }
    }
}

namespace Nimbus.Infrastructure
{
    /// <summary>
    /// Only command and competing event handler types are found here; the Nimbus scanner also
    /// reports other handler and message types.
    /// </summary>
    public class AssemblyScanningTypeProvider : ITypeProvider
    {
        private readonly Type[] _types;

        public AssemblyScanningTypeProvider(params Assembly[] assemblies)
        {
            _types = assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract).ToArray();
        }

        public IEnumerable<Type> CommandHandlerTypes => Implementing(typeof(IHandleCommand<>));

        public IEnumerable<Type> CompetingEventHandlerTypes => Implementing(typeof(IHandleCompetingEvent<>));

        private IEnumerable<Type> Implementing(Type openInterface)
        {
            return _types.Where(t => t.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == openInterface));
        }
    }
}
