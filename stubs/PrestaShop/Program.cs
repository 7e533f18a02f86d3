// A stand-in of the PrestaShop webservice for tests and tries: serves /api/{resource} on
// 127.0.0.1 from memory, for the one key given on the command line.
using System;
using System.Threading;

namespace PrestaShopStandIn
{
    public static class Program
    {
        /// <summary>
        /// dotnet run --project stubs/PrestaShop -- --port 8081 --key KEY
        /// </summary>
        public static int Main(string[] args)
        {
            int port = 8081;
            string key = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--key")
                    key = args[i + 1];
            }
            if (string.IsNullOrEmpty(key))
            {
                Console.Error.WriteLine("usage: PrestaShopStandIn --port 8081 --key KEY");
                return 2;
            }
            ShopStandIn shop = new ShopStandIn(port, key);
            shop.Start();
            Console.WriteLine("PrestaShop webservice stand-in: " + shop.ApiUrl + " (key " + key + "), Ctrl+C stops it");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
