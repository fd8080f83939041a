// Stands in for Business Central (and its sign-in); it is not the real service.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Cyvanor.Pritenia.Stubs.BusinessCentral
{
    /// <summary>
    /// The stand-in server on http://127.0.0.1:{port}/, started from its command line or in-process
    /// by tests: Start(port, dataFile), Stop(), RevokeAllTokens().
    /// </summary>
    public class BusinessCentralServer
    {
        private HttpListener listener;
        private Thread thread;
        private Router router;

        public int Port { get; private set; }
        public Store Store { get; private set; }
        public SignIn SignIn { get; private set; }

        public string BaseAddress
        {
            get { return "http://127.0.0.1:" + Port; }
        }

        /// <summary>
        /// The data file beside the program, the default when none is named.
        /// </summary>
        public static string DefaultDataFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"); }
        }

        public void Start(int port, string dataFile = null)
        {
            Port = port;
            Store = new Store(dataFile ?? DefaultDataFile, BaseAddress);
            SignIn = new SignIn(Store);
            router = new Router(Store, SignIn);
            listener = new HttpListener();
            listener.Prefixes.Add(BaseAddress + "/");
            listener.Start();
            thread = new Thread(Listen) { IsBackground = true, Name = "BusinessCentral" };
            thread.Start();
        }

        public void Stop()
        {
            if (listener != null)
            {
                listener.Close();
                listener = null;
            }
        }

        /// <summary>
        /// Test hook: every token issued so far stops working, as if it had expired.
        /// </summary>
        public void RevokeAllTokens()
        {
            SignIn.RevokeAll();
        }

        /// <summary>
        /// A TCP port on 127.0.0.1 that nothing listens on right now.
        /// </summary>
        public static int FindFreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Listen()
        {
            HttpListener current = listener;
            while (current != null && current.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = current.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                BcResponse response;
                try
                {
                    response = router.Handle(BcRequest.From(context.Request, Store));
                }
                catch (Exception e)
                {
                    response = BcResponse.Error(400, "BadRequest", e.Message);
                }
                context.Response.StatusCode = response.Status;
                context.Response.ContentType = response.ContentType;
                foreach (var header in response.Headers)
                {
                    context.Response.AddHeader(header.Key, header.Value);
                }
                context.Response.ContentLength64 = response.Body.Length;
                context.Response.OutputStream.Write(response.Body, 0, response.Body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away; nothing to answer.
            }
        }
    }
}
