/*
 * Builds per-run unique scoring sample packages, writes local config, reads back the stored games
 * and competitions of those samples, polls for asynchronous results and reaches private members by
 * reflection. Sample ids and database lookups both append Run, so the same suffix passed to Sample
 * must be used for Games or CompetitionId. ApiListener answers HTTP on one fixed local port and
 * logs each request. Test parallelization is off, so listeners on that port and config writes
 * never overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Quatetro.Bradevo.Common.Utils;
using Quatetro.Bradevo.Service.DB;
using Quatetro.Bradevo.Service.DB.Models;
using Dapper;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Quatetro.Bradevo.Tests
{
    internal static class Support
    {
        /// <summary>
        /// Three folders above the test binaries; sample files are read relative to it.
        /// </summary>
        public static readonly string RepoRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));
        /// <summary>Makes the sample ids of one test run unique, as the database outlives the run.</summary>
        public static readonly string Run = DateTime.Now.Ticks.ToString();
        public static string DataPath(string name = "") => PathUtils.getDataPath(name);

        /// <summary>A sample package of the scoring stand-in with its bowler, team and event ids made unique.</summary>
        public static string Sample(string file, string suffix) =>
            File.ReadAllText(Path.Combine(RepoRoot, "stubs", "scoring", "samples", file))
                .Replace("B-ANA-1", "B-ANA-" + suffix + Run).Replace("B-BEN-2", "B-BEN-" + suffix + Run)
                .Replace("EVT-2026-12-24-L3", "EVT-" + suffix + Run).Trim();

        public static void SetConfig(string key, string value)
        {
            DataPath(); // the folder, which a fresh machine lacks
            // A null value deletes the key's file in the data folder instead of storing anything.
            if (value == null) File.Delete(DataPath(key)); else LocalConfigManager.setRegistry(key, value);
        }

        /// <summary>Stored rows of a sample bowler of this run, oldest first.</summary>
        public static List<Game> Games(string sampleId) =>
            DBInitializer.GetConnection().Query<Game>("SELECT * FROM games WHERE BradevoId = @id ORDER BY Id", new { id = sampleId + Run }).ToList();

        /// <summary>
        /// Yields 0 when no competition has the suffixed identifier, as
        /// QueryFirstOrDefault&lt;int&gt; returns default(int).
        /// </summary>
        public static int CompetitionId(string sampleEvent) =>
            DBInitializer.GetConnection().QueryFirstOrDefault<int>("SELECT Id FROM competitions WHERE CompetitionIdentifier = @id", new { id = sampleEvent + Run });

        public static bool WaitUntil(Func<bool> condition, int milliseconds = 15000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                if (condition()) return true;
                Thread.Sleep(100);
            }
            // This check after the deadline still counts a condition that turned true during the
            // last 100 ms sleep.
            return condition();
        }

        public static object Call(object target, string name, params object[] args)
        {
            // Passing a Type means a static call: the method is looked up on it and invoked with a
            // null instance.
            var type = target as Type ?? target.GetType();
            // An overloaded name makes GetMethod throw AmbiguousMatchException.
            var method = type.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            // Unwrapping lets tests catch the exception the invoked method itself threw.
            try { return method.Invoke(target is Type ? null : target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>
        /// Only non-public instance fields declared on the runtime type are found, not private ones
        /// of base classes.
        /// </summary>
        public static object Field(object target, string name) =>
            target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

        public static void SetField(object target, string name, object value) =>
            target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }

    /// <summary>In-test HTTP listener at the test API_URL that records requests and answers them.</summary>
    internal sealed class ApiListener : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly List<string> Requests = new List<string>();
        public int Status = 200;
        public string Answer = "{}";

        public ApiListener()
        {
            // Only one listener can hold this prefix, so one must be disposed before another is
            // built.
            _listener.Prefixes.Add("http://127.0.0.1:7081/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose closes the listener, which ends this thread.
                try { context = _listener.GetContext(); } catch { return; }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // Locked because tests read Requests from their own thread while this loop
                // appends.
                lock (Requests) Requests.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + body);
                byte[] answer = Encoding.UTF8.GetBytes(Answer);
                // Status and Answer are read per request, so tests can change them without a
                // restart.
                context.Response.StatusCode = Status;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
