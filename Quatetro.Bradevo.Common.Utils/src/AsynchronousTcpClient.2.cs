/*
 * Connect resolves the host, closes any old socket, connects a new IPv4 socket to the first
 * resolved address that accepts, and posts the first receive. Each ReceiveCallback decodes its
 * chunk, queues it, posts the next receive and, once the end tag is near the end of the queued
 * text, calls ProcessReceivedData to raise DataReceived. A zero-byte read or a receive error
 * closes the socket and raises ConnectionClosed. The class never reconnects by itself, so a new
 * Connect call is needed after that. Connect and SendData lock the connection info, and the queue
 * has its own lock.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using NLog;

namespace Quatetro.Bradevo.Common.Utils
{
  /// <summary>
  /// Receives scoring text in chunks over one TCP connection. It queues the chunks and raises
  /// DataReceived with all of them joined once the queued text ends just after the package end tag.
  /// </summary>
  public class AsynchronousTCPClient
  {
    public delegate void OnDataReceived(string data);

    public delegate void OnConnectionClosed();

    private readonly NLog.ILogger Logger = Quatetro.Bradevo.Common.Utils.Logger.Default;

    internal class ConnectionInfo
    {
      /// <summary>
      /// Each receive reads at most this many bytes, so a longer message arrives as several chunks
      /// that the queue joins.
      /// </summary>
      const int BUFFER_SIZE = 8000;
      public Socket Socket;
      public byte[] Data;
      public ConnectionInfo()
      {
        ClearBuffer();
      }

      public void ClearBuffer()
      {
        // A new array is allocated rather than cleared; connection and m_connectionInfo are the
        // same object, so the next BeginReceive fills this fresh buffer.
        Data = new byte[BUFFER_SIZE];
      }
    }

    #region Member Variables
    private string m_serverName;
    private int m_port;
    private readonly ConnectionInfo m_connectionInfo;
    private readonly Queue<string> m_dataReceivedQueue;
    private string m_buildString;
    private DateTime m_lastTimeDataReceived;
    private readonly string m_packageEndTag;
    private bool m_isRunning;
    #endregion Member Variables

    #region Events

    public event OnDataReceived DataReceived;
    public event OnConnectionClosed ConnectionClosed;

    #endregion Events

    #region Constructors

    public AsynchronousTCPClient(string packageEndTag)
    {
      m_packageEndTag = packageEndTag;
      m_connectionInfo = new ConnectionInfo();
      m_dataReceivedQueue = new Queue<string>();

      m_lastTimeDataReceived = DateTime.Now;
      m_buildString = String.Empty;
      m_isRunning = true;
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// The whole string goes out as UTF-8 in one Send call. Any exception is logged and returns
    /// ConnectionFailed, including a null socket before Connect.
    /// </summary>
    public TCPClientSendResult SendData(string dataToSend) 
    {
      Logger.Trace("Sending data " + dataToSend);

      try
      {
        lock (m_connectionInfo)
        {
          var dataArray = Encoding.UTF8.GetBytes(dataToSend);
          m_connectionInfo.Socket.Send(dataArray, 0, dataArray.Length, SocketFlags.None);
        }

        return TCPClientSendResult.OK;
      }
      catch (Exception e)
      {
        Logger.Error(e);
      }
      return TCPClientSendResult.ConnectionFailed;
    }

      /// <summary>
      /// The lock is held through the DNS lookup and every connect attempt, so SendData blocks
      /// until this returns. It returns false if DNS fails, if no address accepts, or if
      /// BeginReceive throws.
      /// </summary>
      public bool Connect(string serverName, int port)
      {
          lock (m_connectionInfo)
          {
              m_serverName = serverName;
              m_port = port;

              IPHostEntry hostEntry = null;
              bool isConnected = false;

              try
              {
                  hostEntry = Dns.GetHostEntry(m_serverName);
              }
              catch (Exception)
              {
                  Logger.Error("AsynchronousTCPClient: TCP Connection Failed: An address incompatible with the requested protocol was used: " + m_serverName);
                  return false;
              }

              // The old socket is closed before it is replaced; one that never connected or was
              // dropped is closed without a shutdown.
              if (m_connectionInfo.Socket != null)
              {
                  try
                  {
                      if (m_connectionInfo.Socket.Connected) m_connectionInfo.Socket.Shutdown(SocketShutdown.Both);
                      m_connectionInfo.Socket.Close();
                  }
                  catch
                  {
                      Logger.Trace("AsynchronousTCPClient: Disconnect client and reconnect");
                  }
              }

              // An InterNetwork socket cannot connect to an IPv6 address, so such entries throw,
              // are swallowed below, and the loop moves on.
              m_connectionInfo.Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

              // Addresses are tried in the order DNS returned them, and the loop stops at the
              // first connected one.
              foreach (IPAddress ipAddress in hostEntry.AddressList)
              {
                  IPEndPoint ipEndPoint = new IPEndPoint(ipAddress, m_port);
                  try
                  {
                      m_connectionInfo.Socket.Connect(ipEndPoint);
                      if (m_connectionInfo.Socket.Connected)
                          break;
                  }
                  catch (Exception)
                  {
                  }
              }

              if (m_connectionInfo.Socket.Connected)
              {
                  try
                  {
                      // Only this first receive is posted here; each later one is posted from
                      // ReceiveCallback.
                      m_connectionInfo.Socket.BeginReceive(m_connectionInfo.Data, 0, m_connectionInfo.Data.Length, SocketFlags.None, ReceiveCallback, m_connectionInfo);

                      Logger.Info("Client Connected");
                      return true;
                  }
                  catch (Exception e)
                  {
                      Logger.Error("AsynchronousTCPClient: Connect - BeginReceive Exception: " + e.Message);
                  }
              }

              Logger.Trace("AsynchronousTCPClient: Client Could Not Connect");
              // isConnected is never set to true, so reaching this line always returns false.
              return isConnected;
          }
      }

    public bool Connected
    {
        get
        {
            return m_connectionInfo.Socket != null && m_connectionInfo.Socket.Connected;
        }
    }

    /// <summary>
    /// Does nothing when the socket is already disconnected, and does not raise ConnectionClosed.
    /// </summary>
    public void Disconnect()
    {
        if (m_connectionInfo.Socket != null && m_connectionInfo.Socket.Connected)
        {
            m_connectionInfo.Socket.Shutdown(SocketShutdown.Both);
            m_connectionInfo.Socket.Close();
        }
    }

    /// <summary>
    /// Only clears the flag; the socket stays open and the receive loop keeps running.
    /// </summary>
    public void Shutdown()
    {
      m_isRunning = false;
    }

    /// <summary>
    /// Closes the socket and raises ConnectionClosed; no new connection is made here.
    /// </summary>
    void ReconnectConnection()
    {
      // A socket reset by the peer is no longer connected and cannot be shut down.
      if (m_connectionInfo.Socket.Connected) m_connectionInfo.Socket.Shutdown(SocketShutdown.Both);
      m_connectionInfo.Socket.Close();
      ConnectionClosed?.Invoke();
    }

    void ReceiveCallback(IAsyncResult result)
    {
      // After Disconnect or a dropped socket, the callback returns without EndReceive and without
      // posting another receive. That ends the loop without raising ConnectionClosed.
      if (!m_connectionInfo.Socket.Connected)
        return;

      var connection = (ConnectionInfo) result.AsyncState;
      int dataReceivedSize = 0;

      try
      {
        // EndReceive returns the byte count, and 0 means the peer closed the connection.
        dataReceivedSize = connection.Socket.EndReceive(result);
      }
      catch (Exception e)
      {
        Logger.Error("AsynchronousTCPClient:ReceiveCallback - Client Argument exception: " + e.Message);

        ReconnectConnection();
        return;
      }

      try
      {
        if (dataReceivedSize != 0)
        {
          var dataReceived = Encoding.UTF8.GetString(connection.Data, 0, dataReceivedSize);
          connection.ClearBuffer();

          Logger.Trace("DATA RECEIVED: " + dataReceived);

          // This chunk is queued before the next receive is posted, and under the lock, so the
          // next callback neither overtakes it nor uses the queue at the same time.
          lock (m_dataReceivedQueue)
          {
            m_dataReceivedQueue.Enqueue(dataReceived);
            m_connectionInfo.Socket.BeginReceive(m_connectionInfo.Data, 0, m_connectionInfo.Data.Length, SocketFlags.None, ReceiveCallback, m_connectionInfo);

            // Processing happens only if the end tag, looked for in all queued text so that a tag
            // split across chunks is found, is followed by 0–7 characters. A missing tag (-1)
            // never matches.
            string queued = string.Concat(m_dataReceivedQueue);
            int logEndPosition = queued.LastIndexOf(m_packageEndTag, StringComparison.Ordinal);
            int endPackageDetermination = queued.Length;

            // Example with a 3-character tag and 100 queued characters: the threshold is 100-3-7 =
            // 90. A tag at 97 ends the text, and a tag at 90 leaves 7 characters after it; both
            // are processed. A tag at 89 is not, and the chunks wait for the next callback.
            if (logEndPosition >= 0 && logEndPosition >= endPackageDetermination - m_packageEndTag.Length - 7)
            {
              ProcessReceivedData();
            }
          }
        }
        else
        {
          // A zero-byte read means the peer closed the connection.
          ReconnectConnection();
        }
      }
      catch (SocketException e)
      {
        ReconnectConnection();
        Logger.Error("AsynchronousTCPClient:ReceiveCallback - Client Socket exception: " + e.Message);
      }
      catch (Exception e)
      {
        ReconnectConnection();
        Logger.Error("AsynchronousTCPClient:ReceiveCallback - Client Exception: " + e.Message);
      }
    }

    /// <summary>
    /// Runs only from ReceiveCallback while the queue lock is held, so a receive completing during
    /// a DataReceived handler waits on that lock until the handler returns. Handler exceptions are
    /// caught here, so they do not end the receive loop.
    /// </summary>
    void ProcessReceivedData()
    {
      try
      {
        if (m_dataReceivedQueue.Count > 0)
        {
          m_lastTimeDataReceived = DateTime.Now;
          m_buildString = String.Empty;

          do
          {
            // The queue is emptied fully, so the next message starts from an empty queue and a
            // fresh string.
            m_buildString += m_dataReceivedQueue.Dequeue();
          }
          while (m_dataReceivedQueue.Count > 0);

          Logger.Trace("BUILD STRING: " + m_buildString);

          DataReceived?.Invoke(m_buildString);
        }
      }
      catch (Exception e)
      {
        Logger.Error(e);
      }
    }

    #endregion Methods
  }
}
