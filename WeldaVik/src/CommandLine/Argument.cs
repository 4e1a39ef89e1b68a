using System.Collections.Generic;

namespace TORVOVO.Common.CommandLine
{
    /// <summary>
    /// One switch of the command line ("-l", "-install" …, without its prefix) and the values that follow it.
    /// </summary>
    public class Argument
    {
        public Argument(string @switch)
        {
            Switch = @switch;
            SubArguments = new List<string>();
        }

        public string Switch { get; private set; }

        public List<string> SubArguments { get; private set; }
    }
}
