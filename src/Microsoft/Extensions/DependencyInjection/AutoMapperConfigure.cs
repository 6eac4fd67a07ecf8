/*
 * Sets up the AutoMapper map from a meter data message to PowerItem, converting leak current and
 * filling Power from the total active power.
 */
using AutoMapper;
using VelraTro.AutoMapper;
using VelraTro.Security.Hardware.Acrel.Response;
using VelraTro.Security.Model;

namespace Microsoft.Extensions.DependencyInjection
{
    internal class AutoMapperConfigure : AutoMapperConfiguration
    {
        public override void Configure()
        {
            // Leak current is divided by 1000, so an Lg reading of 350 becomes 0.35 on PowerItem.
            CreateMap<DataResponse, PowerItem>()
                .ForMember(d => d.ALeakCurrent, opt => opt.MapFrom(s => s.ALeakCurrent / 1000))
                .ForMember(d => d.Power, opt => opt.MapFrom(s => s.TotalActivePower));
        }
    }
}
