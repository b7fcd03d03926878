/*
 * Callback contract the server uses to push data to a connected call-center client: an updated
 * list of active connections, relayed audio or video segments, and measurement data, each tagged
 * with a source GUID. Every operation follows the Begin/End asynchronous pattern with AsyncPattern
 * set to true, so WCF treats each pair as a single operation.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using VelsaRio.Model.Transfer;

namespace VelsaRio.Services
{
    public interface IWcfCallCenterCallback
    {
        /// <summary>
        /// Called when the active connections list is changed server side.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginActiveConnectionsUpdated(List<ConnectionDto> updatedConnections, AsyncCallback callback, object asyncState);
        /// <summary>
        /// End methods carry no OperationContract; WCF pairs each End method with its Begin method
        /// by name and calls it to finish the call Begin started.
        /// </summary>
        void EndActiveConnectionsUpdated(IAsyncResult result);  

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginAudioVideoReceived(String sourceGuid, MediaInformationDto mediaInfo, byte[] mediaData, AsyncCallback callback, object asyncState);
        void EndAudioVideoReceived(IAsyncResult result);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginMeasurementDataReceived(String sourceGuid, MeasurementInstrumentDto instrument, byte[] measurementData, AsyncCallback callback, object asyncState);
        void EndMeasurementDataReceived(IAsyncResult result);
    }
}
