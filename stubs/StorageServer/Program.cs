// Stand-in for the storage and account server that GarraLia.Communication talks to, written for this
// project's tests and runs (it stands for the maker's REST servers: storage, account, sign-in, update
// and control station, all under the one UserURI). Start: mono StorageServer.exe <port> <dataFolder>
// It listens on http://127.0.0.1:<port>/ only; point the client's UserURI at http://127.0.0.1:<port>.
// How accounts are created and what the data folder holds: see Store.cs and Accounts.cs.
using System;
using System.IO;
using System.Net;

namespace StorageServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: mono StorageServer.exe <port> <dataFolder>");
                return 2;
            }
            Store.Root = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(Store.Root);
            Store.BackupConfig();

            var router = new Router();
            Accounts.Register(router);
            SaveSets.Register(router);

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"Storage server stand-in listening on http://127.0.0.1:{port}/, data in {Store.Root}");

            while (listener.IsListening)
            {
                var context = listener.GetContext();
                System.Threading.ThreadPool.QueueUserWorkItem(_ => Serve(router, context));
            }
            return 0;
        }

        private static void Serve(Router router, HttpListenerContext context)
        {
            Reply reply;
            try
            {
                reply = router.Handle(context);
            }
            catch (HttpError e)
            {
                reply = Reply.Status(e.Status, e.Message);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                reply = Reply.Status(500, e.Message);
            }
            Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} -> {reply.Code}");
            try
            {
                var response = context.Response;
                response.StatusCode = reply.Code;
                foreach (var header in reply.Headers) response.AddHeader(header.Key, header.Value);
                if (reply.ContentType != null) response.ContentType = reply.ContentType;
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                response.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("reply failed: " + e.Message);
            }
        }
    }
}
