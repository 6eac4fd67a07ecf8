/*
 * Carries one meter data message from a gateway, read by Newtonsoft from short JSON keys such as
 * Ua, Ia, Lg, P and wh into decimal properties for temperatures, voltages, currents, powers, power
 * factors and energy totals. Every property is virtual with a public setter, so the serializer
 * fills them after construction. AutoMapperConfigure maps it to PowerItem: Lg is divided by 1000,
 * so 350 becomes 0.35, and Power takes TotalActivePower, while AutoMapper's default name matching
 * handles the rest. PowerSubscribeService receives it from the data topic and writes the mapped
 * item.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace VelraTro.Security.Hardware.Acrel.Response
{
    /// <summary>
    /// 数据传输
    /// </summary>
    public class DataResponse : BaseResponse
    {
        /// <summary>
        /// Newtonsoft creates the object through this parameterless constructor and then applies
        /// the JSON values. A value that cannot be read as a decimal or a DateTime makes
        /// deserialization throw a JsonException, which the subscribe wrapper in MQTTClient catches
        /// and logs, so that message is dropped.
        /// </summary>
        public DataResponse() : base()
        {
            // Type starts as data, and a type key in the JSON replaces it. Missing numeric keys
            // leave their properties at 0, so a reading of 0 and an absent reading look the same.
            Type = "data";
        }

        /// <summary>
        /// 电度表通信地址
        /// </summary>
        [JsonProperty("meterSN", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual string MeterSN { get; set; }

        /// <summary>
        /// 回路数量
        /// </summary>
        [JsonProperty("ch", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual int LoopCount { get; set; }

        /// <summary>
        /// 电箱温度（单位：摄氏度）
        /// </summary>
        [DisplayName("电箱温度（单位：摄氏度）")]        
        [JsonProperty("Temp", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal BoxTemperature { get; set; }

        /// <summary>
        /// A 相温度（单位：摄氏度）
        /// </summary>
        [DisplayName("A 相温度（单位：摄氏度）")]
        [JsonProperty("Temp1", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal ATemperature { get; set; }

        /// <summary>
        /// B 相温度（单位：摄氏度）
        /// </summary>
        [DisplayName("B 相温度（单位：摄氏度）")]
        [JsonProperty("Temp2", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal BTemperature { get; set; }

        /// <summary>
        /// C 相温度（单位：摄氏度）
        /// </summary>
        [DisplayName("C 相温度（单位：摄氏度）")]
        [JsonProperty("Temp3", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal CTemperature { get; set; }

        /// <summary>
        /// N 相温度（单位：摄氏度）
        /// </summary>
        [DisplayName("N 相温度（单位：摄氏度）")]
        [JsonProperty("Temp4", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal NTemperature { get; set; }

        /// <summary>
        /// A 相电压 （单位：伏特）
        /// </summary>
        [JsonProperty("Ua", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal AVoltage { get; set; }

        /// <summary>
        /// B 相电压 （单位：伏特）
        /// </summary>
        [JsonProperty("Ub", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal BVoltage { get; set; }

        /// <summary>
        /// C 相电压 （单位：伏特）
        /// </summary>
        [JsonProperty("Uc", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal CVoltage { get; set; }

        /// <summary>
        /// A路电流（单位：安培）
        /// </summary>
        [DisplayName("A路电流（单位：安培）")]
        [JsonProperty("Ia", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal ACurrent { get; set; }

        /// <summary>
        /// B路电流（单位：安培）
        /// </summary>
        [DisplayName("B路电流（单位：安培）")]
        [JsonProperty("Ib", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal BCurrent { get; set; }

        /// <summary>
        /// C路电流（单位：安培）
        /// </summary>
        [DisplayName("C路电流（单位：安培）")]
        [JsonProperty("Ic", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal CCurrent { get; set; }

        /// <summary>
        /// 漏电流（单位：毫安）
        /// </summary>
        [DisplayName("漏电流（单位：毫安）")]
        [JsonProperty("Lg", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal ALeakCurrent { get; set; }

        /// <summary>
        /// A 相有功功率（单位：瓦）
        /// </summary>
        [JsonProperty("Pa", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal AActivePower { get; set; }

        /// <summary>
        /// B 相有功功率（单位：瓦）
        /// </summary>
        [JsonProperty("Pb", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal BActivePower { get; set; }

        /// <summary>
        /// C 相有功功率（单位：瓦）
        /// </summary>
        [JsonProperty("Pc", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal CActivePower { get; set; }

        /// <summary>
        /// 总有功功率（单位：瓦）
        /// </summary>
        [JsonProperty("P", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal TotalActivePower { get; set; }

        /// <summary>
        /// A 相无功功率（单位：伏安反）
        /// </summary>
        [JsonProperty("Qa", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal AReactivePower { get; set; }

        /// <summary>
        /// B 相无功功率（单位：伏安反）
        /// </summary>
        [JsonProperty("Qb", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal BReactivePower { get; set; }


        /// <summary>
        /// C 相无功功率（单位：伏安反）
        /// </summary>
        [JsonProperty("Qc", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal CReactivePower { get; set; }

        /// <summary>
        /// 总无功功率（单位：伏安反）
        /// </summary>
        [JsonProperty("Q", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal TotalReactivePower { get; set; }

        /// <summary>
        /// A 相功率因数
        /// </summary>
        [JsonProperty("PFa", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal APowerFactor { get; set; }

        /// <summary>
        /// B 相功率因数
        /// </summary>
        [JsonProperty("PFb", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal BPowerFactor { get; set; }

        /// <summary>
        /// C 相功率因数
        /// </summary>
        [JsonProperty("PFc", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal CPowerFactor { get; set; }

        /// <summary>
        /// 总功率因数
        /// </summary>
        [JsonProperty("PF", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal TotalPowerFactor { get; set; }

        /// <summary>
        /// 正向有功总电能（单位：千瓦时）
        /// </summary>
        [JsonProperty("wh", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal TotalPositiveActiveEnergy { get; set; }

        /// <summary>
        /// 反向有功总电能（单位：千瓦时）
        /// </summary>
        [JsonProperty("wl", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal TotalReverseActiveEnergy { get; set; }

        /// <summary>
        /// 正向无功总电能（单位：千乏时）
        /// </summary>
        [JsonProperty("varh", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal TotalPositiveReactiveEnergy { get; set; }

        /// <summary>
        /// 反向无功总电能（单位：千乏时）
        /// </summary>
        [JsonProperty("varl", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
        public virtual decimal TotalReverseReactiveEnergy { get; set; }
    }
}
