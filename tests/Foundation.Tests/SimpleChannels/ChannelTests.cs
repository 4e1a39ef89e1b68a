using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SimpleChannels;
using Xunit;

namespace Foundation.Tests.SimpleChannels
{
    /// <summary>Test helpers: a two-step channel as the program builds its own (steps and queues added in Init).</summary>
    internal sealed class TestConfig : ChannelConfigBase
    {
    }

    internal sealed class NumberInlet : InletStepBase
    {
        private readonly Queue<int> _pending;

        public NumberInlet(IWorkQueue outlet, IEnumerable<int> numbers) : base("Inlet", "Inlet", outlet)
        {
            _pending = new Queue<int>(numbers);
        }

        public override void Init(ChannelConfigBase config)
        {
        }

        protected override WorkItem ProcessInternalWorkItems()
        {
            if (_pending.Count == 0) return null;
            var w = new WorkItem();
            w.SetField("n", _pending.Dequeue());
            return w;
        }

        protected override WorkItem ProcessWorkItem(WorkItem w)
        {
            w.SetField("doubled", w.GetField<int>("n") * 2);
            return w;
        }
    }

    internal sealed class CollectingOutlet : OutletStepBase
    {
        public CollectingOutlet(IWorkQueue inlet) : base("Outlet", "Outlet", inlet)
        {
        }

        public ConcurrentQueue<int> Received { get; } = new ConcurrentQueue<int>();

        public override void Init(ChannelConfigBase config)
        {
        }

        protected override WorkItem ProcessWorkItem(WorkItem w)
        {
            Received.Enqueue(w.GetField<int>("doubled"));
            return w;
        }
    }

    internal sealed class TestChannel : ChannelBase
    {
        public CollectingOutlet Outlet { get; private set; }

        public override void Init(ChannelConfigBase config)
        {
            base.Init(config);
            var queue = new WorkQueue();
            Outlet = new CollectingOutlet(queue);
            Queues.Add(queue);
            Steps.Add(new NumberInlet(queue, new[] { 1, 2, 3 }));
            Steps.Add(Outlet);
            IsEnabled = true;
        }
    }

    public class ChannelTests
    {
        [Fact]
        public async Task Channel_CarriesWorkItemsFromInletToOutlet()
        {
            var channel = new TestChannel();
            channel.Init(new TestConfig { ChannelName = "numbers", ChannelId = 900 });

            var task = channel.RunAsync();
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (channel.Outlet.Received.Count < 3 && DateTime.UtcNow < deadline)
            {
                System.Threading.Thread.Sleep(50);
            }
            channel.Done();

            Assert.Same(task, await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(10))));
            Assert.Equal(new[] { 2, 4, 6 }, channel.Outlet.Received.ToArray());
            Assert.Equal(3, channel.Outlet.WorkItemsProcessed);
            Assert.False(channel.IsActive);
            Assert.True(channel.HasEverStarted);
        }

        [Fact]
        public void Registrar_CreatesChannelsUpToItsCap_AndRefusesMore()
        {
            var registrar = ChannelRegistrar.GetInstance();
            registrar.ClearChannels();
            registrar.CreateChannelHandler = config =>
            {
                var ch = new TestChannel();
                ch.Init(config);
                return ch;
            };
            try
            {
                var configs = Enumerable.Range(1, ChannelRegistrar.DefaultMaxChannelCount + 1)
                    .Select(i => (ChannelConfigBase)new TestConfig { ChannelName = "ch" + i, ChannelId = (uint)i }).ToList();

                var ids = registrar.CreateChannelIdList(configs);

                Assert.Equal(new uint[] { 1, 2, 3, 4, 5 }, ids.ToArray());
                Assert.Null(registrar.GetChannelById(6));
                var refused = Assert.Throws<InvalidOperationException>(() =>
                    registrar.CreateChannelIdList(new[] { new TestConfig { ChannelName = "extra", ChannelId = 7 } }));
                Assert.Contains("[5]", refused.Message);
                Assert.Equal(5, registrar.Channels.Count);
            }
            finally
            {
                registrar.CreateChannelHandler = null;
                registrar.ClearChannels();
            }
        }

        [Fact]
        public void Registrar_MadeDirectly_KeepsTheChannelsItCreates()
        {
            var registrar = new ChannelRegistrar();
            registrar.CreateChannelHandler = config =>
            {
                var ch = new TestChannel();
                ch.Init(config);
                return ch;
            };

            var ids = registrar.CreateChannelIdList(new[] { new TestConfig { ChannelName = "own", ChannelId = 41 } });

            Assert.Equal(new uint[] { 41 }, ids.ToArray());
            Assert.NotNull(registrar.GetChannelById(41));
            Assert.Single(registrar.Channels);
        }

        [Fact]
        public void Registrar_RefusesAChannelWhoseIdIsTaken()
        {
            var registrar = new ChannelRegistrar();
            registrar.CreateChannelHandler = config =>
            {
                var ch = new TestChannel();
                ch.Init(config);
                return ch;
            };
            var first = registrar.CreateChannel(new TestConfig { ChannelName = "first", ChannelId = 42 });

            Assert.Throws<ArgumentException>(() => registrar.CreateChannelIdList(new[] { new TestConfig { ChannelName = "second", ChannelId = 42 } }));
            Assert.Same(first, registrar.GetChannelById(42));
        }
    }
}
