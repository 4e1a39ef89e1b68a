using System;
using System.Collections.Generic;

namespace TORVOVO.Common.CommandLine
{
    /// <summary>
    /// Splits the process command line into switches: a word that starts with '-' opens a
    /// switch, the words after it up to the next switch are its values. Words before the first
    /// switch are dropped.
    /// </summary>
    public static class ArgumentsFactory
    {
        /// <summary>The command line to read, the program's own by default (first item: the program).</summary>
        internal static Func<string[]> CommandLine = Environment.GetCommandLineArgs;

        public static List<Argument> GetArguments()
        {
            var arguments = new List<Argument>();
            var commandLine = CommandLine();
            Argument current = null;
            for (var i = 1; i < commandLine.Length; i++)
            {
                var word = commandLine[i];
                if (word.Length > 1 && word[0] == '-')
                {
                    current = new Argument(word.TrimStart('-'));
                    arguments.Add(current);
                }
                else if (current != null)
                {
                    current.SubArguments.Add(word);
                }
            }
            return arguments;
        }
    }
}
