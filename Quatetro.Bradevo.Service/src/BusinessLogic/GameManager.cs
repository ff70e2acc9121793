/*
 * Turns a lane scoresheet into a stored game's pin and speed arrays, and reads and writes game and
 * competition records through two repositories that share one database connection. CreateEmptyGame
 * takes player numbers from the LaneManager and TeamManager counters, so the lane must already be
 * set up there. SetScoresheetData then fills the arrays, rebuilding masks for spare, foul and
 * score-corrected balls from ball scores with the private mask helpers. GetGamesToPost adjusts
 * unsent games for upload. A per-instance list keeps issued verification ids from repeating until
 * CleanListVerification empties it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quatetro.Bradevo.Common.Utils;
using Quatetro.Bradevo.Service.DB;
using Quatetro.Bradevo.Service.DB.Models;
using Quatetro.Bradevo.Service.DB.Repositories;
using Quatetro.Bradevo.Service.Packages.SNSStructure;
using NLog;

namespace Quatetro.Bradevo.Service.BusinessLogic
{
    public class GameManager
    {
        private readonly ILogger Logger = Common.Utils.Logger.Default;
        private readonly GameRepository _gameRepository;
        private readonly CompetitionRepository _competitionRepository;
        private readonly LaneManager _laneManager;
        private readonly TeamManager _teamManager;
        /// <summary>
        /// Verification ids issued since the last CleanListVerification;
        /// GenerateUniqueVerificationId redraws any value already in here.
        /// </summary>
        private readonly List<int> _listVerificationId;

        public GameManager(LaneManager laneManager, TeamManager teamManager)
        {
            // One connection serves both repositories.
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

        public Game CreateEmptyGame(SNSDataBowler bowler, int laneNumber, SNSDataTeam teamData)
        {
            // A lane number is drawn for every new game, even when a team id is later used, so the
            // lane counter always advances. On a lane that is not issued, -1 is not greater than a
            // LastFrameNumber of 0 or more, so the result is -1.
            var lastPlayerNumber = _laneManager.CreateLastPlayerNumber(laneNumber, -1);
            var playerId = lastPlayerNumber;

            if (!string.IsNullOrEmpty(bowler.TeamIdentifier))
            {
                var teamPlayerId = _teamManager.CreateLastPlayerId(bowler.TeamIdentifier);
                // PlayerId takes the team's counter when TeamManager knows the team; otherwise it
                // falls back to the lane number, which PlayerNumber always holds.
                playerId = teamPlayerId ?? lastPlayerNumber;
            }

            // Arrays start empty and IsSent starts false until SetScoresheetData fills them. Team
            // fields fall back to 0 or an empty string when no team data is given.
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
                PlayerNumber = lastPlayerNumber,
                ScoreTotal = bowler.SeriesScratchTotal,
                TeamHcp = teamData?.TeamHandicap ?? 0,
                TeamId = teamData?.TeamIdentifier ?? "",
                TeamName = teamData?.TeamName ?? "",
                BradevoId = bowler.IdentifierBradevo
            };
        }

        public Competition FetchCompetitionByIdentifier(string eventIdentifier)
        {
            return _competitionRepository.FetchCompetitionByIdentifier(eventIdentifier);
        }

        public void SetScoresheetData(Game game, SNSDataScoresheet sheet, SNSDataBowler bowler, SNSDataBall dataBall = null)
        {
            try
            {
                // Without frames the game is left untouched.
                if (sheet.Frames == null)
                {
                    return;
                }
                var pins = new List<int>();
                var speed = new List<int>();
                // ballCount is the slot index in the pins array and includes padded strike slots,
                // so slots 1-18 hold frames one to nine and slots from 19 on hold the tenth.
                int ballCount = 0;
                var frameNumber = 0;
                foreach (var frame in sheet.Frames)
                {
                    // frameNumber only advances after frames that have balls, so a skipped frame
                    // shifts the frame numbers later matched against dataBall.
                    if (frame.Balls == null)
                    {
                        // the frame is empty for some reason.
                        continue;
                    }
                    foreach (var ball in frame.Balls)
                    {
                        ballCount++;
                        var currentMask = ball.PinMask;
                        // The default stored value is the complement of PinMask in the ten pin
                        // bits, e.g. 1016 becomes 7; a zero PinMask is treated as a strike below.
                        var calculatedMask = 1023 - currentMask;
                        var isBallSpare = IsBallSpare(ball, dataBall, frameNumber);
                        var isBallFoul = IsBallFoul(ball, dataBall, frameNumber);

                        // Every ball of a frame counts as corrected when the frame's first or last
                        // ball carries IsScoreCorrected.
                        var isBallCorrected = frame.Balls.First().IsScoreCorrected || frame.Balls.Last().IsScoreCorrected;

                        if (isBallSpare || isBallFoul || isBallCorrected)
                        {
                            // Bradevo scoresheet is sometimes sending a different score for each frame. On the last 
                            // throw of the frame the variable IsScoreCorrected is activated on the scoresheet.
                            // so if the frame comes as such we have to correct the score to spare or strike based on the values

                            var (calculatedPinMask, invertedPinMask) = CreateInvertedPinMask(frame, ball);
                            // Both masks are rebuilt from ball scores instead of PinMask.
                            // currentMask now holds the inverted rebuilt value, so the strike
                            // check below uses it: a 10-pin first ball rebuilds to 1023 with an
                            // inverted value of 0.
                            calculatedMask = calculatedPinMask;
                            currentMask = invertedPinMask;

                            if (isBallSpare)
                            {
                                // A matched spare is stored as all ten pins down.
                                calculatedMask = 1023; // no balls left
                            }
                            else if (isBallFoul)
                            {
                                // 4096 is the foul flag. On a second ball (even count) or on any
                                // tenth-frame ball, the flag is added to the rebuilt pins; a first
                                // ball of frames one to nine stores the flag alone.
                                if (ballCount >= 19 || ballCount % 2 == 0)
                                {
                                    calculatedMask += 4096;// means we go into foul
                                }
                                else
                                {
                                    calculatedMask = 4096;
                                }
                                
                            }
                            else if (isBallCorrected)
                            {
                                
                                // The masks of the frame's first two balls are checked against
                                // their scores and regenerated when the pin counts disagree.
                                var (firstMask, secondMask) = CalculateMask(frame);

                                // Odd counts are first balls and store only the first mask; even
                                // counts store both masks together. For example, scores 6 and 3
                                // with both masks regenerated give 63 and 448, so the second ball
                                // stores 511.
                                if (ballCount % 2 == 1)
                                {
                                    calculatedMask = firstMask;
                                }

                                if (ballCount % 2 == 0)
                                {
                                    calculatedMask = firstMask + secondMask;
                                }
                                
                                // Only the ball that itself carries IsScoreCorrected gets the 2048
                                // bit; the other balls of its frame are rebuilt without it.
                                calculatedMask += ball.IsScoreCorrected ? 2048 : 0; // this should mark this ball as inverted mask ball
                            }

                        }

                        pins.Add(calculatedMask); //correct value
                        speed.Add(ball.BallSpeed);

                        //Add the missing second ball when strike
                        if (currentMask == 0 && ballCount < 19 && ballCount % 2 != 0)
                        {
                            // The padding keeps each frame before the tenth at exactly two slots,
                            // so slot positions stay aligned with frames; the break drops any
                            // further balls listed for this frame.
                            Logger.Trace($"Found strike, will add NULL pinMask: {currentMask}");
                            ballCount++;
                            pins.Add(-1111);
                            speed.Add(-1111);
                            break;
                        }
                    }

                    frameNumber++;
                }

                // The arrays are replaced only after the whole sheet has been read, so an
                // exception leaves the previous arrays in place.
                game.PinsArray = pins.ToArray();
                game.SpeedArray = speed.ToArray();
                game.IsSent = false;
                game.Modified = DateTime.Now;

                //if the game has not been completed yet, then update also the total score for the bowler.
                if (sheet.Frames.Length < 10)
                {
                    game.ScoreTotal = bowler.SeriesScratchTotal;
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed; the caller gets no signal.
                Logger.Error("Error setting the scoresheet data for game with bradevo Id " + game.BradevoId + " with message " + e.Message);
            }
        }

        /// <summary>
        /// Pairs the frame's first ball with its second one, or with a new blank ball when the
        /// frame has only one, and reconciles their masks against their scores.
        /// </summary>
        private (int firstMask, int secondMask) CalculateMask(SNSScoresheetFrame frame)
        {
            var firstBall = frame.Balls.First();
            var secondBall = frame.Balls.Count() > 1 ? frame.Balls[1] : new SNSScoresheetBall();
            return FixIncorrectMaskForScore(firstBall.BallScore, secondBall.BallScore, firstBall.PinMask, secondBall.PinMask);
        }

        /// <summary>
        /// XOR with 1023 flips the ten pin bits and leaves higher flag bits set; CalculateScore
        /// ignores those flag bits. A mask whose pin count disagrees with its score is regenerated
        /// from the lowest free pins, avoiding the other ball's pins. When both disagree, the first
        /// is built from scratch and the second avoids it.
        /// </summary>
        private (int firstBallCorrect, int secondBallCorrect) FixIncorrectMaskForScore(int firstScore, int secondScore, int firstMask, int secondMask)
        {
            firstMask = firstMask ^ 1023;
            secondMask = secondMask ^ 1023;
            var firstIsCorrect =  CalculateScore(firstMask) == firstScore;
            var secondIsCorrect = CalculateScore(secondMask) == secondScore;

            if (firstIsCorrect && secondIsCorrect) return (firstMask, secondMask);

            if (!firstIsCorrect && secondIsCorrect)
            {
                return (GeneratePossiblePinMask(firstScore, secondMask), secondMask);
            }

            if (firstIsCorrect && !secondIsCorrect)
            {
                return (firstMask, GeneratePossiblePinMask(secondScore, firstMask));
            }

            // if we got to the bottom of this then both are not correct
            var firstCreated = GeneratePossiblePinMask(firstScore, 0);
            var secondCreated = GeneratePossiblePinMask(secondScore, firstCreated);
            return (firstCreated, secondCreated);
        }

        /// <summary>
        /// Counts set bits among the ten low bits, e.g. binary 1000000111 gives 4; flag bits such
        /// as 2048 or 4096 are not counted.
        /// </summary>
        private int CalculateScore(int pinMask) //In a inverted pin mask
        {
            int count = 0;
            for (int i = 0; i < 10; i++)
            {
                var powValue = Convert.ToInt32(Math.Pow(2,i));
                var andResult = pinMask & powValue;

                if (andResult == powValue)
                {
                    count++;
                } 
            }

            return count;
        }

        /// <summary>
        /// Sets the lowest-numbered bits that are not in fixedMask until score bits are set.
        /// Example: score 3 with fixedMask 5 (bits 0 and 2) takes bits 1, 3 and 4, giving 26. When
        /// fewer free pins exist than the score, every free pin is returned.
        /// </summary>
        private int GeneratePossiblePinMask(int score, int fixedMask)
        {
            if (score == 0) return 0;
            var scoreToCheck = score;
            var calculatedMask = 0;

            for (int i = 0; i < 10; i++)
            {
                var powValue = Convert.ToInt32(Math.Pow(2, i));
                var andResult = fixedMask & powValue;

                if (andResult != powValue)
                {
                    calculatedMask += powValue;
                    scoreToCheck--;
                }

                if (scoreToCheck == 0)
                {
                    return calculatedMask;//found the correct mask
                }
            }

            return calculatedMask;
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

        public IList<Game> GetGamesToPost()
        {
            var games = new List<Game>();

            // The repository is called with 50, and each returned game is adjusted in place before
            // it is added to the list.
            var unsentGames = _gameRepository.FetchUnsentGames(50);

            foreach (var unsentGame in unsentGames)
            {
                //Fix in case the value is larger 
                var currentGame = unsentGame;

                if (currentGame.ScoreTotal > 65534)
                    currentGame.ScoreTotal = 65534;

                //Fix in case the value is not correct
                if (currentGame.GameNumber <= 0)
                    currentGame.GameNumber = 1;

                //Game is completed or lost
                if (DateTime.Now.Subtract(currentGame.Modified).TotalHours >= 1)
                {
                    // This applies only to games last modified an hour or more ago. More than 18
                    // entries means the tenth frame has begun, since frames one to nine fill
                    // exactly 18 slots.
                    if (currentGame.PinsArray.Length > 18)
                    {
                        // The wrapper replaces the entry in the returned list, not the fetched
                        // object itself.
                        currentGame = new GameCompleted(currentGame);
                    }
                }
                games.Add(currentGame);
            }

            return games;
        }

        public bool ExistGame(Game game)
        {
            return _gameRepository.ExistGame(game);
        }

        public int GenerateUniqueVerificationId()
        {
            var random = new Random();
            int verificationId;

            const int minValueVerificationId = 23658;
            const int maxValueVerificationId = 596658;
            do
            {
                // The draw lies from 23658 to 596657, and adding 0-999 milliseconds gives 23658 to
                // 597656; the loop redraws until the value is unused.
                verificationId = random.Next(minValueVerificationId, maxValueVerificationId) + DateTime.Now.Millisecond;
            } while (_listVerificationId.Contains(verificationId));

            // Recorded so that later calls on this instance avoid it until CleanListVerification
            // runs.
            _listVerificationId.Add(verificationId);

            return verificationId;
        }

        public void CleanListVerification()
        {
            // After clearing, earlier ids can be issued again.
            _listVerificationId.Clear();
        }

        private bool IsBallSpare(SNSScoresheetBall frameBall, SNSDataBall dataBall, int frameNumber = 0)
        {
            if (frameBall == null || dataBall == null)
            {
                return false;
            }

            // A spare needs the live ball to match this scoresheet ball's frame number, score and
            // mask exactly.
            return dataBall.IsSpare && frameNumber == dataBall.FrameNumber &&
                   frameBall.BallScore == dataBall.BallScore && frameBall.PinMask == dataBall.PinMask;
        }

        private bool IsBallFoul(SNSScoresheetBall frameBall, SNSDataBall dataBall, int frameNumber = 0)
        {
            if (frameBall == null)
            {
                return false;
            }

            var pinFoulMask = frameBall.PinMask & 4096;

            // A foul is recognised even without live ball data when PinMask has the 4096 bit set,
            // or when an uncorrected ball has a zero score and a zero mask. Otherwise the live
            // ball must match, as for spares.
            if (pinFoulMask == 4096 || (frameBall.BallScore == 0 && frameBall.PinMask == 0 && !frameBall.IsScoreCorrected))
                return true;
            if (dataBall == null)
            {
                return false;
            }

            return dataBall.IsFoul && frameNumber == dataBall.FrameNumber &&
                   frameBall.BallScore == dataBall.BallScore && frameBall.PinMask == dataBall.PinMask;
        }

        private void PopulateStack(Stack<int> stack)
        {
            // Pins 0 to 9 are pushed, so pops come out 9 first and 0 last.
            stack.Clear();
            for (int i = 0; i < 10; i++)
            {
                stack.Push(i);
            }
        }

        /// <summary>
        /// Replays the frame's balls in order, popping as many pins as each ball scored, and keeps
        /// only the pins popped for frameBall. Example: for scores 7 then 3, the first ball takes
        /// pins 9 to 3 (mask 1016) and the second takes pins 2, 1 and 0 (mask 7).
        /// </summary>
        private int CreatePinsForValue(SNSScoresheetBall[] frameBalls, SNSScoresheetBall frameBall)
        {
            var pinsValue = new List<int>();
            var pinsInMask = new Stack<int>();
            PopulateStack(pinsInMask);

            foreach (var ball in frameBalls)
            {
                for (int i = 0; i < ball.BallScore; i++)
                {
                    if (pinsInMask.Count == 0)
                    {
                        break;
                    }

                    int number = pinsInMask.Pop();
                    if (ball == frameBall)
                    {
                        pinsValue.Add(number);
                    }
                }

                // An emptied stack is refilled, so a ball thrown after all ten pins fall starts a
                // fresh rack, as in the tenth frame after a strike or spare.
                if (pinsInMask.Count == 0) PopulateStack(pinsInMask);

                if (ball == frameBall)
                {
                    break;
                }
            }

            // Each pin number n adds 2^n to the mask.
            return pinsValue.Sum(i => (int)Math.Pow(2, i));
        }

        private Tuple<int, int> CreateInvertedPinMask(SNSScoresheetFrame frame, SNSScoresheetBall frameBall)
        {
            var calculatedInPins = CreatePinsForValue(frame.Balls, frameBall);
            // The complement is taken before the zero fallback, so a zero-score ball returns 1023
            // for both values.
            var invertedCalculatedPins = 1023 - calculatedInPins;
            if (calculatedInPins <= 0)
            {
                calculatedInPins = 1023;
            }

            return new Tuple<int, int>(calculatedInPins, invertedCalculatedPins);
        }
    }
}
