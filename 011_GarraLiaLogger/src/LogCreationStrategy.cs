using Unity.Builder;
using Unity.Builder.Strategy;
using Unity.Policy;
using System;
using System.Linq;
using System.Diagnostics;

namespace GarraLia.Logger
{
    public class LogCreationStrategy<T, U> : BuilderStrategy where U : ILogFactory, new()
    {
        public bool IsPolicySet { get; private set; }

        /// <summary>
        /// Runs before creation. The policy is added only when none is present for this key, so a
        /// nested resolve of T leaves the outer one in place.
        /// </summary>
        public override void PreBuildUp(IBuilderContext context)
        {
            Type buildType = context.BuildKey.Type;

            if ((typeof(T).Equals(buildType)) && (context.Policies.Get<LogBuildPlanPolicy>(context.BuildKey) == null))
            {
                Type logType = GetLogType(context);
                ILogFactory logFactory = new U();

                IBuildPlanPolicy policy = new LogBuildPlanPolicy(logType, logFactory);

                // Installs the logger plan for this one build only. PostBuildUp clears it again,
                // so the next resolve works out its own requesting type.
                context.Policies.Set(policy, context.BuildKey);
                IsPolicySet = true;
            }
        }

        public override void PostBuildUp(IBuilderContext context)
        {
            if (IsPolicySet)
            {
                context.Policies.Clear<LogBuildPlanPolicy>(context.BuildKey);
                IsPolicySet = false;
            }
        }

        /// <summary>
        /// Get the log type.  To get the log type we'll look in our context and
        /// pick up build keys so we can see what type of object is requesting 
        /// the log.
        /// </summary>
        private static Type GetLogType(IBuilderContext context)
        {
            // If no requester is found, the logger is named after T itself.
            Type logType = typeof(T);

            IBuildTrackingPolicy policy = BuildTracking.GetPolicy(context);

            // Found anything?
            if ((policy != null) && (policy.BuildKeys.Count >= 2))
            {
                // Record the log being requested
                logType = ((NamedTypeBuildKey)policy.BuildKeys.ElementAt(1)).Type;
            }
            else
            {
                StackTrace t = new StackTrace();

                // Frames below 3 are this strategy's own calls. Unity and System frames are
                // skipped, and if every frame is skipped the last declaring type examined is kept.
                for (int i = 3; i < t.FrameCount; i++)
                {
                    logType = t.GetFrame(i).GetMethod().DeclaringType;

                    if ((!logType.FullName.StartsWith(typeof(Unity.IUnityContainer).Namespace)) && 
                        (!logType.FullName.StartsWith("System")))
                    {
                        break;
                    }
                }
            }

            return logType;
        }
    }
}
