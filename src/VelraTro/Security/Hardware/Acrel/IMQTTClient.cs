using System;
using System.Threading;
using System.Threading.Tasks;

namespace VelraTro.Security.Hardware.Acrel
{
    /// <summary>
    /// IMQTTClient 接口
    /// </summary>
    public interface IMQTTClient : IDisposable
    {
        /// <summary>
        /// 发布MQTT消息（泛型对象消息）
        /// </summary>
        /// <typeparam name="TBody">消息体类型</typeparam>
        /// <param name="topicName">主题名称</param>
        /// <param name="body">消息对象</param>
        /// <param name="cancellationToken">CancellationToken</param>             
        Task<bool> PublishAsync<TBody>(string topicName, TBody body,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// 发布消息
        /// </summary> 
        /// <param name="topicName">主题名称</param>
        /// <param name="body">消息</param>
        /// <param name="cancellationToken">CancellationToken</param> 
        Task<bool> PublishAsync(string topicName, string body,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// 订阅 （泛型）
        /// </summary>
        /// <param name="topicName">主题名称</param>
        /// <param name="callback">回调方法</param>        
        Task SubscribeAsync<TBody>(string topicName, Action<TBody> callback);

        /// <summary>
        /// 取消订阅
        /// </summary>
        /// <param name="topicName">主题名称</param>
        /// <param name="cancellationToken">CancellationToken</param>
        Task UnsubscribeAsync(string topicName,
            CancellationToken cancellationToken = default);
    }
}
