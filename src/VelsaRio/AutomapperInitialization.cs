using AutoMapper;
using VelsaRio.Model.Business;
using VelsaRio.Model.Business.TextMessage;
using VelsaRio.Model.Transfer;
using VelsaRio.Model.Transfer.TextMessageDto;
using System.Web;

namespace VelsaRio
{
    public class AutomapperInitialization
    {
        public static void initializeAutomapperMappings()
        {
            Mapper.CreateMap<MessageOriginator, MessageOriginatorDto>();
            Mapper.CreateMap<MessageOriginatorDto, MessageOriginator>();

            Mapper.CreateMap<TextMessageDto, TextMessage>();
            Mapper.CreateMap<TextMessage, TextMessageDto>();

            Mapper.CreateMap<MeasurementInstrumentType, MeasurementInstrumentTypeDto>();
            Mapper.CreateMap<MeasurementInstrumentTypeDto, MeasurementInstrumentType>();
            Mapper.CreateMap<MeasurementInstrument, MeasurementInstrumentDto>();
            Mapper.CreateMap<MeasurementInstrumentDto, MeasurementInstrument>();
            Mapper.CreateMap<EmergencyType, EmergencyTypeDto>();
            Mapper.CreateMap<EmergencyTypeDto, EmergencyType>();
            Mapper.CreateMap<MobileDeviceInformation, MobileDeviceInformationDto>();
            Mapper.CreateMap<MobileDeviceInformationDto, MobileDeviceInformation>()
                .ForMember(d => d.Id, o => { o.Ignore(); })
                .ForMember(d => d.ConnectionId, o => { o.Ignore(); })
                .ForMember(d => d.ArrivalTime, o => { o.Ignore(); });
            Mapper.CreateMap<LocationType, LocationTypeDto>();
            Mapper.CreateMap<LocationInformation, LocationInformationDto>();
            Mapper.CreateMap<LocationInformationDto, LocationInformation>()
                .ForMember(d => d.Id, o => { o.Ignore(); })
                .ForMember(d => d.ConnectionId, o => { o.Ignore(); });
            Mapper.CreateMap<PersonalInformation, PersonalInformationDto>();
            Mapper.CreateMap<PersonalInformationDto, PersonalInformation>()
                .ForMember(d => d.Id, o => { o.Ignore(); })
                .ForMember(d => d.ConnectionId, o => { o.Ignore(); });
            Mapper.CreateMap<ConnectionPriority, ConnectionPriorityDto>();
            Mapper.CreateMap<ConnectionPriorityDto, ConnectionPriority>();
            Mapper.CreateMap<ConnectionState, ConnectionStateDto>();
            Mapper.CreateMap<Connection, ConnectionDto>();
            Mapper.CreateMap<CallCenterConnection, CallCenterConnectionDto>();
            Mapper.CreateMap<ConnectionLatencyInformation, ConnectionLatencyInformationDto>();
            Mapper.CreateMap<ConnectionLatencyInformationDto, ConnectionLatencyInformation>()
                .ForMember(d => d.Id, o => { o.Ignore(); })
                .ForMember(d => d.ConnectionId, o => { o.Ignore(); });

            Mapper.AssertConfigurationIsValid();
        }
    }
}
