using System.Collections.Generic;

namespace GarraLia.Logger
{
    /// <summary>
    /// The build keys (NamedTypeBuildKey) of the objects being built in one resolve, innermost on
    /// top: while a constructor's dependency is built, the key below the top is the class that
    /// asked for it.
    /// </summary>
    public interface IBuildTrackingPolicy
    {
        Stack<object> BuildKeys { get; }
    }

    public class BuildTrackingPolicy : IBuildTrackingPolicy
    {
        public BuildTrackingPolicy()
        {
            BuildKeys = new Stack<object>();
        }

        public Stack<object> BuildKeys { get; private set; }
    }
}
