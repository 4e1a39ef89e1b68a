// Written for the build: the start program of the Data Automation channels, which nothing in the
// parts starts. It reads the channel configuration files (the Data Pipeline add-in saves them in
// %ProgramData%\Syranex Corp\Data Pipeline; files or folders may be given instead), creates their
// channels through SolriVia's Registrar and runs them until Ctrl+C.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using SimpleChannels.Utilities;

namespace SolriVia.Service
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var registrar = Registrar.GetInstance();
            registrar.Log = new TraceLog(new TraceListener[] { new ConsoleTraceListener() });
            // The add-in writes its files with template path and file name apart (DataPipelineApp).
            registrar.UseSeparatePathAndFileName = true;

            if (args.Length == 0)
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Syranex Corp", "Data Pipeline");
                // The add-in makes the folder with its first saved configuration.
                args = Directory.Exists(folder) ? new[] { folder } : new string[0];
            }

            var configs = new List<ChannelConfig>();
            foreach (string file in args.SelectMany(a => Directory.Exists(a) ? Directory.GetFiles(a, "*.xml") : new[] { a }))
            {
                configs.AddRange(registrar.CreateConfigList(file));
            }

            // The add-in saves each configuration on its own, so ids may repeat across files; the
            // registrar keys its channels by id.
            var usedIds = new HashSet<uint>();
            foreach (var config in configs)
            {
                while (!usedIds.Add(config.ChannelId))
                {
                    config.ChannelId++;
                }
            }

            List<uint> ids = registrar.CreateChannelIdList(configs);
            try
            {
                registrar.StartChannels(ids);
            }
            catch (InvalidOperationException ex)
            {
                // The registrar tries every channel and then reports those whose start failed; the others run.
                registrar.Log.Error(0, ex.Message);
            }

            // A channel that the registrar disabled (its configuration or its checks failed) is not started.
            Console.WriteLine("{0} channel(s) running; Ctrl+C stops them.", ids.Count(id => registrar.GetChannelById(id).IsActive));

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.WaitOne();

            registrar.TearDownChannels(ids);
            return 0;
        }
    }
}
