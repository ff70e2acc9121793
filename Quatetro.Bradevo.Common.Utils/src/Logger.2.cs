/*
 * Wraps NLog's global LogManager: it hands out a cached default logger or named loggers, and
 * changes the loaded configuration at run time. Config stores the uuid variable, resets the level
 * variable to Info and points the file target "f" at a per-level folder under common application
 * data. SetFileLoggingRules adds or drops the rule feeding "f", and each change calls
 * ReconfigExistingLoggers so loggers already created pick it up. A configuration with target "f"
 * and variable "logLevel" must be loaded before any method except GetLogger.
 */
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quatetro.Bradevo.Common.Utils
{
    public class Logger
    {
        private static NLog.ILogger _logger = null;

        public static NLog.ILogger Default
        {
            get
            {
                // The logger named "*" is created on first access and reused afterwards.
                return _logger ?? (_logger = LogManager.GetLogger("*"));
            }
        }

        /// <summary>
        /// Get logger object
        /// </summary>
        /// <param name="name">logger name</param>
        public static NLog.ILogger GetLogger(string name)
        {
            return LogManager.GetLogger(name);
        }

        /// <summary>
        /// Configure logger object
        /// </summary>
        public static void Config(string uuid)
        {
            LoggingConfiguration config = LogManager.Configuration;
            config.Variables["uuid"] = uuid;

            // Each call resets the level to Info.
            SetSyslogLevel("Info");
            
            FileTarget fileTgr = (FileTarget)config.FindTargetByName("f");
            // ${level} and ${shortdate} are resolved per event, so a Warn event goes to
            // ...\Quatetro\Logs\Warn\Warn - <date>.log.
            fileTgr.FileName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Quatetro\Logs\${level}\${level} - ${shortdate}.log";
        }

        public static void SetFileLoggingRules(Boolean setup)
        {
            IList<LoggingRule> rules = LogManager.Configuration.LoggingRules;
            if (setup)
            {
                // Assumes two base rules, so the file rule is the third, at index 2; adding only
                // below three avoids duplicates.
                if (rules.Count < 3)
                {
                    LogManager.Configuration.AddRuleForAllLevels("f", "*");
                    LogManager.ReconfigExistingLoggers();
                }
            }
            else
            {
                if (rules.Count > 2)
                {
                    rules.RemoveAt(2); // f
                    LogManager.ReconfigExistingLoggers();
                }
            }
        }

        public static void SetSyslogLevel(string logLevel)
        {
            if (logLevel == null || logLevel == "")
                return;

            string[] parts = new string[] { "Trace", "Debug", "Info", "Warn", "Error", "Fatal" };
            for (int i = 0; i < parts.Length; i++)
            {
                // Matching ignores case, so "warn" stores "Warn"; an unknown name leaves the level
                // unchanged.
                if (parts[i].ToLower() == logLevel.ToLower())
                {
                    LogManager.Configuration.Variables["logLevel"] = parts[i];
                    LogManager.ReconfigExistingLoggers();
                    break;
                }
            }
        }

        public static Boolean IsLoggingActive()
        {
            // True only for Debug; Trace also returns false.
            return LogManager.Configuration.Variables["logLevel"].ToString() == "Debug";
        }
    }
}
