// Host stand-in for the out-of-process service host (Enterprise.Common.LiteContainer,
// Enterprise.Common.OutprocInfrastructure): it creates the service's container, reports the service
// it started and returns. Also the notification entities provider (Enterprise.Notifications).
using System;
using System.Collections.Generic;
using Enterprise.Common.LiteContainer;

namespace Enterprise.Common.LiteContainer
{
    /// <summary>
    /// Marks a service's container.
    /// </summary>
    public interface IOutprocServiceContainerDeclaration
    {
    }

    public sealed class ContainerCreatorsHolder<TContainer> where TContainer : IOutprocServiceContainerDeclaration
    {
        private readonly Func<TContainer> _creator;

        public ContainerCreatorsHolder(Func<TContainer> creator)
        {
            _creator = creator;
        }

        public TContainer CreateContainer()
        {
            return _creator();
        }
    }

    public sealed class OutprocServiceLiteContainerFactory
    {
        public OutprocServiceLiteContainerFactory(string overrideContainerFileName)
        {
            OverrideContainerFileName = overrideContainerFileName;
        }

        public string OverrideContainerFileName { get; }
    }
}

namespace Enterprise.Common.OutprocInfrastructure
{
    public sealed class OutprocServiceReport
    {
        public string ServiceName { get; set; }
        public string DisplayName { get; set; }
        public string ModulesResolutionRelativePath { get; set; }
        public string BasesRelativePath { get; set; }
        public string OverrideContainerFileName { get; set; }
        public object Container { get; set; }
    }

    public static class OutprocService
    {
        /// <summary>
        /// What the host reported of the last service it started.
        /// </summary>
        public static OutprocServiceReport Started { get; private set; }

        public static void Run<TContainer>(
            ContainerCreatorsHolder<TContainer> containerCreators,
            OutprocServiceLiteContainerFactory containerFactory,
            string modulesResolutionRelativePath,
            string serviceName,
            string displayName,
            string basesRelativePath) where TContainer : IOutprocServiceContainerDeclaration
        {
            Started = new OutprocServiceReport
            {
                ServiceName = serviceName,
                DisplayName = displayName,
                ModulesResolutionRelativePath = modulesResolutionRelativePath,
                BasesRelativePath = basesRelativePath,
                OverrideContainerFileName = containerFactory.OverrideContainerFileName,
                Container = containerCreators.CreateContainer()
            };
            Console.WriteLine($"Service {serviceName} ({displayName}) started.");
        }

        public static void SuccessfulExit()
        {
            Environment.ExitCode = 0;
        }
    }
}

namespace Enterprise.Notifications.Providers
{
    /// <summary>
    /// Keeps the named values of a notification template; each is read when it is asked for.
    /// </summary>
    public abstract class EntitiesProviderAggregatorWrapper
    {
        private readonly IDictionary<string, Func<object>> _values;

        protected EntitiesProviderAggregatorWrapper(IDictionary<string, Func<object>> values)
        {
            _values = values;
        }

        public object GetValue(string name)
        {
            return _values[name]();
        }
    }
}
