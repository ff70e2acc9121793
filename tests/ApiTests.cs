/*
 * Tests the outgoing HTTP calls against an ApiListener, which records each raw request and answers
 * with a status and body the test can set. The calls covered are posting unsent games, putting
 * system info and fetching the syslog level; the last test turns file logging on and off. Each
 * test sets uuid and key with Support.SetConfig before the code under test runs, and builds its
 * own GameManager over the shared database. Stored ids and log lines get Support.Run appended, so
 * each lookup only matches what that suffix produced.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Quatetro.Bradevo.Common.Utils;
using Quatetro.Bradevo.Service;
using Quatetro.Bradevo.Service.BusinessLogic;
using Quatetro.Bradevo.Service.DB;
using Quatetro.Bradevo.Service.DB.Builders;
using Quatetro.Bradevo.Service.DB.Models;
using Quatetro.Bradevo.Service.DB.Repositories;
using Quatetro.Bradevo.Service.Networking;
using Xunit;

namespace Quatetro.Bradevo.Tests
{
    public class ApiTests
    {
        /// <summary>
        /// Player number 1 matters: ServiceTests shows that FetchUnsentGames leaves out games
        /// numbered -1, so an unnumbered game would never be posted.
        /// </summary>
        private static Game StoreUnsentGame(GameManager manager, string bradevoId)
        {
            Game game = new GameBuilder().WithBradevoId(bradevoId + Support.Run).WithPlayerName("Eve").WithPins("1023,-1111").Build();
            game.PlayerNumber = 1;
            manager.SaveGame(game);
            return game;
        }

        /// <summary>
        /// Reads the row back through a separate GameRepository, so the check sees the stored
        /// IsSent flag rather than the Game object that was handed to the sender.
        /// </summary>
        private static bool IsSent(Game game) =>
            new GameRepository(DBInitializer.GetConnection()).FetchGameByBradevoId(game.BradevoId).IsSent;

        [Fact]
        public void SenderPostsUnsentGamesWithKey_AndMarksThemSent()
        {
            // Both values must be in place before DataSender runs: the asserts below expect the
            // uuid in the request path and the key in the JSON body.
            Support.SetConfig("uuid", "test-uuid");
            Support.SetConfig("key", "test-key");
            using (var api = new ApiListener())
            {
                var manager = new GameManager(new LaneManager(), new TeamManager());
                Game game = StoreUnsentGame(manager, "B-SEND");
                new DataSender(manager).DequeueAndPostGames();

                // Single also proves that the whole batch went out in exactly one request.
                string request = api.Requests.Single();
                Assert.StartsWith("POST /bowlingcenters/test-uuid/live ", request);
                // The recorded request starts with the request line and headers, so the JSON is
                // cut from the first brace onward.
                JObject body = JObject.Parse(request.Substring(request.IndexOf('{')));
                Assert.Equal("test-key", (string)body["key"]);
                // The changeset can hold other unsent games from the shared database, so the
                // posted game is found by bradevoId rather than by position.
                JToken posted = body["changeset"].Single(g => (string)g["bradevoId"] == game.BradevoId);
                // The stored pins "1023,-1111" are expected to come out with the second entry as
                // null.
                Assert.Equal(new int?[] { 1023, null }, posted["pins"].Select(p => (int?)p));
                Assert.True(IsSent(game));
            }
        }

        [Fact]
        public void SenderPostsNothingWithoutUuid_AndAFailedPostLeavesGamesUnsent()
        {
            // The game is stored first and the uuid cleared only afterwards, so the first
            // DataSender run has something to send but must send nothing.
            using (var api = new ApiListener())
            {
                var manager = new GameManager(new LaneManager(), new TeamManager());
                Game game = StoreUnsentGame(manager, "B-KEEP");
                Support.SetConfig("uuid", null);
                Support.SetConfig("key", "test-key");
                new DataSender(manager).DequeueAndPostGames();
                Assert.Empty(api.Requests);

                Support.SetConfig("uuid", "test-uuid");
                // After a 401 the post has been made once, but the game must still read as unsent.
                api.Status = 401;
                api.Answer = "{\"error\":\"Unauthorized\"}";
                new DataSender(manager).DequeueAndPostGames();
                Assert.Single(api.Requests);
                Assert.False(IsSent(game));
            }
        }

        [Fact]
        public void UpdateSystemInfoPutsKeyAndSystemInfo_AndAn401AnswerReturnsTrue()
        {
            using (var api = new ApiListener { Status = 401, Answer = "{\"error\":\"Unauthorized\"}" })
            {
                // Result blocks on the returned task; a 401 answer is still expected to give true.
                Assert.True(new APIManager().UpdateSystemInfo("test-uuid", "test-key", "1.0.0", "2.3", "Linux").Result);
                string request = api.Requests.Single();
                Assert.StartsWith("PUT /bowlingcenters/test-uuid ", request);
                JObject body = JObject.Parse(request.Substring(request.IndexOf('{')));
                Assert.Equal("test-key", (string)body["key"]);
                Assert.Equal("1.0.0", (string)body["changeset"]["agent"]);
                Assert.Equal("2.3", (string)body["changeset"]["scoringSystemVersion"]);
                Assert.Equal("Linux", (string)body["changeset"]["operatingSystem"]);
            }
        }

        [Fact]
        public void HousekeepingFetchesTheSyslogLevel_AnUnknownLevelChangesNothing_AndAnErrorAnswerGivesInfo()
        {
            Support.SetConfig("uuid", "test-uuid");
            var service = new Program.SynchronizerService();
            // GetCurrentConfig runs once, after the uuid is set and before any CheckSysLogLevel
            // call, which the test expects to GET the config path for that uuid.
            Support.Call(service, "GetCurrentConfig");
            using (var api = new ApiListener { Answer = "{\"logLevel\":\"Debug\"}" })
            {
                Support.Call(service, "CheckSysLogLevel");
                Assert.StartsWith("GET /bowlingcenters/test-uuid/config", api.Requests.Single());
                Assert.True(Logger.isLoggingActive());

                // An unknown level name must leave logging as it was, so it stays active after
                // Debug.
                api.Answer = "{\"logLevel\":\"Verbose\"}";
                Support.Call(service, "CheckSysLogLevel");
                Assert.True(Logger.isLoggingActive());

                // An error status with an empty body is expected to fall back to Info, which turns
                // isLoggingActive off.
                api.Status = 500;
                api.Answer = "";
                Support.Call(service, "CheckSysLogLevel");
                Assert.False(Logger.isLoggingActive());
            }
        }

        [Fact]
        public void FileLoggingStopsOnceItsRuleIsRemoved()
        {
            // "f" is a FileTarget in the loaded NLog configuration; rendering its FileName with a
            // dummy Info event gives the path that the messages below are written to.
            var target = (NLog.Targets.FileTarget)NLog.LogManager.Configuration.FindTargetByName("f");
            string file = target.FileName.Render(new NLog.LogEventInfo(NLog.LogLevel.Info, "", ""));
            Logger.SetFileLoggingRules(true);
            Logger.Default.Info("file on " + Support.Run);
            Logger.SetFileLoggingRules(false);
            Logger.Default.Info("file off " + Support.Run);
            // Only the message logged while the rule was on may appear; the Support.Run suffix
            // keeps lines from other runs out of both checks.
            string text = System.IO.File.ReadAllText(file);
            Assert.Contains("file on " + Support.Run, text);
            Assert.DoesNotContain("file off " + Support.Run, text);
        }
    }
}
