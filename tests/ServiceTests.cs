/*
 * Covers the service's inner parts: database setup, SNS XML parsing, the TCP receiver against a
 * fake scoring server, the DataProcessor turning event packages into stored games, lane and team
 * numbering, and the repositories. Support.Sample fills sample packages with a suffix that ends up
 * in their identifiers, so B-ANA-dp and B-ANA-cap are different bowlers and tests do not see each
 * other's rows in the shared database. Processor shares one LaneManager between the DataProcessor
 * and its GameManager, so lane state from one package carries into the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Dapper;
using Quatetro.Bradevo.Service;
using Quatetro.Bradevo.Service.BusinessLogic;
using Quatetro.Bradevo.Service.DB;
using Quatetro.Bradevo.Service.DB.Builders;
using Quatetro.Bradevo.Service.DB.Models;
using Quatetro.Bradevo.Service.DB.Repositories;
using Quatetro.Bradevo.Service.Networking;
using Quatetro.Bradevo.Service.Packages;
using Quatetro.Bradevo.Service.Packages.SNSStructure;
using Xunit;

namespace Quatetro.Bradevo.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void ServiceStartsOnFreshDatabase_AndCreatesItsTables()
        {
            // Deleting the cache file makes the constructor start on an empty database; both the
            // games and competitions tables must then exist.
            File.Delete(Support.DataPath("Cache_v2-1.sqlite"));
            new Program.SynchronizerService();
            Assert.Equal(2, DBInitializer.GetConnection().ExecuteScalar<int>("SELECT count(*) FROM sqlite_master WHERE name IN ('games','competitions')"));
        }

        [Fact]
        public void PackageRoundTripsThroughParser_AndBadXmlBecomesAnError()
        {
            var package = new SNSPackage();
            package.AddPackageItems(new SNSEventLaneIssued { LaneData = new SNSDataLane { LaneNumber = 7 }, Bowlers = new[] { new SNSDataBowler { Name = "Dee", IdentifierBradevo = "B-7" } } });
            string xml = SNSParser.PackageToString(package);
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", xml);

            // Parsing the string back must give exactly one item of the same type, with lane and
            // bowler fields kept.
            var issued = Assert.IsType<SNSEventLaneIssued>(SNSParser.PackageFromString(xml).PackageItemsArray.Single());
            Assert.Equal(7, issued.LaneData.LaneNumber);
            Assert.Equal("B-7", issued.Bowlers.Single().IdentifierBradevo);

            // Malformed XML does not throw: it parses into a single SNSError whose description
            // starts with "Bad XML".
            var error = Assert.IsType<SNSError>(SNSParser.PackageFromString(Support.Sample("04-malformed.xml", "x")).PackageItemsArray.Single());
            Assert.StartsWith("Bad XML", error.ErrorDescription);
        }

        /// <summary>
        /// A package can arrive over several reads, so reading goes on until the closing tag has
        /// been seen.
        /// </summary>
        private static string ReadPackage(NetworkStream stream)
        {
            var text = new StringBuilder();
            var buffer = new byte[8000];
            while (!text.ToString().Contains("</SNSPackage>"))
                text.Append(Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)));
            return text.ToString();
        }

        [Fact]
        public void ReceiverLogsIn_StoresAndArchivesPackages_AndLogsInAgainAfterAClose()
        {
            // The test plays the scoring system on loopback port 7011, where the receiver is
            // expected to connect on a tick.
            var listener = new TcpListener(IPAddress.Loopback, 7011);
            listener.Start();
            try
            {
                var receiver = new DataReceiver();
                // Accepting starts before the tick, so the receiver's connection is caught.
                var accepted = listener.AcceptTcpClientAsync();
                receiver.ProcessTick("127.0.0.1");
                using (TcpClient scoring = accepted.Result)
                {
                    // The first thing the receiver sends is a login package naming its client
                    // type.
                    Assert.Contains("<NotificationClientType>Quatetro</NotificationClientType>", ReadPackage(scoring.GetStream()));
                    string archive = Support.DataPath(@"Logs\packages");
                    // Counts the archived xml files beforehand, so the later check needs two more,
                    // one per package sent.
                    int archived = Directory.Exists(archive) ? Directory.GetFiles(archive, "*.xml").Length : 0;
                    byte[] issued = Encoding.UTF8.GetBytes(Support.Sample("01-lane-issued.xml", "tcp"));
                    scoring.GetStream().Write(issued, 0, issued.Length - 6); // the end tag comes in two reads
                    System.Threading.Thread.Sleep(300);
                    scoring.GetStream().Write(issued, issued.Length - 6, 6);
                    Assert.True(Support.WaitUntil(() => Support.Games("B-ANA-tcp").Any()));
                    byte[] balls = Encoding.UTF8.GetBytes(Support.Sample("02-balls-thrown.xml", "tcp"));
                    scoring.GetStream().Write(balls, 0, balls.Length);
                    Assert.True(Support.WaitUntil(() => Support.Games("B-BEN-tcp").Any(g => g.PinsArray.Length > 0)));
                    Assert.True(Support.WaitUntil(() => Directory.GetFiles(archive, "*.xml").Length >= archived + 2));
                    // A new accept starts before the client is disposed; closing the connection
                    // should make the receiver log in again, which the next read checks.
                    accepted = listener.AcceptTcpClientAsync();
                }
                using (TcpClient again = accepted.Result)
                    Assert.Contains("SNSLoginRequest", ReadPackage(again.GetStream()));
                ((DataProcessor)Support.Field(receiver, "_dataProcessor")).EndRequestDequeue();
            }
            finally
            {
                listener.Stop();
            }
        }

        private static DataProcessor Processor(LaneManager lanes = null)
        {
            lanes = lanes ?? new LaneManager();
            var teams = new TeamManager();
            return new DataProcessor(lanes, teams, new GameManager(lanes, teams));
        }

        private static void Add(DataProcessor processor, string file, string suffix) =>
            processor.AddPackage(SNSParser.PackageFromString(Support.Sample(file, suffix)));

        [Fact]
        public void ProcessorTurnsEachEventKindIntoStoredGames()
        {
            DataProcessor processor = Processor();
            Add(processor, "01-lane-issued.xml", "dp");
            Game ana = Support.Games("B-ANA-dp").Single();
            // Issuing a lane stores one game per bowler with no pins yet, numbered 1 and 2 in
            // bowler order.
            Assert.Equal(new int[0], ana.PinsArray);
            Assert.Equal(1, ana.PlayerNumber);
            Assert.Equal(2, Support.Games("B-BEN-dp").Single().PlayerNumber);

            Add(processor, "02-balls-thrown.xml", "dp");
            Assert.Equal(2, Support.Games("B-ANA-dp").Count); // the warm-up ball stored nothing
            ana = Support.Games("B-ANA-dp").Last();
            Assert.Equal(new[] { 1023, -1111 }, ana.PinsArray);
            // Pins and speeds come out as parallel arrays with the same length.
            Assert.Equal(new[] { 27, -1111 }, ana.SpeedArray);
            Assert.Equal(10, ana.ScoreTotal);
            Assert.Equal(1, ana.GameNumber);
            Game ben = Support.Games("B-BEN-dp").Last();
            Assert.Equal(new[] { 1016 }, ben.PinsArray);
            Assert.Equal(2, ben.PlayerNumber);
            // Ben's ball is a cross-lane one, and his game records lane 4.
            Assert.True(ben.IsCrossLane);
            Assert.Equal(4, ben.LaneNumber);
            // The balls package also saves its competition, which must get a positive id.
            Assert.True(Support.CompetitionId("EVT-dp") > 0);

            // After the correction, the last stored game shows the corrected total of 9 and a
            // single pins entry.
            Add(processor, "03-score-correction.xml", "dp");
            ana = Support.Games("B-ANA-dp").Last();
            Assert.Equal(9, ana.ScoreTotal);
            Assert.Equal(new[] { 1022 + 2048 }, ana.PinsArray);
        }

        [Fact]
        public void ProcessorCapsScores_AndTakesTheSavedCompetitionForLaterBalls()
        {
            DataProcessor processor = Processor();
            Add(processor, "02-balls-thrown.xml", "cap");
            // With no lane issued first, the game stored here has competition id 1.
            Assert.Equal(1, Support.Games("B-ANA-cap").Last().CompetitionId);
            // Raising the series total to 450 must leave a stored total of 300, and this later
            // ball must take the competition id saved for EVT-cap.
            string over = Support.Sample("02-balls-thrown.xml", "cap").Replace("<SeriesScratchTotal>7</SeriesScratchTotal>", "<SeriesScratchTotal>450</SeriesScratchTotal>");
            processor.AddPackage(SNSParser.PackageFromString(over));
            Game ben = Support.Games("B-BEN-cap").Last();
            Assert.Equal(300, ben.ScoreTotal);
            Assert.Equal(Support.CompetitionId("EVT-cap"), ben.CompetitionId);

            // With a total of 70000 and game number 299, the stored total is expected to be 65534
            // rather than 300.
            processor.AddPackage(SNSParser.PackageFromString(over.Replace("<SeriesScratchTotal>450</SeriesScratchTotal>", "<SeriesScratchTotal>70000</SeriesScratchTotal>").Replace("<GameNumber>0</GameNumber>", "<GameNumber>299</GameNumber>")));
            Assert.Equal(65534, Support.Games("B-BEN-cap").Last().ScoreTotal);
        }

        [Fact]
        public void LaneManagerNumbersPlayers_OnlyOnceALaneIsIssuedOrAHigherFrameArrives_AndTeamManagerGivesNoIdWithoutATeam()
        {
            var lanes = new LaneManager();
            // Resetting a lane restarts its numbering at 1, as the third call shows.
            lanes.CreateOrResetLane(1);
            Assert.Equal(1, lanes.CreateLastPlayerNumber(1));
            Assert.Equal(2, lanes.CreateLastPlayerNumber(1));
            lanes.CreateOrResetLane(1);
            Assert.Equal(1, lanes.CreateLastPlayerNumber(1));

            // After this reset, a request that passes 3 gives -1 (no number), one that passes 4
            // gives 1, and a later call without that argument goes on with 2.
            lanes.CreateOrResetLane(2, false, 3);
            Assert.Equal(-1, lanes.CreateLastPlayerNumber(2, 3));
            Assert.Equal(1, lanes.CreateLastPlayerNumber(2, 4));
            Assert.Equal(2, lanes.CreateLastPlayerNumber(2));

            // Without a team no player id is made, so the result is null.
            Assert.Null(new TeamManager().CreateLastPlayerId(null));
        }

        [Fact]
        public void CompetitionIsSavedOnce_AndRepositoryListsOnlyNumberedUnsentGames()
        {
            var competitions = new CompetitionRepository(DBInitializer.Initialize());
            // Saving the same identifier again returns false, and an empty identifier is refused
            // as well.
            Assert.True(competitions.SaveCompetition(new Competition { CompetitionIdentifier = "EVT-once" + Support.Run }));
            Assert.False(competitions.SaveCompetition(new Competition { CompetitionIdentifier = "EVT-once" + Support.Run }));
            Assert.False(competitions.SaveCompetition(new Competition { CompetitionIdentifier = "" }));

            var repository = new GameRepository(DBInitializer.GetConnection());
            Game numbered = new GameBuilder().WithBradevoId("B-Q1").Build();
            numbered.PlayerNumber = 1;
            Game unnumbered = new GameBuilder().WithBradevoId("B-Q2").Build();
            // A player number of -1 must keep the game out of FetchUnsentGames, while the numbered
            // one is listed.
            unnumbered.PlayerNumber = -1;
            repository.SaveGame(numbered);
            repository.SaveGame(unnumbered);
            var unsent = repository.FetchUnsentGames(1000).Select(g => g.Id).ToList();
            Assert.Contains(numbered.Id, unsent);
            Assert.DoesNotContain(unnumbered.Id, unsent);
        }
    }
}
