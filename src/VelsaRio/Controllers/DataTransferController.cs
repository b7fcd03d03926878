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
		private const int defaultUdpPort = 15103;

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
				return callCenterControllerAttribute ?? (callCenterControllerAttribute = CallCenterController.Instance);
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
			GetUdpPortFromConfiguration();
			this.udpServer = new UdpMediaRelayServerCore(this.udpPort);

			this.udpServer.Enable();
		}

		private void GetUdpPortFromConfiguration()
		{
			// The default (15103) is used when the setting is missing, empty or not a valid
			// integer.
			this.udpPort = defaultUdpPort;

			string confValue = ConfigurationManager.AppSettings["udpLocalPort"];
			if(!string.IsNullOrEmpty(confValue))
			{
				try
				{
					udpPort = int.Parse(confValue);
				}
				catch(Exception)
				{
					udpPort = defaultUdpPort;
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
			// List<T> is not thread-safe, so every Add or Remove on a subscriber list, and every
			// copy of it, locks the list.
			if(dataSubscribers.TryGetValue(mobileGuid, out subList))
			{
				if(subList != null)
				{
					lock(subList) { subList.Add(callCenter); }
				}
			}
			else
			{
				subList = new List<CallCenterConnection>(1);
				subList.Add(callCenter);

				// A list added concurrently since TryGetValue is kept, and the operator is added to it.
				List<CallCenterConnection> addedList = dataSubscribers.GetOrAdd(mobileGuid, subList);
				if(addedList != subList)
				{
					lock(addedList) { addedList.Add(callCenter); }
				}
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
						mobileGuid, mediaQueue, (k, oldV) => mediaQueue);
				}
			}
			else
			{
				// The queue is bounded at dataTransferQueueLength (20) items; once full,
				// PublishCallCenterClientAudioVideo's TryAdd returns false and the package is
				// dropped rather than blocking the caller.
				mediaQueue = new BlockingCollection<Model.Transfer.AudioVideoContainerDto>(dataTransferQueueLength);

				callCenterOutgoingQueueMapping.AddOrUpdate(
					callCenterGuid, mediaQueue, (k, oldV) => mediaQueue);
				mobileClientIncomingQueueMapping.AddOrUpdate(
					mobileGuid, mediaQueue, (k, oldV) => mediaQueue);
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
				lock(subList)
				{
					subList.Remove(callCenter);

					if(subList.Count == 0)
					{
						dataSubscribers.TryRemove(mobileClientGuid, out subList);
					}
				}
			}

			BlockingCollection<Model.Transfer.AudioVideoContainerDto> queue;
			BlockingCollection<Model.Transfer.AudioVideoContainerDto> deviceQueue;
			callCenterOutgoingQueueMapping.TryGetValue(callCenter.ConnectionGuid, out queue);
			// The device keeps its mapping when it reads the queue of another operator, subscribed later.
			if(mobileClientIncomingQueueMapping.TryGetValue(mobileClientGuid, out deviceQueue) && deviceQueue != null && deviceQueue == queue)
			{
				mobileClientIncomingQueueMapping.TryRemove(mobileClientGuid, out deviceQueue);
			}

			// The operator's queue is shared with every device it is subscribed to, so it is
			// unmapped and disposed only when no device reads it any more.
			if(queue != null && !mobileClientIncomingQueueMapping.Values.Contains(queue))
			{
				callCenterOutgoingQueueMapping.TryRemove(callCenter.ConnectionGuid, out queue);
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

			foreach(var mobileClientGuid in mobileClientsList)
			{
				UnsubscribeCallCenterClientForData(callCenter, mobileClientGuid);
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
				// A copy is walked: other threads subscribe and unsubscribe meanwhile, and a push that
				// fails unsubscribes its operator from this list.
				CallCenterConnection[] subscribers;
				lock(subList) { subscribers = subList.ToArray(); }
				foreach(var ccConn in subscribers)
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
				// A copy is walked: other threads subscribe and unsubscribe meanwhile, and a push that
				// fails unsubscribes its operator from this list.
				CallCenterConnection[] subscribers;
				lock(subList) { subscribers = subList.ToArray(); }
				foreach(var ccConn in subscribers)
				{
					ccConn.PushMeasurementData(mobileGuid, measurementInstrument, measurementPayload);
				}
			}
		}
	}
}
