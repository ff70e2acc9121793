/*
 * Turns scoresheet data for bowlers into Game records, passes games and competitions to the
 * database repositories, and picks out the games to post. CreateEmptyGame builds a new game from
 * the per-lane and per-team counters held by the injected LaneManager and TeamManager.
 * SetScoresheetData then rewrites the game's per-ball pin and speed arrays from a scoresheet, and
 * the game can be stored through SaveGame or UpdateGameData. GetGamesToPost reads unsent games,
 * normalises them in memory and gives each one a verification id from an in-memory list, which
 * lasts until CleanListVerification empties it.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Quatetro.Bradevo.Common.Utils;
using Quatetro.Bradevo.Service.DB;
using Quatetro.Bradevo.Service.DB.Models;
using Quatetro.Bradevo.Service.DB.Repositories;
using Quatetro.Bradevo.Service.Packages;
using Quatetro.Bradevo.Service.Packages.SNSStructure;
using NLog;

#endregion

namespace Quatetro.Bradevo.Service.BusinessLogic
{
    public class GameManager
    {
        /// <summary>
        /// Maps a ball score of 0 to 10 to a ten-bit mask with its n highest bits set, e.g. 3 gives
        /// 512 + 256 + 128 = 896; this is the set of pins CreatePinsForValue takes for a frame's
        /// first ball, because it pops indices from 9 downward.
        /// </summary>
        private static readonly Dictionary<int, int> ScoreToMask = new Dictionary<int, int>
        {
            { 0, 0 }, { 1, 512 }, { 2, 768 }, { 3, 896 }, { 4, 960 }, { 5, 992 }, { 6, 1008 }, { 7, 1016 }, { 8, 1020 }, { 9, 1022 }, { 10, 1023 }
        };

        private readonly ILogger Logger = Common.Utils.Logger.Default;
        private readonly CompetitionRepository _competitionRepository;
        private readonly GameRepository _gameRepository;
        private readonly LaneManager _laneManager;
        /// <summary>
        /// Verification ids already issued by this instance; it grows with each
        /// GenerateUniqueVerificationId call until CleanListVerification empties it.
        /// </summary>
        private readonly List<int> _listVerificationId;
        private readonly TeamManager _teamManager;

        public GameManager(LaneManager laneManager, TeamManager teamManager)
        {
            // Both repositories are built on this one connection.
            var connection = DBInitializer.Initialize();
            _gameRepository = new GameRepository(connection);
            _competitionRepository = new CompetitionRepository(connection);
            _listVerificationId = new List<int>();
            _laneManager = laneManager;
            _teamManager = teamManager;
        }

        public Game LoadGameByBradevoId(string bradevoId)
        {
            return _gameRepository.FetchGameByBradevoId(bradevoId);
        }

        public Game LoadGameByBradevoIdAndLaneNumber(string bradevoId, int laneNumber, string teamName)
        {
            var game = _gameRepository.FetchGameByBradevoIdAndLaneNumber(bradevoId, laneNumber);
            if (game != null)
            {
                // The team name is set only on the returned object and is not written back to the
                // repository here.
                game.TeamName = teamName;
            }

            return game;
        }

        public Game CreateEmptyGame(SNSDataBowler bowler, int laneNumber, SNSDataTeam teamData)
        {
            // Takes the lane's next player number; for a lane that is not issued, the default
            // frame of -1 normally makes LaneManager return -1.
            var playerNumber = _laneManager.CreateLastPlayerNumber(laneNumber);
            var playerId = playerNumber;
            // A bowler with a team identifier gets the team's own running id, while the lane
            // counter is still consumed; an unregistered team gives null, and the lane number is
            // used instead.
            if (!string.IsNullOrEmpty(bowler.TeamIdentifier))
            {
                var teamPlayerId = _teamManager.CreateLastPlayerId(bowler.TeamIdentifier);
                playerId = teamPlayerId ?? playerNumber;
            }

            // The arrays start empty and IsSent is false; TeamName is filled only when the
            // bowler's team identifier equals teamData's, and without teamData the team fields get
            // 0 and empty strings.
            return new Game
            {
                PinsArray = new int[0],
                SpeedArray = new int[0],
                IsSent = false,
                Created = DateTime.Now,
                Modified = DateTime.Now,
                ActivePlayer = 0,
                CompetitionId = 1,
                GameType = 0,
                IsCrossLane = false,
                GameNumber = 1,
                ScoreType = 0,
                LaneNumber = laneNumber,
                PlayerHcp = bowler.Handicap,
                PlayerId = playerId,
                PlayerName = bowler.Name,
                PlayerNumber = playerNumber,
                ScoreTotal = bowler.SeriesScratchTotal,
                TeamHcp = teamData != null ? teamData.TeamHandicap : 0,
                TeamId = teamData != null ? teamData.TeamIdentifier : "",
                TeamName = bowler.TeamIdentifier == teamData?.TeamIdentifier ? teamData?.TeamName ?? "" : "",
                BradevoId = bowler.IdentifierBradevo
            };
        }

        public void UpdateGameName(string bradevoId, int laneNumber, SNSDataTeam teamData, SNSDataScoresheet scoreData)
        {
            var game = LoadGameByBradevoId(bradevoId);
            // Throws when no game exists for the id; a missing team name is set and saved.
            if (string.IsNullOrEmpty(game.TeamName))
            {
                // teamData must not be null here, while a null TeamName is stored as an empty
                // string.
                game.TeamName = teamData.TeamName ?? "";
                _gameRepository.UpdateGame(game);
            }
        }

        public Competition FetchCompetitionByIdentifier(string eventIdentifier)
        {
            return _competitionRepository.FetchCompetitionByIdentifier(eventIdentifier);
        }

        /// <summary>
        /// Rebuilds PinsArray and SpeedArray with one entry per ball in play order; each pin entry
        /// is normally 1023 minus the ball's PinMask, with flag 2048 for a corrected score and 4096
        /// for a foul. dataBall, when given, is the live ball used to recognise a spare or foul in
        /// frame frameNumber.
        /// </summary>
        public void SetScoresheetData(Game game, SNSDataScoresheet sheet, SNSDataBowler bowler, SNSDataBall dataBall = null)
        {
            try
            {
                // A sheet with no frames leaves the game untouched; the game's fields are assigned
                // only after the loop, so an exception inside the loop also leaves them unchanged.
                if (sheet.Frames == null)
                {
                    return;
                }

                var pinsArray = new List<int>();
                var speedArray = new List<int>();
                // ballNo counts balls from 1 across the whole sheet, so with two entries per frame
                // an odd number below 19 is a first ball of frames one to nine.
                var ballNo = 0;
                // Compared with dataBall.FrameNumber; a frame whose Balls is null is skipped
                // without advancing it.
                var frameNumber = 0;

                foreach (var frame in sheet.Frames)
                {
                    if (frame.Balls == null)
                    {
                        continue;
                    }

                    foreach (var frameBall in frame.Balls)
                    {
                        ballNo++;

                        var pinMask = frameBall.PinMask;
                        var standingPinMask = 1023 - pinMask;

                        var isBallSpare = IsBallSpare(frameBall, dataBall, frameNumber);
                        var isBallFoul = IsBallFoul(frameBall, dataBall, frameNumber);
                        var scoreCorrected = frameBall.IsScoreCorrected;

                        // For a spare, foul or corrected score, CreateInvertedPinMask rebuilds a
                        // mask from the frame's ball scores instead of using PinMask; Item1
                        // becomes the stored value and Item2 feeds the strike test below.
                        if (isBallSpare || isBallFoul || scoreCorrected)
                        {
                            var invertedFrames = CreateInvertedPinMask(frame, frameBall);
                            standingPinMask = invertedFrames.Item1;
                            pinMask = invertedFrames.Item2;

                            if (isBallSpare)
                            {
                                // A spare always stores all ten bits.
                                standingPinMask = 1023;
                            }
                            else if (isBallFoul)
                            {
                                // A foul on a first ball of frames one to nine stores only the
                                // 4096 flag; elsewhere the flag is added to the rebuilt mask.
                                standingPinMask = ballNo < 19 && ballNo % 2 != 0 ? 4096 : standingPinMask + 4096;
                            }
                            else if (scoreCorrected)
                            {
                                // A score of 10, or a mask of 0 on an even-numbered ball, stores
                                // all ten bits; a score of 0, or a mask of 1023 on an
                                // even-numbered ball, stores none; the 2048 flag is then added in
                                // each corrected case.
                                if (frameBall.BallScore == 10 || (frameBall.PinMask == 0 && ballNo % 2 == 0))
                                {
                                    standingPinMask = 1023;
                                }
                                else if (frameBall.BallScore == 0 || (frameBall.PinMask == 1023 && ballNo % 2 == 0))
                                {
                                    standingPinMask = 0;
                                }

                                standingPinMask += frameBall.IsScoreCorrected ? 2048 : 0;
                            }
                        }

                        pinsArray.Add(standingPinMask);
                        speedArray.Add(frameBall.BallSpeed);
                        // A mask of 0 on a first ball of frames one to nine is a strike: -1111
                        // fills the unthrown second ball's slot in both arrays, ballNo is bumped
                        // so later balls keep their parity, and the frame's remaining balls are
                        // skipped.
                        if (pinMask == 0 && ballNo < 19 && ballNo % 2 != 0)
                        {
                            Logger.Trace(
                                $"Found strike, will add NULL pinMask: {pinMask}");
                            ballNo++;
                            pinsArray.Add(-1111);
                            speedArray.Add(-1111);
                            break;
                        }
                    }

                    frameNumber++;
                }

                game.PinsArray = pinsArray.ToArray();
                game.SpeedArray = speedArray.ToArray();
                // Marks the game as not yet sent, so it is posted again with its new data.
                game.IsSent = false;
                game.Modified = DateTime.Now;
                // The bowler's series total is copied only while the sheet has fewer than ten
                // frames.
                if (sheet.Frames.Length < 10)
                {
                    game.ScoreTotal = bowler.SeriesScratchTotal;
                }
            }
            catch (Exception e)
            {
                // Errors are only logged and are not passed on to the caller.
                Logger.Error("Error setting the scoresheet data for game with bradevo Id " +
                    game.BradevoId + " with message " + e.Message);
            }
        }

        public void UpdateGameNumberForPlayer(Game game)
        {
            _gameRepository.UpdateGameNumberForPlayer(game);
        }

        public void UpdatePlayerNumberForPlayer(Game game)
        {
            _gameRepository.UpdatePlayerNumberForPlayer(game);
        }

        public void UpdateGameData(Game game)
        {
            _gameRepository.UpdateGame(game);
        }

        public void SaveCompetition(Competition competition)
        {
            _competitionRepository.SaveCompetition(competition);
        }

        public void SaveGame(Game game)
        {
            _gameRepository.SaveGame(game);
        }

        /// <summary>
        /// Adjusts the fetched games (requested with a limit of 50) in memory for posting; nothing
        /// here writes the adjustments back.
        /// </summary>
        public IList<Game> GetGamesToPost()
        {
            var result = new List<Game>();

            foreach (var gameModel in _gameRepository.FetchUnsentGames(50))
            {
                var game = gameModel;

                // Caps the total at 65534 and raises a game number of zero or below to 1.
                if (game.ScoreTotal > 65534)
                {
                    game.ScoreTotal = 65534;
                }

                if (game.GameNumber <= 0)
                {
                    game.GameNumber = 1;
                }

                var dateDiff = DateTime.Now.Subtract(game.Modified);
                // A game last modified an hour or more ago with the tenth frame begun is completed.
                if (dateDiff.TotalHours >= 1 &&
                    game.PinsArray.Length > 18)
                {
                    game = new GameCompleted(game);
                }

                // A game without a verification id gets one that this instance has not issued
                // since the last CleanListVerification.
                if (game.VerificationId == 0)
                {
                    game.VerificationId = GenerateUniqueVerificationId();
                }

                result.Add(game);
            }

            return result;
        }

        public bool ExistGame(Game game)
        {
            return _gameRepository.ExistGame(game);
        }

        /// <summary>
        /// Draws from 23658 to 596657 with a new Random and adds the current millisecond (0 to
        /// 999), so ids range from 23658 to 597656; it redraws until the value is not in the issued
        /// list and then records it.
        /// </summary>
        public int GenerateUniqueVerificationId()
        {
            var random = new Random();

            int verificationId;
            var minBound = 23658;
            var maxBound = 596658;

            do
            {
                verificationId = random.Next(minBound, maxBound) + DateTime.Now.Millisecond;
            } while (_listVerificationId.Contains(verificationId));

            _listVerificationId.Add(verificationId);

            return verificationId;
        }

        public void CleanListVerification()
        {
            _listVerificationId.Clear();
        }

        /// <summary>
        /// A ball counts as a spare only when a live dataBall is given, is marked as a spare, and
        /// matches this ball's frame number, score and PinMask.
        /// </summary>
        private bool IsBallSpare(SNSScoresheetBall frameBall, SNSDataBall dataBall, int frameNumber = 0)
        {
            if (frameBall == null ||
                dataBall == null)
            {
                return false;
            }

            return dataBall.IsSpare &&
                frameNumber == dataBall.FrameNumber &&
                frameBall.BallScore == dataBall.BallScore &&
                frameBall.PinMask == dataBall.PinMask;
        }

        /// <summary>
        /// A set 4096 bit, or an uncorrected zero score with a zero mask, is a foul even without
        /// dataBall; otherwise the live ball must be marked as a foul and match frame, score and
        /// mask.
        /// </summary>
        private bool IsBallFoul(SNSScoresheetBall frameBall, SNSDataBall dataBall, int frameNumber = 0)
        {
            if (frameBall == null)
            {
                return false;
            }

            if ((frameBall.PinMask & 4096) == 4096 ||
                (frameBall.BallScore == 0 &&
                 frameBall.PinMask == 0 &&
                 !frameBall.IsScoreCorrected))
            {
                return true;
            }

            if (dataBall == null)
            {
                return false;
            }

            return dataBall.IsFoul &&
                frameNumber == dataBall.FrameNumber &&
                frameBall.BallScore == dataBall.BallScore &&
                frameBall.PinMask == dataBall.PinMask;
        }

        /// <summary>
        /// Refills the stack with pin indices 0 to 9, leaving 9 on top, so pops run 9, 8, ... 0.
        /// </summary>
        private void PopulateStack(Stack<int> stack)
        {
            stack.Clear();

            for (var i = 0; i < 10; i++)
            {
                stack.Push(i);
            }
        }

        /// <summary>
        /// Scores outside 0 to 10 give 0.
        /// </summary>
        public int CreateInvertedPinsForValue(int score)
        {
            if (ScoreToMask.TryGetValue(score, out var mask))
            {
                return mask;
            }

            return 0;
        }

        /// <summary>
        /// Replays the frame's balls in order, each taking as many pins as its BallScore, and
        /// returns the pins taken by frameBall as a bit mask. E.g. scores 7 then 3 with the second
        /// ball as target: the first takes pins 9 to 3, the second takes 2, 1 and 0, giving 7. If
        /// frameBall is not among the balls, the result is 0.
        /// </summary>
        private int CreatePinsForValue(IEnumerable<SNSScoresheetBall> frameBalls, SNSScoresheetBall frameBall)
        {
            var result = new List<int>();
            var stack = new Stack<int>();

            PopulateStack(stack);
            foreach (var currentFrameBall in frameBalls)
            {
                for (var i = 0; i < currentFrameBall.BallScore; i++)
                {
                    if (stack.Count == 0)
                    {
                        break;
                    }

                    var pinIndex = stack.Pop();

                    if (currentFrameBall == frameBall)
                    {
                        result.Add(pinIndex);
                    }
                }

                // Once all ten pins are taken the rack is refilled, so a later ball in the frame
                // starts again from pin 9.
                if (stack.Count == 0)
                {
                    PopulateStack(stack);
                }

                if (currentFrameBall == frameBall)
                {
                    break;
                }
            }

            return result.Sum(i => (int)Math.Pow(2, i));
        }


        /// <summary>
        /// Item1 is the rebuilt mask with 0 replaced by 1023; Item2 is 1023 minus the mask before
        /// that replacement, so a ball that took no pins gives (1023, 1023).
        /// </summary>
        private Tuple<int, int> CreateInvertedPinMask(SNSScoresheetFrame frameBalls, SNSScoresheetBall frameBall)
        {

            var pinMask = CreatePinsForValue(frameBalls.Balls, frameBall);
            var isStillStanding = 1023 - pinMask;
            if (pinMask <= 0)
            {
                pinMask = 1023;
            }

            return new Tuple<int, int>(pinMask, isStillStanding);
        
        }
    }
}
