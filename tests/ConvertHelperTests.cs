/*
 * Deserializes a gateway data message with the shared date settings and maps it onto PowerItem
 * through ConvertHelper, then checks the mapped fields.
 */
using System;
using VelraTro.Json;
using VelraTro.Security.Hardware.Acrel.Response;
using VelraTro.Security.Model;
using Newtonsoft.Json;
using Xunit;

namespace VelraTro.Security.Hardware.Acrel.Tests
{
    public class ConvertHelperTests
    {
        [Fact]
        public void DataMessageMapsOntoPowerItem()
        {
            var response = JsonConvert.DeserializeObject<DataResponse>(
                "{\"type\":\"data\",\"gwSN\":\"GW1\",\"time\":\"2026-12-13 10:00:00\",\"Lg\":250,\"P\":1200.5,\"Temp1\":31.5,\"Ic\":2.25}",
                Constant.CacheSerializerSettings);

            var item = ConvertHelper.Convert<PowerItem>(response);

            // Lg 250 is expected as a leakage current of 0.25, while P, Temp1 and Ic arrive
            // unchanged in Power, ATemperature and CCurrent.
            Assert.Equal(0.25m, item.ALeakCurrent);
            Assert.Equal(1200.5m, item.Power);
            Assert.Equal(31.5m, item.ATemperature);
            Assert.Equal(2.25m, item.CCurrent);
            Assert.Equal(new DateTime(2026, 12, 13, 10, 0, 0), item.Time);
        }
    }
}
