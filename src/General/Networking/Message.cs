/*
 * Pairs received packet bytes with the sender's NetworkID, and provides a base transport whose
 * inbound messages sit in a queue read by GetMessage and MessagesInCount. Sending must come from
 * an override, since both Send overloads here throw.
 */
namespace General.Networking
{
	using Welremex;
	using Welremex.Threading;

	public struct Message
	{
		public readonly NetworkID Sender;
		public readonly byte[] Packet;
		
		public Message(byte[] data, NetworkID sender)
		{
			this.Sender = sender;
			this.Packet = data;
		}
	}

	public class NetworkAbstracter
	{
		public Welremex.Collections.Threadsafe.ThreadedQueue<Message> messageQueueIn = new Welremex.Collections.Threadsafe.ThreadedQueue<Message>(4);

		public NetworkAbstracter()
		{
		}

		public virtual int MessagesInCount
		{
			get
			{
				return messageQueueIn.Count;
			}
		}

		public virtual void OnDisconnect(NetworkID id)
		{
		}

		public virtual void Close()
		{
			// Close only empties the inbound queue, and OnDisconnect does nothing here, so
			// subclasses add their own cleanup.
			messageQueueIn.Clear();
		}

		public virtual Message GetMessage()
		{
			return messageQueueIn.Dequeue();
		}

		public virtual void Send(byte[] data, NetworkMessageReliability reliability)
		{
			throw new System.NotImplementedException("NetworkAbstracter.Send (data) should be overridden");
		}

		public virtual void Send(byte[] data, NetworkID goal, NetworkMessageReliability reliability)
		{
			throw new System.NotImplementedException("NetworkAbstracter.Send (data, goal) should be overridden");
		}
	}
}
