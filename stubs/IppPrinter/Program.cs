// Stand-in IPP printer, run on its own: listens where App.config says until Enter.
using System;

namespace IppPrinter
{
    public static class Program
    {
        public static void Main()
        {
            using (var printer = IppPrinter.FromSettings())
            {
                printer.Log = Console.WriteLine;
                printer.Start();
                Console.WriteLine("IPP printer stand-in listening on {0}:{1}; Enter stops it.", printer.Host, printer.Port);
                Console.ReadLine();
            }
        }
    }
}
