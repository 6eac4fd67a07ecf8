/*
 * Wraps an MQTTnet client behind IMQTTClient: publish calls serialize objects to JSON and send
 * them, and subscribe calls store a string callback per topic and subscribe at the broker. Every
 * public operation first goes through ConnectAsync, which on its first run attaches the
 * disconnect, connect and message handlers and then connects if needed, with one semaphore
 * guarding both steps. Incoming messages are routed by exact topic to the callbacks in
 * _subscribes, a static dictionary that all instances share. After a disconnect, the handler
 * waits, reconnects and subscribes again to every stored topic. Dispose disconnects, then releases
 * the client and the lock.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using VelraTro.Json;
using MQTTnet;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace VelraTro.Security.Hardware.Acrel
{
    /// <summary>
    /// MQTT客户端实现
    /// </summary>
    public class MQTTClient : IMQTTClient
    {
        #region - Private Fields -

        // 应用程序生命周期管理
        private readonly IHostApplicationLifetime _appLifetime;

        // MQTT 客户端实例
        private readonly IMqttClient _client;

        // MQTT 连接配置
        private readonly MqttClientOptions _options;

        // 日志记录器
        private readonly ILogger _logger;

        // 已订阅的主题回调
        private static readonly ConcurrentDictionary<string, Action<string>> _subscribes = new();

        // 资源释放标记
        private bool _isDisposed = false;

        // 是否已初始化连接
        private bool _isInitialized = false;

        // 连接操作的线程安全锁
        private readonly SemaphoreSlim _connectLock = new(1, 1);

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="appLifetime">应用程序生命周期</param>
        /// <param name="factory">MQTTnet客户端工厂</param>
        /// <param name="logger">日志记录器</param>
        /// <param name="configuration">配置（Mqtt:Host 为服务器地址）</param>
        public MQTTClient(IHostApplicationLifetime appLifetime, MqttClientFactory factory, ILogger<MQTTClient> logger,
            IConfiguration configuration)
        {
            // The broker host comes from the setting Mqtt:Host, with the address below as its
            // default; the port and client options are fixed here.
            _appLifetime = appLifetime;
            _logger = logger;
            // One client is used per instance for every connect and reconnect, so the handlers
            // attached once in ConnectAsync stay with it for its lifetime.
            _client = factory.CreateMqttClient();

            // 构建MQTT连接选项
            _options = new MqttClientOptionsBuilder()
                .WithTcpServer(configuration["Mqtt:Host"] ?? "203.0.113.10", 30001, AddressFamily.Unspecified)
                .WithClientId($"RenneVik.Acrel.{Guid.NewGuid():N}")
                .WithCleanSession(true)
                .WithKeepAlivePeriod(TimeSpan.FromMinutes(5))
                .Build();
        }

        /// <summary>
        /// 发布MQTT消息（泛型对象消息
        /// </summary>
        /// <typeparam name="TBody">消息体类型</typeparam>
        /// <param name="topicName">主题名称</param>
        /// <param name="body">消息对象</param>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>是否发布成功</returns>
        public async Task<bool> PublishAsync<TBody>(string topicName, TBody body, CancellationToken cancellationToken = default)
        {
            // When body.HasVal() is false, true is returned without connecting or sending
            // anything.
            if (!body.HasVal()) return true;
            // Serializes with Constant.CacheSerializerSettings, the same settings SubscribeAsync
            // uses to deserialize, so both directions share one JSON shape.
            return await PublishAsync(topicName, JsonConvert.SerializeObject(body, Constant.CacheSerializerSettings), cancellationToken);
        }

        /// <summary>
        /// 发布MQTT消息（字符串消息）
        /// </summary>
        /// <param name="topicName">主题名称</param>
        /// <param name="body">消息内容</param>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>是否发布成功</returns>
        public async Task<bool> PublishAsync(string topicName, string body, CancellationToken cancellationToken = default)
        {
            try
            {
                // An empty topic or body, as judged by HasVal, is skipped but reported as success,
                // so true does not prove a message went out.
                if (!topicName.HasVal() || !body.HasVal()) return true;

                // Connects on demand; a connect failure throws into the catch below, so this
                // method returns false instead of throwing.
                await ConnectAsync(cancellationToken).ConfigureAwait(false);

                // Topics are trimmed here and in the subscribe path, so " a/b " and "a/b" name the
                // same topic.
                string topic = topicName.Trim();
                var message = new MqttApplicationMessageBuilder()
                    .WithTopic(topic)
                    .WithPayload(body)
                    .WithContentType("application/json")
                    .Build();

                // No quality-of-service level is set on the message, so the builder's default
                // applies.
                var result = await _client.PublishAsync(message, cancellationToken).ConfigureAwait(false);
                // A null result or any reason code other than Success gives false; only successes
                // are logged.
                bool success = result?.ReasonCode == MqttClientPublishReasonCode.Success;

                if (success)
                {
                    _logger.LogDebug("发布消息成功 -> {Topic}: {Body}", topic, body);
                }
                return success;
            }
            catch (Exception ex)
            {
                // Every exception, including cancellation through the token, is logged and turned
                // into false.
                _logger.LogError(ex, "消息发布失败");
                return false;
            }
        }

        /// <summary>
        /// 订阅MQTT消息（泛型）
        /// </summary>
        /// <typeparam name="TBody">消息体类型</typeparam>
        /// <param name="topicName">主题名称</param>
        /// <param name="callback">消息回调</param>
        public async Task SubscribeAsync<TBody>(string topicName, Action<TBody> callback)
        {
            // The typed callback is wrapped into a string callback that deserializes each payload;
            // this wrapper, not the caller's delegate, is what _subscribes stores.
            await SubscribeInternalAsync(topicName, result =>
            {
                // Empty payloads are dropped before deserializing.
                if (!result.HasVal()) return;
                try
                {
                    // A payload of JSON null gives default(TBody), which is passed to the callback
                    // as is; only JsonException is caught here, so an exception thrown by the
                    // callback itself leaves this wrapper.
                    var body = JsonConvert.DeserializeObject<TBody>(result, Constant.CacheSerializerSettings);
                    callback(body);
                }
                catch (JsonException jex)
                {
                    _logger.LogError(jex, "消息反序列化失败");
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// 取消MQTT订阅
        /// </summary>
        /// <param name="topicName">主题名称</param>
        /// <param name="cancellationToken">取消令牌</param>
        public async Task UnsubscribeAsync(string topicName, CancellationToken cancellationToken = default)
        {
            // An empty topic is ignored without connecting.
            if (!topicName.HasVal()) return;

            // Connects first, because the broker unsubscribe needs a live connection.
            await ConnectAsync(cancellationToken).ConfigureAwait(false);

            string topic = topicName.Trim();
            // Removing the entry drops every callback added for this topic by any instance, since
            // the dictionary is static; messages arriving before the broker confirms are no longer
            // dispatched.
            _subscribes.TryRemove(topic, out _);

            // Unlike publish, errors here are not caught and propagate to the caller.
            await _client.UnsubscribeAsync(topic, cancellationToken).ConfigureAwait(false);
            _logger.LogInformation("已取消订阅: {Topic}", topic);
        }

        /// <summary>
        /// 释放MQTT客户端资源
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;
            // Set before disconnecting so the DisconnectedAsync handler sees it and returns
            // without reconnecting; repeat calls stop at the check above.
            _isDisposed = true;

            try
            {
                // Only a connected client is disconnected; otherwise it is just disposed.
                if (_client.IsConnected)
                {
                    var disconnectOptions = new MqttClientDisconnectOptions
                    {
                        Reason = MqttClientDisconnectOptionsReason.NormalDisconnection
                    };

                    // Blocks until the disconnect finishes; the stopping token is already cancelled
                    // here, so none is passed.
                    _client.DisconnectAsync(disconnectOptions, CancellationToken.None)
                        .GetAwaiter().GetResult();
                }

                _client.Dispose();
                _connectLock.Dispose();
            }
            catch (Exception ex)
            {
                // Any exception from disconnecting or disposing is logged and swallowed, so
                // Dispose does not throw from this block.
                _logger.LogError(ex, "资源释放异常");
            }

            // The class has no finalizer, so this call has no effect.
            GC.SuppressFinalize(this);
        }

        #region - 内部实现 -

        /// <summary>
        /// 确保MQTT连接已建立（自动重连逻辑）
        /// </summary>
        private async Task ConnectAsync(CancellationToken cancellationToken = default)
        {
            // First stage, checked twice: the unlocked check skips the semaphore once the handlers
            // exist, and the check inside the lock keeps two concurrent first callers from
            // attaching them twice.
            if (!_isInitialized)
            {
                // If the token is cancelled while waiting, OperationCanceledException propagates
                // and no handler is attached.
                await _connectLock.WaitAsync(cancellationToken).ConfigureAwait(false);
                try
                {
                    if (!_isInitialized)
                    {
                        // 配置断开连接事件处理
                        _client.DisconnectedAsync += async e =>
                        {
                            // After Dispose no reconnect is tried.
                            if (_isDisposed) return;

                            _logger.LogWarning("MQTT 连接断开，尝试重连...");
                            // Waits 3 seconds before each reconnect so a broker that is down is
                            // not retried in a tight loop; only the application's stop cancels it.
                            await Task.Delay(TimeSpan.FromSeconds(3), _appLifetime.ApplicationStopping)
                                     .ConfigureAwait(false);
                            // Calls back into this method; _isInitialized is already true, so only
                            // the connect stage runs. If the delay is cancelled or the connect
                            // throws, the exception leaves this handler and the subscribe loop
                            // below is skipped.
                            await ConnectAsync(_appLifetime.ApplicationStopping).ConfigureAwait(false);

                            // The session is clean, so the broker has dropped every subscription;
                            // each subscribed topic is subscribed again on the new connection.
                            foreach (string topic in _subscribes.Keys)
                            {
                                // The keys come from the static dictionary, so they include topics
                                // added through any instance; the callbacks themselves stay stored
                                // and need no new registration.
                                await _client.SubscribeAsync(new MqttClientSubscribeOptionsBuilder()
                                    .WithTopicFilter(f => f.WithTopic(topic)).Build(), _appLifetime.ApplicationStopping)
                                    .ConfigureAwait(false);
                            }
                        };

                        // 配置连接成功事件处理
                        _client.ConnectedAsync += e =>
                        {
                            // Runs on every successful connect, including each reconnect; with a
                            // clean session the broker reports no existing session.
                            _logger.LogInformation("MQTT 连接成功 - 会话状态: {SessionPresent}",
                                e.ConnectResult.IsSessionPresent ? "已存在" : "新会话");
                            return Task.CompletedTask;
                        };

                        // 配置消息接收处理
                        _client.ApplicationMessageReceivedAsync += e =>
                        {
                            string topic = e.ApplicationMessage.Topic;
                            // The payload bytes are decoded to text before being passed on.
                            string payload = e.ApplicationMessage.ConvertPayloadToString();

                            _logger.LogDebug("收到订阅消息 -> {Topic}: {Payload}", topic, payload);

                            // Lookup uses the exact received topic, so a callback runs only when
                            // the message topic equals the stored topic string; a filter with + or
                            // # would be subscribed at the broker but its messages would match no
                            // key.
                            if (_subscribes.TryGetValue(topic, out var action))
                            {
                                // The stored Action is multicast, so every callback added for the
                                // topic runs, in the order added.
                                action?.Invoke(payload);
                            }
                            return Task.CompletedTask;
                        };

                        // The flag is never reset, so the three handlers are attached once per
                        // instance.
                        _isInitialized = true;
                    }
                }
                finally
                {
                    _connectLock.Release();
                }
            }

            // Second stage, checked the same way: concurrent callers that find the client
            // disconnected queue on the lock, and only the first of them connects.
            if (!_client.IsConnected)
            {
                await _connectLock.WaitAsync(cancellationToken).ConfigureAwait(false);
                try
                {
                    if (!_client.IsConnected)
                    {
                        _logger.LogInformation("正在连接MQTT服务器...");
                        // A failed connect throws out of this method to the caller, after the
                        // finally below releases the lock.
                        var result = await _client.ConnectAsync(_options, cancellationToken)
                            .ConfigureAwait(false);
                        _logger.LogInformation("连接结果: {ResultCode}", result.ResultCode);
                    }
                }
                finally
                {
                    _connectLock.Release();
                }
            }
        }

        /// <summary>
        /// 内部订阅实现
        /// </summary>
        private async Task SubscribeInternalAsync(string topicName, Action<string> callback)
        {
            // An empty topic is ignored.
            if (!topicName.HasVal()) return;

            string topic = topicName.Trim();
            // Connects without a cancellation token, so only a connect failure stops this call.
            await ConnectAsync().ConfigureAwait(false);

            // 线程安全的订阅注册
            _subscribes.AddOrUpdate(topic, callback, (_, existing) => existing + callback);

            // The callback was just combined into the topic's existing delegate, so subscribing to
            // the same topic twice makes each message run both callbacks, and the broker subscribe
            // below is sent again each time.
            var subscribeOptions = new MqttClientSubscribeOptionsBuilder()
                .WithTopicFilter(f => f.WithTopic(topic))
                .Build();

            // Uses the application stopping token rather than a caller token; if the broker
            // subscribe fails, the callback stays registered and the exception propagates.
            await _client.SubscribeAsync(subscribeOptions, _appLifetime.ApplicationStopping)
                         .ConfigureAwait(false);

            _logger.LogInformation("主题订阅成功: {Topic}", topic);
        }

        #endregion
    }
}
