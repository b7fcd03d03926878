/*
 * Registers the whole process's AutoMapper maps between business model types and their Dto
 * transfer types through the static Mapper, then validates them at once. An incomplete map
 * therefore fails at startup rather than on its first use. Most pairs map both ways. LocationType,
 * ConnectionState, Connection and CallCenterConnection map only from business to Dto, so Dtos of
 * those kinds cannot be mapped back.
 */
using AutoMapper;
using VelsaRio.Model.Business;
using static VelsaRio.Model.Business.TextMessage;
using VelsaRio.Model.Transfer;
using static VelsaRio.Model.Transfer.TextMessageDto;
using System.Web;

namespace VelsaRio
{
    public class AutomapperInitialization
    {
        public static void initializeAutomapperMappings()
        {
            // Every map must be declared inside this one delegate, because the static
            // configuration is built from it in a single call.
            Mapper.Initialize(cfg =>
            {
                cfg.CreateMap<MessageOriginator, MessageOriginatorDto>();
                cfg.CreateMap<MessageOriginatorDto, MessageOriginator>();

                cfg.CreateMap<TextMessageDto, TextMessage>();
                cfg.CreateMap<TextMessage, TextMessageDto>();

                cfg.CreateMap<MeasurementInstrumentType, MeasurementInstrumentTypeDto>();
                cfg.CreateMap<MeasurementInstrumentTypeDto, MeasurementInstrumentType>();
                cfg.CreateMap<MeasurementInstrument, MeasurementInstrumentDto>();
                cfg.CreateMap<MeasurementInstrumentDto, MeasurementInstrument>();
                cfg.CreateMap<EmergencyType, EmergencyTypeDto>();
                cfg.CreateMap<EmergencyTypeDto, EmergencyType>();
                cfg.CreateMap<MobileDeviceInformation, MobileDeviceInformationDto>();
                // Id, ConnectionId and ArrivalTime have no source member taken from the Dto. The
                // new business object keeps their default values, and validation does not demand a
                // matching Dto property.
                cfg.CreateMap<MobileDeviceInformationDto, MobileDeviceInformation>()
                    .ForMember(d => d.Id, o => { o.Ignore(); })
                    .ForMember(d => d.ConnectionId, o => { o.Ignore(); })
                    .ForMember(d => d.ArrivalTime, o => { o.Ignore(); });
                cfg.CreateMap<LocationType, LocationTypeDto>();
                cfg.CreateMap<LocationInformation, LocationInformationDto>();
                // As above, Id and ConnectionId are never filled from an incoming Dto.
                cfg.CreateMap<LocationInformationDto, LocationInformation>()
                    .ForMember(d => d.Id, o => { o.Ignore(); })
                    .ForMember(d => d.ConnectionId, o => { o.Ignore(); });
                cfg.CreateMap<PersonalInformation, PersonalInformationDto>();
                cfg.CreateMap<PersonalInformationDto, PersonalInformation>()
                    .ForMember(d => d.Id, o => { o.Ignore(); })
                    .ForMember(d => d.ConnectionId, o => { o.Ignore(); });
                cfg.CreateMap<ConnectionPriority, ConnectionPriorityDto>();
                cfg.CreateMap<ConnectionPriorityDto, ConnectionPriority>();
                cfg.CreateMap<ConnectionState, ConnectionStateDto>();
                cfg.CreateMap<Connection, ConnectionDto>();
                cfg.CreateMap<CallCenterConnection, CallCenterConnectionDto>();
                cfg.CreateMap<ConnectionLatencyInformation, ConnectionLatencyInformationDto>();
                cfg.CreateMap<ConnectionLatencyInformationDto, ConnectionLatencyInformation>()
                    .ForMember(d => d.Id, o => { o.Ignore(); })
                    .ForMember(d => d.ConnectionId, o => { o.Ignore(); });
            });

            // Throws if any destination member of a registered map has no source and is not
            // ignored. Without the Ignore calls above, that check would fail here.
            Mapper.AssertConfigurationIsValid();
        }
    }
}
