using Castle.DynamicProxy;
using GarraLia.RemotingSharedLib;

namespace ElreLin.Utils
{
    /// <summary>
    /// Interceptor of the IRemotingClient proxy that App registers as the default client: every
    /// call is passed on to the wrapped client (App keeps that one under the name "real").
    /// </summary>
    public class RemotingClientProxy : IInterceptor
    {
        private readonly IRemotingClient _client;

        public RemotingClientProxy(IRemotingClient client)
        {
            _client = client;
        }

        public void Intercept(IInvocation invocation)
        {
            invocation.Proceed();
        }
    }
}
