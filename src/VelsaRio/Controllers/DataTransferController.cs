using VelsaRio.Udp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Timers;

namespace VelsaRio.Controllers
{
	public class DataTransferController
	{
		private const int dataTransferQueueLength = 20;
		private const int defaultUpdPort = 15103;

		private static readonly Lazy<DataTransferController> instance = new Lazy<DataTransferController>(
				() => new DataTransferController()
			);

		#region Private fields
		private CallCenterController callCenterControllerAttribute;

		private CallCenterController callCenterController
		{
			get
			{
				// Resolved lazily on first use rather than in the constructor.
				CallCenterController instance = callCenterControllerAttribute ?? (callCenterControllerAttribute = CallCenterController.Instance);
				return instance;
			}
		}

		private UdpMediaRelayServerCore udpServer;

		// Key: MobileDevice user guid; Value: data-end-point clients
		private readonly ConcurrentDictionary<string, List<CallCenterConnection>> dataSubscribers =
			new ConcurrentDictionary<string, List<CallCenterConnection>>();

		// Key: CallCenter user guid; Value: queues for outgoing data packages
		private readonly ConcurrentDictionary<string, BlockingCollection<Model.Transfer.AudioVideoContainerDto>> callCenterOutgoingQueueMapping =
			new ConcurrentDictionary<string, BlockingCollection<Model.Transfer.AudioVideoContainerDto>>();
		// Key: MobileDevice user guid; Value: queues for incoming data packages
		private readonly ConcurrentDictionary<string, BlockingCollection<Model.Transfer.AudioVideoContainerDto>> mobileClientIncomingQueueMapping =
			new ConcurrentDictionary<string, BlockingCollection<Model.Transfer.AudioVideoContainerDto>>();

		private int udpPort;
		#endregion

		private DataTransferController()
		{
			GetUpdPortFromConfiguration();
			this.udpServer = new UdpMediaRelayServerCore(this.udpPort);

			this.udpServer.Enable();
		}

		private void GetUpdPortFromConfiguration()
		{
			// The default (15103) is used when the setting is missing, empty or not a valid
			// integer.
			this.udpPort = defaultUpdPort;

			string confValue = ConfigurationManager.AppSettings["udpLocalPort"];
			if(!string.IsNullOrEmpty(confValue))
			{
				try
				{
					int confValueAsNumber = int.Parse(confValue);
					udpPort = confValueAsNumber;
				}
				catch(Exception)
				{
					udpPort = defaultUpdPort;
				}
			}
		}

		public void Disable()
		{
			udpServer.Disable();
		}

		/// <summary>
		/// The finalizer stops the UDP server when the singleton is collected.
		/// </summary>
		~DataTransferController()
		{
			Disable();
		}

		public static DataTransferController Instance
		{
			get
			{
				return instance.Value;
			}
		}

		/// <summary>
		/// Maps
		/// </summary>
		public void SubscribeCallCenterClientForData(CallCenterConnection callCenter, Connection mobileClient)
		{
			string mobileGuid = mobileClient.ConnectionGuid;
			string callCenterGuid = callCenter.ConnectionGuid;

			List<CallCenterConnection> subList;
			// List<T> is not thread-safe; the dictionary guards only the key lookup, not
			// concurrent Add or Remove on the list.
			if(dataSubscribers.TryGetValue(mobileGuid, out subList))
			{
				if(subList != null)
				{
					subList.Add(callCenter);
				}
			}
			else
			{
				subList = new List<CallCenterConnection>(1);
				subList.Add(callCenter);

				// The update delegate replaces any list added concurrently since TryGetValue, so
				// the new list wins.
				dataSubscribers.AddOrUpdate(mobileGuid, subList, (string k, List<CallCenterConnection> oldV) => subList);
			}

			BlockingCollection<Model.Transfer.AudioVideoContainerDto> mediaQueue;
			// One outgoing queue exists per operator and is shared with every device that operator
			// subscribes to, so a device reading its incoming queue takes items from that shared
			// queue.
			if (callCenterOutgoingQueueMapping.TryGetValue(callCenterGuid, out mediaQueue))
			{
				if (mediaQueue != null)
				{
					mobileClientIncomingQueueMapping.AddOrUpdate(
						mobileGuid, mediaQueue, (string k, BlockingCollection<Model.Transfer.AudioVideoContainerDto> oldV) => mediaQueue);
				}
			}
			else
			{
				// The queue is bounded at dataTransferQueueLength (20) items; once full,
				// PublishCallCenterClientAudioVideo's TryAdd returns false and the package is
				// dropped rather than blocking the caller.
				mediaQueue = new BlockingCollection<Model.Transfer.AudioVideoContainerDto>(dataTransferQueueLength);

				callCenterOutgoingQueueMapping.AddOrUpdate(
					callCenterGuid, mediaQueue, (string k, BlockingCollection<Model.Transfer.AudioVideoContainerDto> oldV) => mediaQueue);
				mobileClientIncomingQueueMapping.AddOrUpdate(
					mobileGuid, mediaQueue, (string k, BlockingCollection<Model.Transfer.AudioVideoContainerDto> oldV) => mediaQueue);
			}

			// Routing is enabled in both directions so UDP media flows operator to device and
			// device to operator.
			udpServer.EnableRouting(callCenter.ConnectionGuid, mobileClient.ConnectionGuid);
			udpServer.EnableRouting(mobileClient.ConnectionGuid, callCenter.ConnectionGuid);
		}

		public void UnsubscribeCallCenterClientForData(CallCenterConnection callCenter, Connection mobileClient)
		{
			UnsubscribeCallCenterClientForData(callCenter, mobileClient.ConnectionGuid);
		}

		private void UnsubscribeCallCenterClientForData(CallCenterConnection callCenter, string mobileClientGuid)
		{
			List<CallCenterConnection> subList;
			if(dataSubscribers.TryGetValue(mobileClientGuid, out subList) && subList != null)
			{
				subList.Remove(callCenter);

				if(subList.Count == 0)
				{
					dataSubscribers.TryRemove(mobileClientGuid, out subList);
				}
			}

			BlockingCollection<Model.Transfer.AudioVideoContainerDto> queue;
			if(callCenterOutgoingQueueMapping.TryGetValue(callCenter.ConnectionGuid, out queue) && queue != null)
			{
				callCenterOutgoingQueueMapping.TryRemove(callCenter.ConnectionGuid, out queue);
			}
			if(mobileClientIncomingQueueMapping.TryGetValue(mobileClientGuid, out queue) && queue != null)
			{
				mobileClientIncomingQueueMapping.TryRemove(mobileClientGuid, out queue);
			}

			// Only the queue last fetched from the device mapping is disposed; when the device had
			// no mapping, queue is null here and nothing is disposed.
			if(queue != null)
			{
				queue.Dispose();
			}
			// Routing is removed in both directions.
			udpServer.DisableRouting(callCenter.ConnectionGuid, mobileClientGuid);
			udpServer.DisableRouting(mobileClientGuid, callCenter.ConnectionGuid);
		}

		public void UnsubscribeCallCenterClientForAnyData(CallCenterConnection callCenter)
		{
			// Keys are copied first because the unsubscribe loop may remove entries from
			// dataSubscribers; only the devices this operator is subscribed to are taken.
			List<string> mobileClientsList = new List<string>(dataSubscribers.Keys.Count);
			mobileClientsList.AddRange(dataSubscribers.Where(s => s.Value != null && s.Value.Contains(callCenter)).Select(s => s.Key));

			foreach(var mobileClientGuidX in mobileClientsList)
			{
				UnsubscribeCallCenterClientForData(callCenter, mobileClientGuidX);
			}
		}

		/// <summary>
		/// Delivered directly to each subscribed operator; nothing is queued for this direction.
		/// </summary>
		public void PublishMobileClientAudioVideo(string mobileGuid, Model.Transfer.MediaInformationDto mediaInformation, byte[] mediaPayload)
		{
			List<CallCenterConnection> subList;
			if(dataSubscribers.TryGetValue(mobileGuid, out subList))
			{
				foreach(var ccConn in subList)
				{
					ccConn.PushAudioVideo(mobileGuid, mediaInformation, mediaPayload);
				}
			}
		}

		public bool PublishCallCenterClientAudioVideo(Model.Transfer.CallCenterConnectionDto user, Model.Transfer.MediaInformationDto mediaInfo, byte[] mediaData)
		{
			bool retVal = false;

			BlockingCollection<Model.Transfer.AudioVideoContainerDto> queue;
			if(callCenterOutgoingQueueMapping.TryGetValue(user.ConnectionGuid, out queue) && queue != null)
			{
				try
				{
					// TryAdd throws if the queue was disposed by an unsubscribe; that case is
					// reported as false.
					retVal = queue.TryAdd(new Model.Transfer.AudioVideoContainerDto(mediaInfo, mediaData));
				}
				catch(Exception)
				{
					// swallow due to the BlockingCollection
				}
			}

			return retVal;
		}

		public Model.Transfer.AudioVideoContainerDto MobileClientGetAudioVideoFromPublishQueue(string mobileGuid)
		{
			Model.Transfer.AudioVideoContainerDto outVal = null;

			bool success = false;

			BlockingCollection<Model.Transfer.AudioVideoContainerDto> queue;
			if(mobileClientIncomingQueueMapping.TryGetValue(mobileGuid, out queue) && queue != null)
			{
				try
				{
					// TryTake returns at once with false when the queue is empty; it does not
					// wait.
					success = queue.TryTake(out outVal);
				}
				catch(Exception)
				{
					// swallow due to the BlockingCollection
				}
			}

			if(success)
			{
				return outVal;
			}

			// An empty container with IsInitializedContainer false tells the device that no media
			// was available, so callers never receive null.
			outVal = new Model.Transfer.AudioVideoContainerDto();
			outVal.IsInitializedContainer = false;
			return outVal;
		}

		/// <summary>
		/// Does nothing when no operator is subscribed to this device.
		/// </summary>
		public void PublishMobileClientInstrumentData(string mobileGuid, Model.Transfer.MeasurementInstrumentDto measurementInstrument, byte[] measurementPayload)
		{
			List<CallCenterConnection> subList;
			if(dataSubscribers.TryGetValue(mobileGuid, out subList))
			{
				foreach(var ccConn in subList)
				{
					ccConn.PushMeasurementData(mobileGuid, measurementInstrument, measurementPayload);
				}
			}
		}
	}
}
