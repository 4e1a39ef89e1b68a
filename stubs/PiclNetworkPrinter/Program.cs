// Stand-in network PICL printer, run on its own: listens where App.config says until Enter.
using System;

namespace PiclNetworkPrinter
{
    public static class Program
    {
        public static void Main()
        {
            using (var printer = PiclPrinter.FromSettings())
            {
                printer.Log = Console.WriteLine;
                printer.Start();
                Console.WriteLine("PICL printer stand-in listening on {0}:{1} (PICL), {2} (print data), {3} (lock); Enter stops it.",
                    printer.Host, printer.Port, printer.DataPort, printer.LockPort);
                Console.ReadLine();
            }
        }
    }
}
