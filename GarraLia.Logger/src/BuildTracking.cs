using Unity.Builder;
using Unity.Extension;
using Unity.Strategies;

namespace GarraLia.Logger
{
    /// <summary>
    /// Unity extension that keeps, for each resolve, the stack of build keys being built, so a
    /// strategy can tell which class a dependency is built for (see LogCreation).
    /// </summary>
    public class BuildTracking : UnityContainerExtension
    {
        protected override void Initialize()
        {
            Context.Strategies.Add(new BuildTrackingStrategy(), UnityBuildStage.TypeMapping);
        }

        /// <summary>
        /// The stack of the resolve the context belongs to (its policy list is shared by all the
        /// nested builds of one resolve), or null before anything was tracked.
        /// </summary>
        public static IBuildTrackingPolicy GetPolicy(ref BuilderContext context)
        {
            return (IBuildTrackingPolicy)context.List.Get(null, null, typeof(IBuildTrackingPolicy));
        }

        public static IBuildTrackingPolicy SetPolicy(ref BuilderContext context)
        {
            IBuildTrackingPolicy policy = new BuildTrackingPolicy();
            context.List.Set(null, null, typeof(IBuildTrackingPolicy), policy);
            return policy;
        }
    }

    public class BuildTrackingStrategy : BuilderStrategy
    {
        public override void PreBuildUp(ref BuilderContext context)
        {
            var policy = BuildTracking.GetPolicy(ref context) ?? BuildTracking.SetPolicy(ref context);
            policy.BuildKeys.Push(new NamedTypeBuildKey(context.Type, context.Name));
        }

        public override void PostBuildUp(ref BuilderContext context)
        {
            IBuildTrackingPolicy policy = BuildTracking.GetPolicy(ref context);
            if ((policy != null) && (policy.BuildKeys.Count > 0))
            {
                policy.BuildKeys.Pop();
            }
        }
    }
}
