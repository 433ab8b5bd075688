// Plain stand-in for the application server, not the real back end.
// GatewayServer.exe <port> <user:password>...
using System;
using System.Linq;
using System.Threading;

namespace GatewayServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            GatewayService service = new GatewayService(args.Skip(1).Select(pair => pair.Split(new[] { ':' }, 2))
                .ToDictionary(pair => pair[0], pair => pair[1]));
            GatewayService.Open(service, int.Parse(args[0]));
            Console.WriteLine("Listening on net.tcp://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
