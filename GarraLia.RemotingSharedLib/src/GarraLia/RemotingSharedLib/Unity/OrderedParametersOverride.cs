/*
 * Supplies a fixed sequence of values to the parameters being resolved, in the order the values
 * were given, whatever each parameter's name or type. Each Resolve call dequeues one value, so an
 * instance is used up as it is applied. Calling Resolve with the queue already empty throws
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using global::Unity.Resolution;

namespace GarraLia.RemotingSharedLib.Unity
{

    public class OrderedParametersOverride : ResolverOverride, IEquatable<ParameterInfo>, IResolve
    {
        private readonly Queue<object> parameterValues;

        public OrderedParametersOverride(params object[] parameterValues)
            : base(null)
        {
            this.parameterValues = new Queue<object>();
            foreach (object val in parameterValues)
            {
                this.parameterValues.Enqueue(val);
            }
        }

        /// <summary>
        /// After the values run out no parameter matches, so the container resolves the remaining
        /// dependencies itself.
        /// </summary>
        public bool Equals(ParameterInfo other)
        {
            return parameterValues.Count > 0;
        }

        public object Resolve<TContext>(ref TContext context) where TContext : IResolveContext
        {
            return parameterValues.Dequeue();
        }
    }
}
