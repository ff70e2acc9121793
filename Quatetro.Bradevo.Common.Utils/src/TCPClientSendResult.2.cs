/*
 * Outcome of a TCP client send: success or failed connection.
 */
namespace Quatetro.Bradevo.Common.Utils
{
    public enum TCPClientSendResult
    {
        OK = 0,
        ConnectionFailed = 1
    }
}
