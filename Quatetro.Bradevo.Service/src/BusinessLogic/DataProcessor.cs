/*
 * Turns a package of lane events into game rows and runs a loop that posts unsent games.
 * AddPackage sorts each item by type: lane-issued events reset the lane, ensure the team and
 * create empty games for listed bowlers; score corrections reload a known game and overwrite its
 * scoresheet and total; non-warm-up balls ensure lane and team, load or create the game and fill
 * in numbers and competition. Games gathered from the whole package are deduplicated, capped and
 * saved only after every item is handled. BeginRequestDequeue starts a thread that calls
 * DataSender repeatedly until EndRequestDequeue clears the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Quatetro.Bradevo.Service.DB.Models;
using Quatetro.Bradevo.Service.Networking;
using Quatetro.Bradevo.Service.Packages.SNSStructure;
using NLog;
using Newtonsoft.Json;

namespace Quatetro.Bradevo.Service.BusinessLogic
{
	public class DataProcessor
	{
		private readonly ILogger Logger = Quatetro.Bradevo.Common.Utils.Logger.Default;

		/// <summary>
		/// Read by the dequeue thread on every pass; clearing it ends the loop after the current
		/// pass and sleep.
		/// </summary>
		private bool _dequeueRunning;
		private Thread _dequeueThread;
		
		private readonly DataSender _dataSender;
		private readonly LaneManager _laneManager;
		private readonly TeamManager _teamManager;
		private readonly GameManager _gameManager;
		
		public DataProcessor(LaneManager laneManager, TeamManager teamManager, GameManager gameManager)
		{
			_laneManager = laneManager;
			_teamManager = teamManager;
			_gameManager = gameManager;

			// The sender works from the same GameManager as package handling.
			_dataSender = new DataSender(_gameManager);
		}

		public void AddPackage(SNSPackage package)
		{
			List<Game> games = new List<Game>();
			
			foreach (SNSPackageItem packageItem in package.PackageItemsArray)
			{
				Logger.Debug(packageItem);
				// One failing item is logged and skipped; games already collected from earlier
				// items are still saved.
				try
				{
					// Lane Issued
					if (packageItem is SNSEventLaneIssued eventLaneIssued)
					{
						_laneManager.CreateOrResetLane(eventLaneIssued.LaneData.LaneNumber, true);
						
						_teamManager.CreateTeamIfDoesntExists(eventLaneIssued.TeamData);

						if (eventLaneIssued.Bowlers != null)
						{
							foreach (SNSDataBowler dataBowler in eventLaneIssued.Bowlers)
							{ 
								games.Add(_gameManager.CreateEmptyGame(dataBowler, eventLaneIssued.LaneData.LaneNumber, eventLaneIssued.TeamData));
							}
						}
						
						continue;
					}

					if (packageItem is SNSEventScoreCorrect eventScoreCorrect)
					{
						Game game = _gameManager.LoadGameByBradevoId(eventScoreCorrect.BowlerData.IdentifierBradevo);

						// With no stored game the correction is dropped rather than creating a new
						// game.
						if (game == null)
						{
							Logger.Error("Couldn't find game for player with identifier " +
							              eventScoreCorrect.BowlerData.IdentifierBradevo + " to make score correction");
							continue;
						}

						try
						{
							Logger.Trace($"Score correction for player {eventScoreCorrect.BowlerData.Name} on Lane {game.LaneNumber} " +
							              "[PREVIOUS VALUE]: " + JsonConvert.SerializeObject(game) + " [SCORE CORRECTION]: " +
							              JsonConvert.SerializeObject(eventScoreCorrect));
						}
						catch (Exception e)
						{
							Logger.Error("Erro capturing score correction packages: " + e.Message);
						}

						_gameManager.SetScoresheetData(game, eventScoreCorrect.ScoresheetData, eventScoreCorrect.BowlerData);
						// Assigned after SetScoresheetData, so the bowler's series scratch total
						// is the value kept.
						game.ScoreTotal = eventScoreCorrect.BowlerData.SeriesScratchTotal;
						game.PlayerName = eventScoreCorrect.BowlerData?.Name;

						games.Add(game);
						continue;
					}
					
					// Ball Thrown
					SNSEventBallThrown eventBallThrown = packageItem as SNSEventBallThrown;

					// Any other item type is ignored.
					if (eventBallThrown == null)
					{
						continue;
					}

					if (eventBallThrown.BallData.IsWarmUpBall)
					{
						Logger.Debug("Warmup ball, we'll skip");
						continue;
					}
					
					try
					{
						Logger.Trace($"Package Received for player {eventBallThrown.BowlerData?.Name} on Lane {eventBallThrown.LaneData.LaneNumber} " +
						              "[SCORESHEET DATA]: " + JsonConvert.SerializeObject(eventBallThrown.ScoresheetData) +
						              "[BALL DATA]: " + JsonConvert.SerializeObject(eventBallThrown.BallData));
					}
					catch (Exception e)
					{
						Logger.Error("Error capturing the package received: " + e.Message);
					}
					
					// A missing lane is recreated as not issued, starting from this ball's frame.
					if (_laneManager.GetLane(eventBallThrown.LaneData.LaneNumber) == null)
					{
						// No idea why, but in some rare cases the lane is null when this id working. Maybe we lost the server connectio, or lane didn't get create properly
						_laneManager.CreateOrResetLane(eventBallThrown.LaneData.LaneNumber, false, eventBallThrown.BallData.FrameNumber);
					}
					
					_teamManager.CreateTeamIfDoesntExists(eventBallThrown.TeamData);
					
					Game thisGame = _gameManager.LoadGameByBradevoId(eventBallThrown.BowlerData.IdentifierBradevo);

					if (thisGame == null)
					{
						// Players not added until a Ball Thrown Package arrives
						thisGame = _gameManager.CreateEmptyGame(eventBallThrown.BowlerData, eventBallThrown.LaneData.LaneNumber, eventBallThrown.TeamData);
					}
					
					_gameManager.SetScoresheetData(thisGame, eventBallThrown.ScoresheetData, eventBallThrown.BowlerData, eventBallThrown.BallData);
					// Stored one higher than the scoresheet value, e.g. a scoresheet game number
					// of 0 becomes game 1.
					thisGame.GameNumber = eventBallThrown.ScoresheetData.GameNumber + 1;
					
					// -1 means no player number yet; the lane manager hands one out from the lane
					// and current frame.
					if (thisGame.PlayerNumber == -1)
					{
						thisGame.PlayerNumber = _laneManager.CreateLastPlayerNumber(thisGame.LaneNumber,
							eventBallThrown.BallData.FrameNumber);
					}

					// Id above 0 means the game came from the table, so its stored rows get the
					// new game and player numbers as well.
					if (thisGame.Id > 0)
					{
						// We already have this game in the database, so we update it
						_gameManager.UpdateGameNumberForPlayer(thisGame);
						// Checked again because the lane manager can still leave it at -1.
						if (thisGame.PlayerNumber > -1)
						{
							_gameManager.UpdatePlayerNumberForPlayer(thisGame);
						}
					}
					
					Competition competition = _gameManager.FetchCompetitionByIdentifier(eventBallThrown.EventIdentifierBradevo);

					// The new competition is saved, but competition stays null here, so this
					// ball's game gets CompetitionId 1; later balls find the saved record.
					if (competition == null)
					{
						_gameManager.SaveCompetition(new Competition {
							CompetitionIdentifier = eventBallThrown.EventIdentifierBradevo
						});
					}

					thisGame.CompetitionId = competition?.Id ?? 1;
					thisGame.IsCrossLane = eventBallThrown.IsCrosslane;
					// Finally, some data without any scoresheets
					thisGame.PlayerName = eventBallThrown.BowlerData?.Name;
					// Replaces the lane with the bowler's home lane, which can differ on
					// cross-lane play; the player number above was assigned using the lane held
					// before this line.
					thisGame.LaneNumber = eventBallThrown.BowlerData.HomeLane;

					games.Add(thisGame);
				}
				catch (Exception e)
				{
					Logger.Error("Error trying to process a package " + e.Message);
				}
			}

			// Game does not override Equals, so only repeated references to the same object are
			// removed.
			List<Game> distinctGames = games.Distinct().ToList();

			foreach (var game in distinctGames)
			{
				game.VerificationId = _gameManager.GenerateUniqueVerificationId();
				
				// IGNORE SCORE HIGHER THAN 300
				if (game.ScoreTotal > (game.GameNumber * 300))
				{
					game.ScoreTotal = game.GameNumber * 300;
				}
				
				// Applied after the per-game cap; it only bites from GameNumber 219 up, where 219
				// × 300 = 65700.
				if (game.ScoreTotal > 65534)
				{
					game.ScoreTotal = 65534;
				}

				_gameManager.SaveGame(game);
			}
			
			// Runs once after the whole batch, after every game has been given a verification id.
			_gameManager.CleanListVerification();
		}

		public void BeginRequestDequeue()
		{
			// A loop that is still running is kept, so a later call starts no second one.
			if (_dequeueRunning) return;
			_dequeueRunning = true;

			_dequeueThread = new Thread(() => {
				while (_dequeueRunning)
				{
					try
					{
						// Exceptions are logged so one failed pass does not stop the loop.
						_dataSender.DequeueAndPostGames();
					}
					catch (Exception e)
					{
						Logger.Error(e);
					}

					// The wait starts after each pass, so passes are 2.5 s plus their own run time
					// apart.
					Thread.Sleep(2500); // 2.5s delay
				}
			}) { IsBackground = true }; // does not keep the process alive after the service stops
			
			_dequeueThread.Start();
		}

		public void EndRequestDequeue()
		{
			// Does not wait for the thread; it exits on its next check of the flag.
			_dequeueRunning = false;
		}
	}
}
