/*
 * Keeps one TCP connection to a named server, sends text over it synchronously and turns the bytes
 * received asynchronously into end-tagged messages. Connect resolves the host, replaces any
 * previous socket and starts a receive loop in which each ReceiveCallback decodes a chunk, queues
 * it and issues the next receive. Once the last end tag lies at the end of the queued text,
 * ProcessReceivedData joins the queue into one string and raises DataReceived. A zero-byte read or
 * a receive error closes the socket and raises ConnectionClosed. The class does not connect again
 * by itself.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using NLog;

namespace Quatetro.Bradevo.Common.Utils
{
    public class AsynchronousTCPClient
    {
        #region Delegates Definition

        public delegate void OnConnectionClosed();

        public delegate void OnDataReceived(string data);

        #endregion Delegates Definition

        private readonly ILogger Logger = Utils.Logger.Default;

        string m_serverName;
        int m_port;

        /// <summary>
        /// Shared by Connect, SendData and the receive callbacks, and also used as their lock, so a
        /// send never runs while Connect swaps the socket.
        /// </summary>
        readonly ConnectionInfo m_connectionInfo;
        /// <summary>
        /// Holds decoded chunks until a message is complete. It has its own lock because receive
        /// callbacks may run on a different thread than Connect or SendData.
        /// </summary>
        readonly Queue<string> m_dataReceivedQueue;
        /// <summary>
        /// Holds the last message handed to DataReceived; it is reset before each message is
        /// assembled.
        /// </summary>
        string m_buildString;
        DateTime m_lastTimeDataReceived;
        readonly string m_packageEndTag;

        bool m_isRunning;

        public event OnDataReceived DataReceived;
        public event OnConnectionClosed ConnectionClosed;

        /// <summary>
        /// Initializes the new instance of the class
        /// </summary>
        /// <param name="packageEndTag"></param>
        public AsynchronousTCPClient(string packageEndTag)
        {
            m_packageEndTag = packageEndTag;

            m_connectionInfo = new ConnectionInfo();
            m_dataReceivedQueue = new Queue<string>();

            m_lastTimeDataReceived = DateTime.Now;
            m_buildString = "";
            m_isRunning = true;
        }

        /// <summary>
        /// Sends data to the characterized server
        /// </summary>
        /// <param name="dataToSend"></param>
        /// <returns></returns>
        public TCPClientSendResult SendData(string dataToSend)
        {
            // Any failure, including a call before Connect while the socket is still null, is
            // logged and reported as ConnectionFailed rather than thrown.
            Logger.Trace("Sending data " + dataToSend );
            try
            {
                lock (m_connectionInfo)
                {
                    byte[] data = Encoding.UTF8.GetBytes(dataToSend);
                    m_connectionInfo.Socket.Send(data, 0, data.Length, SocketFlags.None);
                }

                return TCPClientSendResult.OK;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return TCPClientSendResult.ConnectionFailed;
            }
        }

        /// <summary>
        /// Connects to the characterized server
        /// </summary>
        /// <param name="serverName"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool Connect(string serverName, int port)
        {

            lock (m_connectionInfo)
            {
                m_serverName = serverName;
                m_port = port;

                IPHostEntry hostEntry = null;
                bool returnValue = false;

                try
                {
                    // A resolution failure returns false before the old socket is touched, so an
                    // existing connection stays open.
                    hostEntry = Dns.GetHostEntry(m_serverName);
                }
                catch (Exception)
                {
                    Logger.Error("AsynchronousTCPClient: TCP Connection Failed: " +
                                    "An address incompatible with the requested protocol was used: " + m_serverName);
                    return false;
                }

                if (m_connectionInfo.Socket != null)
                {
                    try
                    {
                        // Shutdown is skipped for a socket that is no longer connected, and errors
                        // while closing the old socket are only traced, so the new connection can
                        // still be made.
                        if (m_connectionInfo.Socket.Connected) m_connectionInfo.Socket.Shutdown(SocketShutdown.Both);
                        m_connectionInfo.Socket.Close();
                    }
                    catch
                    {
                        Logger.Trace("AsynchronousTCPClient: Disconnect client and reconnect");
                    }
                }

                // The socket is IPv4 only, so IPv6 entries in the address list fail to connect.
                // Those failures are swallowed and the next address is tried, and the first
                // successful connect ends the loop.
                m_connectionInfo.Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                foreach (IPAddress address in hostEntry.AddressList)
                {
                    IPEndPoint ipEndpoint = new IPEndPoint(address, m_port);

                    try
                    {
                        m_connectionInfo.Socket.Connect(ipEndpoint);

                        if (m_connectionInfo.Socket.Connected) break;
                    }
                    catch (Exception)
                    {
                    }
                }

                if (m_connectionInfo.Socket.Connected)
                {
                    // Receiving starts only after a successful connect. Each callback issues the
                    // next receive, so there is one pending receive at a time.
                    m_connectionInfo.Socket.BeginReceive(m_connectionInfo.Data, 0, m_connectionInfo.Data.Length, SocketFlags.None, ReceiveCallback, m_connectionInfo);
                    Logger.Info("Client Connected");
                    returnValue = true;
                }
                else
                {
                    Logger.Trace("AsynchronousTCPClient: Client Could Not Connect");
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Getter for connection status
        /// </summary>
        /// <returns></returns>
        public bool Connected {
            get {
                if (m_connectionInfo.Socket != null)
                    return m_connectionInfo.Socket.Connected;
                return false;
            }
        }

        /// <summary>
        /// Disconnect Connection
        /// </summary>
        public void Disconnect()
        {
            // Closing the socket completes the pending receive, and its callback then sees the
            // socket disconnected and returns without raising ConnectionClosed.
            if (m_connectionInfo.Socket != null && m_connectionInfo.Socket.Connected)
            {
                m_connectionInfo.Socket.Shutdown(SocketShutdown.Both);
                m_connectionInfo.Socket.Close();
            }
        }

        /// <summary>
        /// Shutsdown the connection
        /// </summary>
        public void Shutdown()
        {
            // This only clears m_isRunning: the socket stays open and receiving goes on, so
            // Disconnect is what ends the connection.
            m_isRunning = false;
        }

        #region Private Methods

        /// <summary>
        /// Reconenct after a data error
        /// </summary>
        private void ReconnectConnection()
        {
            // A socket reset by the peer is no longer connected and cannot be shut down.
            if (m_connectionInfo.Socket.Connected) m_connectionInfo.Socket.Shutdown(SocketShutdown.Both);
            // Despite the method name, no new connection is made here; resuming needs another
            // Connect call.
            m_connectionInfo.Socket.Close();
            ConnectionClosed?.Invoke();
        }

        /// <summary>
        /// Receives the data from the TCP client
        /// </summary>
        /// <param name="result"></param>
        private void ReceiveCallback(IAsyncResult result)
        {
            // After Disconnect or a close the pending receive still completes, and this check
            // drops it without calling EndReceive or raising ConnectionClosed.
            if (!m_connectionInfo.Socket.Connected)
            {
                return;
            }

            ConnectionInfo connectionInfo = (ConnectionInfo)result.AsyncState;
            int bytesTransferred = 0;

            try
            {
                bytesTransferred = connectionInfo.Socket.EndReceive(result);
            }
            catch (Exception ex)
            {
                Logger.Error("AsynchronousTCPClient:ReceiveCallback - Client Argument exception: " + ex.Message);
                ReconnectConnection();
                return;
            }

            try
            {
                // A zero-byte read means the server closed its side, so the connection is closed
                // and no further receive is issued.
                if (bytesTransferred == 0)
                {
                    ReconnectConnection();
                    return;
                }
                else
                {
                    string dataReceived = Encoding.UTF8.GetString(connectionInfo.Data, 0, bytesTransferred);
                    // A new 8000-byte array is allocated rather than cleared, so the next receive
                    // writes into a fresh buffer.
                    connectionInfo.ClearBuffer();

                    Logger.Trace("DATA RECEIVED: " + dataReceived);

                    // Queued before the next receive and under the lock, so a following callback
                    // neither overtakes this chunk nor uses the queue at the same time.
                    lock (m_dataReceivedQueue)
                    {
                        m_dataReceivedQueue.Enqueue(dataReceived);

                        m_connectionInfo.Socket.BeginReceive(m_connectionInfo.Data, 0, m_connectionInfo.Data.Length, SocketFlags.None, ReceiveCallback, m_connectionInfo);

                        // The end tag is looked for in all queued text, so a tag split across
                        // chunks is found; up to 7 characters may follow it.
                        string queued = string.Concat(m_dataReceivedQueue);
                        int index = queued.LastIndexOf(m_packageEndTag, StringComparison.Ordinal);
                        int length = queued.Length;
                        // Example with the tag </P> (4 characters) and 20 queued characters: the
                        // threshold is 20 - 4 - 7 = 9. A tag starting at 12 completes the message,
                        // while one starting at 5 waits for more data. Without a tag, chunks keep
                        // piling up in the queue.
                        if (index < 0 || index < length - m_packageEndTag.Length - 7) return;

                        // Runs on the callback's thread while holding the queue lock, so a slow
                        // DataReceived handler delays queuing of the next chunk.
                        ProcessReceivedData();
                    }
                }
            }
            catch (SocketException socketException)
            {
                ReconnectConnection();
                Logger.Error("AsynchronousTCPClient:ReceiveCallback - Client Socket exception: " + socketException.Message);
            }
            catch (Exception ex)
            {
                ReconnectConnection();
                Logger.Error("AsynchronousTCPClient:ReceiveCallback - Client Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Processes the received data
        /// </summary>
        private void ProcessReceivedData()
        {
            try
            {
                // Drains the whole queue into one string, so any characters after the end tag
                // become part of this message rather than the next.
                if (m_dataReceivedQueue.Count <= 0) return;

                m_lastTimeDataReceived = DateTime.Now;
                m_buildString = "";
                do
                {
                    m_buildString += m_dataReceivedQueue.Dequeue();
                } while (m_dataReceivedQueue.Count > 0);

                Logger.Trace("BUILD STRING: " + m_buildString);
                DataReceived?.Invoke(m_buildString);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        #endregion Private Methods

        #region Helper Class

        /// <summary>
        /// Class to hold client information
        /// </summary>
        internal class ConnectionInfo
        {
            /// <summary>
            /// A single receive reads at most 8000 bytes, so a longer message arrives over several
            /// callbacks and is joined through the queue.
            /// </summary>
            private const int BUFFER_SIZE = 8000;

            public Socket Socket;

            public byte[] Data;

            /// <summary>
            /// Initializes the new instance of the class
            /// </summary>
            public ConnectionInfo()
            {
                ClearBuffer();
            }

            /// <summary>
            /// Clears the last received data
            /// </summary>
            public void ClearBuffer()
            {
                Data = new byte[BUFFER_SIZE];
            }
        }

        #endregion Helper Class
    }
}
