using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Castle.DynamicProxy;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Services;
using Unity;

namespace GarraLia.Communication.Tests
{
    /// <summary>One request as the test server saw it.</summary>
    public class Seen
    {
        public string Method, Path, Query;
        public NameValueCollection Headers;
        public byte[] Body;
        public string Text => Encoding.UTF8.GetString(Body);
    }

    /// <summary>
    /// A tiny HttpListener on 127.0.0.1 and a free port, started by the test; the handler returns
    /// the status and the body to send back.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly ConcurrentQueue<Seen> Requests = new ConcurrentQueue<Seen>();
        public string Uri { get; }

        /// <summary>A port on 127.0.0.1 that no listener holds now.</summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public LocalServer(Func<Seen, (int status, string body)> handler)
        {
            Uri = $"http://127.0.0.1:{FreePort()}";
            _listener.Prefixes.Add(Uri + "/");
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = _listener.GetContext(); } catch { return; }
                    var body = new MemoryStream();
                    ctx.Request.InputStream.CopyTo(body);
                    var seen = new Seen
                    {
                        Method = ctx.Request.HttpMethod, Path = ctx.Request.Url.AbsolutePath,
                        Query = ctx.Request.Url.Query, Headers = new NameValueCollection(ctx.Request.Headers), Body = body.ToArray()
                    };
                    Requests.Enqueue(seen);
                    var (status, text) = handler(seen);
                    var bytes = Encoding.UTF8.GetBytes(text ?? "");
                    ctx.Response.StatusCode = status;
                    ctx.Response.ContentLength64 = bytes.Length;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() => _listener.Close();
    }

    /// <summary>Interface stand-ins: a named member returns what the test gives, others a default.</summary>
    public class Fake : IInterceptor
    {
        private readonly Dictionary<string, Func<object[], object>> _members;
        private Fake(Dictionary<string, Func<object[], object>> members) => _members = members;

        public static T Of<T>(Dictionary<string, Func<object[], object>> members = null) where T : class =>
            new ProxyGenerator().CreateInterfaceProxyWithoutTarget<T>(new Fake(members ?? new Dictionary<string, Func<object[], object>>()));

        public void Intercept(IInvocation invocation)
        {
            var type = invocation.Method.ReturnType;
            if (_members.TryGetValue(invocation.Method.Name, out var member))
                invocation.ReturnValue = member(invocation.Arguments);
            else if (type.IsValueType && type != typeof(void))
                invocation.ReturnValue = Activator.CreateInstance(type);
        }

        /// <summary>
        /// The container the service gives the communication classes: preferences pointing
        /// UserURI at the test server, and a crypto that keeps tokens as they are.
        /// </summary>
        public static IUnityContainer Container(string userUri, LocalApplicationPref pref)
        {
            pref.UserURI = userUri;
            pref.UserWorkspace = pref.UserWorkspace ?? "ws";
            pref.Language = pref.Language ?? "en-US";
            var crypto = Of<ICryptoManager>(new Dictionary<string, Func<object[], object>>
            {
                ["LocalDecrypt"] = a => a[0], ["LocalEncrypt"] = a => a[0]
            });
            var container = new UnityContainer();
            container.RegisterInstance(Of<IServicePlatformFactory>(new Dictionary<string, Func<object[], object>>
            {
                ["get_Crypto"] = a => crypto
            }));
            container.RegisterInstance(Of<IPreferencesManager>(new Dictionary<string, Func<object[], object>>
            {
                ["get_LocalPref"] = a => pref,
                ["SetLocalPrefAccessToken"] = a => pref.AccessToken = (string)a[0],
                ["SetLocalPrefRefreshToken"] = a => pref.RefreshToken = (string)a[0]
            }));
            return container;
        }
    }
}
