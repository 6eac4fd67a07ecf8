/*
 * Holds the fields that every gateway message shares, read from the JSON keys type, gwSN and time;
 * each subclass presets Type in its constructor.
 */
using System;
using VelraTro.Model;
using Newtonsoft.Json;

namespace VelraTro.Security.Hardware.Acrel.Response
{
    public abstract class BaseResponse : IResponse
    {
        [JsonProperty("type")]
        public virtual string Type { get; set; }

        [JsonProperty("gwSN")]
        public virtual string GatewaySN { get; set; }

        [JsonProperty("time")]
        public virtual DateTime Time { get; set; }
    }
}
