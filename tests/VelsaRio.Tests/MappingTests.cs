/*
 * Checks the AutoMapper setup that the program builds: the whole configuration must validate, and
 * one business Connection holding a location and a text message must map to a ConnectionDto with
 * its nested lists and enum values carried over.
 */
using System.Collections.Generic;
using AutoMapper;
using VelsaRio.Controllers;
using VelsaRio.Model.Business;
using VelsaRio.Model.Transfer;
using Xunit;

namespace VelsaRio.Tests
{
    public class MappingTests
    {
        [Fact]
        public void ConfigurationIsValidAndMapsAConnectionToItsDto()
        {
            // The program initializes the mappings once, when it builds the connection controller.
            Assert.NotNull(ConnectionController.Instance);
            // AssertConfigurationIsValid fails if any destination member of a configured map is
            // left unmapped.
            Mapper.AssertConfigurationIsValid();
            Connection connection = new Connection { ConnectionGuid = "g-1", ConnectionPriority = ConnectionPriority.Urgent };
            connection.LocationInformation.Add(new LocationInformation { Latitude = 46.05, Longitude = 14.5, LocationType = LocationType.UserSpecified });
            connection.TextMessages.Add(new TextMessage { Content = "help", Originator = TextMessage.MessageOriginator.MobileClient });

            // The map is for a collection of connections, so the single connection is wrapped in a
            // list and the first element is taken back out.
            ConnectionDto dto = Mapper.Map<ICollection<Connection>, List<ConnectionDto>>(new List<Connection> { connection })[0];

            Assert.Equal("g-1", dto.ConnectionGuid);
            Assert.Equal(ConnectionPriorityDto.Urgent, dto.ConnectionPriority);
            Assert.Equal(46.05, Assert.Single(dto.LocationInformation).Latitude);
            Assert.Equal(LocationTypeDto.UserSpecified, dto.LocationInformation[0].LocationType);
            Assert.Equal("help", Assert.Single(dto.TextMessages).Content);
            Assert.Equal(TextMessageDto.MessageOriginatorDto.MobileClient, dto.TextMessages[0].Originator);
        }
    }
}
