/*
 * Stand-in for the NLog.Targets.Syslog package, which no registry here serves. It holds only what
 * the project calls: an NLog target of type "Syslog" whose MessageCreation.Rfc5424.AppName names
 * the sender, and which sends each log event as one RFC 5424 message over UDP to the Server and
 * Port set on the target in NLog.config.
 */
using System;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using NLog;
using NLog.Targets;

namespace NLog.Targets.Syslog
{
    [Target("Syslog")]
    public class SyslogTarget : TargetWithLayout
    {
        public string Server { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 514;
        public MessageCreationConfig MessageCreation { get; } = new MessageCreationConfig();

        private UdpClient _udp;

        protected override void Write(LogEventInfo logEvent)
        {
            if (_udp == null) _udp = new UdpClient();
            byte[] data = Encoding.UTF8.GetBytes(BuildMessage(logEvent, Layout.Render(logEvent)));
            _udp.Send(data, data.Length, Server, Port);
        }

        /// <summary>
        /// RFC 5424: &lt;PRI&gt;1 TIMESTAMP HOSTNAME APP-NAME PROCID MSGID SD MSG, facility user (1).
        /// </summary>
        public string BuildMessage(LogEventInfo logEvent, string text)
        {
            int severity = logEvent.Level.Ordinal >= LogLevel.Fatal.Ordinal ? 2
                : logEvent.Level == LogLevel.Error ? 3
                : logEvent.Level == LogLevel.Warn ? 4
                : logEvent.Level == LogLevel.Info ? 6 : 7;
            string appName = string.IsNullOrEmpty(MessageCreation.Rfc5424.AppName) ? "-" : MessageCreation.Rfc5424.AppName;
            return string.Format(CultureInfo.InvariantCulture, "<{0}>1 {1} {2} {3} {4} - - {5}",
                8 + severity, logEvent.TimeStamp.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture),
                Environment.MachineName, appName, System.Diagnostics.Process.GetCurrentProcess().Id, text);
        }

        protected override void CloseTarget()
        {
            _udp?.Close();
            _udp = null;
            base.CloseTarget();
        }
    }

    public class MessageCreationConfig
    {
        public Rfc5424Config Rfc5424 { get; } = new Rfc5424Config();
    }

    public class Rfc5424Config
    {
        public string AppName { get; set; }
    }
}
