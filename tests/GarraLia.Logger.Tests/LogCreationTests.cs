using NLog;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace GarraLia.Logger.Tests
{
    public class LoggedService
    {
        public LoggedService(ILogger logger, Dependency dependency)
        {
            Logger = logger;
            Dependency = dependency;
        }

        public ILogger Logger { get; }
        public Dependency Dependency { get; }

        [Dependency]
        public ILogger PropertyLogger { get; set; }
    }

    public interface IDependency
    {
        ILogger Logger { get; }
    }

    public class Dependency : IDependency
    {
        public Dependency(ILogger logger)
        {
            Logger = logger;
        }

        public ILogger Logger { get; }
    }

    public class LogCreationTests
    {
        private static IUnityContainer CreateContainer()
        {
            // Set up as the service does it (GarroTiaService.RegisterContainerTypes).
            var container = new UnityContainer();
            container.AddNewExtension<BuildTracking>()
                     .AddNewExtension<LogCreation<ILogger, NLogFactory>>();
            return container;
        }

        [Fact]
        public void InjectedLoggerIsNamedAfterTheClassThatAsksForIt()
        {
            using (var container = CreateContainer())
            {
                var service = container.Resolve<LoggedService>();

                Assert.Equal(typeof(LoggedService).FullName, service.Logger.Name);
                Assert.Equal(typeof(LoggedService).FullName, service.PropertyLogger.Name);
                Assert.Equal(typeof(Dependency).FullName, service.Dependency.Logger.Name);
            }
        }

        [Fact]
        public void MappedSingletonGetsALoggerNamedAfterItsClass()
        {
            using (var container = CreateContainer())
            {
                container.RegisterType<IDependency, Dependency>(new ContainerControlledLifetimeManager());

                Assert.Equal(typeof(Dependency).FullName, container.Resolve<IDependency>().Logger.Name);
            }
        }

        [Fact]
        public void DirectResolveNamesTheLoggerAfterTheCaller()
        {
            using (var container = CreateContainer())
            {
                var logger = container.Resolve<ILogger>();

                Assert.Equal(typeof(LogCreationTests).FullName, logger.Name);
            }
        }
    }
}
