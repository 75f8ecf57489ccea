/*
 * Adds a Unity extension whose pre-creation strategy supplies loggers from U whenever T is
 * resolved.
 */
using Unity.Builder;
using Unity.Extension;

namespace GarraLia.Logger
{
    public class LogCreation<T, U> : UnityContainerExtension where U : ILogFactory, new()
    {
        protected override void Initialize()
        {
            this.Context.Strategies.Add(new LogCreationStrategy<T, U>(), UnityBuildStage.PreCreation);
        }
    }
}
