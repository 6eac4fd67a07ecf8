/*
 * Subscribes, for one power box channel, to four MQTT topics built from a shared pattern and turns
 * their messages into calls on the base class. Login, time and heartbeat messages all mark the
 * device online as a power switch with the message's Time, and data messages are mapped to a
 * PowerItem, stamped with the channel and written. Because the client stores callbacks in a static
 * dictionary and combines them per topic, subscribing the same channel twice makes every message
 * on its topics handled twice.
 */
using System;
using System.Threading.Tasks;
using VelraTro.Security.Hardware.Acrel.Response;
using VelraTro.Security.Model;
using Microsoft.Extensions.Logging;

namespace VelraTro.Security.Hardware.Acrel.Services
{
    [HardwareProducer(nameof(Acrel))]
    [HardwareVersion("1.28")]
    public class PowerSubscribeService : PowerSubscribeServiceBase
    {
        private readonly IServiceProvider _provider;
        private readonly IMQTTClient _client;
        /// <summary>
        /// Slot 0 is the message kind and slot 1 the channel; for example, kind data and channel 01
        /// give /gw/acrelHW/AWT100/data/01.
        /// </summary>
        private const string TOPIC_NAME_FORMAT = "/gw/acrelHW/AWT100/{0}/{1}";
        private readonly ILogger _logger;

        public PowerSubscribeService(IServiceProvider provider, IMQTTClient client,
            ILogger<PowerSubscribeService> logger) : base(provider)
        {
            _client = client;
            _provider = provider;

            _logger = logger;
        }

        protected override async Task SubscribeDeviceAsync(string channel)
        {
            string loginTopicName = string.Format(TOPIC_NAME_FORMAT, "login", channel);
            string timeTopicName = string.Format(TOPIC_NAME_FORMAT, "time", channel);
            string dataTopicName = string.Format(TOPIC_NAME_FORMAT, "data", channel);
            string heartBeatTopicName = string.Format(TOPIC_NAME_FORMAT, "heart", channel);

            // The four subscriptions run in order, each awaiting its connect and broker subscribe;
            // if one throws, the earlier ones stay active and the later ones are never made.
            _logger.LogInformation("开始发起对电箱：{0}，的消息订阅", channel);

            // The async lambda becomes an Action, so its task is never awaited; each one logs its own
            // errors, as one that escaped would end the process.
            await _client.SubscribeAsync<LoginResponse>(loginTopicName,
                async result =>
                {
                    try
                    {
                        // result.Time comes from the time key and is DateTime's default when that
                        // key is absent; a JSON null payload gives a null result, and the
                        // resulting exception is logged by the catch below.
                        await SetDeviceOnlineAsync(new DeviceOnlineRequest
                        {
                            Channel = channel,
                            Time = result.Time,
                            Type = DeviceType.PowerSwitch
                        });
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "电箱：{0}，的消息处理失败", channel);
                    }
                });

            await _client.SubscribeAsync<TimeResponse>(timeTopicName,
                async result =>
                {
                    try
                    {
                        await SetDeviceOnlineAsync(new DeviceOnlineRequest
                        {
                            Channel = channel,
                            Time = result.Time,
                            Type = DeviceType.PowerSwitch
                        });
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "电箱：{0}，的消息处理失败", channel);
                    }
                });

            await _client.SubscribeAsync<HeartBeatResponse>(heartBeatTopicName,
                async result =>
                {
                    try
                    {
                        await SetDeviceOnlineAsync(new DeviceOnlineRequest
                        {
                            Channel = channel,
                            Time = result.Time,
                            Type = DeviceType.PowerSwitch
                        });
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "电箱：{0}，的消息处理失败", channel);
                    }
                });

            await _client.SubscribeAsync<DataResponse>(dataTopicName,
                async result =>
                {
                    try
                    {
                        // The channel from the topic is set after conversion, because DataResponse
                        // carries no channel field; MeterSN is not used for it.
                        var item = ConvertHelper.Convert<PowerItem>(result);
                        item.Channel = channel;

                        // A failure here or in the conversion is logged like the other handlers'
                        // failures, and the message is dropped.
                        await WriteAsync(item);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "电箱：{0}，的消息处理失败", channel);
                    }
                });
        }
    }
}
