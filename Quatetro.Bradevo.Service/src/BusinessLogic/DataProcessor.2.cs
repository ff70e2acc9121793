using NLog;
using System;
using System.Linq;
using Quatetro.Bradevo.Service.Networking;
using Quatetro.Bradevo.Service.Packages.SNSStructure;
using Quatetro.Bradevo.Service.DB.Models;
using System.Collections.Generic;
using System.Threading;
using Quatetro.Bradevo.Common.Utils;
using Newtonsoft.Json;

namespace Quatetro.Bradevo.Service.BusinessLogic
{
  /// <summary>
  /// Turns lane packets into saved games and runs the background loop that sends them.
  /// </summary>
  public class DataProcessor
  {
    private bool _dequeueRunning = false;
    private Thread _dequeueThread;
    private readonly DataSender _dataSender;
    private readonly LaneManager _laneManager;
    private readonly TeamManager _teamManager;
    private readonly GameManager _gameManager;
    private readonly ILogger Logger = global::Quatetro.Bradevo.Common.Utils.Logger.Default;

    public DataProcessor(LaneManager laneManager, TeamManager teamManager, GameManager gameManager)
    {
      _laneManager = laneManager;
      _teamManager = teamManager;
      _gameManager = gameManager;
      _dataSender = new DataSender(_gameManager);
    }

    /// <summary>
    /// Items are handled one by one; a failing item is logged and skipped without stopping the rest
    /// of the package.
    /// </summary>
    public void AddPackage(SNSPackage package)
    {
      var packageItems = new List<Game>();

      foreach (var packageItem in package.PackageItemsArray)
      {
        Logger.Debug(packageItem);
        try
        {
          switch (packageItem)
          {
            // An issued lane is reset, and an empty game is made for each bowler so the lane is
            // known before the first ball.
            case SNSEventLaneIssued laneIssued:
              // create lane
              _laneManager.CreateOrResetLane(laneIssued.LaneData.LaneNumber, true, 0);

              // create team
              _teamManager.CreateTeamIfDoesntExists(laneIssued.TeamData);

              // only use the package if it contains players
              if (laneIssued.Bowlers == null) continue;

              foreach (var bowler in laneIssued.Bowlers)
                packageItems.Add(_gameManager.CreateEmptyGame(bowler, laneIssued.LaneData.LaneNumber, laneIssued.TeamData));
              break;
            case SNSEventScoreCorrect scoreCorrection:
              // A correction only applies to a game already received; there is nothing to create
              // it from.
              var game = _gameManager.LoadGameByBradevoId(scoreCorrection.BowlerData.IdentifierBradevo);
              if (game == null)
              {
                Logger.Error($"Couldn't find game for player with identifier {scoreCorrection.BowlerData.IdentifierBradevo} to make score correction");
                continue;
              }

              try
              {
                Logger.Trace($"Score correction for player {scoreCorrection.BowlerData.Name} on Lane {game.LaneNumber} " +
                           $"[PREVIOUS VALUE]: {JsonConvert.SerializeObject(game)} " +
                           $"[SCORE CORRECTION]: {JsonConvert.SerializeObject(scoreCorrection)}");
              }
              catch (Exception ex)
              {
                Logger.Error("Erro capturing score correction packages: " + ex.Message);
              }

              // No ball data is passed because a correction carries no throw.
              _gameManager.SetScoresheetData(game, scoreCorrection.ScoresheetData, scoreCorrection.BowlerData, null);

              // The total is taken from the corrected series total and not from the scoresheet.
              game.ScoreTotal = scoreCorrection.BowlerData.SeriesScratchTotal;
              game.PlayerName = scoreCorrection.BowlerData?.Name;
              packageItems.Add(game);
              break;
            case SNSEventBallThrown ballThrown:
              if (ballThrown.BallData.IsWarmUpBall)
              {
                Logger.Debug("Warmup ball, we'll skip");
                continue;
              }
              try
              {
                Logger.Trace($"Package Received for player {ballThrown.BowlerData?.Name} on Lane {ballThrown.LaneData.LaneNumber} " +
                           $"[SCORESHEET DATA]: {JsonConvert.SerializeObject(ballThrown.ScoresheetData)}" +
                           $"[BALL DATA]: {JsonConvert.SerializeObject(ballThrown.BallData)}");
              }
              catch (Exception ex)
              {
                Logger.Error("Error capturing the package received: " + ex.Message);
              }

              // create lane if it doesn't exist
              // normally lane gets issued at the beginning of a block but also do in case it does not from time to time
              if (_laneManager.GetLane(ballThrown.LaneData.LaneNumber) == null)
              {
                // The lane is made unissued, starting at the frame of this ball.
                _laneManager.CreateOrResetLane(ballThrown.LaneData.LaneNumber, false, ballThrown.BallData.FrameNumber);
              }

              // create team if doesn't exist
              _teamManager.CreateTeamIfDoesntExists(ballThrown.TeamData);

              // load game by bradevo id from history
              var newGame = _gameManager.LoadGameByBradevoIdAndLaneNumber(ballThrown.BowlerData.IdentifierBradevo, ballThrown.BowlerData.HomeLane, ballThrown.TeamData.TeamName) ?? _gameManager.CreateEmptyGame(ballThrown.BowlerData, ballThrown.LaneData.LaneNumber, ballThrown.TeamData);

              // get updated scoreboard info and set data in game history
              _gameManager.SetScoresheetData(newGame, ballThrown.ScoresheetData, ballThrown.BowlerData, ballThrown.BallData);

              // we need to increment the game number as we receive is 0-based
              newGame.GameNumber = ballThrown.ScoresheetData.GameNumber + 1;

              // using player numbers of the lane
              if (newGame.PlayerNumber == -1)
              {
                // Numbers are handed out per lane in order of first ball, based on the frame.
                newGame.PlayerNumber = _laneManager.CreateLastPlayerNumber(newGame.LaneNumber, ballThrown.BallData.FrameNumber);
              }

              // only update the game number and player number if the game exists in the db
              if (newGame.Id > 0)
              {
                _gameManager.UpdateGameNumberForPlayer(newGame);
                if (newGame.PlayerNumber > -1)
                {
                  _gameManager.UpdatePlayerNumberForPlayer(newGame);
                }
              }

              // update game competition
              var competition = _gameManager.FetchCompetitionByIdentifier(ballThrown.EventIdentifierBradevo);
              if (competition == null)
              {
                // A new competition is saved but not read back, so this first game falls back to
                // CompetitionId 1.
                _gameManager.SaveCompetition(new Competition{CompetitionIdentifier = ballThrown.EventIdentifierBradevo});
              }
              newGame.CompetitionId = competition?.Id ?? 1;

              // update cross lane data
              newGame.IsCrossLane = ballThrown.IsCrosslane;

              // update player name for audience data
              newGame.PlayerName = ballThrown.BowlerData?.Name;
              // Set last so the saved row carries the bowler's home lane even on a cross-lane
              // throw.
              newGame.LaneNumber = ballThrown.BowlerData.HomeLane;

              // append game
              packageItems.Add(newGame);
              break;
          }
        }
        catch (Exception ex)
        {
          Logger.Error("Error trying to process a package " + ex.Message);
        }
      }

      // remove possible duplicates and save games
      foreach (var game in packageItems.Distinct().ToList())
      {
        // create verification id for the game
        game.VerificationId = _gameManager.GenerateUniqueVerificationId();

        // A game holds at most 300, so the total is capped at GameNumber × 300; on game 2 it can
        // be at most 600.
        if(game.ScoreTotal > game.GameNumber * 300)
        {
          game.ScoreTotal = game.GameNumber * 300;
        }
        // Upper limit of 65534 (2 × 32767) no matter the game number.
        if( game.ScoreTotal > Int16.MaxValue * 2 )
        {
          game.ScoreTotal = Int16.MaxValue * 2;
        }

        _gameManager.SaveGame(game);
      }

      // clean list of verification ids
      _gameManager.CleanListVerification();
    }

    public void BeginRequestDequeue()
    {
      // A loop that is still running is kept, so a later call starts no second one.
      if (_dequeueRunning) return;
      // Set before the thread starts so the loop runs at least once.
      _dequeueRunning = true;
      _dequeueThread = new Thread(() =>
      {
        while (_dequeueRunning)
        {
          try
          {
            _dataSender.DequeueAndPostGames();
          }
          catch (Exception e)
          {
            Logger.Error(e);
          }

          // After every pass, even a failed one, the loop waits 2.5 s, which caps how often the
          // service is called.
          Thread.Sleep(2500);
        }
      }) { IsBackground = true }; // does not keep the process alive after the service stops

      _dequeueThread.Start();
    }

    public void EndRequestDequeue()
    {
      // The loop only sees this after its current pass and sleep; the thread is not joined.
      _dequeueRunning = false;
    }
  }
}
