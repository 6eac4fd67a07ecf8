using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using VelraTro.Security.Hardware.Acrel.Services;
using VelraTro.Security.Model;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using MQTTnet;
using MQTTnet.Server;
using Xunit;

namespace VelraTro.Security.Hardware.Acrel.Tests
{
    /// <summary>
    /// MQTTnet's broker on 127.0.0.1:30001, recording who connects and how they leave.
    /// </summary>
    public sealed class BrokerFixture : IAsyncLifetime
    {
        /// <summary>
        /// Listens only on the loopback address, port 30001, so only clients on this machine can
        /// reach it.
        /// </summary>
        public MqttServer Server { get; } = new MqttServerFactory().CreateMqttServer(
            new MqttServerOptionsBuilder().WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointPort(30001).Build());

        public ConcurrentQueue<string> Connected { get; } = new();
        public ConcurrentDictionary<string, MqttClientDisconnectType> Disconnected { get; } = new();
        public ConcurrentQueue<string> Published { get; } = new();
        /// <summary>
        /// This queue keeps growing across broker restarts, so a test counts it before a restart
        /// and skips that many entries.
        /// </summary>
        public ConcurrentQueue<string> Subscribed { get; } = new();

        public Task InitializeAsync()
        {
            Server.ClientConnectedAsync += e => { Connected.Enqueue(e.ClientId); return Task.CompletedTask; };
            Server.ClientDisconnectedAsync += e => { Disconnected[e.ClientId] = e.DisconnectType; return Task.CompletedTask; };
            Server.InterceptingPublishAsync += e => { Published.Enqueue(e.ApplicationMessage.Topic); return Task.CompletedTask; };
            Server.ClientSubscribedTopicAsync += e => { Subscribed.Enqueue(e.TopicFilter.Topic); return Task.CompletedTask; };
            return Server.StartAsync();
        }

        public Task DisposeAsync() => Server.StopAsync();

        /// <summary>
        /// Sends a message as a gateway would.
        /// </summary>
        public Task SendAsync(string topic, string json) => Server.InjectApplicationMessage(
            new InjectedMqttApplicationMessage(new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(json).Build())
            {
                SenderClientId = "gateway"
            });
    }

    /// <summary>
    /// xUnit creates one BrokerFixture for the class but a new instance of this class for each
    /// test, so every test shares the broker and has its own host and database.
    /// </summary>
    public class PowerSubscribeServiceTests : IClassFixture<BrokerFixture>, IDisposable
    {
        private readonly BrokerFixture _broker;
        private readonly string _database = Path.Combine(Path.GetTempPath(), $"acrel-{Guid.NewGuid():N}.db");
        private readonly IHost _host;

        public PowerSubscribeServiceTests(BrokerFixture broker)
        {
            _broker = broker;
            // Built as the example builds it
            var builder = Host.CreateApplicationBuilder();
            builder.Configuration["Mqtt:Host"] = "127.0.0.1";
            builder.Configuration["ConnectionStrings:Security"] = $"Data Source={_database}";
            builder.Services.AddAcrel();
            _host = builder.Build();
            // A constructor cannot await, so StartAsync is waited on here and every test begins
            // with a started host.
            _host.StartAsync().GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            _host.Dispose();
            // Microsoft.Data.Sqlite keeps closed connections in a pool; clearing the pools
            // releases the file so it can be deleted.
            SqliteConnection.ClearAllPools();
            File.Delete(_database);
        }

        private Task SubscribeAsync(params string[] channels)
            => _host.Services.GetRequiredService<PowerSubscribeService>().SubscribeAsync(channels);

        /// <summary>
        /// Opens a fresh connection on each call and returns every row as an array of its values. A
        /// statement with no results, such as DROP TABLE, yields an empty list. REAL columns come
        /// back as double and TEXT columns as string.
        /// </summary>
        private List<object[]> Rows(string sql)
        {
            using var connection = new SqliteConnection($"Data Source={_database}");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            using var reader = command.ExecuteReader();
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// Checks up to 200 times with 100 ms between checks, about 20 seconds, then once more. It
        /// returns false instead of throwing, so the Assert.True around it reports the timeout.
        /// </summary>
        private static async Task<bool> EventuallyAsync(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++)
            {
                await Task.Delay(100);
            }
            return done();
        }

        [Fact]
        public async Task DataMessageBecomesPowerRow()
        {
            await SubscribeAsync("data-1");

            await _broker.SendAsync("/gw/acrelHW/AWT100/data/data-1",
                "{\"type\":\"data\",\"time\":\"2026-12-13 10:00:00\",\"Lg\":250,\"P\":1200.5}");

            const string sql = "SELECT Channel, ALeakCurrent, Power, Time FROM PowerItem";
            // The row is written some time after the message arrives, so the test waits for it
            // before requiring exactly one.
            Assert.True(await EventuallyAsync(() => Rows(sql).Count > 0));
            var row = Assert.Single(Rows(sql));
            // Lg 250 is stored as 0.25 and P as 1200.5, both read back as double, and the time is
            // the device's own string in the format it was sent in.
            Assert.Equal(new object[] { "data-1", 0.25, 1200.5, "2026-12-13 10:00:00" }, row);

            // A write that fails does not end the process: the message after it is still handled
            Rows("DROP TABLE PowerItem");
            // With PowerItem dropped this insert fails, yet the login message that follows must
            // still produce a DeviceOnline row.
            await _broker.SendAsync("/gw/acrelHW/AWT100/data/data-1", "{\"time\":\"2026-12-13 10:01:00\",\"P\":1}");
            await _broker.SendAsync("/gw/acrelHW/AWT100/login/data-1", "{\"time\":\"2026-12-13 10:01:00\"}");
            Assert.True(await EventuallyAsync(() => Rows("SELECT * FROM DeviceOnline").Count > 0));
        }

        [Fact]
        public async Task LoginTimeAndHeartMarkBoxOnlineWithDeviceTime()
        {
            await SubscribeAsync("online-1");
            const string sql = "SELECT Channel, Type, Time FROM DeviceOnline";

            // Each kind carries a later time, so its row can be told apart from the one before.
            foreach (var (kind, time) in new[] { ("login", "10:00:00"), ("time", "10:05:00"), ("heart", "10:10:00") })
            {
                await _broker.SendAsync($"/gw/acrelHW/AWT100/{kind}/online-1",
                    $"{{\"type\":\"{kind}\",\"time\":\"2026-12-13 {time}\"}}");

                // Single shows that the upsert keeps one row per channel and type and updates Time
                // instead of adding a row per message; Type is stored as the enum's name.
                Assert.True(await EventuallyAsync(() => Rows(sql).Any(r => ((string)r[2]).EndsWith(time))), kind);
                var row = Assert.Single(Rows(sql));
                Assert.Equal(new object[] { "online-1", nameof(DeviceType.PowerSwitch), $"2026-12-13 {time}" }, row);
            }
        }

        [Fact]
        public async Task PublishReachesSubscriberAndEmptyBodyIsNotSent()
        {
            var client = _host.Services.GetRequiredService<IMQTTClient>();
            var received = new TaskCompletionSource<DeviceOnlineRequest>();
            await client.SubscribeAsync<DeviceOnlineRequest>("test/publish", received.SetResult);
            var sent = new DeviceOnlineRequest { Channel = "pub-1", Time = new DateTime(2026, 12, 13, 10, 0, 0) };

            Assert.True(await client.PublishAsync("test/publish", sent));

            var body = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
            // Type was never set, so both sides hold the default, PowerSwitch, the enum's only
            // member.
            Assert.Equal((sent.Channel, sent.Time, sent.Type), (body.Channel, body.Time, body.Type));

            // Null and white-space bodies still report true, yet the broker must never see a
            // publish on test/empty.
            Assert.True(await client.PublishAsync<DeviceOnlineRequest>("test/empty", null));
            Assert.True(await client.PublishAsync("test/empty", " "));
            Assert.DoesNotContain("test/empty", _broker.Published);
        }

        [Fact]
        public async Task UnsubscribedTopicReachesNoCallbackAndWritesNoRow()
        {
            await SubscribeAsync("unsub-1");
            var client = _host.Services.GetRequiredService<IMQTTClient>();
            int calls = 0;
            // A second handler on the service's own data topic; the unsubscribe below must silence
            // both this handler and the service.
            await client.SubscribeAsync<object>("/gw/acrelHW/AWT100/data/unsub-1", _ => calls++);

            await client.UnsubscribeAsync("/gw/acrelHW/AWT100/data/unsub-1");
            await _broker.SendAsync("/gw/acrelHW/AWT100/data/unsub-1", "{\"time\":\"2026-12-13 10:00:00\",\"P\":1}");
            // Messages reach the client in order, so once the login is stored the data message has been handled
            await _broker.SendAsync("/gw/acrelHW/AWT100/login/unsub-1", "{\"time\":\"2026-12-13 10:00:00\"}");

            Assert.True(await EventuallyAsync(() => Rows("SELECT * FROM DeviceOnline").Count > 0));
            Assert.Empty(Rows("SELECT * FROM PowerItem"));
            Assert.Equal(0, calls);
        }

        [Fact]
        public async Task ClientReconnectsAndResubscribesWhenBrokerRestarts()
        {
            // The first connect is made with a caller's token that is cancelled afterwards
            var client = _host.Services.GetRequiredService<IMQTTClient>();
            // The source is disposed when the block ends, so its token is already dead before the
            // broker restarts.
            using (var cancellation = new CancellationTokenSource())
            {
                Assert.True(await client.PublishAsync("test/first", "{}", cancellation.Token));
                cancellation.Cancel();
            }
            await SubscribeAsync("reconnect-1");

            await _broker.Server.StopAsync();
            // Counted while the broker is down, so only subscriptions made after the restart are
            // checked.
            int before = _broker.Subscribed.Count;
            await _broker.Server.StartAsync();

            const string topic = "/gw/acrelHW/AWT100/data/reconnect-1";
            Assert.True(await EventuallyAsync(() => _broker.Subscribed.Skip(before).Contains(topic)));
            await _broker.SendAsync(topic, "{\"time\":\"2026-12-13 10:00:00\",\"P\":1}");
            Assert.True(await EventuallyAsync(() => Rows("SELECT * FROM PowerItem").Count > 0));
        }

        [Fact]
        public async Task DisposingHostDisconnectsClientCleanly()
        {
            await SubscribeAsync("dispose-1");
            string clientId = _broker.Connected.Last();

            // As at the example's shutdown: the host stops, then is disposed
            await _host.StopAsync();
            _host.Dispose();

            Assert.True(await EventuallyAsync(() => _broker.Disconnected.ContainsKey(clientId)));
            // Clean means the client sent a DISCONNECT before closing, rather than the connection
            // just dropping.
            Assert.Equal(MqttClientDisconnectType.Clean, _broker.Disconnected[clientId]);
        }
    }
}
