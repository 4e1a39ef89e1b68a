using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using DaEventViewerRuntime;
using SimpleChannels;
using SimpleChannels.Exceptions;
using SolriVia.DataMapping;
using Xunit;

namespace SolriVia.Tests
{
    public class ChannelTests
    {
        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "solrivia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        private static ChannelConfig ConvertConfig(uint id, string root, string name, string converter, string arguments)
        {
            return new ChannelConfig("ConvertChannel")
            {
                ChannelId = id,
                ChannelName = name,
                IsEnabled = true,
                WatchFolderPath = Path.Combine(root, name),
                WatchFileFilter = "*.txt",
                InternalWorkFolderPath = Path.Combine(root, name + "-work"),
                ErrorFolderPath = Path.Combine(root, name, "Error"),
                ConverterPath = "/bin",
                ConverterFile = converter,
                ConverterArguments = arguments,
            };
        }

        [Fact]
        public void ConvertChannel_RunsTheCommandOnADroppedFile_AndMovesAFailedOneToTheErrorFolder()
        {
            string root = NewFolder();
            string output = Path.Combine(root, "out");
            Directory.CreateDirectory(output);
            var copy = ConvertConfig(2101, root, "copy", "cp", "\"$(FilePath)\" \"" + output + "\"");
            var fail = ConvertConfig(2102, root, "fail", "false", "\"$(FilePath)\"");
            var registrar = Registrar.GetInstance();
            List<uint> ids = registrar.CreateChannelIdList(new[] { copy, fail });
            registrar.StartChannels(ids);
            try
            {
                File.WriteAllText(Path.Combine(copy.WatchFolderPath, "part 1.txt"), "label data");
                File.WriteAllText(Path.Combine(fail.WatchFolderPath, "part 2.txt"), "label data");

                Assert.True(WaitFor(() => File.Exists(Path.Combine(output, "part 1.txt"))));
                Assert.True(WaitFor(() => !File.Exists(Path.Combine(copy.InternalWorkFolderPath, "part 1.txt"))));
                Assert.Equal("label data", File.ReadAllText(Path.Combine(output, "part 1.txt")));
                Assert.False(File.Exists(Path.Combine(copy.WatchFolderPath, "part 1.txt")));
                Assert.True(WaitFor(() => File.Exists(Path.Combine(fail.ErrorFolderPath, "part 2.txt"))));
            }
            finally
            {
                registrar.TearDownChannels(ids);
            }
        }

        private static ChannelConfig PrintConfig(uint id, string root)
        {
            var config = new ChannelConfig("PrintChannel")
            {
                ChannelId = id,
                ChannelName = "Split",
                IsEnabled = true,
                WatchFolderPath = Path.Combine(root, "in"),
                WatchFileFilter = "*.csv",
                InternalWorkFolderPath = Path.Combine(root, "work"),
                ErrorFolderPath = Path.Combine(root, "in", "Error"),
                PrinterName = "Default printer",
                PrinterColumnName = "Printer",
                LabelCountColumnName = "Copies",
                DefaultLabelCount = 1,
                ShouldGenerateReprints = true,
            };
            config.AdapterSettings.HasHeaderRow = true;
            return config;
        }

        [Fact]
        public void FolderInlet_SplitsACsvByPrinterWithCopies_WritesTheReprintZip_AndRestoresAReprint()
        {
            string root = NewFolder();
            var config = PrintConfig(3101, root);
            var input = new WorkQueue();
            var output = new WorkQueue();
            // The first steps of a print channel, joined as PrintChannel joins them.
            var reprints = new ReprintsWatcherStep("ReprintsWatcher", input);
            var folder = new FolderWatcherStep("FolderWatcher", input);
            var apply = new ApplyControlVariablesStep("ApplyControlVariables", input, output);
            var steps = new ChannelStepBase[] { reprints, folder, apply };
            var cts = new CancellationTokenSource();
            string channelData = Path.GetDirectoryName(FolderWatcherStep.ChannelReprintDataFolderPath(config.ChannelId));
            try
            {
                foreach (var step in steps)
                {
                    step.Init(config);
                }
                folder.PrepareBeforeRun();
                folder.RunAsync(cts.Token);
                apply.RunAsync(cts.Token);

                File.WriteAllText(Path.Combine(config.WatchFolderPath, "parts.csv"), "Part,Printer,Copies\r\nA,P1,2\r\nB,P2,1\r\nC,P1,1\r\n");

                Assert.True(WaitFor(() => output.Count == 2));
                var children = new[] { output.Get(), output.Get() }.OrderBy(w => w.GetField<string>("ChildWorkItemPrinterName")).ToArray();
                Assert.Equal(new[] { "P1", "P2" }, children.Select(w => w.GetField<string>("ChildWorkItemPrinterName")));
                string[] p1Rows = File.ReadAllLines(children[0].GetField<string>("InputDataFilePath"));
                Assert.Equal(new[] { "A", "A", "C" }, p1Rows.Skip(1).Select(r => r.Split(',')[0]));
                var reprintGuid = children[0].GetField<Guid>("ReprintGuid");
                string zipPath = Path.Combine(FolderWatcherStep.ChannelReprintDataFolderPath(config.ChannelId), reprintGuid + ".zip");
                using (var zip = ZipFile.OpenRead(zipPath))
                {
                    Assert.Equal(new[] { "0.csv", "1.csv", "reprintDetails.json" }, zip.Entries.Select(e => e.Name).OrderBy(n => n));
                }

                // A reprint request for the second printer's part restores that part's data.
                string code = children[1].GetField<string>("ReprintCode");
                var request = new DaServiceReprintRequestInfo(reprintGuid, 1, code, config.ChannelId, Guid.Empty, "P2", DateTime.Now);
                File.WriteAllText(Path.Combine(ReprintsWatcherStep.ChannelReprintRequestsFolderPath(config.ChannelId), "request.json"),
                                  DaServiceReprintRequestInfo.Serialize(request));
                reprints.PrepareBeforeRun();

                Assert.True(WaitFor(() => output.Count == 1));
                var reprint = output.Get();
                Assert.True(reprint.GetField<bool>("IsReprint"));
                Assert.Equal("P2", reprint.GetField<string>("ReprintPrinterName"));
                Assert.Equal("parts.csv", reprint.GetField<string>("ReprintOriginalFileName"));
                string restored = File.ReadAllText(reprint.GetField<string>("InputDataFilePath"));
                Assert.Contains("B,P2,1", restored);
                Assert.DoesNotContain("P1", restored);
            }
            finally
            {
                cts.Cancel();
                Directory.Delete(channelData, true);
            }
        }

        [Fact]
        public void FolderInlet_TakesAFileItsWriterHeldLongerThanTheStepWaits_OnceTheWriterIsDone()
        {
            string root = NewFolder();
            var config = PrintConfig(3102, root);
            var input = new WorkQueue();
            var folder = new FolderWatcherStep("FolderWatcher", input);
            string channelData = Path.GetDirectoryName(FolderWatcherStep.ChannelReprintDataFolderPath(config.ChannelId));
            try
            {
                folder.Init(config);
                folder.PrepareBeforeRun();

                // A large file whose writer keeps it locked past the step's wait of about 50 seconds.
                using (var writer = new StreamWriter(new FileStream(Path.Combine(config.WatchFolderPath, "parts.csv"), FileMode.CreateNew, FileAccess.Write, FileShare.None)))
                {
                    writer.Write("Part,Printer,Copies\r\n");
                    writer.Flush();
                    Thread.Sleep(TimeSpan.FromSeconds(55));
                    writer.Write("A,P1,2\r\n");
                }

                Assert.True(WaitFor(() => input.Count == 1, 15));
                Assert.Equal(Path.Combine(config.InternalWorkFolderPath, "parts.csv"), input.Get().GetField<string>("InputDataFilePath"));
                Assert.False(File.Exists(Path.Combine(config.WatchFolderPath, "parts.csv")));
            }
            finally
            {
                folder.CleanupAfterRun();
                Directory.Delete(channelData, true);
            }
        }

        /// <summary>A watch folder under a file can be neither reached nor created, as on a share that is down.</summary>
        private static ChannelConfig UnreachableWatchFolderConfig(uint id, out string share)
        {
            string root = NewFolder();
            var config = PrintConfig(id, root);
            share = Path.Combine(root, "share");
            File.WriteAllText(share, "");
            config.WatchFolderPath = Path.Combine(share, "in");
            return config;
        }

        [Fact]
        public void FolderInlet_StartsAndStopsWhileItsWatchFolderIsUnreachable()
        {
            var folder = new FolderWatcherStep("FolderWatcher", new WorkQueue());
            folder.Init(UnreachableWatchFolderConfig(3103, out _));

            folder.PrepareBeforeRun();
            folder.CleanupBeforeShutDown();
        }

        [Fact]
        public void FolderInlet_ShutDownWhileItsWatchFolderIsUnreachable_TakesNoFileOnceTheFolderIsBack()
        {
            var config = UnreachableWatchFolderConfig(3104, out string share);
            var input = new WorkQueue();
            var folder = new FolderWatcherStep("FolderWatcher", input);
            folder.Init(config);
            Thread.Sleep(1000); // the reconnect timer's first try, made at once, finds no folder
            folder.CleanupBeforeShutDown();

            // The share comes back with a file; the reconnect timer retries every 10 seconds.
            File.Delete(share);
            Directory.CreateDirectory(config.WatchFolderPath);
            File.WriteAllText(Path.Combine(config.WatchFolderPath, "parts.csv"), "Part,Printer,Copies\r\nA,P1,1\r\n");

            Assert.False(WaitFor(() => input.Count > 0, 12));
            Assert.True(File.Exists(Path.Combine(config.WatchFolderPath, "parts.csv")));
        }

        [Fact]
        public void ApplyControlVariables_RejectsDataWithoutTheTemplateColumn()
        {
            string root = NewFolder();
            var config = PrintConfig(3102, root);
            config.ShouldGenerateReprints = false;
            config.TemplateColumnName = "Template";
            var input = new WorkQueue();
            var apply = new ApplyControlVariablesStep("ApplyControlVariables", input, new WorkQueue());
            apply.Init(config);
            string csv = Path.Combine(root, "parts.csv");
            File.WriteAllText(csv, "Part,Printer,Copies\r\nA,P1,1\r\n");
            var item = new WorkItem();
            item.SetField("InputDataFilePath", csv);
            input.Put(item);

            var run = apply.RunAsync(CancellationToken.None);

            var error = Assert.Throws<AggregateException>(() => run.Wait(TimeSpan.FromSeconds(30)));
            Assert.IsType<ChannelRuntimeException>(error.InnerException);
        }

        /// <summary>Mono's HttpListener has no server side for WebSockets (IsWebSocketRequest is false, AcceptWebSocketAsync throws NotImplementedException).</summary>
        public sealed class WebSocketServerFactAttribute : FactAttribute
        {
            public WebSocketServerFactAttribute()
            {
                if (Type.GetType("Mono.Runtime") != null)
                {
                    Skip = "Mono's HttpListener accepts no WebSockets; runs on .NET Framework.";
                }
            }
        }

        private static WebSocketListenerStep StartWebSocketInlet(WorkQueue outlet, out int port)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var config = new ChannelConfig("PrintChannel")
            {
                ChannelId = 4101,
                IPAddress = "127.0.0.1",
                PortNumber = port.ToString(),
                EPlanSampleCategory = EPlanSampleCategory.Connections,
            };
            config.FieldMap.Add(new ColumnSource { Name = "Source Id/Target Id", Index = 0 }, new EntityTarget("text-1"));
            var step = new WebSocketListenerStep("WebSocketListener", outlet);
            step.Init(config);
            step.PrepareBeforeRun();
            return step;
        }

        [WebSocketServerFact]
        public void WebSocketInlet_TurnsAnEplanConnectionIntoSourceAndTargetWorkItems()
        {
            var outlet = new WorkQueue();
            var step = StartWebSocketInlet(outlet, out int port);
            try
            {
                using (var client = new ClientWebSocket())
                {
                    client.ConnectAsync(new Uri("ws://127.0.0.1:" + port + "/"), CancellationToken.None).Wait();
                    byte[] message = Encoding.UTF8.GetBytes("{\"data\":{\"sourceId\":\"-X1:1\",\"targetId\":\"-X2:4\",\"wireColor\":\"BK\"}}");
                    client.SendAsync(new ArraySegment<byte>(message), WebSocketMessageType.Text, true, CancellationToken.None).Wait();

                    Assert.True(WaitFor(() => outlet.Count == 2));
                }

                var ends = new[] { outlet.Get(), outlet.Get() };
                Assert.All(ends, w => Assert.Equal("Connections", w.GetField<string>("EplanCategory")));
                Assert.Equal(new[] { "-X1:1", "-X2:4" },
                             ends.Select(w => Newtonsoft.Json.Linq.JObject.Parse(w.GetField<string>("EplanJsonData"))["data"]["sourceId/targetId"].ToString()).OrderBy(s => s));
            }
            finally
            {
                step.CleanupAfterRun();
            }
        }

        [Fact]
        public void WebSocketInlet_RefusesAPlainHttpRequest()
        {
            var outlet = new WorkQueue();
            var step = StartWebSocketInlet(outlet, out int port);
            try
            {
                var request = WebRequest.Create("http://127.0.0.1:" + port + "/");
                var error = Assert.Throws<WebException>(() => request.GetResponse());

                Assert.Equal(HttpStatusCode.BadRequest, ((HttpWebResponse)error.Response).StatusCode);
                Assert.Equal(0, outlet.Count);
            }
            finally
            {
                step.CleanupAfterRun();
            }
        }

        [Fact]
        public void ApplyControlVariables_WithATemplateColumn_GivesEachPrinterItsOwnRows()
        {
            string root = NewFolder();
            var config = PrintConfig(3103, root);
            config.ShouldGenerateReprints = false;
            config.TemplateColumnName = "Template";
            Directory.CreateDirectory(config.InternalWorkFolderPath);
            var input = new WorkQueue();
            var output = new WorkQueue();
            var apply = new ApplyControlVariablesStep("ApplyControlVariables", input, output);
            apply.Init(config);
            string csv = Path.Combine(root, "parts.csv");
            // Empty template cells take the channel's template.
            File.WriteAllText(csv, "Part,Printer,Copies,Template\r\nA,P1,1,\r\nB,P2,1,\r\nC,P1,1,\r\n");
            var item = new WorkItem();
            item.SetField("InputDataFilePath", csv);
            input.Put(item);
            var cts = new CancellationTokenSource();
            try
            {
                apply.RunAsync(cts.Token);

                Assert.True(WaitFor(() => output.Count == 2));
                var children = new[] { output.Get(), output.Get() }.OrderBy(w => w.GetField<string>("ChildWorkItemPrinterName")).ToArray();
                Assert.Equal(new[] { "A", "C" }, File.ReadAllLines(children[0].GetField<string>("InputDataFilePath")).Skip(1).Select(r => r.Split(',')[0]));
                Assert.Equal(new[] { "B" }, File.ReadAllLines(children[1].GetField<string>("InputDataFilePath")).Skip(1).Select(r => r.Split(',')[0]));
            }
            finally
            {
                cts.Cancel();
            }
        }

        [Fact]
        public void WriteDataTableToCSVFile_KeepsAFieldHoldingTheDelimiterInOneColumn()
        {
            var table = new System.Data.DataTable();
            table.Columns.Add("Part");
            table.Columns.Add("Note");
            table.Rows.Add("A", "5 mm, red");
            string csv = Path.Combine(NewFolder(), "parts.csv");

            Extensions.DataTableExtensions.WriteDataTableToCSVFile(table, csv, ',', true);

            // Read back as the delimited text adapter reads each line.
            Assert.Equal(new[] { "A", "5 mm, red" }, PrintEngine.UDF.DataAdapters.TextFileDataParser.SplitDelimitedData(File.ReadAllLines(csv)[1], ","));
        }
    }
}
