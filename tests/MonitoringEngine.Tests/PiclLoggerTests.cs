using System;
using System.Collections.Generic;
using System.Linq;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using ME.MonitoringEngineShared.Logging;
using PICLSharp;
using PICLSharp.PropertyStructs.Picl;
using PrintEngine.Logging;
using Xunit;

namespace MonitoringEngine.Tests
{
    public class PiclLoggerTests
    {
        static readonly MemoryAppender Appender = ConfigureLog4Net();

        static MemoryAppender ConfigureLog4Net()
        {
            var appender = new MemoryAppender();
            var hierarchy = (Hierarchy)log4net.LogManager.GetRepository(typeof(PiclLoggerTests).Assembly);
            hierarchy.Root.AddAppender(appender);
            hierarchy.Root.Level = Level.Debug;
            hierarchy.Configured = true;
            ProxyLogger.Configure(new Log4NetLogger(log4net.LogManager.GetLogger(typeof(PiclLoggerTests))));
            return appender;
        }

        static byte[] Response(params string[] guids)
        {
            var picl = new PiclObject { PropertyGetResponses = guids.Select(g => new PropertyGetResponse { Component = "C", GUID = g, Value = "v-" + g, Status = PropertyGetResponse.Successful }).ToList() };
            return picl.ToByteArray<PiclObject>(PiclGuidIdentifier.JSON_Picl_GUID);
        }

        static string[] Logged(string context)
        {
            return Appender.GetEvents().Select(e => e.RenderedMessage).Where(m => m.Contains("[" + context + "]")).ToArray();
        }

        [Fact]
        public void PropertyResponseIsWrittenThroughLog4Net()
        {
            var context = "NET:" + Guid.NewGuid().ToString("N");
            PiclLogger.LogPiclResponse(Response("G:Serial"), context);

            var message = Assert.Single(Logged(context));
            Assert.Contains("v-G:Serial", message);
        }

        [Fact]
        public void RepeatedPropertyWithinTheIntervalIsHeldBackWhileANewOneIsWritten()
        {
            var context = "NET:" + Guid.NewGuid().ToString("N");
            PiclLogger.LogPiclResponse(Response("G:Counter"), context);
            PiclLogger.LogPiclResponse(Response("G:Counter", "G:Other"), context);

            var messages = Logged(context);
            Assert.Equal(2, messages.Length);
            Assert.DoesNotContain("v-G:Counter", messages[1]);
            Assert.Contains("v-G:Other", messages[1]);
        }

        [Fact]
        public void PropertyUpdatingFasterThanTheIntervalIsLoggedAgainOnceTheIntervalHasPassed()
        {
            var key = "NET:" + Guid.NewGuid().ToString("N") + ":G:FrameCounter";
            var interval = TimeSpan.FromMilliseconds(200);
            bool shouldLogPayload;
            int totalUpdates;
            DateTime lastReceivedTime;
            PiclLogger.EvaluatePropertyThrottle(key, interval, out shouldLogPayload, out totalUpdates, out lastReceivedTime);
            Assert.True(shouldLogPayload);

            // An update every 20 ms: the payload is due again about every 200 ms.
            int logged = 0;
            var end = DateTime.UtcNow.AddSeconds(5);
            while (logged < 2 && DateTime.UtcNow < end)
            {
                System.Threading.Thread.Sleep(20);
                PiclLogger.EvaluatePropertyThrottle(key, interval, out shouldLogPayload, out totalUpdates, out lastReceivedTime);
                if (shouldLogPayload)
                {
                    logged++;
                }
            }
            Assert.Equal(2, logged);
        }
    }
}
