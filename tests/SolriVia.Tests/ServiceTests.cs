using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace SolriVia.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void ServiceCountsOnlyTheChannelsThatRun()
        {
            string root = Path.Combine(Path.GetTempPath(), "solrivia-service-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            string configPath = Path.Combine(root, "channels.xml");
            // A convert channel that starts, and a print channel whose template is missing: the registrar disables it.
            var convert = new ChannelConfig("ConvertChannel")
            {
                ChannelId = 1, ChannelName = "copy", IsEnabled = true, WatchFolderPath = Path.Combine(root, "in"), WatchFileFilter = "*.txt",
                InternalWorkFolderPath = Path.Combine(root, "work"), ErrorFolderPath = Path.Combine(root, "error"),
                ConverterPath = root, ConverterFile = "convert.exe", ConverterArguments = "\"$(FilePath)\"",
            };
            var print = new ChannelConfig("PrintChannel")
            {
                ChannelId = 2, ChannelName = "Labels", ChannelGuid = Guid.NewGuid(), IsEnabled = true, WatchFolderPath = Path.Combine(root, "print"),
                WatchFileFilter = "*.csv", InternalWorkFolderPath = Path.Combine(root, "print-work"), TemplatePath = root, TemplateFile = "missing.bwt",
                PrinterName = "Printer 1", DefaultLabelCount = 1, InputSamplePath = string.Empty, InputSampleFile = string.Empty,
            };
            // The config is written by the registrar's own writer, so the service reads exactly
            // the markup it expects.
            Registrar.GetInstance().WriteConfigListAsMarkup(configPath, new List<ChannelConfig> { convert, print });

            string service = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SolriVia.Service.exe");
            // Under Mono the .exe is run by the mono host, so the service path goes first and the
            // config path second.
            bool mono = Type.GetType("Mono.Runtime") != null;
            var start = new ProcessStartInfo(mono ? "mono" : service, (mono ? "\"" + service + "\" " : "") + "\"" + configPath + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var process = Process.Start(start))
            {
                try
                {
                    // Output is read on a task so that a service that never prints the summary
                    // fails the 60-second wait instead of hanging the test.
                    var summary = Task.Run(() =>
                    {
                        string line;
                        // Lines before the summary are skipped. Null means the output closed
                        // without one.
                        while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("channel(s) running"))
                        {
                        }
                        return line;
                    });
                    Assert.True(summary.Wait(TimeSpan.FromSeconds(60)), "no summary");
                    // Only the convert channel counts, because the print channel is disabled for
                    // its missing template.
                    Assert.Equal("1 channel(s) running; Ctrl+C stops them.", summary.Result);
                }
                finally
                {
                    // The service runs until Ctrl+C, so it is killed here, or it would outlive the
                    // test.
                    process.Kill();
                }
            }
        }
    }
}
