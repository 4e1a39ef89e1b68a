/*
 * Runs an external converter program on each input file that arrives on the step's work queue.
 * Init must run first: it loads the executable path, the argument template and the error folder
 * from the channel config. ProcessWorkItem reads the item's InputDataFilePath and expands the path
 * placeholders in the template into a command line. It then runs the program hidden with its
 * standard output redirected. On exit code 0 the input file is deleted; otherwise it is moved to
 * the error folder, and the program's output is logged in both cases.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SimpleChannels;
using SimpleChannels.Utilities;


namespace SolriVia
{
    public class CommandStep : OutletStepBase
    {
        #region Constants



        /// <summary>
        /// These placeholders may appear in ConverterArguments. Each is replaced by the whole input
        /// path, its directory, its file name, or its file name without extension.
        /// </summary>
        const string VarFilePath = "$(FilePath)";
        const string VarFileDir = "$(FileDir)";
        const string VarFileName = "$(FileName)";
        const string VarFileNameNoExt = "$(FileNameNoExt)";
        /// <summary>
        /// Passed to WaitForExit, which takes milliseconds, so this is 300 seconds.
        /// </summary>
        const int DefaultProcessTimeout = 300 * 1000;
        #endregion Constants





        public CommandStep(string name, IWorkQueue inlet)
            : base(name,
                    Properties.Resources.CommandStepReportName,
                   inlet)
        {
        }

        /// <summary>
        /// The item is returned unchanged whether the converter succeeds or fails. Only a missing
        /// InputDataFilePath field makes this step throw.
        /// </summary>
        protected override WorkItem ProcessWorkItem(WorkItem incomingItem)
        {
            // get the path to the output file
            if (!incomingItem.TryGetField("InputDataFilePath", out string filePath))
            {
                throw new InvalidOperationException(Properties.Resources.NoInputFileProcidedError);
            }

            string args = FormatArguments(_cmdLineFormat, filePath);

            Registrar.GetInstance().Log.InfoFormat(0, Properties.Resources.RunningCommandForFileText + " {0}", filePath);
            Registrar.GetInstance().Log.InfoFormat(0, Properties.Resources.LogCommandText + "\"{0} {1}\"", _exePath, args);

            Process process = new Process();
            process.StartInfo = new ProcessStartInfo(_exePath, args)
            {
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };

            process.Start();
            var outputTask = process.StandardOutput.ReadToEndAsync();

            // If the converter is still running after the timeout, it is killed, and its result
            // then goes through the exit-code check below like any other run.
            if (!process.WaitForExit(DefaultProcessTimeout))
            {
                process.Kill();
            }

            // Output is read while the process runs, so a converter that fills the redirected
            // output pipe does not block.
            string procOutput = outputTask.Result;

            if (process.ExitCode == 0)
            {
                HandleSuccess(filePath, procOutput);
            }
            else
            {
                HandleError(filePath, procOutput, process.ExitCode);
            }

            return incomingItem;
        }

        /// <summary>
        /// The exit code is used as the log entry's id and the converter output as its text. The
        /// input file then goes to the error folder under its own name.
        /// </summary>
        void HandleError(string filePath, string procOutput, int exitCode)
        {
            Registrar.GetInstance().Log.Error(exitCode, procOutput);
            string fileName = Path.GetFileName(filePath);

            if (fileName == null)
            {
                return;
            }

            // File.Move throws if a file of that name already exists in the error folder, and that
            // exception leaves this method.
            File.Move(filePath, Path.Combine(_errorFolder, fileName));
        }

        /// <summary>
        /// On success the input file is deleted, not archived, so nothing stays in the watch folder
        /// to be picked up again.
        /// </summary>
        void HandleSuccess(string filePath, string processOutput)
        {
            File.Delete(filePath);
            Registrar.GetInstance().Log.Info(0, processOutput);
        }

        /// <summary>
        /// The config must be a ChannelConfig, or the cast throws. The executable is ConverterPath
        /// combined with ConverterFile, and ConverterArguments is kept unexpanded until each file
        /// arrives.
        /// </summary>
        public override void Init(ChannelConfigBase channelConfigBase)
        {
            ChannelConfig config = (ChannelConfig)channelConfigBase;
            _errorFolder = config.ErrorFolderPath;
            _exePath = Path.Combine(config.ConverterPath, config.ConverterFile);
            _cmdLineFormat = config.ConverterArguments;
        }

        /// <summary>
        /// The template is scanned left to right, and a placeholder is matched at each position
        /// before the character there is copied. Example: with template -in $(FilePath) -out
        /// "$(FileDir)\out.txt" and path C:\data\my file.csv, the first value has a space and sits
        /// outside quotes, so it becomes "C:\data\my file.csv". The second sits inside the
        /// template's own quotes and is inserted as C:\data.
        /// </summary>
        static string FormatArguments(string argFormat, string filePath)
        {
            var values = new Dictionary<string, string>
            {
                { VarFilePath, filePath },
                { VarFileDir, Path.GetDirectoryName(filePath) },
                { VarFileName, Path.GetFileName(filePath) },
                { VarFileNameNoExt, Path.GetFileNameWithoutExtension(filePath) }
            };

            StringBuilder result = new StringBuilder();
            bool inQuotes = false;
            int i = 0;
            while (i < argFormat.Length)
            {
                string variable = values.Keys.FirstOrDefault(v => i + v.Length <= argFormat.Length
                                                                  && string.CompareOrdinal(argFormat, i, v, 0, v.Length) == 0);
                if (variable != null)
                {
                    result.Append(QuoteArgument(values[variable], inQuotes));
                    i += variable.Length;
                    continue;
                }

                char c = argFormat[i];
                // Only quote characters written in the template itself switch the inside-quotes
                // state, and a quote preceded by a backslash does not. Quotes inside substituted
                // values never affect it.
                if (c == '"' && (i == 0 || argFormat[i - 1] != '\\'))
                {
                    inQuotes = !inQuotes;
                }
                result.Append(c);
                i++;
            }

            return result.ToString();
        }

        /// <summary>
        /// Null or empty values expand to nothing. Otherwise the value is escaped so a Windows
        /// command-line parser reads it back as one argument.
        /// </summary>
        static string QuoteArgument(string value, bool insideQuotes)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // Backslashes just before a double quote are doubled and the quote is escaped. For
            // example, a\"b becomes a\\\"b.
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            if (insideQuotes || !value.Any(char.IsWhiteSpace))
            {
                return escaped;
            }

            // Outside quotes, a value with whitespace is wrapped in quotes. Trailing backslashes
            // are doubled so the closing quote stays a quote, so C:\my dir\ becomes "C:\my dir\\".
            return "\"" + Regex.Replace(escaped, @"(\\+)$", "$1$1") + "\"";
        }

        string _exePath;
        string _cmdLineFormat;
        string _errorFolder;

    }
}
