// Stands in for Business Central (and its sign-in); it is not the real service.
using System;
using System.Threading;

namespace Cyvanor.Pritenia.Stubs.BusinessCentral
{
    /// <summary>
    /// BusinessCentral.exe &lt;port&gt; [data.json]: serves until Ctrl+C or until the process is ended.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: BusinessCentral.exe <port> [data.json]");
                return 2;
            }
            var server = new BusinessCentralServer();
            server.Start(port, args.Length > 1 ? args[1] : null);
            Console.WriteLine("Business Central stand-in (not the real service) on " + server.BaseAddress);
            Console.WriteLine("tenant " + server.Store.TenantId + ", environment " + server.Store.Environment + ", client id " + server.Store.ClientId);

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
