// Stand-in for the Elnerex web services: starts Services on the loopback address and port given on
// the command line, accepting the user name and password given there, until it is stopped.
using System;
using System.Threading;

namespace ElnerexServices
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: ElnerexServices <loopback address> <port> <user name> <password>");
                return 2;
            }

            Services services = new Services(args[0], int.Parse(args[1]), args[2], args[3]);
            services.Start();
            Console.WriteLine("Elnerex services stand-in: configuration at {0}configuration", services.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
