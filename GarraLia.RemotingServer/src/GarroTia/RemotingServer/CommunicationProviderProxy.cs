/*
 * A Castle DynamicProxy interceptor that runs each proxied call on the target's concrete method
 * through reflection and returns its result. The target's exceptions arrive wrapped in
 * TargetInvocationException, so the catch rethrows the inner exception and callers see the
 * target's own exception type.
 */
using System.Diagnostics;
using System.Reflection;
using GarroTia.Utils.Extensions.Core;
using Castle.DynamicProxy;

namespace GarroTia.RemotingServer
{
    internal class CommunicationProviderProxy : IInterceptor
    {
        [DebuggerStepThrough]
        public void Intercept(IInvocation invocation)
        {
            try
            {
                invocation.ReturnValue = invocation.GetConcreteMethodInvocationTarget().Invoke(invocation.InvocationTarget, invocation.Arguments);
            }
            catch (TargetInvocationException ex)
            {
                // fix stack trace
                ex.InnerException.PreserveStackTrace();
                // send inner exception without special TargetInvocationException wrapper
                throw ex.InnerException;
            }
        }
    }
}
