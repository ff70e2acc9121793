/*
 * Sets up and adjusts NLog's global configuration. Config sets the syslog target's application
 * name, sets the shared logLevel variable to Info and points file target "f" at a per-level folder
 * under the common application data folder. Every method works on LogManager.Configuration, so a
 * configuration with targets "syslog" and "f" must already be loaded.
 */
using System;
using System.Collections.Generic;
using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Targets.Syslog;

namespace Quatetro.Bradevo.Common.Utils
{
    public class Logger
    {
        private static  NLog.ILogger _logger;
        public static  NLog.ILogger Default => _logger ?? (_logger = LogManager.GetLogger("*"));
        public static  NLog.ILogger GetLogger(string name)
        {
            return LogManager.GetLogger(name);
        }

        public static  void Config(string uuid)
        {
            // Set syslog client name to have logging backup

            SyslogTarget target = (SyslogTarget) LogManager.Configuration.FindTargetByName("syslog");
            target.MessageCreation.Rfc5424.AppName = uuid;


            // Always enable logging at info level

            SetSyslogLevel(LogLevel.Info.Name);

            // Configure file target folder to have it in a writable location

            FileTarget fileTarget = (FileTarget) LogManager.Configuration.FindTargetByName("f");
            // ${level} and ${shortdate} are NLog layout renderers, so Info entries go to
            // Logs\Info\Info - <date>.log.
            fileTarget.FileName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                                  + @"\Quatetro\Logs\${level}\${level} - ${shortdate}.log";
        }

        public static void SetFileLoggingRules(bool setup)
        {
            IList<LoggingRule> rules = LogManager.Configuration.LoggingRules;
            if (setup)
            {
                // The rule count acts as the marker: under three rules means the file rule is
                // absent, so repeated calls add it only once, and removal assumes it sits at index
                // 2.
                if (rules.Count<3)
                {
                    LogManager.Configuration.AddRuleForAllLevels("f", "*");
                    LogManager.ReconfigExistingLoggers();
                }
            }
            else
            {
                if(rules.Count>2)
                {
                    rules.RemoveAt(2);
                    LogManager.ReconfigExistingLoggers();
                }

            }
        }

        public static void SetSyslogLevel(string logLevel)
        {
            // Matching is case-insensitive, so "warn" selects Warn; unknown names change nothing.
            if (null == logLevel || logLevel=="") return;
            string[] severities = { LogLevel.Trace.Name, LogLevel.Debug.Name, LogLevel.Info.Name, LogLevel.Warn.Name, LogLevel.Error.Name, LogLevel.Fatal.Name };
            foreach (string severity in severities)
            {
                if (severity.ToLower() == logLevel.ToLower())
                {
                    LogManager.Configuration.Variables["logLevel"] =  severity ;
                    LogManager.ReconfigExistingLoggers();
                    break;
                }
            }
        }

        public static bool isLoggingActive()
        {
            // True only for Debug exactly, so Trace counts as inactive.
            return LogManager.Configuration.Variables["logLevel"].Render(LogEventInfo.CreateNullEvent()) == LogLevel.Debug.Name;
        }
    }
}
