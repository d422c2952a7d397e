/*
 * Wraps a socket TcpClient to exchange length-prefixed packets: each packet is an Int32 length
 * written by BinaryWriter, followed by the payload bytes. Any connection, send or read failure
 * runs the caller's onError callback and then Dispose. The three constructors differ only in how
 * the socket is obtained. When one fails it returns early without setting up the streams, and
 * IsConnected then reads false.
 */
namespace Welremex.Networking
{
    using System;
    using System.Net;
    using System.Net.Sockets;

    using System.IO;
    using Welremex.Threading;

    public class TcpClient : IDisposable
    {
        #region private variables

        private System.Net.Sockets.TcpClient client;
        private NetworkStream clientStream;
        private BinaryWriter clientWriter;
        private BinaryReader clientReader;

        private Action onErrorDelegate;
        #endregion

        #region constructors
        public TcpClient(IPAddress address, int port, Action onError)
        {
            onErrorDelegate = onError;
            client = new System.Net.Sockets.TcpClient();
            try
            {
                client.Connect(address, port);
            }
            catch(SocketException se)
            {
                // A refused connection skips the log but, like any other socket error, still runs
                // OnError.
                if(se.ErrorCode != (int)SocketError.ConnectionRefused)
                {
                    Log.WriteException<int>("Failed creating TCPClient: {0}", se, se.ErrorCode);
                }
                OnError();
                return;
            }
            SetStream(client.GetStream());
        }
        public TcpClient(string address, int port, Action onError)
        {
            onErrorDelegate = onError;
            try
            {
                client = new System.Net.Sockets.TcpClient(address, port);
            }
            catch(SocketException se)
            {
                if(se.ErrorCode != (int)SocketError.ConnectionRefused)
                {
                    Log.WriteException<int>("Failed creating TCPClient: {0}", se, se.ErrorCode);
                }
                OnError();
                return;
            }
            SetStream(client.GetStream());
        }

        public TcpClient(System.Net.Sockets.TcpClient client, Action onError)
        {
            onErrorDelegate = onError;
            // On this path this.client stays null, so Dispose does not close the passed client and
            // IsClosedCleanly reads true.
            if(!client.Connected)
            {
                OnError();
                return;
            }
            this.client = client;
            SetStream(client.GetStream());
        }
        #endregion

        #region properties

        public bool IsConnected
        {
            get
            {
                try { return client != null && client.Connected; }
                catch(Exception) { return false; }
            }
        }

        public bool PacketWaiting
        {
            get
            {
                try { return IsConnected && client.Available >= 6; }
                catch(Exception) { return false; }
            }
        }

        /// <summary>
        /// Only reports whether the client reference is null. The connected branch of Dispose sets
        /// it to null, and a constructor that never stored a client also leaves it null.
        /// </summary>
        public bool IsClosedCleanly
        {
            get
            {
                return client == null;
            }
        }
        #endregion

        #region functions

        public void Dispose()
        {
            if(IsConnected)
            {
                client.Close();
                client = null;
            }
            else if(client != null)
            {
                // Never connected, or dropped by the peer: closed too; IsClosedCleanly stays false.
                client.Close();
            }
        }

        public bool TrySendPacket(byte[] data)
        {
            if(IsConnected)
            {
                try
                {
                    // The 4-byte length goes through clientWriter and the payload goes straight to
                    // the stream. Both wrap the same stream, so a 3-byte packet puts 7 bytes on
                    // the wire.
                    clientWriter.Write(data.Length);
                    clientStream.Write(data, 0, data.Length);

                    return true;
                }
                catch(System.Exception)
                {
                }
            }
            // Reached both when not connected and when a write threw; every failed call runs the
            // callback again.
            OnError();
            return false;
        }

        public bool TryReadPacket(out byte[] result)
        {
            if(IsConnected)
            {
                try
                {

                    // Blocks until the 4-byte length prefix arrives. A negative value is rejected
                    // and handled like any other read failure.
                    Int32 length = clientReader.ReadInt32();
                    if(length < 0)
                    {
                        throw new InvalidDataException("Negative packet length");
                    }
                    // The buffer is the packet length capped at ReceiveBufferSize, with a floor of
                    // 1 so a zero-length packet still gets a valid buffer. For example, 10000
                    // bytes with an 8192-byte receive buffer are read in chunks of up to 8192.
                    int chunkSize = Math.Max(1, Math.Min(length, client.ReceiveBufferSize));
                    MemoryStream received = new MemoryStream(chunkSize);
                    byte[] buffer = new byte[chunkSize];
                    int remaining = length;
                    // A zero-length packet skips this loop and returns an empty array.
                    while(remaining > 0)
                    {
                        // Poll reads true once the peer has closed, so Read below ends the stream.
                        while(client.Available <= 0 && !client.Client.Poll(0, SelectMode.SelectRead))
                        {
                            ThreadManager.Sleep(0);
                        }
                        int read = clientStream.Read(buffer, 0, Math.Min(buffer.Length, remaining));
                        // Zero bytes from Read means the peer closed mid-packet; the exception
                        // routes it to OnError.
                        if(read <= 0)
                        {
                            throw new EndOfStreamException();
                        }
                        received.Write(buffer, 0, read);
                        remaining -= read;
                    }
                    result = received.ToArray();

                    return true;
                }
                catch(System.Exception)
                {
                }
            }
            OnError();
            result = null;
            return false;
        }
        #endregion functions

        #region privatefunctions

        /// <summary>
        /// The reader and writer share this one stream, so a length prefix and its payload reach
        /// the wire in the order they are written.
        /// </summary>
        private void SetStream(NetworkStream s)
        {
            this.clientStream = s;
            this.clientWriter = new BinaryWriter(this.clientStream);
            this.clientReader = new BinaryReader(this.clientStream);
        }

        private void OnError()
        {
            // The callback runs before Dispose, so it still sees the client in its pre-close
            // state.
            if(onErrorDelegate != null)
            {
                onErrorDelegate.Invoke();
            }
            Dispose();
        }
        #endregion
    }
}
