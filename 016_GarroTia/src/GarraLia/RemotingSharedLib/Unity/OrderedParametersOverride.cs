using System;
using System.Collections.Generic;
using global::Unity.Builder;
using global::Unity.Injection;
using global::Unity.Policy;
using global::Unity.Resolution;

namespace GarraLia.RemotingSharedLib.Unity
{

    /// <summary>
    /// Gives values to dependencies in the order they are requested, whatever their type. The queue
    /// is used up as values are taken, so each instance supplies each value only once.
    /// </summary>
    public class OrderedParametersOverride : ResolverOverride
    {
        private readonly Queue<InjectionParameterValue> parameterValues;

        public OrderedParametersOverride(params object[] parameterValues)
        {
            this.parameterValues = new Queue<InjectionParameterValue>();
            foreach (object val in parameterValues)
            {
                this.parameterValues.Enqueue(InjectionParameterValue.ToParameter(val));
            }
        }

        public override IDependencyResolverPolicy GetResolver(IBuilderContext context, Type dependencyType)
        {
            // After the values run out, returning null lets the container resolve the remaining
            // dependencies itself.
            if (parameterValues.Count < 1)
                return null;

            return parameterValues.Dequeue().GetResolverPolicy(dependencyType);
        }
    }
}
