// Stand-in for HttpNamespaceManager.Lib.HttpApi, the wrapper over the Windows HTTP Server API
// (http.sys) that adds URL ACL reservations ("netsh http add urlacl") so a non-admin account may
// listen on an HTTP URL. http.sys does not exist here and Mono's HttpListener needs no
// reservation, so no ACL is added: GrantAccess reports that nothing was added.
// Only the members RemotingServer.SetApiNameSpace calls.
using System;
using System.Security.Principal;

namespace HttpNamespaceManager.Lib
{
    public class HttpApi : IDisposable
    {
        public bool GrantAccess(string url, WindowsIdentity identity)
        {
            return false;
        }

        public void Dispose()
        {
        }
    }
}
