// Stand-in for the marking server and the OSS storage, for local runs and tests.
// Console entry: OcrServer.exe [prefix]; the default prefix is http://127.0.0.1:18080/ and the
// uploaded files go to the "store" folder next to the executable.
using System;
using System.IO;
using System.Threading;

namespace OcrServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:18080/";
            if (!prefix.EndsWith("/"))
            {
                prefix += "/";
            }
            string storeDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "store");
            StubServer server = new StubServer(prefix, storeDir);
            server.Start();
            Console.WriteLine("OcrServer listening on " + prefix);
            Console.WriteLine("Store folder: " + server.StoreDir);
            Console.WriteLine("Press Enter or Ctrl+C to stop.");

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
            {
                e.Cancel = true;
                stop.Set();
            };
            // Enter stops the server; end of input (no console, as under Mono in the background)
            // does not, so only Ctrl+C or killing the process ends it then.
            Thread reader = new Thread(delegate()
            {
                try
                {
                    if (Console.ReadLine() != null)
                    {
                        stop.Set();
                    }
                }
                catch (Exception)
                {
                }
            });
            reader.IsBackground = true;
            reader.Start();

            stop.WaitOne();
            server.Stop();
            Console.WriteLine("OcrServer stopped.");
            return 0;
        }
    }
}
