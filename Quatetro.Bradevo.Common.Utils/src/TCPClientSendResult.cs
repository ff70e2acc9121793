/*
 * Result codes of a send: OK is zero, ConnectionFailed one.
 */
using NLog;
using System.Net.Sockets;

namespace Quatetro.Bradevo.Common.Utils
{
    public enum TCPClientSendResult
    {
        OK = 0,
        ConnectionFailed
    }
}
