using Unity.Builder;
using Unity.Strategies;
using System;
using System.Linq;
using System.Diagnostics;

namespace GarraLia.Logger
{
    public class LogCreationStrategy<T, U> : BuilderStrategy where U : ILogFactory, new()
    {
        /// <summary>
        /// Runs before creation. A build of T is answered here with a logger from U and marked
        /// complete, so Unity does not try to construct T itself; every resolve works out its own
        /// requesting type.
        /// </summary>
        public override void PreBuildUp(ref BuilderContext context)
        {
            Type buildType = context.Type;

            if (typeof(T).Equals(buildType))
            {
                Type logType = GetLogType(ref context);
                ILogFactory logFactory = new U();

                context.Existing = logFactory.GetLogger(logType);
                context.BuildComplete = true;
            }
        }

        /// <summary>
        /// Get the log type.  To get the log type we'll look in our context and
        /// pick up build keys so we can see what type of object is requesting 
        /// the log.
        /// </summary>
        private static Type GetLogType(ref BuilderContext context)
        {
            // If no requester is found, the logger is named after T itself.
            Type logType = typeof(T);

            IBuildTrackingPolicy policy = BuildTracking.GetPolicy(ref context);

            // Found anything?
            if ((policy != null) && (policy.BuildKeys.Count >= 2))
            {
                // Record the log being requested
                logType = ((NamedTypeBuildKey)policy.BuildKeys.ElementAt(1)).Type;
            }
            else
            {
                StackTrace t = new StackTrace();

                // Frames below 3 are this strategy's own calls. Unity and System frames, and
                // frames of generated code with no declaring type, are skipped; if every frame is
                // skipped the last declaring type examined is kept.
                for (int i = 3; i < t.FrameCount; i++)
                {
                    Type frameType = t.GetFrame(i).GetMethod()?.DeclaringType;
                    if (frameType == null)
                        continue;
                    logType = frameType;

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
